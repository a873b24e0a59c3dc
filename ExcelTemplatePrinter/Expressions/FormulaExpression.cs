/*
 * Adjusts an Excel formula for rows the printer repeats. It strips all spaces, finds each range
 * written as start:end, and when a range lies in a single row and the loop count is positive,
 * moves its end row so the range covers every printed row. A formula with no colon, or whose first
 * colon opens it, comes back unchanged.
 */
using System;
using System.Linq;

using ExcelTemplatePrinter.Interfaces;
using System.Collections.Specialized;

namespace ExcelTemplatePrinter.Expressions
{
    internal class FormulaExpression : ICellExpression
    {
        private string _formula = string.Empty;

        private int _loopCount = 0;

        internal FormulaExpression(string formula, int loopCount)
        {
            if (string.IsNullOrEmpty(formula))
                throw new Exception("参数formula不能为null");

            this._formula = formula;

            this._loopCount = loopCount;

            // Replace removes every space at once, so the body runs at most once; "SUM( F2 : H2 )"
            // becomes "SUM(F2:H2)".
            while (_formula.Contains(" "))
            {
                _formula = _formula.Replace(" ", string.Empty);
            }
        }

        public string Formula 
        {
            get { return _formula; }
        }

        /// <summary>
        /// 返回替换后的Formula
        /// 替换Formula里面的左右轴上下轴集合标示符(例如F2:H2,改成F2:H2+(_loopCount-1))，没有循环行时不变
        /// </summary>
        /// <returns>替换后的Formula</returns>
        public string GetFormatExpression() 
        {
            int colonIndex = 0;

            NameValueCollection cellrowAxis = new NameValueCollection();

            string cell = string.Empty;
            string cell2 = string.Empty;

            colonIndex = this._formula.IndexOf(':', colonIndex);

            if (colonIndex < 1)
            {
                return _formula;
            }
            else
            {
                string formatFormula = _formula;

                // For each colon, the letters and digits directly before it form the start cell
                // and those directly after form the end cell; a colon lacking a cell on either
                // side is ignored. Ranges are gathered under their start cell, so F2:H2 and F2:K2
                // share one key.
                while (colonIndex > 0)
                {
                    cell = string.Empty;
                    cell2 = string.Empty;

                    // The bound includes -1 so a range starting the formula is still closed.
                    for (int index = colonIndex - 1; index >= -1; index--)
                    {
                        if (index == -1 || !char.IsLetterOrDigit(formatFormula, index))
                        {
                            cell = formatFormula.Substring(index + 1, colonIndex - index-1);
                            break;
                        }
                    }

                    // The bound includes the length so a range ending the formula is still closed.
                    for (int index = colonIndex + 1; index <= formatFormula.Length; index++)
                    {
                        if (index == formatFormula.Length || !char.IsLetterOrDigit(formatFormula, index))
                        {
                            cell2 = formatFormula.Substring(colonIndex + 1, index - colonIndex - 1);
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(cell) && !string.IsNullOrEmpty(cell2))
                        cellrowAxis.Add(cell, cell2);

                    colonIndex = formatFormula.IndexOf(':', colonIndex + 1);
                }

                int firstCellRowIndex = -1;
                int lastCellRowIndex = -1;
                string oldFormula = string.Empty;

                for (int i = 0; i < cellrowAxis.Count; i++)
                {
                    cell = cellrowAxis.GetKey(i);
                    // A start cell of several ranges holds each of their end cells.
                    foreach (string endCell in cellrowAxis.GetValues(i))
                    {
                        cell2 = endCell;
                        oldFormula = string.Format("{0}:{1}", cell, cell2);

                        firstCellRowIndex = GetCellRowIndex(cell);
                        lastCellRowIndex = GetCellRowIndex(cell2);

                        // Only single-row ranges change: the end cell's row becomes start row +
                        // loopCount - 1. With loopCount 5, "SUM(F2:H2)" becomes "SUM(F2:H6)",
                        // while F2:F5 stays as is; Replace rewrites every occurrence of the range
                        // at once.
                        if (this._loopCount > 0 && firstCellRowIndex >= 0 && lastCellRowIndex >= 0 && firstCellRowIndex == lastCellRowIndex)
                        {
                            formatFormula = formatFormula.Replace(oldFormula, string.Format("{0}:{1}", cell, cell2.Replace(lastCellRowIndex.ToString(), Convert.ToString(firstCellRowIndex + this._loopCount - 1))));
                        }
                    }
                }

                return formatFormula;
            }
        }

        /// <summary>
        /// Returns the number from the first digit to the end, e.g. 12 for "AB12"; text with no
        /// digit, or starting with one, gives -1.
        /// </summary>
        private int GetCellRowIndex(string cellText)
        {
            char[] cellNumbers = new char[]{'0','1','2','3','4','5','6','7','8','9'};

            int index = cellText.IndexOfAny(cellNumbers);

            if (index > 0)
            {
                return int.Parse(cellText.Substring(index, cellText.Length - index));
            }
            else
                return -1;
        }
    }
}
