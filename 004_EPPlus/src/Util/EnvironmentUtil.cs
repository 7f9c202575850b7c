/*
 * Decides whether the VC runtime is present by reading a registry key under HKEY_LOCAL_MACHINE and
 * comparing its Version value with VC_2015_UPDATE3_VERSION. IsInstalledVc chooses the key with
 * OsUtil.IsRunningOnX64 and strips a leading "v". It then calls CompareVcVersion, which splits
 * both strings into integer parts with SplitVcVersion. A missing key or an empty version gives
 * false.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace EPPlus.Util
{
    static class EnvironmentUtil
    {
        private const string VC_REG_KEY = @"SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum"; //32bit
        private const string VC_REG_KEY_FOR_64 = @"SOFTWARE\WOW6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x86"; //64bit
        private const string VC_2015_UPDATE3_VERSION = "14.0.24212";

        /// <summary>
        /// VC2015がインストールされているかの判定
        /// </summary>
        /// <returns>インストールされているか</returns>
        public static bool IsInstalledVc()
        {
            string regKey = OsUtil.IsRunningOnX64() ? VC_REG_KEY_FOR_64 : VC_REG_KEY;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
            {
                if (key == null)
                {
                    return false;
                }

                var version = key.GetValue("Version") as string;
                if (string.IsNullOrEmpty(version))
                {
                    return false;
                }

                if (version.StartsWith("v"))
                {
                    version = version.Substring(1);
                }
                // Example: "v14.0.24215.1" becomes "14.0.24215.1". Its third part gives 24215 −
                // 24212 = 3, so the result is true.
                return CompareVcVersion(version, VC_2015_UPDATE3_VERSION) >= 0;
            }
        }

        /// <summary>
        /// Returns the difference of the first unequal part, or 0 when the parts agree over the
        /// shorter length. So "14.0.24212.5" and "14" both compare equal to "14.0.24212". An
        /// unparsable version sorts below a parsable one.
        /// </summary>
        private static int CompareVcVersion(string version0, string version1)
        {
            List<int> v0 = SplitVcVersion(version0);
            List<int> v1 = SplitVcVersion(version1);
            if (v0 == null && v1 == null)
            {
                return 0;
            }
            if (v0 == null)
            {
                return -1;
            }
            if (v1 == null)
            {
                return 1;
            }

            for (int i = 0; i < v0.Count; i++)
            {
                if (v1.Count <= i)
                {
                    return 0;
                }
                if (v0[i] != v1[i])
                {
                    return v0[i] - v1[i];
                }
            }
            return 0;
        }

        /// <summary>
        /// Any non-numeric or empty part makes int.Parse throw, and the catch turns that into null.
        /// </summary>
        private static List<int> SplitVcVersion(string version)
        {
            try
            {
                return version.Split('.').Select(int.Parse).ToList();
            }
            catch
            {
                return null;
            }
        }
    }
}
