using System;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

using ExcelTemplatePrinter.Event;
using ExcelTemplatePrinter.Interfaces;
using ExcelTemplatePrinter.Contianers;

namespace ExcelTemplatePrinter.CellPrinters
{
  /// <summary>
  /// 遗漏型CellPrinter
  /// </summary>
  class MissCellPrinter : AbstractCellPrinter
  {
    /// <summary>
    /// 异常信息
    /// </summary>
    private Exception _ex = null;
    /// <summary>
    /// 构造函数
    /// </summary>
    private MissCellPrinter()
      : base()
    {
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="context"></param>
    public MissCellPrinter(ICell cell, ExcelTemplateContext context)
    {
      // Holds the cell and prints nothing, so the cell keeps its template text.
      this.Cell = cell;
    }

    public MissCellPrinter(ICell cell, ExcelTemplateContext context, Exception ex)
      : this(cell, context)
    {
      // Keeps the exception for callers to read through Ex; printing ignores it.
      this._ex = ex;
    }


    /// <summary>
    /// Cell类型
    /// </summary>
    public override Type ContainerType
    {
      get
      {
        return typeof(MissCellPrinterContainer);
      }
    }


    /// <summary>
    /// 异常信息
    /// </summary>
    public Exception Ex
    {
      get
      {
        return _ex;
      }
    }

    /// <summary>
    /// 打印器打印
    /// </summary>
    /// <param name="context"></param>
    public override void PrintData(ExcelTemplateContext context)
    {
      //不做任何事情
    }
  }
}
