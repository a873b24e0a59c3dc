using System;

namespace CysaDex.EntityModel.Report
{
    /// <summary>
    /// 统计报表查询参数
    /// </summary>
    public class ReportParam : QueryParam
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
        /// 统计方式：1 物料，2 车牌，3 发货单位，4 收货单位，5 运输单位
        /// </summary>
        public int CountType { get; set; }
    }
}
