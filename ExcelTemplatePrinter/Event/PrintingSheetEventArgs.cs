/*
 * Reports progress while a sheet prints: Index out of Total, a rounded percentage, and a Cancel
 * flag a handler can set.
 */
using System;

namespace ExcelTemplatePrinter.Event
{
    /// <summary>
    /// 打印Sheet事件参数
    /// </summary>
    public class PrintingSheetEventArgs : PrintSheetEventArgs
    {
        private int index = 0;

        public int Index
        {
            get { return index; }
            internal set { index = value; }
        }

        private int total = 0;

        public int Total
        {
            get { return total; }
            internal set { total = value; }
        }

        public decimal Progress 
        {
            get 
            {
                // Rounds to a whole percent with to-even rounding: Index 1 of Total 8 gives 12.5
                // and so 12, Index 3 gives 37.5 and so 38; a Total of zero reports 100.
                return Total > 0 ? Math.Round((decimal.Divide(Index, Total) * 100), 0) : 100;
            }
        }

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
