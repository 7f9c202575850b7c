using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EPPlus.Util
{
    internal class CanvasExtensions
    {
        /// <summary>
        /// Export the Canvas in PNG format
        /// </summary>
        /// <param name="canvas">Object</param>
        /// <param name="scale">Output Scale</param>
        /// <param name="outputPath">Output Path</param>
        /// <param name="imgName">Img Name</param>
        /// <returns></returns>
        public static bool OutputCanvasPNGImage(Canvas canvas, int scale, string outputPath, string imgName)
        {
            // Convert to Bitmap Image
            RenderTargetBitmap bmpImage = ConvertCanvasToBitmapImage(canvas,scale);
            // Always returns true; any failure surfaces as an exception. File.Create overwrites an
            // existing file of the same name.
            var pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(bmpImage));
            
            // Save File
            imgName += ".png";
            using (Stream strm = File.Create(Path.Combine(outputPath, imgName)))
            {
                pngImage.Save(strm);
            }
            return true;
        }

        /// <summary>
        /// Convert Canvas to Bitmap Image
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static RenderTargetBitmap ConvertCanvasToBitmapImage(Canvas canvas, int scale)
        {
            // Get Canvas Size
            var size = new Size(canvas.Width, canvas.Height);
            
            // Measure and Arrange the surface
            // VERY IMPORTANT
            canvas.Measure(size);
            // Without measure and arrange, a canvas that has not been laid out renders empty or
            // with stale positions.
            canvas.Arrange(new Rect(size));
                        
            // Create a render bitmap and push the surface to it
            var renderBitmap = new RenderTargetBitmap(
                (int)size.Width / scale, (int)size.Height / scale, 96.0 / scale, 96.0 / scale, PixelFormats.Pbgra32);
            renderBitmap.Render(canvas);
            // Frozen so the bitmap can be used from other threads.
            renderBitmap.Freeze();
            
            return renderBitmap;
        }

        public static Border CreateBorder(double width, double height, double borderThickness, Brush borderColor)
        {
            var retval = new Border();
            retval.Width = width;
            retval.Height = height;
            retval.BorderThickness = new Thickness(borderThickness);
            retval.BorderBrush = borderColor;
            // Created hidden; the caller must make it visible.
            retval.Visibility = Visibility.Collapsed;
            return retval;
        }

        public static void SetBorderPosition(Border border, double Top, double Left)
        {
            Canvas.SetTop(border, Top);
            Canvas.SetLeft(border, Left);
        }
    }

}
