using System;

namespace ExcelTemplatePrinter.Event
{
  /// <summary>
  /// 打印Excel文件失败事件参数
  /// </summary>
  public class PrintFileFailedEventArgs : System.EventArgs
  {
    private Exception _exception = null;//异常信息
    private string _message = string.Empty;//消息

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="message"></param>
    public PrintFileFailedEventArgs(string message)
    {
      // Exception stays null when the args are built from a message alone.
      this._message = message;
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="ex"></param>
    public PrintFileFailedEventArgs(Exception ex)
    {
      this._exception = ex;
      // A null exception leaves Message as an empty string.
      if (ex != null)
        this._message = ex.Message;
    }

    /// <summary>
    /// 异常信息
    /// </summary>
    public Exception Exception
    {
      get { return _exception; }
    }

    /// <summary>
    /// 消息
    /// </summary>
    public string Message
    {
      get { return _message; }
    }
  }
}
