/*
 * Reads a fixed key under HKEY_LOCAL_MACHINE, either to test that it exists or to get its Accepted
 * value.
 */
using Microsoft.Win32;

namespace EPPlus.Util
{
    static class ExternalRegistry
    {
        /// <summary>
        /// CXGAのレジストリ存在チェック
        /// </summary>
        /// <returns></returns>
        public static bool ExistsCXGARegistryKey()
        {
            return Registry.LocalMachine.OpenSubKey(@"Software\MIVOLIX\CXGA") != null;
        }

        /// <summary>
        /// CXGAのレジストリから同意フラグ取得
        /// </summary>
        /// <returns></returns>
        public static int? GetCXGARegistryValue()
        {
            // The result is null when the key or the value is missing, or when the value is not a
            // 32-bit integer.
            return Registry.LocalMachine.OpenSubKey(@"Software\MIVOLIX\CXGA")?.GetValue("Accepted") as int?;
        }
    }
}
