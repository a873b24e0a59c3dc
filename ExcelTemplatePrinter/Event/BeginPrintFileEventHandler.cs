using ExcelTemplatePrinter.Event;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打印Excel模板事件
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  public delegate void BeginPrintFileEventHandler(object sender, BeginPrintFileEventArgs e);
}
