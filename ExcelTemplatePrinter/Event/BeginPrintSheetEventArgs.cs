/*
 * Carries the template name and alias into BeginPrintSheet handlers; setting Cancel makes the
 * printer throw, which stops the run and reports that sheet as failed.
 */
namespace ExcelTemplatePrinter.Event
{
    /// <summary>
    /// 打印Sheet开始前事件参数
    /// </summary>
    public class BeginPrintSheetEventArgs : PrintSheetEventArgs
    {
        private bool cancel = false;

        private string _message = string.Empty;

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        public override string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
