/*
 * Contract for a container that exposes its selected ISelectable children, clears them, and
 * changes the selection from a rectangle or a point on a visual.
 */
using System.Collections.Generic;

namespace CysaDex.ReportDesigner.DesignProvider
{
    public interface IChildSelectable
    {
        IEnumerable<ISelectable> SelectedItems { get; }

        void ClearSelected();

        void OnRectSelecting(System.Windows.Media.Visual panel, System.Windows.Rect selRect);

        void OnInvertSelecting(System.Windows.Media.Visual panel, System.Windows.Point pt);
    }
}
