/*
 * Provides the report designer's static text element, a Label whose Content and ToolTip hold text
 * entered in a BaseInputView dialog. Creation asks for the text with a default of 文本1, and the
 * double-click or context-menu edit reopens the dialog with the current Content and writes the new
 * value back. The text is fixed at design time; nothing here reads report data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UIStudio;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using CysaDex.EntityModel.Utility;

namespace CysaDex.ReportDesigner.DesignProvider
{
    /// <summary>
    /// Label元素的DesignMeta
    /// </summary>
    public class LabelDesignMeta : BaseDesignMeta
    {
        /// <summary>
        /// 绑定文本Command
        /// </summary>
        public static RoutedCommand BindText = new RoutedCommand();
        /// <summary>
        ///  唯一标识
        /// </summary>
        public override string UID
        {
            get { return "LabelProvider"; }
        }
        /// <summary>
        /// 实例的类型
        /// </summary>
        public override Type InstanceType
        {
            get { return typeof(System.Windows.Controls.Label); }
        }
        /// <summary>
        /// Static, so the delegate bound to the first instance's CreateInstance is shared by all
        /// instances.
        /// </summary>
        private static Func<Point?, List<ReportParameter>, object, UIElement> m_s_factoryFunc = null;
        /// <summary>
        /// UI元素构造函数
        /// </summary>
        public override Func<Point?, List<ReportParameter>, object, UIElement> InstanceFactoryFunc
        {
            get
            {
                if (m_s_factoryFunc == null)
                {
                    m_s_factoryFunc = CreateInstance;
                }
                return m_s_factoryFunc;
            }
        }
        /// <summary>
        /// UI设计元素上下文菜单生产器
        /// </summary>
        public override Action<ContextMenu, UIElement> ContextMenuProvider
        {
            get
            {
                // y must be the Label itself, not a DesignerItem, or the cast throws; the binding
                // routes the menu item's command to BindText_Executed with y as sender.
                return (ContextMenu x, UIElement y) =>
                {
                    ((Label)y).CommandBindings.Add(new CommandBinding(BindText, BindText_Executed, BindText_Enabled));
                    x.Items.Add(new MenuItem() { Header = "修改文本", Command = BindText, CommandTarget = y });
                };
            }
        }
        /// <summary>
        /// UI元素的构建
        /// </summary>
        /// <returns></returns>
        private UIElement CreateInstance(Point? viewPosition, List<ReportParameter> dataItems, object createParam)
        {
            // The field label 文本内容 is also the key later read from InputValues, so the two must
            // match.
            BaseInputView paramView = new BaseInputView("添加Label", new List<BasicParamItem> { new BasicParamItem(null, "文本内容", "文本1", DataType.STR) });
            if (viewPosition.HasValue)
            {
                paramView.WindowStartupLocation = WindowStartupLocation.Manual;
                paramView.Left = viewPosition.Value.X;
                paramView.Top = viewPosition.Value.Y;
            }
            else
            {
                paramView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            paramView.ShowDialog();
            // A null InputValues means the dialog was cancelled; an empty text also creates no
            // element.
            if (paramView.InputValues == null)
            {
                return null;
            }
            string text = paramView.InputValues["文本内容"];
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            // Content and ToolTip both start as the same text; IsHitTestVisible false keeps the
            // label from taking mouse input itself.
            Label newLabel = new Label() { ToolTip = text, Content = text, IsHitTestVisible = false };
            return newLabel;
        }
        private static Action<UIElement> m_s_defaultAction = null;
        /// <summary>
        /// 获取默认双击编辑动作
        /// </summary>
        public override Action<UIElement> DefaultDesignAction
        {
            get {
                if (m_s_defaultAction == null)
                {
                    // Accepts the Label or a DesignerItem whose Content is the Label; anything
                    // else is ignored.
                    m_s_defaultAction = (UIElement x) =>
                        {
                            DesignerItem item = x as DesignerItem;
                            Label img = x as Label;
                            if (item != null)
                            {
                                img = item.Content as Label;
                            }
                            if (img != null)
                            {
                                BindNewText(img);
                            }
                        };
                }
                return m_s_defaultAction;
            }
        }

        private void BindNewText(Label lbl)
        {
            string title = "文本内容";
            // title serves as window title, field label and InputValues key at once. The current
            // Content is the default only if it is a string; any other content gives null.
            BaseInputView bindPathForm = new BaseInputView(title, new List<BasicParamItem> { new BasicParamItem(null, title, lbl.Content as string, DataType.STR) });
            double desktopWidth = SystemParameters.WorkArea.Width;
            double desktopHeight = SystemParameters.WorkArea.Height;
            var p = lbl.PointToScreen(new Point(0d, 0d));
            // The dialog opens at the label's top-left screen point unless that point is within 50
            // px of the work area's right or bottom edge. Example: a label at Y 1000 on a 1040 px
            // high area gives 1050, so the dialog is centred.
            if (p.X + 50 < desktopWidth && p.Y + 50 < desktopHeight)
            {
                bindPathForm.WindowStartupLocation = WindowStartupLocation.Manual;
                bindPathForm.Left = p.X;
                bindPathForm.Top = p.Y;
            }
            else
            {
                bindPathForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            bindPathForm.ShowDialog();
            if (bindPathForm.InputValues == null)
            {
                return;
            }
            // Unlike creation, an empty value is accepted and stored here, and only Content
            // changes.
            lbl.Content = bindPathForm.InputValues[title];
        }

        /// <summary>
        /// 绑定文本的事件
        /// </summary>
        /// <param name="sender"></param>
        private void BindText_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Label img = sender as Label;
            if (img != null)
            {
                BindNewText(img);
            }
        }
        /// <summary>
        /// 绑定文本
        /// </summary>
        /// <param name="sender"></param>
        private void BindText_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; BindText_Executed ignores senders that are not Label.
            e.CanExecute = true;
        }

    }
}
