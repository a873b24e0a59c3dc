namespace CysaDex.EntityModel
{
    /// <summary>
    /// 系统设置（表SystemConfig）
    /// </summary>
    public class SystemConfig : BaseEntity
    {
        /// <summary>
        /// 关键字
        /// </summary>
        public string Keyword { get; set; }

        /// <summary>
        /// 设置值
        /// </summary>
        public string Value { get; set; }
    }
}
