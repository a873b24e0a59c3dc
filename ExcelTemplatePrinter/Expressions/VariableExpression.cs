/*
 * Holds a variable name written in a template cell between '[' and ']'; GetFormatExpression
 * rebuilds that text, e.g. "[Title]". The name is kept exactly as given, without trimming.
 */
using ExcelTemplatePrinter.Interfaces;

namespace ExcelTemplatePrinter.Expressions
{
    internal class VariableExpression : ICellExpression
    {
        internal const string PREFEX = "[";
        internal const string SUFFIX = "]";
        internal const string EQUAL = "=";

        private string _variableName = string.Empty;

        public VariableExpression(string variableName)
        {
            this._variableName = variableName;
        }

        public string VariableName 
        {
            get { return _variableName; }
        }

        public string GetFormatExpression() 
        {
            return string.Format("{0}{1}{2}", VariableExpression.PREFEX, this.VariableName, VariableExpression.SUFFIX);
        }
    }
}
