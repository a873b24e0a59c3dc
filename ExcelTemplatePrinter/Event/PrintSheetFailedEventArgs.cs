/*
 * Reports a sheet that failed to print, keeping the caught exception next to the sheet and
 * template names.
 */
using System;

namespace ExcelTemplatePrinter.Event
{
    /// <summary>
    /// 打印Sheet失败后事件参数
    /// </summary>
    public class PrintSheetFailedEventArgs : PrintSheetEventArgs
    {
        private System.Exception _exception = null;

        private string _message = string.Empty;

        public PrintSheetFailedEventArgs() { }

        /// <summary>
        /// Message starts as the exception's text; with a null exception it stays empty and
        /// Exception returns null.
        /// </summary>
        public PrintSheetFailedEventArgs(Exception ex) 
        {
            this._exception = ex;

            if (ex != null)
                this.Message = ex.Message;
        }

        public Exception Exception
        {
            get
            {
                return _exception;
            }
        }

        public override string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
