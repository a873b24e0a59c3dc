namespace CysaDex.EntityModel
{
    /// <summary>
    /// 月度/日度统计的一行
    /// </summary>
    public class WeightReport
    {
        /// <summary>
        /// 分组名称
        /// </summary>
        public string CName { get; set; }

        /// <summary>
        /// 总净重
        /// </summary>
        public decimal TotalNetWeight { get; set; }

        /// <summary>
        /// 总皮重
        /// </summary>
        public decimal TotalPWeigh { get; set; }

        /// <summary>
        /// 总毛重
        /// </summary>
        public decimal TotalMWeigh { get; set; }

        /// <summary>
        /// 总车次
        /// </summary>
        public int TotalVehicle { get; set; }
    }
}
