/*
 * System menu command ids as unsigned constants, for comparing with the command a WM_SYSCOMMAND
 * message carries.
 */
namespace EPPlus.Dialog
{
    /// <summary>
    /// システムメニューのコマンドID（WM_SYSCOMMAND）
    /// </summary>
    public static class SysCommand
    {
        public const uint SC_SIZE = 0xF000;
        public const uint SC_MINIMIZE = 0xF020;
        public const uint SC_MAXIMIZE = 0xF030;
        public const uint SC_CLOSE = 0xF060;
        public const uint SC_RESTORE = 0xF120;
    }
}
