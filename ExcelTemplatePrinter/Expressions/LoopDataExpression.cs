/*
 * Same column binding as LoopRowExpression, but written between '<' and '>'; PrinterFactory tests
 * these marks only after braces and square brackets. Column Amount formats as "<Amount>".
 */
using System;

using ExcelTemplatePrinter.Interfaces;

namespace ExcelTemplatePrinter.Expressions
{
    internal class LoopDataExpression : LoopRowExpression, ICellExpression
    {
        internal const string PREFEX = "<";
        internal const string SUFFIX = ">";

        public LoopDataExpression(string columnName, Type columnType) : base(columnName, columnType) { }

        public LoopDataExpression(string expression, ExcelTemplateContext context)
            : base(expression, context)
        {

        }

        public override string GetFormatExpression()
        {
            return string.Format("{0}{1}{2}", LoopDataExpression.PREFEX, this.ColumnName, LoopDataExpression.SUFFIX);
        }
    }
}
