using ExcelTemplatePrinter.Event;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打印Excel文件成功事件
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  public delegate void PrintFileSuccessEventHandler(object sender, PrintFileSuccessEventArgs e);
}
