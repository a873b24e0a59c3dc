/*
 * Thumb that resizes the selected DesignerItems on the parent DesignerCanvas; its own
 * VerticalAlignment and HorizontalAlignment say which edge is being dragged. Each DragDelta first
 * works out, across the whole selection, the smallest left and top offsets and the least room any
 * item has above its MinWidth and MinHeight. It then clamps the pointer change with these limits,
 * so no item shrinks below its minimum or moves past the canvas origin. The clamped change becomes
 * a scale factor based on the item's current size. The Drag helpers apply that factor to every
 * member of the item's group, moving each one so the opposite edge stays fixed. Items with a
 * non-empty ParentID are not resized directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;

namespace CysaDex.ReportDesigner.Controls
{
    public class ResizeThumb : Thumb
    {
        #region Public Methods

        public ResizeThumb()
        {
            DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
        }

        #endregion Public Methods

        #region Private Methods

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var designerItem = DataContext as DesignerItem;
            if (designerItem == null) 
                return;

            DesignerCanvas designer = VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;
            if (designerItem != null && designer != null && designerItem.IsSelected)
            {
                double minLeft, minTop, minDeltaHorizontal, minDeltaVertical;
                var selectedItems = designer.SelectionService.CurrentSelection.OfType<DesignerItem>();

                CalculateDragLimits(selectedItems, out minLeft, out minTop, out minDeltaHorizontal, out minDeltaVertical);               
                foreach (DesignerItem item in selectedItems)
                {
                    if (item != null && item.ParentID == Guid.Empty) // Let its parent do the resizing...
                    {
                        // only resize DesignerItems
                        switch (VerticalAlignment)
                        {
                            case System.Windows.VerticalAlignment.Bottom:
                                // Dragging the bottom edge down gives a positive VerticalChange,
                                // and its negation is the height lost, capped by the shrink room.
                                // Example: height 100 and change +20 give a loss of -20, so scale
                                // = (100 + 20) / 100 = 1.2.
                                double curHeightChangedBottom = Math.Min(-e.VerticalChange, minDeltaVertical);
                                double scaleBottom = (item.ActualHeight - curHeightChangedBottom) / item.ActualHeight;

                                DragBottom(scaleBottom, item, designer.SelectionService);
                                break;
                            case System.Windows.VerticalAlignment.Top:
                                double topHeight = Canvas.GetTop(item);
                                // At the top edge, a positive change moves the edge down and
                                // shrinks the item, and upward growth is limited to -minTop.
                                // Example: top 10, height 100, change -30 is clamped to -10, so
                                // scale = 110 / 100 = 1.1 and the top lands at 0.
                                double curHeightChanged = Math.Min(Math.Max(-minTop, e.VerticalChange), minDeltaVertical);

                                double scale = (item.ActualHeight - curHeightChanged) / item.ActualHeight;

                                DragTop(scale, item, designer.SelectionService);
                                break;
                        }

                        switch (HorizontalAlignment)
                        {
                            case System.Windows.HorizontalAlignment.Left:
                                double left = Canvas.GetLeft(item);

                                // Same rule as the top edge, applied to the left edge: growth
                                // stops at the canvas left, and shrinking stops at the smallest
                                // MinWidth room.
                                double curWidthChanged = Math.Min(Math.Max(-minLeft, e.HorizontalChange), minDeltaHorizontal);

                                double scale = (item.ActualWidth - curWidthChanged) / item.ActualWidth;


                                DragLeft(scale, item, designer.SelectionService);
                                break;
                            case System.Windows.HorizontalAlignment.Right:
                                // Dragging right gives a positive HorizontalChange, which means
                                // growth; for example, width 50 and change +10 give scale 60 / 50
                                // = 1.2.
                                double curWidthChanged2 = Math.Min(-e.HorizontalChange, minDeltaHorizontal);

                                double scale2 = (item.ActualWidth - curWidthChanged2) / item.ActualWidth;
                                DragRight(scale2, item, designer.SelectionService);
                                break;
                        }
                    }
                }

                e.Handled = true;
            }
        }

        private void DragLeft(double scale, DesignerItem item, SelectionService selectionService)
        {
            var groupLeader = selectionService.GetGroupMembers(item).Cast<DesignerItem>();

            // The dragged item's right edge stays fixed. Each member's left moves away from that
            // edge by its distance times (scale - 1), and its width is scaled. Example: right 200,
            // member left 100, width 100, scale 1.2 gives deltaWidth 20, left 80 and width 120, so
            // the right edge is still 200.
            double right = Canvas.GetLeft(item) + item.Width;
            foreach (DesignerItem groupItem in groupLeader)
            {
                double left = Canvas.GetLeft(groupItem);
                double deltaWidth = (right - left) * (scale - 1);
                Canvas.SetLeft(groupItem, left - deltaWidth);
                groupItem.Width = groupItem.ActualWidth * scale;
            }
        }

        private void DragTop(double scale, DesignerItem item, SelectionService selectionService)
        {
            var groupLeader = selectionService.GetGroupMembers(item).Cast<DesignerItem>();

            // Same as DragLeft, applied vertically: the dragged item's bottom edge stays fixed
            // while each member's top and height are scaled.
            double bottom = Canvas.GetTop(item) + item.Height;
            foreach (DesignerItem groupItem in groupLeader)
            {
                double top = Canvas.GetTop(groupItem);
                double deltaHeight = (bottom - top) * (scale - 1);
                Canvas.SetTop(groupItem, top - deltaHeight);
                groupItem.Height = groupItem.ActualHeight * scale;
            }
        }

        private void DragRight(double scale, DesignerItem item, SelectionService selectionService)
        {
            var groupLeader = selectionService.GetGroupMembers(item).Cast<DesignerItem>();

            // The dragged item's left edge stays fixed, and every member's left is moved away from
            // it in proportion. The variable right holds each member's left coordinate, and for
            // the dragged item itself the distance is 0, so only its width changes.
            double left = Canvas.GetLeft(item);
            foreach (DesignerItem groupItem in groupLeader)
            {
                double right = Canvas.GetLeft(groupItem);
                double deltaWidth = (right - left) * (scale - 1);
                Canvas.SetLeft(groupItem, right + deltaWidth);
                groupItem.Width = groupItem.ActualWidth * scale;
            }
        }

        private void DragBottom(double scale, DesignerItem item, SelectionService selectionService)
        {
            var groupLeader = selectionService.GetGroupMembers(item).Cast<DesignerItem>();
            // Same as DragRight, applied vertically: the dragged item's top is the fixed point.
            double top = Canvas.GetTop(item);

            foreach (DesignerItem groupItem in groupLeader)
            {
                double bottom = Canvas.GetTop(groupItem);
                double deltaHeight = (bottom - top) * (scale - 1);
                Canvas.SetTop(groupItem, bottom + deltaHeight);
                groupItem.Height = groupItem.ActualHeight * scale;
            }
        }


        private void CalculateDragLimits(
            IEnumerable<DesignerItem> selectedItems,
            out double minLeft,
            out double minTop,
            out double minDeltaHorizontal,
            out double minDeltaVertical)
        {
            // Starting at MaxValue means an empty selection leaves all four limits at MaxValue.
            minLeft = double.MaxValue;
            minTop = double.MaxValue;
            minDeltaHorizontal = double.MaxValue;
            minDeltaVertical = double.MaxValue;

            // drag limits are set by these parameters: canvas top, canvas left, minHeight, minWidth
            // calculate min value for each parameter for each item
            foreach (DesignerItem item in selectedItems)
            {
                double left = Canvas.GetLeft(item);
                double top = Canvas.GetTop(item);

                minLeft = double.IsNaN(left) ? 0 : Math.Min(left, minLeft);
                minTop = double.IsNaN(top) ? 0 : Math.Min(top, minTop);

                // Room to shrink: ActualHeight 80 with MinHeight 30 gives 50. The smallest room
                // over the whole selection caps the shrink for every item in the same drag.
                minDeltaVertical = Math.Min(minDeltaVertical, item.ActualHeight - item.MinHeight);
                minDeltaHorizontal = Math.Min(minDeltaHorizontal, item.ActualWidth - item.MinWidth);
            }
        }
        #endregion Private Methods
    }
}
