namespace ExcelTemplatePrinter.Interfaces
{
  /// <summary>
  /// CellPrinter容器接口
  /// </summary>
  interface ICellPrinterContainer : IPrinter
  {
    /// <summary>
    /// 添加CellPrinter
    /// </summary>
    /// <param name="cellPrinter">CellPrinter对象</param>
    void Add(ICellPrinter cellPrinter);

    /// <summary>
    /// 优先级
    /// </summary>
    int Priority { get; }
  }
}
