/*
 * Encodes a GDI+ bitmap as PNG into memory and decodes it into a frozen WPF image.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValtaLor.T4RDock.UI
{
    /// <summary>
    /// Turns the embedded bitmaps into images for Revit's ribbon
    /// </summary>
    public static class ImageUtils
    {
        public static ImageSource BitmapToImageSource(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                // OnLoad reads the stream fully during EndInit, so disposing the stream afterwards
                // keeps the image intact.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                // Freezing makes the image read-only and usable from other threads.
                image.Freeze();
                return image;
            }
        }

        public static ImageSource ConvertImageSource(Bitmap bitmap)
        {
            return BitmapToImageSource(bitmap);
        }
    }
}
