using ExcelTemplatePrinter.Event;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打印Sheet本事件（用以更新打印进度）
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  public delegate void PrintingSheetEventHandler(object sender, PrintingSheetEventArgs e);
}
