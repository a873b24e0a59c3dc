/*
 * Lets the cells of a designed table take part in selection. Rubber-band rectangles and click
 * points given in another element's coordinates are tested against each cell's bounds after
 * mapping them into that element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CysaDex.ReportDesigner.DesignProvider;

namespace CysaDex.ReportDesigner.DesignEntity
{
    /// <summary>
    /// 设计中的表格：其单元格（CellDesignerItem）可框选和反选
    /// </summary>
    public class DesignedGrid : Grid, IChildSelectable
    {
        public IEnumerable<ISelectable> SelectedItems
        {
            // ToList takes a snapshot, so later changes to IsSelected do not alter a list that was
            // already returned.
            get { return Children.OfType<ISelectable>().Where(x => x.IsSelected).ToList(); }
        }

        public void ClearSelected()
        {
            foreach (ISelectable cell in Children.OfType<ISelectable>())
                cell.IsSelected = false;
        }

        /// <summary>
        /// 选中与矩形（panel坐标）相交的单元格
        /// </summary>
        public void OnRectSelecting(Visual panel, Rect selRect)
        {
            // Cells are only ever added to the selection here, so earlier selections remain unless
            // ClearSelected runs first.
            foreach (CellDesignerItem cell in Children.OfType<CellDesignerItem>())
            {
                if (GetBounds(cell, panel).IntersectsWith(selRect))
                    cell.IsSelected = true;
            }
        }

        /// <summary>
        /// 反选点（panel坐标）所在的单元格
        /// </summary>
        public void OnInvertSelecting(Visual panel, Point pt)
        {
            foreach (CellDesignerItem cell in Children.OfType<CellDesignerItem>())
            {
                if (GetBounds(cell, panel).Contains(pt))
                    cell.IsSelected = !cell.IsSelected;
            }
        }

        private static Rect GetBounds(FrameworkElement cell, Visual panel)
        {
            // Maps the cell's own size rectangle into panel coordinates. The panel must be an
            // ancestor of the grid, because TransformToAncestor throws otherwise.
            return cell.TransformToAncestor(panel).TransformBounds(new Rect(cell.RenderSize));
        }
    }
}
