using System;

namespace CysaDex.EntityModel
{
    /// <summary>
    /// 操作日志（表OperationLog）
    /// </summary>
    public class OperationLog : BaseEntity
    {
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 事件
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string DoWhat { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        public string IpAdr { get; set; }
    }
}
