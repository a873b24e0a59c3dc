/*
 * Reads and writes the XML layout of a ticket and turns it into a printable page. Saved items are
 * built with CreateItem and read back with ReadItems, which finds each item's provider and
 * deserializes its content. CreatePage lays those elements out on a new canvas with the print
 * margin applied and lets each provider fill in data. It then forces a layout pass so that Print
 * and PrintPreview can use the page without it ever being shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using CysaDex.ReportDesigner.DesignProvider;
using CysaDex.Utility;

namespace CysaDex.ReportDesigner
{
    /// <summary>
    /// 磅单文件、打印和预览。磅单格式：根元素Report（属性IsDefault、Width、Height、PrintMargin，单位毫米），
    /// 每个设计元素一个Item（属性Provider、Left、Top、Width、Height，内容为DesignMeta序列化的文本）
    /// </summary>
    public static class ReportHelp
    {
        /// <summary>
        /// 磅单文件目录
        /// </summary>
        public static string GetReportFileDirectory()
        {
            // Both directories sit under the application's base directory, not under the working
            // directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report");
        }

        /// <summary>
        /// 磅单图片目录
        /// </summary>
        public static string GetReportImageFileDirectory()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportImage");
        }

        /// <summary>
        /// 读入图片文件（不锁定文件），文件不存在时为null
        /// </summary>
        public static ImageSource ImageFile2ImageSource(string fileName)
        {
            if (!File.Exists(fileName))
                return null;
            BitmapImage image = new BitmapImage();
            using (FileStream stream = File.OpenRead(fileName))
            {
                image.BeginInit();
                // OnLoad reads the whole image before the stream is closed, so the file is not
                // kept open. Freeze makes the image read-only and usable from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// 设计元素的Item
        /// </summary>
        public static XElement CreateItem(string providerUID, Rect bounds, string content)
        {
            // The serialized content becomes the element's text, escaped by XElement, and
            // ReadItems reads it back through Value.
            return new XElement("Item", new XAttribute("Provider", providerUID),
                new XAttribute("Left", bounds.Left), new XAttribute("Top", bounds.Top),
                new XAttribute("Width", bounds.Width), new XAttribute("Height", bounds.Height), content);
        }

        /// <summary>
        /// 读出磅单中的设计元素，跳过找不到DesignMeta的Item
        /// </summary>
        public static IEnumerable<Tuple<IDesignMeta, UIElement, Rect>> ReadItems(XElement report)
        {
            // Evaluated lazily: items are deserialized only as the caller enumerates them.
            foreach (XElement item in report.Elements("Item"))
            {
                IDesignMeta meta;
                // A missing Provider attribute is looked up as an empty key and, like an unknown
                // provider, is skipped.
                if (!DesignMetaManager.Instance.SupportDesignMeta.TryGetValue((string)item.Attribute("Provider") ?? "", out meta))
                    continue;
                UIElement element = meta.Deserialize(item.Value);
                if (element != null)
                    yield return Tuple.Create(meta, element, new Rect((double)item.Attribute("Left"), (double)item.Attribute("Top"), (double)item.Attribute("Width"), (double)item.Attribute("Height")));
            }
        }

        /// <summary>
        /// 直接打印到默认打印机
        /// </summary>
        public static bool Print(string reportUID, Dictionary<string, object> parameterValues)
        {
            try
            {
                // reportUID is a report file path. CreatePage loads it, and its name without
                // extension is also used as the print job name.
                Canvas page = CreatePage(reportUID, parameterValues);
                PrintDialog dialog = new PrintDialog();
                // The media size is set to the page size in device-independent pixels, so the
                // ticket prints at its designed size.
                dialog.PrintTicket.PageMediaSize = new PageMediaSize(page.Width, page.Height);
                dialog.PrintVisual(page, Path.GetFileNameWithoutExtension(reportUID));
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or malformed file, is logged and reported as
                // false.
                SysLog.Error("【打印磅单】" + ex);
                return false;
            }
        }

        /// <summary>
        /// 预览窗口，失败时为null
        /// </summary>
        public static Window PrintPreview(string reportUID, Dictionary<string, object> parameterValues)
        {
            try
            {
                Canvas page = CreatePage(reportUID, parameterValues);
                return new Window
                {
                    Title = "打印预览 - " + Path.GetFileNameWithoutExtension(reportUID),
                    Content = new ScrollViewer { Content = page, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, Background = Brushes.Gray },
                    Width = Math.Min(page.Width + 60, SystemParameters.WorkArea.Width),
                    Height = Math.Min(page.Height + 80, SystemParameters.WorkArea.Height)
                };
            }
            catch (Exception ex)
            {
                SysLog.Error("【打印预览】" + ex);
                return null;
            }
        }

        /// <summary>
        /// 按磅单生成一页，各元素由其DesignMeta取值
        /// </summary>
        private static Canvas CreatePage(string reportUID, Dictionary<string, object> parameterValues)
        {
            XElement report = XElement.Load(reportUID);
            // Attributes are in millimetres; missing ones fall back to a 240 by 100 mm page with
            // no margin.
            double margin = DPIHelper.MillimeterToDpi((double?)report.Attribute("PrintMargin") ?? 0);
            Canvas page = new Canvas
            {
                Width = DPIHelper.MillimeterToDpi((double?)report.Attribute("Width") ?? 240),
                Height = DPIHelper.MillimeterToDpi((double?)report.Attribute("Height") ?? 100),
                Background = Brushes.White
            };
            foreach (var item in ReadItems(report))
            {
                FrameworkElement element = item.Item2 as FrameworkElement;
                if (element != null)
                {
                    // The element takes the stored size directly, because here it has no
                    // DesignerItem around it.
                    element.Width = item.Item3.Width;
                    element.Height = item.Item3.Height;
                }
                // The margin shifts every item right and down by the same amount; items are not
                // shrunk to fit.
                Canvas.SetLeft(item.Item2, item.Item3.Left + margin);
                Canvas.SetTop(item.Item2, item.Item3.Top + margin);
                page.Children.Add(item.Item2);
                // Each provider fills its element from parameterValues; a provider without an
                // action leaves the element as designed.
                if (item.Item1.EvalResultAction != null)
                    item.Item1.EvalResultAction(item.Item2, parameterValues);
            }
            Size size = new Size(page.Width, page.Height);
            // The page is never shown before printing, so measure, arrange and layout are run by
            // hand; without them the elements would have no rendered size.
            page.Measure(size);
            page.Arrange(new Rect(size));
            page.UpdateLayout();
            return page;
        }
    }
}
