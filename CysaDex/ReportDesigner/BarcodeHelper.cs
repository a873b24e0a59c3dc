using System;
using ZXing.Common;
using System.Drawing;
using ZXing;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;

namespace CysaDex.ReportDesigner
{
    public class BarcodeHelper
    {
        /// <summary>
        /// 二维码
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static System.Drawing.Image GeneratorQR(string msg, int width, int height)
        {
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE
            };
            // The UTF-8 hint lets non-ASCII text such as Chinese encode. Level H recovers from
            // about 30% symbol damage at the cost of a denser code.
            writer.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
            //hints设置容错率
            writer.Options.Hints.Add(EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
            writer.Options.Height = height;
            writer.Options.Width = width;
            // With no margin, no quiet zone is drawn, so the layout around the image has to leave
            // blank space.
            writer.Options.Margin = 0;
            BitMatrix bm = writer.Encode(msg);
            //转成bitmap
            return writer.Write(bm);
        }

        /// <summary>
        /// 条型码
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static System.Drawing.Image GeneratorBar(string msg, int width, int height)
        {
            MultiFormatWriter writer = new MultiFormatWriter();
            // Code 39 covers only a limited character set: upper-case letters, digits and a few
            // symbols.
            ZXing.Common.BitMatrix bm = writer.encode(msg, ZXing.BarcodeFormat.CODE_39, width, height);
            BarcodeWriter writer2 = new BarcodeWriter();
            // Write(BitMatrix) only renders the matrix, so this writer needs no Format.
            return writer2.Write(bm);
        }

        /// <summary>
        /// bitmap转化为BitmapImage
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap, string fullFileName)
        {
            if (!string.IsNullOrEmpty(fullFileName))
            {
                // OpenOrCreate followed by SetLength(0) drops the old contents, so a shorter PNG
                // leaves no stale trailing bytes.
                using (FileStream ms = new FileStream(fullFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    ms.Position = 0L;
                    ms.SetLength(0L);
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    // The file is closed before WPF reads it back through UriSource. OnLoad reads it
                    // during EndInit and lets it go, and IgnoreImageCache skips an image cached
                    // earlier for the same path.
                    ms.Close();
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bi.UriSource = new Uri(fullFileName, System.UriKind.RelativeOrAbsolute);
                    bi.EndInit();
                    return bi;
                }
            }
            else
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0L;
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // OnLoad decodes the image during EndInit, so the stream can be disposed right
                    // after. Freeze lets the image be used from other threads.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = ms;
                    bi.EndInit();
                    bi.Freeze();
                    return bi;
                }
            }
        }

        /// <summary>
        /// BitmapImage转化为bitmap
        /// </summary>
        /// <param name="bitmapImage"></param>
        /// <returns></returns>
        public static Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                // GDI+ needs a stream-backed Bitmap's stream to stay open. The copy below detaches
                // the image before the using block disposes the stream.
                using Bitmap bitmap = new System.Drawing.Bitmap(outStream);
                return new System.Drawing.Bitmap(bitmap);
            }
        }
    } 
}
