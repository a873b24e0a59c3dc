namespace CysaDex.EntityModel
{
    /// <summary>
    /// 单位（表Company）
    /// </summary>
    public class Company : BaseEntity
    {
        /// <summary>
        /// 单位名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// 单位类型：收货单位、发货单位、运输单位
        /// </summary>
        public string CompanyType { get; set; }
    }
}
