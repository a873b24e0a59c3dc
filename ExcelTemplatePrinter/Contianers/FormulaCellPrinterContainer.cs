using NPOI.HSSF.UserModel;

namespace ExcelTemplatePrinter.Contianers
{
  /// <summary>
  /// 公式型CellPrinter容器
  /// </summary>
  class FormulaCellPrinterContainer : CellPrinterContainer
  {
    /// <summary>
    /// 构造函数
    /// </summary>
    public FormulaCellPrinterContainer()
      : base()
    {
    }

    /// <summary>
    /// 优先级
    /// </summary>
    public override int Priority
    {
      // Highest of the six container values: Miss 10, Label 20, LoopRow 30, LoopData 40, Variable
      // 50.
      get { return 6 * 10; }
    }
  }
}
