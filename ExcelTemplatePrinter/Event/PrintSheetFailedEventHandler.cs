using ExcelTemplatePrinter.Event;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打印Sheet失败事件
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  public delegate void PrintSheetFailedEventHandler(object sender, PrintSheetFailedEventArgs e);
}
