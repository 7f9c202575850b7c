/*
 * Reads facts about the running system: the region code, the Windows version, the installed .NET
 * Framework 4 release and whether the OS is 64-bit. Version checks read HKEY_LOCAL_MACHINE through
 * the registry API. The Windows version falls back to Environment.OSVersion whenever the registry
 * values are missing or reading them fails.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace EPPlus.Util
{
    /// <summary>
    /// OS情報ユーティリティ
    /// </summary>
    public static class OsUtil
    {
        private const string WINDOWS_NT_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string NDP_V4_FULL_KEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        // .NET Framework 4.5 の Release 値
        private const int NET45_RELEASE = 378389;

        /// <summary>
        /// OSの地域（国）の2文字コード
        /// </summary>
        public static string GetCountryString()
        {
            // Comes from the current user's regional settings, for example "JP".
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        /// <summary>
        /// Windows 10 以降かどうか
        /// </summary>
        public static bool IsMoreThanWindows10()
        {
            // Windows 10 itself counts: Major 10 returns true.
            return GetOSVersion().Major >= 10;
        }

        /// <summary>
        /// OSバージョン文字列（例: 10.0.19045）
        /// </summary>
        public static string GetOSVersionString()
        {
            // Version.ToString prints only the parts that are defined. A registry-built version
            // has three parts, while the fallback may have a different number.
            return GetOSVersion().ToString();
        }

        /// <summary>
        /// 4.5 より前の .NET Framework 4 で動作しているかどうか
        /// </summary>
        public static bool IsDotNetFramework4()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(NDP_V4_FULL_KEY))
            {
                // A missing key, a missing value or a non-DWORD value all become null. All three
                // count as pre-4.5. Example: 378389 or above returns false.
                var release = key?.GetValue("Release") as int?;
                return release == null || release < NET45_RELEASE;
            }
        }

        /// <summary>
        /// 64bit OS かどうか
        /// </summary>
        public static bool IsRunningOnX64()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Environment.OSVersion はマニフェストがないと 6.2 を返すため、Windows 10 以降はレジストリから読む
        /// </summary>
        private static Version GetOSVersion()
        {
            Version version = Environment.OSVersion.Version;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WINDOWS_NT_KEY))
                {
                    // The major and minor numbers are DWORDs, but CurrentBuildNumber is stored as
                    // a string and is parsed. If any of the three is absent, as before Windows 10,
                    // the fallback stays.
                    var major = key?.GetValue("CurrentMajorVersionNumber") as int?;
                    var minor = key?.GetValue("CurrentMinorVersionNumber") as int?;
                    if (major != null && minor != null && int.TryParse(key.GetValue("CurrentBuildNumber") as string, out int build))
                    {
                        version = new Version(major.Value, minor.Value, build);
                    }
                }
            }
            catch (Exception)
            {
            }
            return version;
        }
    }
}
