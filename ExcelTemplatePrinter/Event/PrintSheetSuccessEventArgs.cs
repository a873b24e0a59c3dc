/*
 * Reports a printed sheet; the printer sets Message to a fixed completion text before raising the
 * event.
 */
namespace ExcelTemplatePrinter.Event
{
    /// <summary>
    /// 打印Sheet成功后事件参数
    /// </summary>
    public class PrintSheetSuccessEventArgs : PrintSheetEventArgs
    {
        private string _message = string.Empty;

        public override string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
