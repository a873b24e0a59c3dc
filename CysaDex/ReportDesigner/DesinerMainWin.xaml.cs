/*
 * Hosts a report designer surface and keeps two guide lines, two rulers and a view model in step
 * with it. Both constructors wire the same three designer events, give the designer a report
 * service and set a new DesignViewModel as DataContext. Selection changes, item moves and mouse
 * movement over the canvas all place HorizontalLine and VerticalLine in Layout coordinates shifted
 * by the fixed offsets. Item moves also write the item's canvas position, in millimetres, into the
 * view model's design context. Scrolling shifts the rulers so their zero follows the designer's
 * origin.
 */
using CysaDex.Report;
using CysaDex.ReportDesigner.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CysaDex.ReportDesigner
{
    /// <summary>
    /// DesinerMainWin.xaml 的交互逻辑
    /// </summary>
    public partial class DesinerMainWin : Window
    {
        /// <summary>
        /// Subtracted from every Layout-relative point before it positions the guide lines or
        /// rulers, so all of them share one origin.
        /// </summary>
        private const double XOffset = 35d;
        private const double YOffset = 35d;

        DesignViewModel  m_model = null;
        /// <summary>
        /// Latest selection list from the designer, replaced on each change; may be null.
        /// </summary>
        List<ISelectable> m_currSelectedItems = null;

        public DesinerMainWin()
        {
            InitializeComponent();

            IReportService repService = new CysaDex.Report.ReportService();
            MyDesigner.DesignItemPositionChanged += OnDesignItemPositionChanged;
            MyDesigner.DesignItemDragOver += OnDesignItemDragOver;
            MyDesigner.DesignItemsSelectedChanged += OnDesignItemsSelectedChanged;
            MyDesigner.ReportService = repService;
            this.DataContext = m_model = new DesignViewModel(null, repService,MyDesigner.EditReportDelegate);
        }

        private void OnDesignItemsSelectedChanged(List<ISelectable> obj)
        {
            m_currSelectedItems = obj;
            // A null or empty selection hides both guide lines.
            if (obj==null ||obj.Count==0)
            {
                HorizontalLine.Visibility = Visibility.Collapsed;
                VerticalLine.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Only the last Control in the selection counts; if there is none, nothing is
                // updated.
                Control selected = obj.LastOrDefault(x => x is Control) as Control;
                if (selected != null)
                {
                    double left = Canvas.GetLeft(selected);
                    double top = Canvas.GetTop(selected);
                    DesignerItem item = selected as DesignerItem;
                    // A DesignerItem wrapping a Control exposes the inner control as the selected
                    // item, so property editing targets the content rather than the wrapper.
                    if (item != null && item.Content is Control)
                    {
                        m_model.DesignContext.SelectedItem = item.Content as Control;
                    } 
                    else
                    {
                        m_model.DesignContext.SelectedItem = selected;
                    }
                    
                    // item is null when the selection is not a DesignerItem, and the handler then
                    // returns at once; false moves the lines without making them visible.
                    OnDesignItemPositionChanged(item, false);
                }
            }
           
        }

        public DesinerMainWin(List<ReportParameter> paramList,string defaultReport ,IReportService service)
        {
            InitializeComponent();

            MyDesigner.DesignItemPositionChanged += OnDesignItemPositionChanged;
            MyDesigner.DesignItemDragOver += OnDesignItemDragOver;
            MyDesigner.DesignItemsSelectedChanged += OnDesignItemsSelectedChanged;
            MyDesigner.ReportService = service;
            this.DataContext = m_model = new DesignViewModel(paramList, service,MyDesigner.EditReportDelegate);
            // Runs on each Loaded event; a null or empty report name loads nothing.
            this.Loaded += (s, e) =>
            {
                if (!string.IsNullOrEmpty(defaultReport))
                {
                    MyDesigner.LoadReport(defaultReport);
                }
            };
        }
        private void ScrollViewerChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Scrolling moves the designer's origin within Layout. With the origin at x = 35
                // the shift is 0; scrolled 100 to the right, the origin is at -65 and the shift
                // becomes 100.
                Point p = MyDesigner.TranslatePoint(new Point(0, 0), this.Layout);
                double x, y;
                double.TryParse(p.X.ToString(), out x);
                double.TryParse(p.Y.ToString(), out y);
                 
                double q = -(x-XOffset);                
                // Convert.ToInt16 rounds to the nearest integer and throws beyond ±32767; the
                // empty catch then leaves the rulers as they were.
                RuleX.CountShift =Convert.ToInt16(q);          
                
                q = -(y-YOffset) ;
                RuleY.CountShift = Convert.ToInt16(q);
            }
            catch { }
        }
        private void OnDesignItemPositionChanged(DesignerItem obj, bool isDragging)
        {
            if (obj == null) return;
            // An item at Layout (135, 85) puts the lines at x = 100 and y = 50, each ending one
            // unit short of the item's corner.
            var p = obj.TranslatePoint(new Point(0, 0), this.Layout);
            var x = p.X- XOffset;
            var y = p.Y- YOffset;
            HorizontalLine.Y1 = y;
            HorizontalLine.Y2 = y;
            HorizontalLine.X2 = x - 1;
            VerticalLine.X1 = x;
            VerticalLine.X2 = x;
            VerticalLine.Y2 = y - 1;
           
            double left = Canvas.GetLeft(obj);    //控件位于容器Canvas的左边的距离，水平
            double top = Canvas.GetTop(obj);   //控件位于容器Canvas的上边的距离，垂直
            // The item's canvas offsets are converted to millimetres for the design context.
            m_model.DesignContext.DesignedItemLeft = DPIHelper.DpiToMillimeter(left);
            m_model.DesignContext.DesignedItemTop = DPIHelper.DpiToMillimeter(top);
            // Only a drag shows the lines; other calls keep their current visibility.
            if (isDragging)
            {
                HorizontalLine.Visibility = Visibility.Visible;
                VerticalLine.Visibility = Visibility.Visible;
            }
        }

        private void OnDesignItemDragOver(DesignerItem obj)
        {
            // Hides the guide lines once a drag ends.
            HorizontalLine.Visibility = Visibility.Collapsed;
            VerticalLine.Visibility = Visibility.Collapsed;
        }

        private void CanvasAreaMouseLeave(object sender, MouseEventArgs e)
        {
            HorizontalLine.Visibility = Visibility.Collapsed;
            VerticalLine.Visibility = Visibility.Collapsed;
        }

        private void CanvasAreaMouseEnter(object sender, MouseEventArgs e)
        {
            HorizontalLine.Visibility =  Visibility.Visible ;
            VerticalLine.Visibility = Visibility.Visible ;
        }

        private void CanvasAreaMouseMove(object sender, MouseEventArgs e)
        {
            // Same geometry as the item handler, but it follows the pointer while it is inside the
            // canvas area.
            var x = e.GetPosition(this.Layout).X - XOffset;
            var y = e.GetPosition(this.Layout).Y - YOffset;
            HorizontalLine.Y1 = y;
            HorizontalLine.Y2 = y;
            HorizontalLine.X2 = x - 1;
            VerticalLine.X1 = x;
            VerticalLine.X2 = x;
            VerticalLine.Y2 = y - 1;
        }
    }
}
