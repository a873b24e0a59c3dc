/*
 * Holds one cell's value while it prints: OldValue keeps the template text, and NewValue, which
 * starts equal to it, is the value a handler may replace.
 */
namespace ExcelTemplatePrinter.Event
{
    public class PrintingCellEventArgs
    {
        private string _oldValue = null;

        private string _newValue = null;

        public PrintingCellEventArgs(string oldValue) 
        {
            this._oldValue = oldValue;
            // Going through the setter turns a null oldValue into an empty NewValue, so NewValue
            // never returns null.
            this.NewValue = oldValue;
        }

        public string OldValue
        {
            get
            {
                return _oldValue;
            }
        }

        public string NewValue 
        {
            get 
            {
                if (_newValue == null)
                    return string.Empty;
                else
                    return _newValue;
            }

            // Assigning null gives empty text rather than restoring OldValue.
            set 
            {
                if (value == null)
                    _newValue = string.Empty;
                else
                    _newValue = value; 
            }
        }

        private int _rowIndex = 0;

        /// <summary>
        /// 行号,从0开始
        /// </summary>
        public int RowIndex 
        {
            get { return _rowIndex; }
            internal set { _rowIndex = value;}
        }

        private int _colIndex = 0;

        /// <summary>
        /// 列号,从0开始
        /// </summary>
        public int ColIndex
        {
            get { return _colIndex; }
            internal set { _colIndex = value;}
        }
    }
}
