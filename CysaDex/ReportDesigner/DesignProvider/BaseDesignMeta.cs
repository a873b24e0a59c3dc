/*
 * Base for design providers. Subclasses supply the identity, the element type, the factory and the
 * context menu. This class supplies defaults that save elements as XAML and, at print time, fill a
 * bound TextBox from a data dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace CysaDex.ReportDesigner.DesignProvider
{
    /// <summary>
    /// DesignMeta的基类：子类给出标识、类型、构造和菜单，其余取默认
    /// </summary>
    public abstract class BaseDesignMeta : IDesignMeta
    {
        public abstract string UID { get; }

        public abstract Type InstanceType { get; }

        /// <summary>
        /// 可绑定的数据项
        /// </summary>
        public List<ReportParameter> BindDataItems { get; set; }

        /// <summary>
        /// 默认取值：绑定了数据项的TextBox按其Tag（数据项的Key）取值
        /// </summary>
        public virtual Action<UIElement, IDictionary<string, object>> EvalResultAction
        {
            get { return EvalBoundTextBox; }
        }

        public abstract Func<Point?, List<ReportParameter>, object, UIElement> InstanceFactoryFunc { get; }

        public abstract Action<ContextMenu, UIElement> ContextMenuProvider { get; }

        /// <summary>
        /// 默认没有双击编辑动作
        /// </summary>
        public virtual Action<UIElement> DefaultDesignAction
        {
            get { return null; }
        }

        public virtual Func<UIElement, string> Serialize
        {
            get { return x => XamlWriter.Save(x); }
        }

        public virtual Func<string, UIElement> Deserialize
        {
            // A parsed root that is not a UIElement yields null, and ReadItems then skips that
            // item.
            get { return x => XamlReader.Parse(x) as UIElement; }
        }

        private static void EvalBoundTextBox(UIElement owner, IDictionary<string, object> dataSource)
        {
            DesignerItem item = owner as DesignerItem;
            // Works both on a DesignerItem on the canvas, through its content, and on a bare
            // TextBox, which is what CreatePage passes when it builds a page for printing.
            TextBox textBox = item != null ? item.Content as TextBox : owner as TextBox;
            string key = textBox == null ? null : textBox.Tag as string;
            object value;
            // With no key, no data or no matching entry, the text stays as designed; a null value
            // clears the text.
            if (string.IsNullOrEmpty(key) || dataSource == null || !dataSource.TryGetValue(key, out value))
                return;
            textBox.Text = value == null ? string.Empty : value.ToString();
        }
    }
}
