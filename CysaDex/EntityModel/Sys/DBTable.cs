using System.Collections.Generic;

namespace CysaDex.EntityModel.Sys
{
    /// <summary>
    /// 表结构（读自Data\SQL下的XML）
    /// </summary>
    public class DBTable
    {
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 字段
        /// </summary>
        public List<DBField> Fields { get; set; } = new List<DBField>();
    }

    /// <summary>
    /// 字段结构
    /// </summary>
    public class DBField
    {
        /// <summary>
        /// 字段名
        /// </summary>
        public string FiledName { get; set; }

        /// <summary>
        /// 数据类型：string、int、decimal、datetime、bitres
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// 长度
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 小数位数
        /// </summary>
        public int DecimalLength { get; set; }

        /// <summary>
        /// 是否可空：1 可空
        /// </summary>
        public int IsNULL { get; set; }

        /// <summary>
        /// 主键：1 主键，2 自增主键
        /// </summary>
        public int PrimaryKey { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue { get; set; }
    }
}
