using System;

using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;

using ExcelTemplatePrinter.Event;

namespace ExcelTemplatePrinter.Interfaces
{
  /// <summary>
  /// CellPrinter接口
  /// </summary>
  interface ICellPrinter : IPrinter
  {
    /// <summary>
    /// 打印Cell事件
    /// </summary>
    event PrintingCellEventHandler PrintingCell;

    /// <summary>
    /// Cell实例
    /// </summary>
    ICell Cell { get; }

    /// <summary>
    /// CellPrinter容器类型
    /// </summary>
    Type ContainerType { get; }
  }
}
