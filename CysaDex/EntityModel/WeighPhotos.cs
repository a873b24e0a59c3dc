using System;

namespace CysaDex.EntityModel
{
    /// <summary>
    /// 称重照片（表WeighPhotos）
    /// </summary>
    public class WeighPhotos : BaseEntity
    {
        /// <summary>
        /// 称重单号
        /// </summary>
        public string WeighNO { get; set; }

        /// <summary>
        /// 摄像头名称
        /// </summary>
        public string PointName { get; set; }

        /// <summary>
        /// 照片数据
        /// </summary>
        public byte[] ResData { get; set; }

        /// <summary>
        /// 抓拍时间
        /// </summary>
        public DateTime? CreateTime { get; set; }
    }
}
