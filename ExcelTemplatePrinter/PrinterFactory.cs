/*
 * Chooses a printer for one template cell from its content. A formula cell with a formula, or text
 * beginning with "=", gets a formula printer; otherwise text with both '{' and '}', then '[' and
 * ']', then '<' and '>' selects the loop-row, variable or loop-data printer in that order, and
 * anything else is a label. Text like "{Qty} [Unit]" therefore becomes a loop-row cell. Any error,
 * including a null cell or a failing printer constructor, yields a MissCellPrinter holding the
 * exception.
 */
using System;

using NPOI.SS.UserModel;

using ExcelTemplatePrinter.Interfaces;

namespace ExcelTemplatePrinter
{
    internal static class PrinterFactory
    {
        public static ICellPrinter CreateCellPrinter(ICell cell, ExcelTemplateContext context)
        {
            ICellPrinter cellPrinter = null;

            try
            {
                if (cell == null)
                    throw new Exception("对应的单元格不能为Null值");

                if (cell.CellType.Equals(NPOI.SS.UserModel.CellType.Formula) && !string.IsNullOrEmpty(cell.CellFormula))
                    cellPrinter =new CellPrinters.FormulaCellPrinter(cell, context);
                else
                {
                    string cellValue = cell.ToString().Trim();

                    // The text is trimmed first, so " =A1+B1" also counts as a formula.
                    if (cellValue.StartsWith("="))
                        cellPrinter = new CellPrinters.FormulaCellPrinter(cell, context);       
                    else if (cellValue.IndexOf(Expressions.LoopRowExpression.PREFEX) >= 0 &&
                        cellValue.IndexOf(Expressions.LoopRowExpression.SUFFIX) > 0)
                        cellPrinter = new CellPrinters.LoopRowCellPrinter(cell, context);
                    else if (cellValue.IndexOf(Expressions.VariableExpression.PREFEX) >= 0 &&
                        cellValue.IndexOf(Expressions.VariableExpression.SUFFIX) > 0)
                        cellPrinter = new CellPrinters.VariableleCellPrinter(cell, context);
                    else if (cellValue.IndexOf(Expressions.LoopDataExpression.PREFEX) >= 0 &&
                       cellValue.IndexOf(Expressions.LoopDataExpression.SUFFIX) > 0)
                        cellPrinter = new CellPrinters.LoopDataCellPrinter(cell, context);
                    else
                        cellPrinter = new CellPrinters.LabelCellPrinter(cell, context);
                }
            }
            catch (Exception ex)
            {
                cellPrinter = new CellPrinters.MissCellPrinter(cell, context, ex);
            }

            return cellPrinter;
        }
    }
}
