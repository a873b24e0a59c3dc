using NPOI.HSSF.UserModel;

namespace ExcelTemplatePrinter.Contianers
{
  /// <summary>
  /// 循环型DataCellPrinter容器
  /// </summary>
  class LoopDataCellContainer : CellPrinterContainer
  {
    /// <summary>
    /// 构造函数
    /// </summary>
    public LoopDataCellContainer()
      : base()
    {
    }

    /// <summary>
    /// 优先级
    /// </summary>
    public override int Priority
    {
      // Ranks after loop rows (30) and before variables (50).
      get { return 4 * 10; }
    }
  }
}
