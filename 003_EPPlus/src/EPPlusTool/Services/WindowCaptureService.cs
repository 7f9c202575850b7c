using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using EPPlusTool.Util;

namespace EPPlusTool.Services
{
    /// <summary>
    /// Captures the window that the user clicks next.
    /// </summary>
    public class WindowCaptureService
    {
        private const int VK_LBUTTON = 0x01;
        private const uint GA_ROOT = 2;
        private const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;

        public async Task<BitmapSource> CaptureAsync()
        {
            // The click may land in any process, so the button state is polled.
            while (!IsLeftButtonDown())
            {
                await Task.Delay(50);
            }
            while (IsLeftButtonDown())
            {
                await Task.Delay(50);
            }

            GetCursorPos(out var point);
            var hWnd = GetAncestor(WindowFromPoint(point), GA_ROOT);
            // The visible frame, without the invisible resize border that GetWindowRect includes.
            if (DwmGetWindowAttribute(hWnd, DWMWA_EXTENDED_FRAME_BOUNDS, out RECT rect, Marshal.SizeOf(typeof(RECT))) != 0)
            {
                GetWindowRect(hWnd, out rect);
            }

            // The click brings the window to the front: give it time to redraw.
            await Task.Delay(200);
            return ScreenCaptureService.Capture(Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom));
        }

        private static bool IsLeftButtonDown()
        {
            return (GetAsyncKeyState(VK_LBUTTON) & 0x8000) != 0;
        }

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out Point lpPoint);

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(Point point);

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hWnd, int dwAttribute, out RECT pvAttribute, int cbAttribute);
    }
}
