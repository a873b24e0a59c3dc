using System;

namespace CysaDex.EntityModel.Record
{
    /// <summary>
    /// 称重记录查询参数
    /// </summary>
    public class RecordParam : QueryParam
    {
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// 结束日期（含当天）
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// 按哪个时间列查询
        /// </summary>
        public string TimeStr { get; set; }

        /// <summary>
        /// 数据来源
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// 流程状态
        /// </summary>
        public string FlowState { get; set; }

        /// <summary>
        /// 是否作废
        /// </summary>
        public string IsDelete { get; set; }

        /// <summary>
        /// 称重模式
        /// </summary>
        public string WeighMode { get; set; }
    }
}
