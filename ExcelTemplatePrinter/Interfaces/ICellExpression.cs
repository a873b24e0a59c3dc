namespace ExcelTemplatePrinter.Interfaces
{
  /// <summary>
  /// Cell表达式接口
  /// </summary>
  interface ICellExpression
  {
    /// <summary>
    /// 得到原始表达式
    /// </summary>
    /// <returns></returns>
    string GetFormatExpression();
  }
}
