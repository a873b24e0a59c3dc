using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CysaDex.ReportDesigner.Controls;

namespace CysaDex.ReportDesigner
{
    /// <summary>
    /// Represents a designer item wrapper, which provide 
    /// move resize functionality to its content.
    /// </summary>
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(DragThumb))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class CellDesignerItem : ContentControl, ISelectable
    {
        /// <summary>
        /// The ID is fixed at construction and has no setter. The parameterless constructor gives a
        /// new Guid.
        /// </summary>
        private Guid id;

        public Guid ID
        {
            get { return id; }
        }

        #region ParentID
        /// <summary>
        /// 指示父元素的id  元素移动时会判断最终落点是否还是该父元素 否则引起父元素的更换
        /// </summary>
        public Guid ParentID
        {
            get { return (Guid)this.GetValue(ParentIDProperty); }
            set { this.SetValue(ParentIDProperty, value); }
        }

        public static readonly DependencyProperty ParentIDProperty =
            DependencyProperty.Register("ParentID", typeof(Guid), typeof(CellDesignerItem));
        #endregion

        #region IsSelected
        /// <summary>
        /// 该元素是否被选中
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty =
          DependencyProperty.Register("IsSelected", typeof(bool), typeof(CellDesignerItem), new FrameworkPropertyMetadata(false));
        #endregion

        #region DragThumbTemplate
        /// <summary>
        /// 附加控件模板
        /// </summary>
        public static readonly DependencyProperty DragThumbTemplateProperty =
            DependencyProperty.RegisterAttached("DragThumbTemplate", typeof(ControlTemplate), typeof(CellDesignerItem));

        /// <summary>
        /// The attached template is read from the content's first visual child once the item loads,
        /// and replaces the drag thumb's template.
        /// </summary>
        public static ControlTemplate GetDragThumbTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(DragThumbTemplateProperty);
        }

        public static void SetDragThumbTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(DragThumbTemplateProperty, value);
        }
        #endregion

        static CellDesignerItem()
        {
            // Without this override, the item would take the plain ContentControl style and have
            // none of the named template parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CellDesignerItem),
                        new FrameworkPropertyMetadata(typeof(CellDesignerItem)));
        }

        public CellDesignerItem(Guid id)
        {
            this.id = id;
            this.Loaded += new RoutedEventHandler(DesignerItem_Loaded);
        }

        public CellDesignerItem() :
            this(Guid.NewGuid())
        {

        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Selection is handled only when the direct visual parent is a DesignerCanvas.
            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (designer != null)
            {
                // Ctrl or Shift toggles this item in the selection. A plain click on an unselected
                // item makes it the only selection. A plain click on a selected item leaves the
                // selection as it is.
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None)
                {
                    if (this.IsSelected)
                    {
                        designer.SelectionService.RemoveFromSelection(this);
                    }
                    else
                    {
                        designer.SelectionService.AddToSelection(this);
                    }
                }
                else if (!this.IsSelected)
                {
                    designer.SelectionService.SelectItem(this);
                }
                this.Focus();
            }
            // The event stays unhandled so the drag thumb and other elements still get the mouse
            // press.
            e.Handled = false;
        }

        void DesignerItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Template parts exist only after the template is applied, which is why the lookup
            // waits for Loaded.
            if (base.Template != null)
            {
                ContentPresenter contentPresenter =
                    this.Template.FindName("PART_ContentPresenter", this) as ContentPresenter;
                if (contentPresenter != null)
                {
                    // Only the presenter's first visual child is checked for an attached drag
                    // thumb template.
                    UIElement contentVisual = VisualTreeHelper.GetChild(contentPresenter, 0) as UIElement;
                    if (contentVisual != null)
                    {
                        DragThumb thumb = this.Template.FindName("PART_DragThumb", this) as DragThumb;
                        if (thumb != null)
                        {
                            ControlTemplate template = CellDesignerItem.GetDragThumbTemplate(contentVisual);
                            if (template != null)
                                thumb.Template = template;
                        }
                    }
                }
            }
        }
    }
}
