namespace CysaDex.EntityModel
{
    /// <summary>
    /// 车辆（表Vehicle）
    /// </summary>
    public class Vehicle : BaseEntity
    {
        /// <summary>
        /// 车牌号
        /// </summary>
        public string PlateNumber { get; set; }

        /// <summary>
        /// 车辆皮重
        /// </summary>
        public double? CarWeigh { get; set; }
    }
}
