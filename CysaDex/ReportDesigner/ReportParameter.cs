using System;

namespace CysaDex.ReportDesigner
{
    /// <summary>
    /// 报表参数 用于设计期时数据项绑定用
    /// </summary>
    public class ReportParameter 
    {
        /// <summary>
        /// 键
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public Object Value { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="key"></param>
        /// <param name="displayName"></param>
        /// <param name="dataType"></param>
        public ReportParameter(String key, String displayName,Type dataType)
        {
            // Value and Comment stay null until set. Key is the name printed values are looked up
            // by, and DisplayName is what the designer shows.
            Key = key;
            DisplayName = displayName;
            DataType = dataType;
        }

        /// <summary>
        /// 指示在设计器中显示的名称
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// comment
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// 数据类型 以确定显示控件
        /// </summary>
        public Type DataType { get; set; }
    }
}
