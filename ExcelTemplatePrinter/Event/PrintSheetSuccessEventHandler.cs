using ExcelTemplatePrinter.Event;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打印Sheet成功事件
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  public delegate void PrintSheetSuccessEventHandler(object sender, PrintSheetSuccessEventArgs e);
}
