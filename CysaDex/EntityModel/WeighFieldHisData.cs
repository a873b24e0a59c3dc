using System;

namespace CysaDex.EntityModel
{
    /// <summary>
    /// 称重字段历史值（表WeighFieldHisData）
    /// </summary>
    public class WeighFieldHisData : BaseEntity
    {
        /// <summary>
        /// 字段名
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 字段值
        /// </summary>
        public string FieldValue { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; }
    }
}
