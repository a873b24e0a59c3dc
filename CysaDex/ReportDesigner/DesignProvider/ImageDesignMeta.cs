/*
 * Provides the report designer's picture element: an Image whose Tag holds the name of a copy of
 * the picked file kept in the report image directory. Creation and the double-click or
 * context-menu edit open a file dialog, copy the chosen file there under a GUID-prefixed name and
 * load it. Serialize writes the XAML without the Source, and Deserialize and EvalResult reload the
 * picture from the path in Tag; report data values are never used.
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

namespace CysaDex.ReportDesigner.DesignProvider
{
    /// <summary>
    /// 图片DesignMeta
    /// </summary>
    public class ImageDesignMeta : BaseDesignMeta
    {
        /// <summary>
        /// 绑定图片Command
        /// </summary>
        public static RoutedCommand BindImage = new RoutedCommand();
        /// <summary>
        ///  唯一标识
        /// </summary>
        public override string UID
        {
            get { return "ImageProvider"; }
        }
        /// <summary>
        /// 实例的类型
        /// </summary>
        public override Type InstanceType
        {
            get { return typeof(System.Windows.Controls.Image); }
        }
        /// <summary>
        /// Unlike the other cached delegates here, this field is per instance, so each instance
        /// makes its own delegate.
        /// </summary>
        private Func<Point?, List<ReportParameter>, object, UIElement> m_s_factoryFunc = null;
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
                // y must be the Image itself, not a DesignerItem, or the cast throws; the menu
                // item's CommandTarget routes execution back to BindImage_Executed with y as
                // sender.
                return (ContextMenu x, UIElement y) =>
                {
                    ((Image)y).CommandBindings.Add(new CommandBinding(BindImage, BindImage_Executed, BindImage_Enabled));
                    x.Items.Add(new MenuItem() { Header = "修改图片", Command = BindImage, CommandTarget = y });
                };
            }
        }
        /// <summary>
        /// UI元素的构建
        /// </summary>
        /// <returns></returns>
        private UIElement CreateInstance(Point? viewPosition, List<ReportParameter> dataItems, object createParam)
        {
            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
            // ShowDialog returns false or null when the dialog is closed without a file, and then
            // no element is created.
            if (openDialog.ShowDialog() == true)
            {
                //创建文件目录：
                string baseDirectory = ReportHelp.GetReportImageFileDirectory();
                if (!Directory.Exists(baseDirectory)) Directory.CreateDirectory(baseDirectory);
                //加前缀使同名而不同的图片不互相覆盖
                string fileName = Guid.NewGuid().ToString("N") + "_" + openDialog.SafeFileName;
                string imagePath = System.IO.Path.Combine(baseDirectory, fileName);

                // SafeFileName carries no folder, so the copy lands directly in the image
                // directory; overwriting is allowed and the picked file itself is left where it
                // is.
                File.Copy(openDialog.FileName, imagePath, true);
                // Tag stores only the bare file name, which EvalResult and Deserialize combine
                // with the report image directory; IsHitTestVisible false keeps the image from
                // taking mouse input.
                Image imageControl = new Image() { Source = ReportHelp.ImageFile2ImageSource(imagePath), IsHitTestVisible = false, Tag = fileName };
                return imageControl;
            }
            return null;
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
                    // Accepts the Image itself or a DesignerItem whose Content is the Image; any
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
                            BindNewImage(img);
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
                            // Source is cleared during saving so only Tag and layout reach the
                            // XAML, then restored so the design surface is unchanged; x must be an
                            // Image.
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
            get
            {
                if (m_defaultDeserializeFunc == null)
                {
                    m_defaultDeserializeFunc = (string x) =>
                    {
                        // The XAML must describe an Image, otherwise result is null and reading
                        // its Tag throws.
                        Image result = XamlReader.Load(XmlReader.Create(new StringReader(x))) as Image;
                        string imageFile = result.Tag as string;
                        // For XAML that carries a BitmapImage source but no Tag, the source's
                        // local path becomes the Tag, so later saves keep the picture.
                        if (string.IsNullOrEmpty(imageFile) && result.Source is BitmapImage)
                        {
                            result.Tag = imageFile = (result.Source as BitmapImage).UriSource.LocalPath;
                        }
                        // With neither a Tag nor a bitmap source the image is returned as loaded.
                        if (string.IsNullOrEmpty(imageFile))
                        {
                            return result;
                        }
                        //创建文件目录：
                        string baseDirectory = ReportHelp.GetReportImageFileDirectory();
                        if (!Directory.Exists(baseDirectory)) Directory.CreateDirectory(baseDirectory);
                        // A Tag containing a directory separator is taken as a full path, as
                        // produced from a BitmapImage above; a bare name is resolved in the report
                        // image directory. Example: Tag "abc_logo.png" becomes the image directory
                        // joined with abc_logo.png.
                        string imagePath = imageFile.Contains(Path.DirectorySeparatorChar) ? imageFile : System.IO.Path.Combine(baseDirectory, imageFile);
                        result.Source = null;
                        result.Source = ReportHelp.ImageFile2ImageSource(imagePath);
                        return result;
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
            // dataSource is not used; the picture depends only on Tag.
            string imageFile = imageControl.Tag as string;
            if (string.IsNullOrEmpty(imageFile))
            {
                return;
            }
            //创建文件目录：
            string baseDirectory = ReportHelp.GetReportImageFileDirectory();
            if (!Directory.Exists(baseDirectory)) Directory.CreateDirectory(baseDirectory);
            // Same path rule as in Deserialize: a Tag with a separator is used as is, a bare name
            // is looked up in the report image directory.
            string imagePath = imageFile.Contains(Path.DirectorySeparatorChar) ? imageFile : System.IO.Path.Combine(baseDirectory, imageFile);
            imageControl.Source = null;
            imageControl.Source = ReportHelp.ImageFile2ImageSource(imagePath);
        }
        

        /// <summary>
        /// 绑定图片
        /// </summary>
        /// <param name="img"></param>
        private void BindNewImage(Image img)
        {
            // Closing the dialog without a file leaves the image and its Tag unchanged.
            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
            if (openDialog.ShowDialog() == true)
            {
                //创建文件目录：
                string baseDirectory = ReportHelp.GetReportImageFileDirectory();
                if (!Directory.Exists(baseDirectory)) Directory.CreateDirectory(baseDirectory);
                //加前缀使同名而不同的图片不互相覆盖
                string fileName = Guid.NewGuid().ToString("N") + "_" + openDialog.SafeFileName;
                string imagePath = System.IO.Path.Combine(baseDirectory, fileName);
                File.Copy(openDialog.FileName, imagePath, true);
                // Tag now names the new copy, which later saves and reloads use.
                img.Tag = fileName;
                img.Source = ReportHelp.ImageFile2ImageSource(imagePath);
            }
        }
        /// <summary>
        /// 绑定图片的事件
        /// </summary>
        /// <param name="sender"></param>
        private void BindImage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //绑定图片
            Image img = sender as Image;
            if (img != null)
            {
                BindNewImage(img);
            }
        }
        /// <summary>
        /// 绑定图片
        /// </summary>
        /// <param name="sender"></param>
        private void BindImage_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; BindImage_Executed ignores senders that are not Image.
            e.CanExecute = true;
        }
    }
}
