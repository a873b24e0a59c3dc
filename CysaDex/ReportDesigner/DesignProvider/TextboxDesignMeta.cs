/*
 * Provides the report designer's data field element, a TextBox standing for one ReportParameter:
 * Tag holds its Key, Text its DisplayName and ToolTip its Comment. The element is built straight
 * from the creation parameter without a dialog, and the context-menu command lets the user pick
 * another item from BindDataItems, rewriting all three properties together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UIStudio;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.ComponentModel;
using ZXing;
using ZXing.QrCode;
using Microsoft.Win32;
using CysaDex.EntityModel.Utility;
using CysaDex.Utility;

namespace CysaDex.ReportDesigner.DesignProvider
{
    /// <summary>
    /// TextBox元素的DesignMeta
    /// </summary>
    public class TextboxDesignMeta : BaseDesignMeta
    {
        /// <summary>
        /// 绑定数据Command
        /// </summary>
        public static RoutedCommand BindData = new RoutedCommand();
        /// <summary>
        ///  唯一标识
        /// </summary>
        public override string UID
        {
            get { return "TextBoxProvider"; }
        }
        /// <summary>
        /// 实例的类型
        /// </summary>
        public override Type InstanceType
        {
            get { return typeof(TextBox); }
        }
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
                return (ContextMenu x, UIElement y) =>
                {
                    ((TextBox)y).CommandBindings.Add(new CommandBinding(BindData, BindData_Executed, BindData_Enabled));
                    x.Items.Add(new MenuItem() { Header = "绑定数据项", Command = BindData, CommandTarget = y });
                };
            }
        }
        /// <summary>
        /// UI元素的构建
        /// </summary>
        /// <returns></returns>
        private UIElement CreateInstance(Point? viewPosition, List<ReportParameter> dataItems, object createParam)
        {
            // createParam may be a ReportParameter or any object whose ToString is its JSON; if
            // the JSON yields null, no element is created.
            ReportParameter paramItem = createParam as ReportParameter;
            if (paramItem == null)
            {
                paramItem = Newtonsoft.Json.JsonConvert.DeserializeObject<ReportParameter>(createParam.ToString());
                if (paramItem == null)
                {
                    return null;
                }
            }
            //创建TextBox
            TextBox text = new TextBox() { ToolTip = paramItem.Comment, Text = paramItem.DisplayName, IsHitTestVisible = false, Tag = paramItem.Key };
            // Tag, not Text, carries the data item's Key, so the shown name can repeat across
            // items.
            return text;
        }

        /// <summary>
        /// 绑定数据项的事件
        /// </summary>
        /// <param name="sender"></param>
        private void BindData_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TextBox text = sender as TextBox;
            // Nothing happens without a TextBox sender or a list of data items to choose from.
            if (text == null || BindDataItems == null)
            {
                return;
            }
            string title = "数据项";
            // The field is prefilled with the current Key from Tag and offers each item with its
            // Key as value and DisplayName as shown text.
            BasicParamItem paramItem = new BasicParamItem(null, title, text.Tag as string, DataType.STR)
            {
                DataSource = BindDataItems.Select(x => new KeyValueData { Key = x.Key, Value = x.DisplayName }).ToList()
            };
            BaseInputView bindForm = new BaseInputView("绑定数据项", new List<BasicParamItem> { paramItem });
            bindForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            bindForm.ShowDialog();
            // The chosen Key is matched back to its item; if the dialog was cancelled or no item
            // has that Key, the element is left unchanged. Example: choosing Key amount with
            // DisplayName 金额 sets Tag to amount and Text to 金额.
            ReportParameter selected = bindForm.InputValues == null ? null : BindDataItems.FirstOrDefault(x => x.Key == bindForm.InputValues[title]);
            if (selected != null)
            {
                text.Tag = selected.Key;
                text.Text = selected.DisplayName;
                text.ToolTip = selected.Comment;
            }
        }
        /// <summary>
        /// 绑定数据项
        /// </summary>
        /// <param name="sender"></param>
        private void BindData_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; BindData_Executed checks the sender and the data list itself.
            e.CanExecute = true;
        }
    }
}
