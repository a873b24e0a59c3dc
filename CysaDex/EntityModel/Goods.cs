namespace CysaDex.EntityModel
{
    /// <summary>
    /// 物料（表Goods）
    /// </summary>
    public class Goods : BaseEntity
    {
        /// <summary>
        /// 物料名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 物料来源
        /// </summary>
        public string GoodsSource { get; set; }
    }
}
