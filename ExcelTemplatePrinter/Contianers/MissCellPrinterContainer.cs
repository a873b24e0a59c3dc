using NPOI.HSSF.UserModel;

namespace ExcelTemplatePrinter.Contianers
{
  /// <summary>
  /// 遗漏型CellPrinter容器
  /// </summary>
  class MissCellPrinterContainer : CellPrinterContainer
  {
    /// <summary>
    /// 构造函数
    /// </summary>
    public MissCellPrinterContainer()
      : base()
    {
    }
    /// <summary>
    /// 优先级
    /// </summary>
    public override int Priority
    {
      get { return 1 * 10; }
    }
  }
}
