/*
 * A WPF canvas sized to the ticket page, on which design elements are placed, selected and saved.
 * Mouse handlers run rubber-band selection on empty space. A right click builds either an element
 * menu or a canvas menu on the spot. Elements are DesignerItems created through design providers.
 * Saving writes each element's position, size and serialized content to XML via ReportHelp and the
 * report service, and loading rebuilds the elements from that XML. Page width and height are kept
 * in millimetres and converted to device-independent pixels whenever they are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using CysaDex.EntityModel.Utility;
using CysaDex.Report;
using CysaDex.ReportDesigner.DesignProvider;
using CysaDex.ReportDesigner.ViewModel;
using UIStudio;

namespace CysaDex.ReportDesigner
{
    /// <summary>
    /// 磅单设计画布（大小即磅单页面）：承载DesignerItem，负责选择、框选、右键菜单，以及磅单的保存、打开、删除和预览
    /// </summary>
    public class DesignerCanvas : Canvas
    {
        /// <summary>
        /// 元素位置变化（第二个参数表示是否正在拖动）
        /// </summary>
        public event Action<DesignerItem, bool> DesignItemPositionChanged;

        /// <summary>
        /// 元素拖动结束
        /// </summary>
        public event Action<DesignerItem> DesignItemDragOver;

        /// <summary>
        /// 选中的元素变化
        /// </summary>
        public event Action<List<ISelectable>> DesignItemsSelectedChanged;

        /// <summary>
        /// 右键菜单中各DesignMeta的名称
        /// </summary>
        private static readonly Dictionary<string, string> m_s_metaNames = new Dictionary<string, string>
        {
            { "LabelProvider", "文本" }, { "ImageProvider", "图片" }, { "BarcodeProvider", "条码/二维码" }, { "GridProvider", "表格" }
        };

        /// <summary>
        /// Created on first use by the SelectionService property, which all selection changes go
        /// through.
        /// </summary>
        private SelectionService m_selectionService = null;

        /// <summary>
        /// Set only while a left-button press that began on empty canvas is held; null otherwise.
        /// </summary>
        private Point? m_rubberbandStart = null;

        /// <summary>
        /// The dashed rectangle shown during rubber-band selection; it exists only after the mouse
        /// has moved during such a press.
        /// </summary>
        private Rectangle m_rubberband = null;

        public DesignerCanvas()
        {
            Background = Brushes.White;
            Focusable = true;
            // The default page is 240 by 100 mm, the same default that CreatePage uses when a
            // report lacks these attributes.
            SetPageSize(240, 100);
        }

        public SelectionService SelectionService
        {
            get
            {
                if (m_selectionService == null)
                    m_selectionService = new SelectionService(this);
                return m_selectionService;
            }
        }

        public IReportService ReportService { get; set; }

        /// <summary>
        /// 当前打开或保存的磅单
        /// </summary>
        public ReportMeta CurrentReport { get; private set; }

        /// <summary>
        /// 在画布上打开磅单的委托
        /// </summary>
        public Action<ReportMeta> EditReportDelegate
        {
            // Hands out LoadReport(ReportMeta) so a report can be opened on this canvas from
            // outside.
            get { return LoadReport; }
        }

        internal void RaiseDesignItemPosChanged(DesignerItem item, bool isDragging)
        {
            if (DesignItemPositionChanged != null)
                DesignItemPositionChanged(item, isDragging);
        }

        internal void RaiseDesignItemDragOver(DesignerItem item)
        {
            if (DesignItemDragOver != null)
                DesignItemDragOver(item);
        }

        internal void RaiseDesignItemsSelectedChanged()
        {
            if (DesignItemsSelectedChanged != null)
                DesignItemsSelectedChanged(SelectionService.CurrentSelection.ToList());
        }

        /// <summary>
        /// 按名称或路径打开磅单
        /// </summary>
        public void LoadReport(string reportName)
        {
            if (ReportService == null)
                return;
            // Reports are loaded lazily, the first time they are needed.
            if (ReportService.Reports == null)
                ReportService.LoadReports();
            // The argument may match either the report's name or its Uri. The first match wins,
            // and an unknown name does nothing.
            ReportMeta report = ReportService.Reports == null ? null : ReportService.Reports.FirstOrDefault(x => x.Name == reportName || x.Uri == reportName);
            if (report != null)
                LoadReport(report);
        }

        /// <summary>
        /// 打开磅单：画布换成磅单的页面和元素
        /// </summary>
        public void LoadReport(ReportMeta report)
        {
            XElement content = report == null ? null : report.Content as XElement;
            // Only reports whose Content is an XElement can be opened; anything else leaves the
            // canvas untouched.
            if (content == null)
                return;
            // The selection is cleared before the children are removed, so it holds no items that
            // have left the canvas.
            SelectionService.ClearSelection();
            Children.Clear();
            foreach (var item in ReportHelp.ReadItems(content))
                AddDesignerItem(item.Item1, item.Item2, item.Item3, null);
            // The report's Width and Height are in millimetres and are converted by SetPageSize.
            SetPageSize(report.Width, report.Height);
            CurrentReport = report;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Source equals the canvas only when the press is on empty space and not on an item.
            if (e.Source == this)
            {
                // 在空白处按下：清除选择，开始框选
                SelectionService.ClearSelection();
                m_rubberbandStart = e.GetPosition(this);
                Focus();
                // Capturing the mouse keeps move and release events coming here even when the
                // pointer leaves the canvas.
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_rubberbandStart.HasValue && e.LeftButton == MouseButtonState.Pressed)
            {
                // The rectangle is made on the first move, so a plain click never adds one.
                if (m_rubberband == null)
                {
                    // The rectangle is not hit-testable, so it cannot become the source of later
                    // mouse events or the target of a right click.
                    m_rubberband = new Rectangle { Stroke = Brushes.SteelBlue, StrokeDashArray = new DoubleCollection { 2 }, IsHitTestVisible = false };
                    Children.Add(m_rubberband);
                }
                // A Rect built from two points normalises the corners, so dragging up or left
                // still gives a positive size. For example, start (100,80) and current (40,50)
                // give left 40, top 50, width 60 and height 30.
                Rect rect = new Rect(m_rubberbandStart.Value, e.GetPosition(this));
                SetLeft(m_rubberband, rect.Left);
                SetTop(m_rubberband, rect.Top);
                m_rubberband.Width = rect.Width;
                m_rubberband.Height = rect.Height;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!m_rubberbandStart.HasValue)
                return;
            ReleaseMouseCapture();
            // A click with no movement has no rectangle and selects nothing, leaving the selection
            // as it was cleared on the press.
            if (m_rubberband != null)
            {
                Rect rect = new Rect(GetLeft(m_rubberband), GetTop(m_rubberband), m_rubberband.Width, m_rubberband.Height);
                // The rectangle is taken off the canvas before SelectInRect runs, so it is no
                // longer among the children at that point.
                Children.Remove(m_rubberband);
                m_rubberband = null;
                SelectionService.SelectInRect(rect);
            }
            m_rubberbandStart = null;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            Point point = e.GetPosition(this);
            ContextMenu menu = new ContextMenu { PlacementTarget = this };
            // OriginalSource is the innermost element hit, so the tree is walked upward to find
            // the item that owns it.
            DesignerItem item = FindDesignerItem(e.OriginalSource as DependencyObject);
            if (item != null)
                BuildItemMenu(menu, item);
            else
                BuildCanvasMenu(menu, point);
            menu.IsOpen = true;
            e.Handled = true;
        }

        private DesignerItem FindDesignerItem(DependencyObject source)
        {
            while (source != null && source != this)
            {
                if (source is DesignerItem)
                    return (DesignerItem)source;
                // Non-visual elements such as text runs have no visual parent, so their logical
                // parent is used instead.
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }
            // Reaching the canvas or the top of the tree means the click was not inside an item.
            return null;
        }

        /// <summary>
        /// 元素的菜单：DesignMeta提供的菜单项和删除
        /// </summary>
        private void BuildItemMenu(ContextMenu menu, DesignerItem item)
        {
            // A right click on an unselected item selects that item alone, so Delete acts on what
            // was clicked. An item that is already selected keeps the whole selection.
            if (!item.IsSelected)
                SelectionService.SelectItem(item);
            IDesignMeta meta = item.DesignMeta;
            if (meta != null && meta.ContextMenuProvider != null)
                meta.ContextMenuProvider(menu, item.Content as UIElement);
            menu.Items.Add(CreateMenuItem("删除", () =>
            {
                // The selection is copied first because clearing it empties CurrentSelection.
                List<DesignerItem> toDelete = SelectionService.CurrentSelection.OfType<DesignerItem>().ToList();
                SelectionService.ClearSelection();
                toDelete.ForEach(x => Children.Remove(x));
            }));
        }

        /// <summary>
        /// 画布的菜单：添加各类元素、每个数据项一个文本框，以及磅单的保存、打开、删除和预览
        /// </summary>
        private void BuildCanvasMenu(ContextMenu menu, Point point)
        {
            DesignViewModel model = DataContext as DesignViewModel;
            // Without a DesignViewModel as DataContext there are no data items, so the data-item
            // submenu stays empty.
            List<ReportParameter> dataItems = model == null ? new List<ReportParameter>() : model.DataItems;
            foreach (IDesignMeta meta in DesignMetaManager.Instance.SupportDesignMeta.Values)
            {
                // A per-iteration copy that the menu click handlers capture.
                IDesignMeta current = meta;
                // The TextBox provider gets one entry per data item and passes that item as
                // createParam. Every other provider gets a single entry, named from m_s_metaNames
                // or, if it is not listed there, by its UID.
                if (meta.InstanceType == typeof(TextBox))
                {
                    MenuItem dataMenu = new MenuItem { Header = "添加数据项" };
                    foreach (ReportParameter param in dataItems)
                    {
                        ReportParameter currentParam = param;
                        dataMenu.Items.Add(CreateMenuItem(param.DisplayName, () => AddItem(current, point, dataItems, currentParam)));
                    }
                    menu.Items.Add(dataMenu);
                }
                else
                {
                    string name;
                    menu.Items.Add(CreateMenuItem("添加" + (m_s_metaNames.TryGetValue(meta.UID, out name) ? name : meta.UID), () => AddItem(current, point, dataItems, null)));
                }
            }
            // The report file commands appear only when a report service is set.
            if (ReportService == null)
                return;
            menu.Items.Add(new Separator());
            menu.Items.Add(CreateMenuItem("保存磅单", SaveReport));
            // Opening goes through the view model's EditReport when there is one, and otherwise
            // straight to LoadReport.
            menu.Items.Add(CreateReportsMenu("打开磅单", x => { if (model != null && model.EditReport != null) model.EditReport(x); else LoadReport(x); }));
            menu.Items.Add(CreateReportsMenu("删除磅单", x =>
            {
                ReportService.DeleteReport(x);
                // The current report is dropped when it is the one deleted, so a later save does
                // not offer its name.
                if (CurrentReport == x)
                    CurrentReport = null;
            }));
            menu.Items.Add(CreateReportsMenu("预览磅单", x =>
            {
                string message;
                // Only data items that have a value are passed, keyed by Key. The preview is shown
                // modally; if no window comes back, the service's message or a fallback text is
                // shown.
                Window preview = ReportService.PrintPreview(x.Uri, dataItems.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value), out message);
                if (preview == null)
                    Splash.Show(message ?? "预览失败");
                else
                    preview.ShowDialog();
            }));
        }

        private MenuItem CreateReportsMenu(string header, Action<ReportMeta> action)
        {
            if (ReportService.Reports == null)
                ReportService.LoadReports();
            MenuItem menu = new MenuItem { Header = header };
            foreach (ReportMeta report in ReportService.Reports ?? new List<ReportMeta>())
            {
                ReportMeta current = report;
                menu.Items.Add(CreateMenuItem(report.IsDefault ? report.Name + "（默认）" : report.Name, () => action(current)));
            }
            // With no reports, the submenu is still shown but is disabled.
            menu.IsEnabled = menu.Items.Count > 0;
            return menu;
        }

        private static MenuItem CreateMenuItem(string header, Action action)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Click += (s, e) => action();
            return item;
        }

        /// <summary>
        /// 由DesignMeta创建元素，放在point处
        /// </summary>
        private void AddItem(IDesignMeta meta, Point point, List<ReportParameter> dataItems, object createParam)
        {
            // The factory receives the screen position of the click, while the item itself is
            // placed at the canvas position.
            UIElement element = meta.InstanceFactoryFunc(PointToScreen(point), dataItems, createParam);
            if (element == null)
                return;
            // Measuring with unlimited space gives the element its natural DesiredSize.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Grid grid = element as Grid;
            // A grid is sized at 60 per column and 25 per row, so 3 columns and 4 rows give 180 by
            // 100. Other elements use their desired size, but at least 40 by 20.
            Size size = grid != null
                ? new Size(grid.ColumnDefinitions.Count * 60, grid.RowDefinitions.Count * 25)
                : new Size(Math.Max(element.DesiredSize.Width, 40), Math.Max(element.DesiredSize.Height, 20));
            SelectionService.SelectItem(AddDesignerItem(meta, element, new Rect(point, size), createParam));
        }

        private DesignerItem AddDesignerItem(IDesignMeta meta, UIElement element, Rect bounds, object createParam)
        {
            // Meta records the provider UID so that DesignMeta can find the provider again for
            // menus, double clicks and saving. createParam is null for items loaded from a report.
            DesignerItem item = new DesignerItem
            {
                Content = element,
                Meta = new DesignItemMeta { ProviderUID = meta.UID, MetaType = meta.InstanceType.FullName, CreateParam = createParam },
                Width = bounds.Width,
                Height = bounds.Height
            };
            SetLeft(item, bounds.Left);
            SetTop(item, bounds.Top);
            Children.Add(item);
            return item;
        }

        /// <summary>
        /// 保存为磅单：输入名称、宽高和边距（毫米）及是否默认
        /// </summary>
        private void SaveReport()
        {
            ReportMeta current = CurrentReport;
            // Defaults come from the current report. Otherwise a new name is offered, together
            // with the present canvas size converted back to millimetres and rounded to one
            // decimal.
            BaseInputView input = new BaseInputView("保存磅单", new List<BasicParamItem>
            {
                new BasicParamItem(null, "名称", current == null ? "磅单1" : current.Name, DataType.STR),
                new BasicParamItem(null, "宽度(mm)", Math.Round(DPIHelper.DpiToMillimeter(Width), 1).ToString(), DataType.FLOAT),
                new BasicParamItem(null, "高度(mm)", Math.Round(DPIHelper.DpiToMillimeter(Height), 1).ToString(), DataType.FLOAT),
                new BasicParamItem(null, "边距(mm)", (current == null ? 0 : current.PrintMargin).ToString(), DataType.FLOAT),
                new BasicParamItem(null, "默认磅单", (current != null && current.IsDefault).ToString(), DataType.BOOL)
            });
            input.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            input.ShowDialog();
            // Null input values mean the dialog was cancelled.
            if (input.InputValues == null)
                return;
            string name = input.InputValues["名称"];
            double width, height, margin;
            // Width and height must be positive and the margin must not be negative; the values
            // are parsed with the current culture.
            if (string.IsNullOrWhiteSpace(name) || !double.TryParse(input.InputValues["宽度(mm)"], out width) || width <= 0
                || !double.TryParse(input.InputValues["高度(mm)"], out height) || height <= 0
                || !double.TryParse(input.InputValues["边距(mm)"], out margin) || margin < 0)
            {
                Splash.Show("无效的名称、宽高或边距");
                return;
            }
            SelectionService.ClearSelection();
            // Items whose provider cannot be found are left out of the saved XML. Each kept item's
            // geometry comes from its canvas position and its own Width and Height.
            XElement content = new XElement("Report", Children.OfType<DesignerItem>().Where(x => x.DesignMeta != null).Select(x =>
                ReportHelp.CreateItem(x.DesignMeta.UID, new Rect(GetLeft(x), GetTop(x), x.Width, x.Height), x.DesignMeta.Serialize(x.Content as UIElement))));
            string message;
            // The bool input comes back as text, so it is compared with true.ToString().
            ReportMeta saved = ReportService.SaveReport(content, width, height, margin, name, input.InputValues["默认磅单"] == true.ToString(), out message);
            if (saved == null)
            {
                Splash.Show(message);
                return;
            }
            // On success the canvas takes the entered page size, and the saved report becomes the
            // current one.
            SetPageSize(width, height);
            CurrentReport = saved;
        }

        private void SetPageSize(double widthMM, double heightMM)
        {
            // Both arguments are in millimetres.
            Width = DPIHelper.MillimeterToDpi(widthMM);
            Height = DPIHelper.MillimeterToDpi(heightMM);
        }
    }
}
