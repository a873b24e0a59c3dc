/*
 * Translates Chinese UI text to English with a lookup table loaded from Lang/en.xml, where each
 * child element of Root maps its cn attribute to its sen attribute. LangText, MsgBoxShow and
 * LangByKeyValueData check the static Language first and return text unchanged when it is "cn".
 * The LangBy control methods apply the table whenever they are called. LangByGrid and
 * LangByWrapPanel sort panel children into label, button and text block lists by their ToString
 * text, then pass those lists to the per-control methods, which replace matched Content or Text in
 * place. Text with no table entry is left as it is.
 */
using CysaDex.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace CysaDex.Business
{
    public class Lang
    {
        /// <summary>
        /// "cn" means show source text as is; any other value routes text through the table.
        /// </summary>
        public static string Language = "cn";
        private static Dictionary<string, string> LangBag = null;

        /// <summary>
        /// 获取语言字典表
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetLangBag()
        {
            // The file is read only on the first call that loads it and kept for the life of the
            // process. Edits to en.xml need a restart; a load that fails is tried again next call.
            if (LangBag == null)
            {
                // Built in a local and assigned to LangBag only after every node is read, so a
                // partial table is never cached.
                Dictionary<string, string> bag = new Dictionary<string, string>();
                String path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang", "en.xml");
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument(); //创建一个XML文档对象
                System.Xml.XmlReaderSettings set = new System.Xml.XmlReaderSettings();
                set.IgnoreComments = true; //忽略文档里面的注释
                using System.Xml.XmlReader reader = System.Xml.XmlReader.Create(path, set);
                xmlDoc.Load(reader); //加载Xml文档
                // The root element must be named Root; otherwise rootNode is null and reading
                // ChildNodes throws.
                System.Xml.XmlNode rootNode = xmlDoc.SelectSingleNode("Root"); //获取根节点
                System.Xml.XmlNodeList nodeList = rootNode.ChildNodes; //获取根节点下的所有子节点（亲儿子）
                foreach (System.Xml.XmlNode xmlnode in nodeList)
                {
                    // Each child of Root must be an element, since the cast throws on any other
                    // node kind. Comments are already dropped by the reader settings.
                    System.Xml.XmlElement xl = (System.Xml.XmlElement)xmlnode;
                    // The cn text is the key and the sen text is the value. A missing attribute
                    // reads as an empty string, and for a repeated cn value the last element wins.
                    bag[xl.GetAttribute("cn").ToString()] = xl.GetAttribute("sen").ToString();
                }
                LangBag = bag;
            }
            return LangBag;
        }

        /// <summary>
        /// Collects labels and buttons placed directly in each grid, plus labels, buttons and text
        /// blocks one WrapPanel deep. Text blocks placed directly in a grid are not collected.
        /// </summary>
        public static void LangByGrid(List<Grid> listGrid)
        {
            if (listGrid != null && listGrid.Count > 0)
            {
                List<Label> listLabel = new List<Label>();
                List<Button> listButton = new List<Button>();
                List<TextBlock> listTextBlock = new List<TextBlock>();
                string tempstr = "";
                foreach (Grid grid in listGrid)
                {
                    foreach (object gd in grid.Children)
                    {
                        // The control kind comes from ToString text, which for these controls
                        // starts with the type name; Label is tested first, then Button.
                        tempstr = gd.ToString();
                        if (tempstr.Contains("System.Windows.Controls.Label"))
                        {
                            Label label = gd as Label;
                            listLabel.Add(label);
                        }
                        else if (tempstr.Contains("System.Windows.Controls.Button"))
                        {
                            Button button = gd as Button;
                            listButton.Add(button);
                        }
                        else if (tempstr.Contains("System.Windows.Controls.WrapPanel"))
                        {
                            // Only one nesting level is searched; panels inside this panel are
                            // skipped.
                            WrapPanel panel = gd as WrapPanel;
                            foreach (object gd2 in panel.Children)
                            {
                                tempstr = gd2.ToString();
                                if (tempstr.Contains("System.Windows.Controls.Label"))
                                {
                                    Label label = gd2 as Label;
                                    listLabel.Add(label);
                                }
                                else if (tempstr.Contains("System.Windows.Controls.Button"))
                                {
                                    Button button = gd2 as Button;
                                    listButton.Add(button);
                                }
                                else if (tempstr.Contains("System.Windows.Controls.TextBlock"))
                                {
                                    TextBlock tb = gd2 as TextBlock;
                                    listTextBlock.Add(tb);
                                }
                            }
                        }
                    }
                }
                // Translation is deferred until all grids are scanned, so each control list is
                // processed once.
                LangByLable(listLabel);
                LangByButton(listButton);
                LangByTextBlock(listTextBlock);
            }
        }

        /// <summary>
        /// Same scan as LangByGrid but flat, and it picks up only labels and buttons.
        /// </summary>
        public static void LangByWrapPanel(List<WrapPanel> listWrapPanel)
        {
            if (listWrapPanel != null && listWrapPanel.Count > 0)
            {
                List<Label> listLabel = new List<Label>();
                List<Button> listButton = new List<Button>();
                string tempstr = "";
                foreach (WrapPanel panel in listWrapPanel)
                {
                    foreach (object gd in panel.Children)
                    {
                        tempstr = gd.ToString();
                        if (tempstr.Contains("System.Windows.Controls.Label"))
                        {
                            Label label = gd as Label;
                            listLabel.Add(label);
                        }
                        else if (tempstr.Contains("System.Windows.Controls.Button"))
                        {
                            Button button = gd as Button;
                            listButton.Add(button);
                        }
                    }
                }
                LangByLable(listLabel);
                LangByButton(listButton);
            }
        }
        /// <summary>
        /// 返回转换过的文本
        /// </summary>
        /// <param name="tempstr"></param>
        /// <returns></returns>
        public static string LangText(string tempstr)
        {
            // Returns the input unchanged when Language is "cn" or when the table has no entry for
            // it.
            if (Language == "cn")
            {
                return tempstr;
            }
            else
            {
                //中转英
                Dictionary<string, string> dic = GetLangBag();
                if (dic.ContainsKey(tempstr))
                {
                    return dic[tempstr];
                }
                else
                {
                    return tempstr;
                }
            }
        }

        /// <summary>
        /// 带解析对话框
        /// </summary>
        /// <param name="tempstr"></param>
        public static void MsgBoxShow(string tempstr)
        {
            // Shows the translated text when an entry exists, and otherwise the original.
            if (Language == "cn")
            {
                MessageBox.Show(tempstr);
            }
            else
            {
                //中转英
                Dictionary<string, string> dic = GetLangBag();
                if (dic.ContainsKey(tempstr))
                {
                    tempstr = dic[tempstr];
                }
                MessageBox.Show(tempstr);
            }
        }

        /// <summary>
        /// 解析选择列表
        /// </summary>
        public static List<KeyValueData> LangByKeyValueData(List<KeyValueData> list)
        {
            // Translates each item's Value in place and returns the same list, so the caller's
            // list is changed too. A null list comes back as null, and empty values are skipped.
            if (Language == "cn")
            {
                return list;
            }
            else
            {
                Dictionary<string, string> dic = GetLangBag();
                if (list != null)
                {
                    foreach (KeyValueData kv in list)
                    {
                        if (!String.IsNullOrEmpty(kv.Value) && dic.ContainsKey(kv.Value))
                        {
                            kv.Value = dic[kv.Value];
                        }
                    }
                }
                return list;
            }
        }
        /// <summary>
        /// 解析单选框
        /// </summary>
        public static void LangByRadioButton(List<RadioButton> listRadioButton)
        {
            // Unlike LangText, this method and the other LangBy methods do not check Language.
            Dictionary<string, string> dic = GetLangBag();
            String content = "";
            if (listRadioButton != null && listRadioButton.Count > 0)
            {
                foreach (RadioButton item in listRadioButton)
                {
                    // All spaces are removed before lookup, so table keys must be written without
                    // spaces.
                    content = item.Content.ToString().Replace(" ", "");
                    if (dic.ContainsKey(content))
                    {
                        item.Content = dic[content];
                    }
                }
            }
        }
        /// <summary>
        /// 解析标签
        /// </summary>
        public static void LangByLable(List<Label> listLabel)
        {
            Dictionary<string, string> dic = GetLangBag();
            String content = "";
            if (listLabel != null && listLabel.Count > 0)
            {
                foreach (Label item in listLabel)
                {
                    // Convert.ToString turns null content into an empty string, so an empty label
                    // is not translated.
                    content = Convert.ToString(item.Content).Replace(" ", "");
                    // A full-width colon is stripped for the lookup and appended after
                    // translation. For example, "车 号：" becomes "车号：", is looked up as "车号", and is
                    // shown as that entry plus "：". An ASCII colon gets no such handling.
                    if (content.Contains("："))
                    {
                        content = content.Replace("：", "");
                        if (dic.ContainsKey(content))
                        {
                            item.Content = dic[content] + "：";
                        }
                    }
                    else
                    {
                        if (dic.ContainsKey(content))
                        {
                            item.Content = dic[content];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 解析按钮
        /// </summary>
        public static void LangByButton(List<Button> listButton)
        {
            Dictionary<string, string> dic = GetLangBag();
            String content = "";
            if (listButton != null && listButton.Count > 0)
            {
                foreach (Button item in listButton)
                {
                    // Button content is matched with spaces removed, as with labels.
                    content = item.Content.ToString().Replace(" ", "");
                    if (dic.ContainsKey(content))
                    {
                        item.Content = dic[content];
                    }
                }
            }
        }
        /// <summary>
        /// 解析文本
        /// </summary>
        public static void LangByTextBlock(List<TextBlock> listTextBlock)
        {
            Dictionary<string, string> dic = GetLangBag();
            String content = "";
            if (listTextBlock != null && listTextBlock.Count > 0)
            {
                foreach (TextBlock item in listTextBlock)
                {
                    // Text blocks are matched by their Text with spaces removed.
                    content = item.Text.Replace(" ", "");
                    if (dic.ContainsKey(content))
                    {
                        item.Text = dic[content];
                    }
                }
            }
        }
        /// <summary>
        /// 解析菜单
        /// </summary>
        public static void LangByMenu(Menu menu)
        {
            Dictionary<string, string> dic = GetLangBag();
            String content = "";
            if (menu != null)
            {
                // Only two levels are translated: the top items and their direct children. Entries
                // that are not MenuItems, such as separators, are skipped.
                foreach (Object obj in menu.Items)
                {
                    MenuItem mi = obj as MenuItem;
                    if (mi == null) continue;
                    // Menu headers are matched exactly as written, with no space removal.
                    content = mi.Header.ToString();
                    if (!String.IsNullOrEmpty(content) && dic.ContainsKey(content))
                    {
                        mi.Header = dic[content];
                    }
                    foreach (Object obj2 in mi.Items)
                    {
                        mi = obj2 as MenuItem;
                        if (mi == null) continue;
                        content = mi.Header.ToString();
                        if (!String.IsNullOrEmpty(content) && dic.ContainsKey(content))
                        {
                            mi.Header = dic[content];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 解析表头
        /// </summary>
        public static void LangByDataGrid(DataGrid dg)
        {
            Dictionary<string, string> dic = GetLangBag();
            String content = "";
            if (dg != null)
            {
                foreach (DataGridColumn dc in dg.Columns)
                {
                    // Column headers are read through Convert.ToString, and empty or null headers
                    // are skipped.
                    content = Convert.ToString(dc.Header);
                    if (!String.IsNullOrEmpty(content) && dic.ContainsKey(content))
                    {
                        dc.Header = dic[content];
                    }
                }
            }
        }
        /// <summary>
        /// 解析选项卡
        /// </summary>
        public static void LangByTabControl(TabControl tc)
        {
            Dictionary<string, string> dic = GetLangBag();
            String content = "";
            if (tc != null)
            {
                foreach (Object obj in tc.Items)
                {
                    TabItem ti = obj as TabItem;
                    // Tab headers are matched exactly as written; an empty header is skipped.
                    content = ti.Header.ToString();
                    if (!String.IsNullOrEmpty(content) && dic.ContainsKey(content))
                    {
                        ti.Header = dic[content];
                    }
                }
            }
        }
    }
}
