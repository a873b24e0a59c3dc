using System;

namespace CysaDex.EntityModel
{
    /// <summary>
    /// 称重记录（表WeighRecord，主键WeighNO）
    /// </summary>
    public class WeighRecord : BaseEntity
    {
        /// <summary>
        /// 称重单号
        /// </summary>
        public string WeighNO { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string PlateNumber { get; set; }

        /// <summary>
        /// 皮重
        /// </summary>
        public double? PWeigh { get; set; }

        /// <summary>
        /// 毛重
        /// </summary>
        public double? MWeigh { get; set; }

        /// <summary>
        /// 净重
        /// </summary>
        public double? NetWeight { get; set; }

        /// <summary>
        /// 物料名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 收货单位
        /// </summary>
        public string InCompany { get; set; }

        /// <summary>
        /// 发货单位
        /// </summary>
        public string OutCompany { get; set; }

        /// <summary>
        /// 运输单位
        /// </summary>
        public string TransCompany { get; set; }

        /// <summary>
        /// 称重模式：1 一次称重
        /// </summary>
        public int WeighMode { get; set; }

        /// <summary>
        /// 称重次数
        /// </summary>
        public int WeighTimes { get; set; }

        /// <summary>
        /// 流程状态：0 未完成，1 已完成
        /// </summary>
        public int FlowState { get; set; }

        /// <summary>
        /// 是否作废：0 否，1 是
        /// </summary>
        public int IsDelete { get; set; }

        /// <summary>
        /// 数据来源：0 过磅，1 手动，2 补录，3 修正
        /// </summary>
        public int DataSource { get; set; }

        /// <summary>
        /// 皮重时间
        /// </summary>
        public DateTime? PZTime { get; set; }

        /// <summary>
        /// 皮重司磅员
        /// </summary>
        public string PZOperator { get; set; }

        /// <summary>
        /// 毛重时间
        /// </summary>
        public DateTime? MZTime { get; set; }

        /// <summary>
        /// 毛重司磅员
        /// </summary>
        public string MZOperator { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 出厂时间
        /// </summary>
        public DateTime? OutTime { get; set; }

        /// <summary>
        /// 打印时间
        /// </summary>
        public DateTime? PrintTime { get; set; }
    }
}
