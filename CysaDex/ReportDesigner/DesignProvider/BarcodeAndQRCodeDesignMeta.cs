/*
 * Provides the report designer's barcode and QR code element: an Image whose Tag holds the JSON of
 * a QROrBarCodeParam and whose picture is always regenerated from it. Creation and the
 * double-click or context-menu edit both show QROrBarCodeParamView, render a preview from the
 * prefix URL (or a fixed default URL when it is empty) and store the dialog result in Tag.
 * EvalResult later rebuilds the picture from Tag plus the value of the bound data item, and
 * Deserialize calls it with no data, so a loaded element shows the prefix alone. Serialize drops
 * the Source, so only Tag and layout go into the XAML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UIStudio;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.ComponentModel;
using ZXing;
using ZXing.QrCode;
using Microsoft.Win32;
using CysaDex.Utility;
using CysaDex.ReportDesigner.View;

namespace CysaDex.ReportDesigner.DesignProvider
{
    /// <summary>
    /// 条码和二维码的DesignMeta
    /// </summary>
    public class BarcodeAndQRCodeDesignMeta : BaseDesignMeta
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
            // The key under which DesignMetaManager registers this provider; it must differ from
            // every other provider's UID, because a duplicate makes the registry's ToDictionary
            // throw.
            get { return "BarcodeProvider"; }
        }
        /// <summary>
        /// 实例的类型
        /// </summary>
        public override Type InstanceType
        {
            get { return typeof(System.Windows.Controls.Image); }
        }
        /// <summary>
        /// Static, so the delegate made by the first instance, bound to that instance's
        /// CreateInstance, is reused by every instance.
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
                // y must be the Image itself, not a DesignerItem wrapper, or the cast throws; the
                // binding lets the menu item, whose CommandTarget is y, route execution to
                // BindData_Executed with y as sender.
                return (ContextMenu x, UIElement y) =>
                {
                    ((Image)y).CommandBindings.Add(new CommandBinding(BindData, BindData_Executed, BindData_Enabled));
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
            // The dialog gets no existing parameters and a DisplayName-to-Key map of the data
            // items; two items with the same DisplayName make ToDictionary throw.
            QROrBarCodeParamView paramView = new QROrBarCodeParamView(null, dataItems.ToDictionary(x => x.DisplayName, x => x.Key));
            if (viewPosition.HasValue)
            {
                // A given point places the dialog there; without one it is centred on screen.
                paramView.WindowStartupLocation = WindowStartupLocation.Manual;
                paramView.Left = viewPosition.Value.X;
                paramView.Top = viewPosition.Value.Y;
            }
            else
            {
                paramView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            paramView.ShowDialog();
            // A null Result means the dialog was cancelled, and returning null creates no element.
            if (paramView.Result == null)
            {
                return null;
            }
            //创建文件目录：
            string baseDirectory = ReportHelp.GetReportImageFileDirectory();
            // The image directory is created on demand before any path in it is built.
            if (!Directory.Exists(baseDirectory)) Directory.CreateDirectory(baseDirectory);
            // The preview encodes only the prefix, because no data row exists at design time; with
            // no prefix a fixed default URL is encoded so the image is not blank.
            string contentString = string.IsNullOrEmpty(paramView.Result.PrefixUrl) ? "http://www.sample-host.example" : paramView.Result.PrefixUrl;
            // The file name comes from the content's string hash, so equal content gives an equal
            // name.
            string fileName = string.Format("{0}.png", contentString.GetHashCode());
            string imagePath = System.IO.Path.Combine(baseDirectory, fileName);
            // QR codes are rendered at 300×300 and barcodes at 160×40; the as cast gives null if
            // the helper returns another Image type.
            System.Drawing.Bitmap bitmap = (paramView.Result.IsQRCode ? BarcodeHelper.GeneratorQR(contentString, 300, 300) : BarcodeHelper.GeneratorBar(contentString, 160, 40)) as System.Drawing.Bitmap;
            BitmapImage bitmapImage = BarcodeHelper.BitmapToBitmapImage(bitmap, imagePath);
            // IsHitTestVisible is false so the image never takes mouse input itself; Tag keeps the
            // whole dialog result as JSON for EvalResult and BindNewParam to read back.
            return new Image() { Source = bitmapImage, IsHitTestVisible = false, Tag = Newtonsoft.Json.JsonConvert.SerializeObject(paramView.Result) };
        }
        private static Action<UIElement> m_s_defaultAction = null;
        /// <summary>
        /// 获取默认双击编辑动作
        /// </summary>
        public override Action<UIElement> DefaultDesignAction
        {
            get
            {
                if (m_s_defaultAction == null)
                {
                    // Accepts either the Image or a DesignerItem whose Content is the Image; any
                    // other element is ignored.
                    m_s_defaultAction = (UIElement x) =>
                        {
                            DesignerItem item = x as DesignerItem;
                            Image img = x as Image;
                            if (item != null)
                            {
                                img = item.Content as Image;
                            }
                            if (img != null)
                            {
                                BindNewParam(img);
                            }
                        };
                }
                return m_s_defaultAction;
            }
        }

        private static Action<UIElement, IDictionary<string, object>> m_s_evalResultAction = null;
        /// <summary>
        /// 获取设计元素生成结果的动作
        /// </summary>
        public override Action<UIElement, IDictionary<string, object>> EvalResultAction
        {
            get
            {
                if (m_s_evalResultAction == null)
                {
                    m_s_evalResultAction = EvalResult;
                }
                return m_s_evalResultAction;
            }
        }

        private static Func<UIElement, string> m_defaultSerializeFunc = null;
        /// <summary>
        /// 获取默认序列化函数
        /// </summary>
        public override Func<UIElement, string> Serialize
        {
            get
            {
                if (m_defaultSerializeFunc == null)
                {
                    m_defaultSerializeFunc = (UIElement x) =>
                    {
                        // Source is cleared while saving so no bitmap goes into the XAML, then
                        // restored so the element on the design surface is unchanged; the picture
                        // is rebuilt from Tag on load. x must be an Image.
                        ImageSource source = (x as Image).Source;
                        (x as Image).Source = null;
                        string result = XamlWriter.Save(x);
                        (x as Image).Source = source;
                        return result;
                    };
                }
                return m_defaultSerializeFunc;
            }
        }

        private static Func<string, UIElement> m_defaultDeserializeFunc = null;
        /// <summary>
        /// 获取默认反序列化函数
        /// </summary>
        public override Func<string, UIElement> Deserialize
        {
            get {
                if (m_defaultDeserializeFunc == null)
                {
                    m_defaultDeserializeFunc = (string x) =>
                    {
                        // Passing null data makes EvalResult encode the prefix URL alone.
                        Image deserializeObject = XamlReader.Load(XmlReader.Create(new StringReader(x))) as Image;
                        EvalResult(deserializeObject, null);
                        return deserializeObject;
                    };
                }
                return m_defaultDeserializeFunc;
            }
        }

        /// <summary>
        /// 对UI设计结果重新赋值操作
        /// </summary>
        /// <param name="owner">元素的Content</param>
        /// <param name="dataSource">取值的来源</param>
        private void EvalResult(UIElement owner, IDictionary<string, object> dataSource)
        {
            // owner may be the Image or its DesignerItem wrapper.
            DesignerItem item = owner as DesignerItem;
            Image imageControl = owner as Image;
            if (item != null)
            {
                imageControl = item.Content as Image;
            }
            if (imageControl == null)
            {
                return;
            }
            QROrBarCodeParam param = null;
            // Tag is expected to hold JSON written by CreateInstance or BindNewParam; JSON that
            // does not parse makes DeserializeObject throw.
            if (!string.IsNullOrEmpty(imageControl.Tag as string))
            {
                param = Newtonsoft.Json.JsonConvert.DeserializeObject<QROrBarCodeParam>(imageControl.Tag as string);
            }
            // Nothing is redrawn when Tag is empty or names neither a prefix nor a data item, so
            // the old picture stays.
            if (param == null || (string.IsNullOrEmpty(param.PrefixUrl) && string.IsNullOrEmpty(param.BindDataItem)))
            {
                return;
            }
            string baseDirectory = ReportHelp.GetReportImageFileDirectory();
            if (!Directory.Exists(baseDirectory)) Directory.CreateDirectory(baseDirectory);
            object varObj = null;
            // The content is the prefix followed by the bound value; the value part is empty when
            // no item is bound, no data is given, the key is missing or its value is null.
            // Example: prefix "ID:" with BindDataItem "code" and data {code: 42} encodes "ID:42";
            // with null data it encodes "ID:".
            string contentString = string.Format("{0}{1}", param.PrefixUrl,
                (string.IsNullOrEmpty(param.BindDataItem)
               || dataSource == null
               || !dataSource.TryGetValue(param.BindDataItem, out varObj)
               || varObj == null) ? string.Empty : varObj.ToString());
            System.Drawing.Bitmap bitmap = (param.IsQRCode ? BarcodeHelper.GeneratorQR(contentString, 300, 300) : BarcodeHelper.GeneratorBar(contentString, 160, 40)) as System.Drawing.Bitmap;
            // A null path is passed here, unlike the design-time paths in CreateInstance and
            // BindNewParam.
            BitmapImage bitmapImage = BarcodeHelper.BitmapToBitmapImage(bitmap, null);
            imageControl.Source = bitmapImage;
        }

        /// <summary>
        /// 绑定数据项
        /// </summary>
        /// <param name="img"></param>
        private void BindNewParam(Image img)
        {
            QROrBarCodeParam param = null;
            if (!string.IsNullOrEmpty(img.Tag as string))
            {
                param = Newtonsoft.Json.JsonConvert.DeserializeObject<QROrBarCodeParam>(img.Tag as string);
            }
            // The dialog opens prefilled with the current parameters parsed from Tag, or with none
            // when Tag is empty.
            QROrBarCodeParamView paramView = new QROrBarCodeParamView(param, BindDataItems.ToDictionary(x => x.DisplayName, x => x.Key));
            double desktopWidth = SystemParameters.WorkArea.Width;
            double desktopHeight = SystemParameters.WorkArea.Height;
            var p = img.PointToScreen(new Point(0d, 0d));
            // The dialog opens at the image's top-left screen point unless that point is within 50
            // px of the work area's right or bottom edge. Example: with a 1920 px wide work area,
            // a point at X 1900 gives 1950, not below 1920, so the dialog is centred.
            if (p.X + 50 < desktopWidth && p.Y + 50 < desktopHeight)
            {
                paramView.WindowStartupLocation = WindowStartupLocation.Manual;
                paramView.Left = p.X;
                paramView.Top = p.Y;
            }
            else
            {
                paramView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            paramView.ShowDialog();
            if (paramView.Result == null)
            {
                return;
            }
            //创建文件目录：
            string baseDirectory = ReportHelp.GetReportImageFileDirectory();
            if (!Directory.Exists(baseDirectory)) Directory.CreateDirectory(baseDirectory);
            string contentString = string.IsNullOrEmpty(paramView.Result.PrefixUrl) ? "http://www.sample-host.example" : paramView.Result.PrefixUrl;
            // A random suffix from 1 to 999999 is added, so editing to the same content gives a
            // name that differs from the plain hash name CreateInstance uses.
            string fileName = string.Format("{0}_{1}.png", contentString.GetHashCode(),
                new Random(DateTime.Now.Millisecond).Next(1, 1000000));
            string imagePath = System.IO.Path.Combine(baseDirectory, fileName);
            System.Drawing.Bitmap bitmap = (paramView.Result.IsQRCode ? BarcodeHelper.GeneratorQR(contentString, 300, 300) : BarcodeHelper.GeneratorBar(contentString, 160, 40)) as System.Drawing.Bitmap;
            BitmapImage bitmapImage = BarcodeHelper.BitmapToBitmapImage(bitmap, imagePath);
            img.Source = bitmapImage;
            // Tag is replaced with the new JSON, which EvalResult reads when the report is
            // generated.
            img.Tag = Newtonsoft.Json.JsonConvert.SerializeObject(paramView.Result);
        }
        /// <summary>
        /// 绑定数据项的事件
        /// </summary>
        /// <param name="sender"></param>
        private void BindData_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Image img = sender as Image;
            if (img != null)
            {
                BindNewParam(img);
            }
        }
        /// <summary>
        /// 绑定数据项
        /// </summary>
        /// <param name="sender"></param>
        private void BindData_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; BindData_Executed itself ignores senders that are not Image.
            e.CanExecute = true;
        }
    }
}
