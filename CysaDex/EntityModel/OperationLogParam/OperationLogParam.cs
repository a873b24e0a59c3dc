using System;

namespace CysaDex.EntityModel.OperationLogParam
{
    /// <summary>
    /// 操作日志查询参数
    /// </summary>
    public class OperationLogParam : QueryParam
    {
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// 结束日期（含当天）
        /// </summary>
        public DateTime? EndTime { get; set; }
    }
}
