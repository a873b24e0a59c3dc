namespace CysaDex.EntityModel
{
    /// <summary>
    /// 单号计数器（表SystemNO），每种单号每个时段一行
    /// </summary>
    public class SystemNO : BaseEntity
    {
        /// <summary>
        /// 单号类型
        /// </summary>
        public string NOType { get; set; }

        /// <summary>
        /// 时段标识
        /// </summary>
        public string DateSign { get; set; }

        /// <summary>
        /// 当前最大序号
        /// </summary>
        public int MaxValue { get; set; }
    }
}
