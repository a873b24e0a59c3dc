namespace CysaDex.EntityModel
{
    /// <summary>
    /// 摄像头设置（本地表CameraSet）
    /// </summary>
    public class CameraSet : BaseEntity
    {
        /// <summary>
        /// 所属地磅
        /// </summary>
        public string WeighBidge { get; set; }

        /// <summary>
        /// 是否启用：0 否，1 是
        /// </summary>
        public int IsUsed { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int SortNo { get; set; }
    }
}
