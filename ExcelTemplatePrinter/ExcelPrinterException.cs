/*
 * Marks an error raised while printing sheets so PrintData can tell it apart from other failures;
 * built from an exception, it copies that exception's message and keeps it as the inner exception.
 */
using System;

namespace ExcelTemplatePrinter
{
    internal class ExcelPrinterException : Exception
    {
        private string _templateName = string.Empty;
        private string _sheetName = string.Empty;

        public ExcelPrinterException() { }

        public ExcelPrinterException(string message) : base(message) { }

        public ExcelPrinterException(Exception ex) : base(ex.Message, ex) { }

        public string TemplateName
        {
            get { return _templateName; }
            internal set { _templateName = value; }
        }

        public string SheetName
        {
            get { return _sheetName; }
            internal set { _sheetName = value; }
        }
    }
}
