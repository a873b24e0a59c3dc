namespace CysaDex.EntityModel
{
    /// <summary>
    /// 仪表设置（本地表InstrumentSet）
    /// </summary>
    public class InstrumentSet : BaseEntity
    {
        /// <summary>
        /// 仪表编号
        /// </summary>
        public string InstrumentNo { get; set; }

        /// <summary>
        /// 串口名
        /// </summary>
        public string SerialPortName { get; set; }

        /// <summary>
        /// 波特率
        /// </summary>
        public int Band { get; set; }

        /// <summary>
        /// 数据位
        /// </summary>
        public int DataBit { get; set; }

        /// <summary>
        /// 停止位
        /// </summary>
        public int StopBit { get; set; }

        /// <summary>
        /// 起始标志（十六进制，如02）
        /// </summary>
        public string StartFlag { get; set; }

        /// <summary>
        /// 结束标志（十六进制，如03）
        /// </summary>
        public string EndFlag { get; set; }

        /// <summary>
        /// 一帧的字节数
        /// </summary>
        public int ReportDataByteCount { get; set; }

        /// <summary>
        /// 重量数字在帧中的起始位置
        /// </summary>
        public int StartCheck { get; set; }

        /// <summary>
        /// 重量数字的位数
        /// </summary>
        public int Datalength { get; set; }

        /// <summary>
        /// 数字顺序：正序、反序
        /// </summary>
        public string Sequence { get; set; }

        /// <summary>
        /// 重量系数，如0.01
        /// </summary>
        public double DotPercent { get; set; }
    }
}
