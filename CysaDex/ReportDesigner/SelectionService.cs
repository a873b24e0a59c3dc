using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CysaDex.ReportDesigner.DesignProvider;

namespace CysaDex.ReportDesigner
{
    /// <summary>
    /// 画布的选择管理
    /// </summary>
    public class SelectionService
    {
        private readonly DesignerCanvas m_designerCanvas;

        private readonly List<ISelectable> m_currentSelection = new List<ISelectable>();

        public SelectionService(DesignerCanvas canvas)
        {
            m_designerCanvas = canvas;
        }

        /// <summary>
        /// 当前选中的元素
        /// </summary>
        public List<ISelectable> CurrentSelection
        {
            get { return m_currentSelection; }
        }

        /// <summary>
        /// 只选中该元素
        /// </summary>
        public void SelectItem(ISelectable item)
        {
            ClearSelectionCore();
            AddCore(item);
            m_designerCanvas.RaiseDesignItemsSelectedChanged();
        }

        public void AddToSelection(ISelectable item)
        {
            AddCore(item);
            m_designerCanvas.RaiseDesignItemsSelectedChanged();
        }

        public void RemoveFromSelection(ISelectable item)
        {
            RemoveCore(item);
            m_designerCanvas.RaiseDesignItemsSelectedChanged();
        }

        public void ClearSelection()
        {
            ClearSelectionCore();
            m_designerCanvas.RaiseDesignItemsSelectedChanged();
        }

        /// <summary>
        /// 框选：选中与矩形相交的元素，可选子项的元素同时框选其子项
        /// </summary>
        public void SelectInRect(Rect rect)
        {
            foreach (DesignerItem item in m_designerCanvas.Children.OfType<DesignerItem>())
            {
                Rect bounds = new Rect(Canvas.GetLeft(item), Canvas.GetTop(item), item.ActualWidth, item.ActualHeight);
                if (!rect.IntersectsWith(bounds))
                    continue;
                IChildSelectable childSelectable = item.Content as IChildSelectable;
                if (childSelectable != null)
                    childSelectable.OnRectSelecting(m_designerCanvas, rect);
                AddCore(item);
            }
            m_designerCanvas.RaiseDesignItemsSelectedChanged();
        }

        /// <summary>
        /// 与该元素同组的元素（未分组时只有它自己）
        /// </summary>
        public List<IGroupable> GetGroupMembers(ISelectable item)
        {
            IGroupable groupable = item as IGroupable;
            if (groupable == null)
                return new List<IGroupable>();
            List<IGroupable> all = m_designerCanvas.Children.OfType<IGroupable>().ToList();
            IGroupable root = groupable;
            while (root.ParentID != Guid.Empty)
            {
                IGroupable parent = all.FirstOrDefault(x => x.ID == root.ParentID);
                if (parent == null)
                    break;
                root = parent;
            }
            return all.Where(x => x.ID == root.ID || x.ParentID == root.ID).ToList();
        }

        private void AddCore(ISelectable item)
        {
            item.IsSelected = true;
            if (!m_currentSelection.Contains(item))
                m_currentSelection.Add(item);
        }

        private void RemoveCore(ISelectable item)
        {
            item.IsSelected = false;
            IChildSelectable childSelectable = (item as ContentControl)?.Content as IChildSelectable;
            if (childSelectable != null)
                childSelectable.ClearSelected();
            m_currentSelection.Remove(item);
        }

        private void ClearSelectionCore()
        {
            foreach (ISelectable item in m_currentSelection.ToList())
                RemoveCore(item);
        }
    }
}
