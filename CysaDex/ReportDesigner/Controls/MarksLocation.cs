/*
 * Names two placements for marks: Up is zero and Down is one.
 */
using System.Windows.Controls;
using System.Windows;

namespace CysaDex.ReportDesigner.Controls
{
    public enum MarksLocation
    {
        Up = 0,
        Down,
    }
}
