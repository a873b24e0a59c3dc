using ExcelTemplatePrinter.Event;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打印Excel文件失败事件
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  public delegate void PrintFileFailedEventHandler(object sender, PrintFileFailedEventArgs e);
}
