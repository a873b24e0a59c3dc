using NPOI.HSSF.UserModel;

namespace ExcelTemplatePrinter.Contianers
{
  /// <summary>
  /// 标签型CellPrinter容器
  /// </summary>
  class LabelCellPrinterContainer : CellPrinterContainer
  {
    /// <summary>
    /// 构造函数
    /// </summary>
    public LabelCellPrinterContainer()
      : base()
    {
    }
    /// <summary>
    /// 优先级
    /// </summary>
    public override int Priority
    {
      // Sits between the Miss container (10) and the loop-row container (30).
      get { return 2 * 10; }
    }
  }
}
