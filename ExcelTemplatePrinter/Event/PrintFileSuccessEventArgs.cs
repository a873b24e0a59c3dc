/*
 * Carries no data; raising the event with it only signals that a file printed.
 */
using System;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打印Excel文件成功事件参数
  /// </summary>
  public class PrintFileSuccessEventArgs : System.EventArgs
  {
    public PrintFileSuccessEventArgs()
    {
    }
  }
}
