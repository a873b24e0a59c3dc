/*
 * Binds a template cell to a data-reader column, written between '{' and '}', and records whether
 * the column holds numbers or dates. The context constructor trims the text, looks the column up
 * by name in the template's reader and stores its type and flags; an empty expression leaves the
 * name empty, the type null and both flags false. GetFormatExpression rebuilds the marker text,
 * e.g. "{Amount}".
 */
using System;

using ExcelTemplatePrinter.Interfaces;
using System.Data;

namespace ExcelTemplatePrinter.Expressions
{
    internal class LoopRowExpression : ICellExpression
    {
        internal const string PREFEX = "{";
        internal const string SUFFIX = "}";

        private string _columnName = string.Empty;

        private Type _columnType = null;

        private bool _isNumbericColumn = false;

        private bool _isDateTimeColumn = false;

        public LoopRowExpression(string columnName, Type columnType)
        {
            _columnName = columnName;
            _columnType = columnType;
        }

        public LoopRowExpression(string expression, ExcelTemplateContext context)
        {
            if (!string.IsNullOrEmpty(expression))
            {
                _columnName = expression.Trim();

                // Needs the template's DataReader to be set; the type and flags are filled only
                // when the name resolves to a column.
                if (context.ExcelTemplateInfo.DataReader.GetOrdinal(_columnName) >= 0)
                {
                    _columnType = context.ExcelTemplateInfo.DataReader.GetFieldType(context.ExcelTemplateInfo.DataReader.GetOrdinal(_columnName));
                    _isNumbericColumn = IsNumberic(_columnType);
                    _isDateTimeColumn = IsDataTime(_columnType);
                }
            }
        }

        public string ColumnName
        {
            get { return _columnName; }
        }

        public Type ColumnType 
        {
            get { return _columnType; }
        }

        public bool IsNumbericColumn 
        {
            get { return _isNumbericColumn; }
        }

        public bool IsDataTimeColumn 
        {
            get { return _isDateTimeColumn; }
        }

        public virtual string GetFormatExpression()
        {
            return string.Format("{0}{1}{2}", LoopRowExpression.PREFEX, this.ColumnName, LoopRowExpression.SUFFIX);
        }

        /// <summary>
        /// Treats every value type except DateTime as numeric, so int, decimal and bool all count,
        /// while string does not.
        /// </summary>
        protected bool IsNumberic(Type dataType) 
        {
            if (dataType == typeof(DateTime))
                return false;

            return dataType.IsEnum || dataType.IsValueType;
        }

        protected bool IsDataTime(Type dataType)
        {
            return dataType == typeof(DateTime);
        }
    }
}
