using System;

namespace CysaDex.EntityModel
{
    /// <summary>
    /// 月度/日度统计的查询参数
    /// </summary>
    public class DayMonthWeighRecordParam : QueryParam
    {
        /// <summary>
        /// 分组的列
        /// </summary>
        public string OrderByType { get; set; }

        /// <summary>
        /// 时间的列
        /// </summary>
        public string TimeType { get; set; }

        /// <summary>
        /// 统计方式：0 日，1 月，其它 年
        /// </summary>
        public string DayMonthMode { get; set; }

        /// <summary>
        /// 统计的日期
        /// </summary>
        public DateTime? Time { get; set; }
    }
}
