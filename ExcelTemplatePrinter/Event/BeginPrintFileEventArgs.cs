using System;

namespace ExcelTemplatePrinter.Event
{
    /// <summary>
    /// 打印开始前事件参数
    /// </summary>
    public class BeginPrintFileEventArgs : EventArgs 
    {
    }
}
