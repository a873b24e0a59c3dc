using ExcelTemplatePrinter.Event;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打印Cell事件（可以动态改变内容）
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  public delegate void PrintingCellEventHandler(object sender, PrintingCellEventArgs e);
}
