/*
 * Thumb whose DataContext is a DesignerItem; dragging it moves every selected DesignerItem on the
 * parent DesignerCanvas together. Each DragDelta limits the movement so the leftmost and topmost
 * selected items cannot pass the canvas origin, shifts all of them by the same amount, and
 * notifies the canvas for each one. DragCompleted tells the canvas the drag has ended. On
 * left-button release, if the item's content supports selecting sub-parts, the click is passed on
 * to it, and the item leaves the canvas selection once none of its parts remain selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CysaDex.ReportDesigner.DesignProvider;

namespace CysaDex.ReportDesigner.Controls
{
    public class DragThumb : Thumb
    {
        #region Public Methods

        public DragThumb()
        {
            DragDelta += new DragDeltaEventHandler(DragThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(DragThumb_DragCompleted);
        }

        #endregion Public Methods

        #region Private Methods

        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DesignerItem designerItem = DataContext as DesignerItem;
            // Only DesignerItems that are direct visual children of a DesignerCanvas are dragged;
            // otherwise designer is null and the drag is ignored.
            DesignerCanvas designer = designerItem == null ? null : VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;

            if (designerItem != null && designer != null && designerItem.IsSelected)
            {
                double minLeft = double.MaxValue;
                double minTop = double.MaxValue;

                var selectedItems = designer.SelectionService.CurrentSelection.OfType<DesignerItem>();
                foreach (DesignerItem item in selectedItems)
                {
                    double left = Canvas.GetLeft(item);
                    double top = Canvas.GetTop(item);

                    // A NaN position means the coordinate was never set; it counts as 0 and resets
                    // the running minimum to 0, even if an earlier item had a larger value.
                    minLeft = double.IsNaN(left) ? 0 : Math.Min(left, minLeft);
                    minTop = double.IsNaN(top) ? 0 : Math.Min(top, minTop);
                }

                // Clamp example: items at left 30 and 50 dragged by -45 give Max(-30, -45) = -30,
                // so the leftmost item stops at 0 and the gap between the items is kept.
                double deltaHorizontal = Math.Max(-minLeft, e.HorizontalChange);
                double deltaVertical = Math.Max(-minTop, e.VerticalChange);

                foreach (var dragItem in selectedItems)
                {
                    double left = Canvas.GetLeft(dragItem);
                    double top = Canvas.GetTop(dragItem);

                    if (double.IsNaN(left)) left = 0;
                    if (double.IsNaN(top)) top = 0;

                    Canvas.SetLeft(dragItem, left + deltaHorizontal);
                    Canvas.SetTop(dragItem, top + deltaVertical);
                    designer.RaiseDesignItemPosChanged(dragItem, true);
                }

                // 增加此行语句，拖动位置后，各个线段的设计器图形才会正确刷新重绘，重绘完毕后不再被修改最终样式
                designer.InvalidateMeasure();
                // Marking the routed event handled stops it from reaching outer handlers.
                e.Handled = true;
            }
        }

        private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            DesignerItem designerItem = DataContext as DesignerItem;
            DesignerCanvas designer = designerItem == null ? null : VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;

            if (designer != null)
            {
                // Raised whenever the item sits directly on a canvas, even if DragDelta ignored
                // the drag because the item was not selected.
                designer.RaiseDesignItemDragOver(designerItem);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            DesignerItem designerItem = DataContext as DesignerItem;
            if (designerItem != null)
            {
                DesignerCanvas designer = VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;

                IChildSelectable csp = designerItem.Content as IChildSelectable;
                if (csp != null && designer != null)
                {
                    // The content receives the pointer position in canvas coordinates; if it ends
                    // up with no selected sub-items, the whole item is removed from the canvas
                    // selection.
                    csp.OnInvertSelecting(designer, e.GetPosition(designer));
                    if (csp.SelectedItems.Count() == 0)
                    {
                        designer.SelectionService.RemoveFromSelection(designerItem as ISelectable);
                    }
                }
            }
        }

        #endregion Private Methods
    }
}
