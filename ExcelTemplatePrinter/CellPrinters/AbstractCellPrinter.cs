using System;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

using ExcelTemplatePrinter.Event;
using ExcelTemplatePrinter.Interfaces;

namespace ExcelTemplatePrinter.CellPrinters
{
  /// <summary>
  /// CellPrinter抽象类
  /// </summary>
  abstract class AbstractCellPrinter : ICellPrinter
  {
    /// <summary>
    /// Cell的Printer类型
    /// </summary>
    public abstract Type ContainerType { get; }

    /// <summary>
    /// 打印器打印
    /// </summary>
    /// <param name="context"></param>
    public abstract void PrintData(ExcelTemplateContext context);

    /// <summary>
    /// 打印Cell事件
    /// </summary>
    private event PrintingCellEventHandler _printingCell = null;

    /// <summary>
    /// 打印Cell事件
    /// </summary>
    public event PrintingCellEventHandler PrintingCell
    {
      add { this._printingCell += value; }
      remove { this._printingCell -= value; }
    }

    /// <summary>
    /// Excel列
    /// </summary>
    private ICell _cell = null;
    /// <summary>
    /// Excel列
    /// </summary>
    public ICell Cell
    {
      get
      {
        return this._cell;
      }
      protected set
      {
        this._cell = value;
      }
    }

    /// <summary>
    /// 强制转换成Double类型
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    protected double CoerceDouble(string str)
    {
      double value = 0;
      try
      {
        // Null and unparsable text both yield 0; "12.5" gives 12.5 and "abc" gives 0.
        double.TryParse(str == null ? string.Empty : str, out value);
      }
      catch
      {
        value = 0; //正常不可能发生
      }
      return value;
    }

    /// <summary>
    /// 打印变量
    /// </summary>
    /// <param name="pce"></param>
    protected virtual void OnPrintingCell(PrintingCellEventArgs pce)
    {
      // The handler is copied to a local so an unsubscribe between the check and the call cannot
      // null it.
      PrintingCellEventHandler h = this._printingCell;
      if (h != null)
      {
        // Row and column are filled in only when a handler is attached.
        pce.RowIndex = this.Cell.RowIndex;
        pce.ColIndex = this.Cell.ColumnIndex;
        h(this, pce);
      }
    }
  }
}
