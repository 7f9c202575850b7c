/*
 * Copies a screen area through GDI+ into a System.Drawing bitmap and converts it to a WPF
 * BitmapSource through a GDI bitmap handle. CaptureScreen passes the primary screen's bounds,
 * while the clip and window services call Capture directly with areas in device pixels.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace EPPlusTool.Services
{
    /// <summary>
    /// Captures the whole primary screen.
    /// </summary>
    public class ScreenCaptureService
    {
        public BitmapSource CaptureScreen()
        {
            return Capture(Screen.PrimaryScreen.Bounds);
        }

        /// <summary>
        /// Copies an area of the screen, in device pixels, into a frozen bitmap.
        /// </summary>
        internal static BitmapSource Capture(Rectangle area)
        {
            using (var bitmap = new Bitmap(area.Width, area.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // Copies from the area's top-left corner on screen to the bitmap's origin.
                    graphics.CopyFromScreen(area.Location, System.Drawing.Point.Empty, area.Size);
                }

                var hBitmap = bitmap.GetHbitmap();
                try
                {
                    var source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    // Freezing makes the bitmap read-only and usable from other threads.
                    source.Freeze();
                    return source;
                }
                finally
                {
                    // GetHbitmap creates a GDI object that the caller must delete; the finally
                    // frees it even if the conversion throws.
                    DeleteObject(hBitmap);
                }
            }
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
