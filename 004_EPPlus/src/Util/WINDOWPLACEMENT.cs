/*
 * Mirrors the Win32 WINDOWPLACEMENT structure field by field in sequential layout, so it can be
 * passed to user32's GetWindowPlacement and SetWindowPlacement. It is marked serializable so a
 * window's position and show state can be stored and restored.
 */
using System;
using System.Runtime.InteropServices;

namespace EPPlus.Util
{
    /// <summary>
    /// ウィンドウ位置（Win32 WINDOWPLACEMENT）。設定に XML で保存する
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Win32 expects this to hold the structure's byte size, such as
        /// Marshal.SizeOf(typeof(WINDOWPLACEMENT)), before the struct is passed in.
        /// </summary>
        public int length;
        public int flags;
        public SW showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;

        [DllImport("user32.dll")]
        public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// The out parameter is filled by the call; both functions return false when they fail.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            /// <summary>
            /// Nested structs keep the same sequential layout so the outer struct marshals as one
            /// block of ints.
            /// </summary>
            public int X;
            public int Y;
        }

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// ShowWindow の表示状態
        /// </summary>
        public enum SW
        {
            HIDE = 0,
            SHOWNORMAL = 1,
            SHOWMINIMIZED = 2,
            SHOWMAXIMIZED = 3,
            SHOWNOACTIVATE = 4,
            SHOW = 5,
            MINIMIZE = 6,
            SHOWMINNOACTIVE = 7,
            SHOWNA = 8,
            RESTORE = 9,
            SHOWDEFAULT = 10,
        }
    }
}
