using NPOI.HSSF.UserModel;

namespace ExcelTemplatePrinter.Contianers
{
  /// <summary>
  /// 变量型CellPrinter容器
  /// </summary>
  class VariableCellPrinterContainer : CellPrinterContainer
  {
    /// <summary>
    /// 构造函数
    /// </summary>
    public VariableCellPrinterContainer()
      : base()
    {
    }
    /// <summary>
    /// 优先级
    /// </summary>
    public override int Priority
    {
      get { return 5 * 10; }
    }
  }
}
