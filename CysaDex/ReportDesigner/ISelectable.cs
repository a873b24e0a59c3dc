/*
 * A single flag marking whether a design element is currently selected.
 */
using System.Windows;

namespace CysaDex.ReportDesigner
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
