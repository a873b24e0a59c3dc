namespace ExcelTemplatePrinter.Interfaces
{
  /// <summary>
  /// 打印器接口
  /// </summary>
  interface IPrinter
  {
    /// <summary>
    /// 打印数据
    /// </summary>
    /// <param name="context"></param>
    void PrintData(ExcelTemplateContext context);
  }
}
