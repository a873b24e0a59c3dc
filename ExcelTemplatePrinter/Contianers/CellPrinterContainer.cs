using System;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;

using ExcelTemplatePrinter.Interfaces;

namespace ExcelTemplatePrinter.Contianers
{
  /// <summary>
  /// CellPrinter容器（抽象类）
  /// </summary>
  abstract class CellPrinterContainer : ICellPrinterContainer
  {
    /// <summary>
    /// 优先级
    /// </summary>
    public abstract int Priority { get; }

    /// <summary>
    /// 存储列表
    /// </summary>
    private IList<ICellPrinter> _cellPrinters = null;

    /// <summary>
    /// 构造函数
    /// </summary>
    public CellPrinterContainer()
    {
      // Printers run in the order they were added.
      this._cellPrinters = new List<ICellPrinter>();
    }

    /// <summary>
    /// 打印器打印数据集
    /// </summary>
    /// <param name="context"></param>
    void IPrinter.PrintData(ExcelTemplateContext context)
    {
      foreach (ICellPrinter p in this._cellPrinters)
        p.PrintData(context);
    }

    /// <summary>
    /// 添加Cell打印器
    /// </summary>
    /// <param name="cellPrinter">Cell打印器</param>
    void ICellPrinterContainer.Add(ICellPrinter cellPrinter)
    {
      // Null printers are rejected here, so the loop in PrintData never meets a null entry.
      if (cellPrinter == null)
        throw new Exception();
      this._cellPrinters.Add(cellPrinter);
    }
  }
}
