/*
 * Converts System.Drawing images into frozen WPF BitmapImage objects by encoding them into an
 * in-memory stream and decoding that stream. It can also write an image to a file. Every public
 * method disposes the drawing object it receives, so callers hand over ownership, and null input
 * yields null or false instead of an exception.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace SharedUI.Tools
{
    /// <summary>
    /// Provides a converter for System.Drawing images and Managed ImageSources, such as BitmapImage.
    /// </summary>
    public static class ImgConverter
    {
        public static BitmapImage BitmapToBitmapImage([DisallowNull] Bitmap bitmap, ImageFormat format = null)
        {
            if (bitmap != null)
            {
                using (bitmap)
                {
                    MemoryStream ms = new ();
                    // Without an explicit format the image is encoded as TIFF. The position is
                    // reset because Save leaves the stream at its end, and decoding reads from the
                    // current position.
                    bitmap.Save(ms, format ?? ImageFormat.Tiff);
                    ms.Position = 0;
                    return StreamToBitmapImage(ms);
                }
            }
            return null;
        }

        public static BitmapImage HexToImage(byte[] bytes)
        {
            if (bytes != null)
            {
                return StreamToBitmapImage(new MemoryStream(bytes));
            }
            return null;
        }

        public static BitmapImage IconToBitmapImage([DisallowNull] Icon icon)
        {
            if (icon != null)
            {
                using (icon)
                {
                    // ToBitmap creates a separate Bitmap, which BitmapToBitmapImage disposes,
                    // while the using block disposes the icon itself.
                    return BitmapToBitmapImage(icon.ToBitmap());
                }
            }
            return null;
        }

        public static BitmapImage ImageToBitmapImage([DisallowNull] Image image, ImageFormat format = null)
        {
            if (image != null)
            {
                using (image)
                {
                    MemoryStream ms = new ();
                    image.Save(ms, format ?? ImageFormat.Tiff);
                    ms.Position = 0;
                    return StreamToBitmapImage(ms);
                }
            }
            return null;
        }

        public static bool ImageToFile([DisallowNull] Image image, string filePath, ImageFormat format = null)
        {
            if (image != null)
            {
                using (image)
                {
                    // FileMode.Create overwrites an existing file, and the result is whether the
                    // file exists once the stream is closed.
                    using (FileStream fs = new (filePath, FileMode.Create, FileAccess.Write))
                    {
                        image.Save(fs, format ?? ImageFormat.Tiff);
                    }
                }
                return File.Exists(filePath);
            }
            return false;
        }

        private static BitmapImage StreamToBitmapImage([DisallowNull] Stream stream)
        {
            if (stream != null)
            {
                BitmapImage bmpImage = new ();

                bmpImage.BeginInit();
                bmpImage.StreamSource = stream;
                bmpImage.EndInit();
                // Freezing makes the image immutable and readable from threads other than the one
                // that created it, which the shared icon cache depends on.
                bmpImage.Freeze();
                return bmpImage;
            }
            return null;
        }
    }
}
