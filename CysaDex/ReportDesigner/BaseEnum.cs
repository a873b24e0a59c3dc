/*
 * Designer enumerations for the end style of a line and for which side of an item a connector sits
 * on.
 */
using System.Windows;

namespace CysaDex.ReportDesigner
{
    public enum ArrowSymbol
    {
        None = 0,    // 无箭头
        Arrow = 1,   // 箭头（普通）
        Diamond = 2, // 钻石箭头（双箭头）
    }

    // 连接器的方向定义
    public enum ConnectorOrientation
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 3,
        Bottom = 4
    }
}
