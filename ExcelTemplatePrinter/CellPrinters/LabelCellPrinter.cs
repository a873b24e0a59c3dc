using System;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

using ExcelTemplatePrinter.Event;
using ExcelTemplatePrinter.Interfaces;
using ExcelTemplatePrinter.Contianers;

namespace ExcelTemplatePrinter.CellPrinters
{
  /// <summary>
  /// 标签型CellPrinter
  /// </summary>
  class LabelCellPrinter : AbstractCellPrinter
  {
    /// <summary>
    /// 构造函数
    /// </summary>
    private LabelCellPrinter() : base() { }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="context"></param>
    public LabelCellPrinter(ICell cell, ExcelTemplateContext context)
    {
      // Context is not used; label cells stay exactly as the template has them.
      this.Cell = cell;
    }

    /// <summary>
    /// Cell类型
    /// </summary>
    public override Type ContainerType
    {
      get
      {
        return typeof(LabelCellPrinterContainer);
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
