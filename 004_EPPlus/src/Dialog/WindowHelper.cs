/*
 * Changes the native frame of a WPF window through user32. Each method reads the window's handle
 * from WindowInteropHelper and then edits that handle's style bits, icons or system menu, except
 * HandledAltF4, which only hooks a WPF key event. The style edits read the current value with
 * GetWindowLong and write it back with one bit set or cleared, so the other style bits stay as
 * they were. Before the native window exists the handle is IntPtr.Zero, so those calls reach no
 * window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace EPPlus.Dialog
{
    /// <summary>
    /// ウィンドウのアイコン、ボタン、システムメニューを変更する
    /// ウィンドウハンドルが必要なため、OnSourceInitialized 以降に呼ぶ
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// Re-exported so callers can pass a system-menu command to DeleteSystemMenu without
        /// referencing SysCommand themselves.
        /// </summary>
        public const uint SC_SIZE = SysCommand.SC_SIZE;
        public const uint SC_MINIMIZE = SysCommand.SC_MINIMIZE;
        public const uint SC_MAXIMIZE = SysCommand.SC_MAXIMIZE;
        public const uint SC_RESTORE = SysCommand.SC_RESTORE;

        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const uint MF_BYCOMMAND = 0x0000;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_FRAMECHANGED = 0x0020;
        private const uint WM_SETICON = 0x0080;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);

        /// <summary>
        /// タイトルバーのアイコンを消す
        /// </summary>
        public static void RemoveIcon(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // The dialog-frame extended style is ORed in first; together with clearing both icons
            // below, this leaves the title bar without an icon.
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME);
            // WM_SETICON with wParam 1 clears the large icon and with 0 the small one; a zero
            // lParam means no icon.
            SendMessage(hwnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);
            SendMessage(hwnd, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
            // Windows caches frame styles until the frame is recalculated; SWP_FRAMECHANGED forces
            // that, while the other flags keep position, size and Z order unchanged.
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        /// <summary>
        /// 最小化ボタンを消す
        /// </summary>
        public static void HideMinimizeButton(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Clears only the minimize bit: a style holding both box bits, 0x30000, becomes
            // 0x10000, so the maximize button stays.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MINIMIZEBOX);
        }

        /// <summary>
        /// 最小化・最大化ボタンを消す
        /// </summary>
        public static void HideMinimizeAndMaximizeButtons(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MINIMIZEBOX & ~WS_MAXIMIZEBOX);
        }

        /// <summary>
        /// システムメニューから指定コマンドの項目を削除する
        /// </summary>
        public static void DeleteSystemMenu(Window window, uint command)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // GetSystemMenu with false returns the window's own menu instead of resetting it, and
            // MF_BYCOMMAND makes command a command identifier rather than a menu position.
            DeleteMenu(GetSystemMenu(hwnd, false), command, MF_BYCOMMAND);
        }

        /// <summary>
        /// Alt+F4 で閉じないようにする
        /// </summary>
        public static void HandledAltF4(Window window)
        {
            // Each call adds one more handler, which stays subscribed as long as the window lives.
            window.PreviewKeyDown += (sender, e) =>
            {
                // With Alt held, WPF reports Key.System and puts the real key in SystemKey;
                // marking the event handled in the preview phase keeps the default close from
                // running.
                if (e.Key == Key.System && e.SystemKey == Key.F4)
                {
                    e.Handled = true;
                }
            };
        }
    }
}
