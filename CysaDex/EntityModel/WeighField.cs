namespace CysaDex.EntityModel
{
    /// <summary>
    /// 称重字段（表WeighField），描述WeighRecord的一列
    /// </summary>
    public class WeighField : BaseEntity
    {
        /// <summary>
        /// 字段名（WeighRecord的列名）
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string ShowName { get; set; }

        /// <summary>
        /// 字段类型：0 固定失效，1 称重表单必检字段
        /// </summary>
        public int FieldType { get; set; }

        /// <summary>
        /// 数据类型：文本、整数、小数、时间
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// 最大长度
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// 是否必填：是、否
        /// </summary>
        public string Must { get; set; }

        /// <summary>
        /// 是否启用：0 否，1 是
        /// </summary>
        public int IsUsed { get; set; }

        /// <summary>
        /// 是否自动字段
        /// </summary>
        public int IsAutoField { get; set; }

        /// <summary>
        /// 称重界面排序
        /// </summary>
        public int OrderIndex { get; set; }

        /// <summary>
        /// 历史记录列表排序
        /// </summary>
        public int ListSort { get; set; }

        /// <summary>
        /// 计算公式
        /// </summary>
        public string Formula { get; set; }
    }
}
