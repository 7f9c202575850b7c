/*
 * Gathers screen size, DPI and unit conversions used for layout and printing. CheckScreenSize
 * pairs a pixel-size getter with a DPI getter and scales the physical size to 96-DPI units before
 * comparing it with the minimum editing area. The parameterless overloads use the primary screen
 * and system DPI, while the Window overloads use that window's monitor and presentation source.
 * The mm, point and pixel converters are pure arithmetic and default to PrintManager.PRINT_DPI
 * when no DPI is given.
 */
namespace EPPlus.Util
{
    using EPPlus.Data;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using WinForms = System.Windows.Forms;

    /// <summary>
    /// スクリーンに関するユーティリティ
    /// </summary>
    class ScreenUtil
    {
        // 編集画面が横幅1,024ピクセル以上であるとき
        public static readonly int MinDisplayWidth = 1024;

        // 編集画面が高さ682ピクセル以上であるとき
        public static readonly int MinDisplayHeight = 682;

        //==========================================================================================
        // スクリーンサイズ 取得系
        //==========================================================================================

        /// <summary>
        /// Windowが起動している画面の解像度が条件に適してるかチェックする
        /// </summary>
        /// <returns>結果</returns>
        public static bool CheckScreenSize()
        {
            int width, height;
            GetScreenSize(out width, out height);

            int dpiX, dpiY;
            GetScreenDpi(out dpiX, out dpiY);
            // Converts physical pixels to 96-DPI units. Example: 1920 by 1080 at 144 DPI gives
            // 1280 by 720, which passes the 1024 by 682 minimum.
            width = (int)(width * (96.0 / dpiX));
            height = (int)(height * (96.0 / dpiX));

            return width >= MinDisplayWidth && height >= MinDisplayHeight;
        }

        /// <summary>
        /// 指定したWindowが起動している画面の解像度が条件に適してるかチェックする
        /// </summary>
        /// <param name="window">ウィンドウ</param>
        /// <returns>結果</returns>
        public static bool CheckScreenSize(Window window)
        {
            // Same check as above, but for the monitor holding the window and the DPI of its
            // presentation source.
            int width, height;
            GetScreenSize(window, out width, out height);

            int dpiX, dpiY;
            GetScreenDpi(window, out dpiX, out dpiY);
            width = (int)(width * (96.0 / dpiX));
            height = (int)(height * (96.0 / dpiX));

            return width >= MinDisplayWidth && height >= MinDisplayHeight;
        }

        /// <summary>
        /// スクリーンサイズを取得し格納する
        /// </summary>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public static void GetScreenSize(out int width, out int height)
        {
            // Bounds covers the whole primary screen, including the taskbar area, in physical
            // pixels.
            width = WinForms.Screen.PrimaryScreen.Bounds.Width;
            height = WinForms.Screen.PrimaryScreen.Bounds.Height;
        }

        /// <summary>
        /// 指定したWindowが配置されているスクリーンサイズを取得
        /// </summary>
        public static void GetScreenSize(Window window, out int width, out int height)
        {
            WindowInteropHelper interop = new WindowInteropHelper(window);
            // Picks the monitor that contains the window's native handle.
            WinForms.Screen screen = WinForms.Screen.FromHandle(interop.Handle);

            width = screen.Bounds.Width;
            height = screen.Bounds.Height;
        }

        /// <summary>
        /// スクリーンのDPIを取得し格納する
        /// </summary>
        /// <param name="dpiX">横方向のDPI</param>
        /// <param name="dpiY">縦方向のDPI</param>
        public static void GetScreenDpi(out int dpiX, out int dpiY)
        {
            // Reads non-public static SystemParameters properties by reflection, giving the system
            // DPI rather than a per-monitor value. dpiY comes from the property named "Dpi".
            PropertyInfo piDpiX = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.Static | BindingFlags.NonPublic);
            PropertyInfo piDpiY = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic);

            dpiX = (int)(piDpiX.GetValue(null, null));
            dpiY = (int)(piDpiY.GetValue(null, null));
        }

        /// <summary>
        /// 指定したVisualが配置されているスクリーンのDPIを取得
        /// </summary>
        public static void GetScreenDpi(Visual visual, out int dpiX, out int dpiY)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source != null)
            {
                // TransformToDevice holds the device-pixel scale: M11 of 1.5 gives 144 DPI.
                dpiX = (int)(96.0 * source.CompositionTarget.TransformToDevice.M11);
                dpiY = (int)(96.0 * source.CompositionTarget.TransformToDevice.M22);
            }
            else
            {
                // Without a presentation source, such as a visual not yet shown, 96 DPI is
                // assumed.
                dpiX = 96;
                dpiY = 96;
            }
        }


        //==========================================================================================
        // リサイズ 計算系
        //==========================================================================================

        /// <summary>
        /// mm->px
        /// </summary>
        /// <param name="millimeter">ミリメートル</param>
        /// <returns>ピクセル</returns>
        public static double MM2PX(double millimeter)
        {
            // One-argument converters use the print DPI, not the screen DPI.
            return MM2PX(millimeter, PrintManager.PRINT_DPI);
        }

        /// <summary>
        /// mm->px
        /// </summary>
        /// <param name="millimeter">ミリメートル</param>
        /// <param name="dpi">DPI</param>
        /// <returns>ピクセル</returns>
        public static double MM2PX(double millimeter, double dpi)
        {
            // Pixels per ONEINCH unit times millimetres; PX2MM below undoes this for the same dpi.
            return (dpi / PrintManager.ONEINCH) * millimeter;
        }

        /// <summary>
        /// px->mm
        /// </summary>
        /// <param name="pixel">ピクセル</param>
        /// <returns>ミリメートル</returns>
        public static double PX2MM(double pixel)
        {
            return PX2MM(pixel, PrintManager.PRINT_DPI);
        }

        /// <summary>
        /// px->mm
        /// </summary>
        /// <param name="pixel">ピクセル</param>
        /// <param name="dpi">DPI</param>
        /// <returns>ミリメートル</returns>
        public static double PX2MM(double pixel, double dpi)
        {
            return pixel / (dpi / PrintManager.ONEINCH);
        }

        /// <summary>
        /// PT->px
        /// </summary>
        /// <param name="pt">ポイント</param>
        /// <returns>ピクセル</returns>
        public static double PT2PX(double pt)
        {
            return PT2PX(pt, PrintManager.PRINT_DPI);
        }

        /// <summary>
        /// PT->px
        /// </summary>
        /// <param name="pt">ポイント</param>
        /// <param name="dpi">DPI</param>
        /// <returns>ピクセル</returns>
        public static double PT2PX(double pt, double dpi)
        {
            // A point is 1/72 inch. Example: 12 pt at 96 DPI is 16 px.
            return pt * (dpi / 72);
        }

        /// <summary>
        /// px->PT
        /// </summary>
        /// <param name="pixel">ピクセル</param>
        /// <returns>ポイント</returns>
        public static double PX2PT(double pixel)
        {
            return PX2PT(pixel, PrintManager.PRINT_DPI);
        }

        /// <summary>
        /// px->PT
        /// </summary>
        /// <param name="pixel">ピクセル</param>
        /// <param name="dpi">DPI</param>
        /// <returns>ポイント</returns>
        public static double PX2PT(double pixel, double dpi)
        {
            // Inverse of PT2PX: 16 px at 96 DPI is 12 pt.
            return pixel / (dpi / 72);
        }

        //==========================================================================================
        // 表示系
        //==========================================================================================

        /// <summary>
        /// ウィンドウを前面に出す
        /// </summary>
        /// <param name="window">ウィンドウ</param>
        public static void ActiveWindow(Window window)
        {
            window.Activate();
            // Turning Topmost on then off raises the window above others and leaves it a normal,
            // non-topmost window.
            window.Topmost = true;
            window.Topmost = false;
        }
    }
}
