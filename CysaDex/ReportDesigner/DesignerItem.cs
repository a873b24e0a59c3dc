/*
 * Wraps a provider-built element on the design canvas and keeps its selection state, its grouping
 * ids and the provider record used to find its DesignMeta again. Pressing the mouse updates the
 * canvas selection before the content and template parts such as the drag thumb see the event. A
 * double click runs the provider's default edit action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CysaDex.ReportDesigner.Controls;
using CysaDex.ReportDesigner.DesignProvider;

namespace CysaDex.ReportDesigner
{
    /// <summary>
    /// 画布上的设计元素：包装一个由DesignMeta创建的UI元素，提供选择、移动和缩放
    /// </summary>
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(DragThumb))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class DesignerItem : ContentControl, ISelectable, IGroupable
    {
        /// <summary>
        /// Fixed at construction; the parameterless constructor supplies a fresh Guid.
        /// </summary>
        private Guid id;

        public Guid ID
        {
            get { return id; }
        }

        /// <summary>
        /// 父元素的id，未分组时为Guid.Empty
        /// </summary>
        public Guid ParentID
        {
            get { return (Guid)GetValue(ParentIDProperty); }
            set { SetValue(ParentIDProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so an ungrouped item has Guid.Empty.
        /// </summary>
        public static readonly DependencyProperty ParentIDProperty =
            DependencyProperty.Register("ParentID", typeof(Guid), typeof(DesignerItem));

        /// <summary>
        /// 是否为组
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// 该元素是否被选中
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// A dependency property so the template can react to selection; it starts as false.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// 创建该元素的DesignMeta信息
        /// </summary>
        public DesignItemMeta Meta { get; set; }

        /// <summary>
        /// 创建该元素的DesignMeta，找不到时为null
        /// </summary>
        public IDesignMeta DesignMeta
        {
            get
            {
                // Looked up by ProviderUID in the provider registry on every read, so a UID with
                // no registered provider gives null.
                IDesignMeta meta = null;
                if (Meta != null && Meta.ProviderUID != null)
                    DesignMetaManager.Instance.SupportDesignMeta.TryGetValue(Meta.ProviderUID, out meta);
                return meta;
            }
        }

        static DesignerItem()
        {
            // Makes the item pick up the default style keyed by its own type, which is where the
            // template parts come from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem), new FrameworkPropertyMetadata(typeof(DesignerItem)));
        }

        public DesignerItem(Guid id)
        {
            this.id = id;
        }

        public DesignerItem() : this(Guid.NewGuid())
        {
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Handling the preview event lets the selection change before the item's content or
            // template parts handle the press.
            base.OnPreviewMouseDown(e);
            // Only items placed directly on a DesignerCanvas take part in selection.
            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (designer != null)
            {
                // Ctrl或Shift切换选中，单击未选中的元素则只选中它
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None)
                {
                    if (IsSelected)
                        designer.SelectionService.RemoveFromSelection(this);
                    else
                        designer.SelectionService.AddToSelection(this);
                }
                else if (!IsSelected)
                {
                    // A click without modifiers on an item that is already selected keeps the
                    // current selection, so several selected items stay selected together.
                    designer.SelectionService.SelectItem(this);
                }
                Focus();
            }
            // Left unhandled so the press still reaches the content and the drag and resize parts.
            e.Handled = false;
        }

        /// <summary>
        /// 双击执行DesignMeta的默认编辑动作
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            IDesignMeta meta = DesignMeta;
            if (meta != null && meta.DefaultDesignAction != null)
            {
                meta.DefaultDesignAction(this);
                // Marked as handled only when an action ran; otherwise the double click continues
                // to bubble.
                e.Handled = true;
            }
        }
    }
}
