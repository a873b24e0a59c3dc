using ExcelTemplatePrinter.Event;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打开Excel模板文件事件
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  public delegate void BeginPrintSheetEventHandler(object sender, BeginPrintSheetEventArgs e);
}
