/*
 * Base for the per-sheet event arguments: the printer fills TemplateName and SheetName (taken from
 * the template's alias) before raising each event, and each subclass stores its own Message.
 */
using System;


namespace ExcelTemplatePrinter.Event
{
    /// <summary>
    /// 打印Sheet的事件参数
    /// </summary>
    public abstract class PrintSheetEventArgs : EventArgs
    {
        protected PrintSheetEventArgs() { }

        private string _templateName = string.Empty;

        private string _sheetName = string.Empty;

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

        public abstract string Message { get; set; }
    }
}
