/*
 * Captures the whole virtual screen once, then shows that picture as the background of a
 * borderless, topmost window covering every monitor, so the user drags over a still image. The
 * canvas handlers share `start` and `region`: a left press records the origin and captures the
 * mouse, moves resize the red rectangle, and the release converts the drag from layout units to
 * device pixels before closing the window. ShowDialog blocks until a handler closes the window,
 * and the bitmap is then cropped to `region`.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace EPPlusTool.Services
{
    /// <summary>
    /// Shows the screen, frozen, over all monitors and clips the region that the user drags.
    /// </summary>
    public class ClipScreenService
    {
        /// <summary>
        /// Null when the user presses Esc, right-clicks or drags no area.
        /// </summary>
        public BitmapSource Clip()
        {
            var screen = ScreenCaptureService.Capture(SystemInformation.VirtualScreen);
            var width = SystemParameters.VirtualScreenWidth;
            // The ratio is taken from the widths alone and applied to both axes.
            var height = SystemParameters.VirtualScreenHeight;
            // device pixels per unit of WPF layout
            var scale = screen.PixelWidth / width;

            var selection = new Rectangle
            {
                Stroke = Brushes.Red,
                StrokeThickness = 1,
                Fill = new SolidColorBrush(Color.FromArgb(48, 255, 255, 255)),
            };
            // The canvas is sized in layout units and painted with the capture, so the still
            // picture lines up with the real screen beneath it.
            var canvas = new Canvas
            {
                Width = width,
                Height = height,
                Background = new ImageBrush(screen),
                Cursor = System.Windows.Input.Cursors.Cross,
            };
            canvas.Children.Add(selection);
            // The window is placed at the virtual screen's top-left corner, which is negative when
            // a monitor sits left of or above the primary one.
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                ShowInTaskbar = false,
                Left = SystemParameters.VirtualScreenLeft,
                Top = SystemParameters.VirtualScreenTop,
                Width = width,
                Height = height,
                Content = canvas,
            };

            var start = new Point();
            var region = Int32Rect.Empty;
            canvas.MouseLeftButtonDown += (sender, e) =>
            {
                start = e.GetPosition(canvas);
                // Mouse capture keeps moves and the release coming even off the canvas, and the
                // move and release handlers read it as the "dragging" flag.
                canvas.CaptureMouse();
            };
            canvas.MouseMove += (sender, e) =>
            {
                if (!canvas.IsMouseCaptured)
                {
                    return;
                }
                // Rect orders the two corners, so a drag up or to the left still gives positive
                // width and height.
                var rect = new Rect(start, e.GetPosition(canvas));
                Canvas.SetLeft(selection, rect.X);
                Canvas.SetTop(selection, rect.Y);
                selection.Width = rect.Width;
                selection.Height = rect.Height;
            };
            canvas.MouseLeftButtonUp += (sender, e) =>
            {
                if (!canvas.IsMouseCaptured)
                {
                    return;
                }
                canvas.ReleaseMouseCapture();
                var rect = new Rect(start, e.GetPosition(canvas));
                // Clamps the drag to the canvas; a rectangle wholly outside becomes Empty and
                // `region` stays unset.
                rect.Intersect(new Rect(0, 0, width, height));
                if (!rect.IsEmpty)
                {
                    // Example: at scale 1.5 a drag from (100,40) to (300,140) gives region
                    // (150,60,300,150); fractions are truncated.
                    region = new Int32Rect((int)(rect.X * scale), (int)(rect.Y * scale), (int)(rect.Width * scale), (int)(rect.Height * scale));
                }
                window.Close();
            };
            canvas.MouseRightButtonUp += (sender, e) => window.Close();
            window.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    window.Close();
                }
            };
            window.ShowDialog();

            // A drag with zero width or height leaves HasArea false, so the result is null, as
            // after Esc or a right-click.
            return region.HasArea ? new CroppedBitmap(screen, region) : null;
        }
    }
}
