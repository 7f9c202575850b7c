/*
 * Reads the install folder, extension template folders and application version from the
 * local-machine registry or the running assembly. It also records in user settings the version at
 * which information and survey confirmation were last handled. GetAppVersion is the shared version
 * source: the two Update methods store its result, and IsUseSurveyConfirmationFirstLaunch compares
 * against the stored value. Registry and settings failures are swallowed and come back as null,
 * empty or false.
 */
using EPPlus.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EPPlus.Util
{
    /// <summary>
    /// レジストリ
    /// </summary>
    internal class AppRegistry
    {
        // PhotoPlusレジストリキー名
        private static readonly string RegKey_PhotoPlus = @"Software\MIVOLIX\PhotoPlus";

        // レジストリ値名(インストール先)
        private static readonly string RegVal_InstallPath = "Path";

        // レジストリ値名(優先度)
        private static readonly string RegVal_Priority = "Priority";

        // アプリケーションバージョンデフォルト値(プロジェクトに保存する情報から取得できなかったときに使用する)
        public static readonly string Default_AppVersion_ForProjectInfo = "4.0.0.0";

        /// <summary>
        /// インストール先を取得
        /// </summary>
        /// <returns>インストール先</returns>
        public static string GetInstallDir()
        {
            // Uses the location of the executing assembly's file, so the result is the folder
            // holding this binary rather than any registry value.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// 拡張テンプレートフォルダを優先度順に格納したリストを取得
        /// </summary>
        /// <returns>優先度順テンプレートフォルダリスト</returns>
        public static List<string> GetExtTemplateDirList()
        {
            RegistryKey regKey_PhotoPlus = null;
            try
            {
                // The 32-bit registry view is tried first and the 64-bit view only when the key is
                // absent there; an exception from either open counts as a missing key.
                regKey_PhotoPlus = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(RegKey_PhotoPlus);
                if (regKey_PhotoPlus == null)
                {
                    regKey_PhotoPlus = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(RegKey_PhotoPlus);
                }
            }
            catch
            {

            }

            if (regKey_PhotoPlus == null)
            {
                return null;
            }

            var extAppsSubKeys = regKey_PhotoPlus.GetSubKeyNames();
            if (extAppsSubKeys == null)
            {
                return null;
            }

            // Keyed by priority, so Values come out in ascending order; for example, subkeys with
            // priorities 2 and 1 put the priority-1 entry's folder first.
            SortedList<int, string> priorityList = new SortedList<int, string>();

            foreach (var extApp in extAppsSubKeys)
            {
                var regKey_ExtApp = regKey_PhotoPlus.OpenSubKey(extApp);
                if (regKey_ExtApp != null)
                {
                    string extAppInstallDir = regKey_ExtApp.GetValue(RegVal_InstallPath) as string;
                    // The `as int?` cast succeeds only when the value is stored as a 32-bit
                    // integer; any other type gives null and the subkey is skipped.
                    int? extAppPriority = regKey_ExtApp.GetValue(RegVal_Priority) as int?;

                    // A subkey needs both a non-empty path and a priority. When two subkeys share
                    // a priority, the one enumerated first wins and later ones are dropped.
                    if (!string.IsNullOrEmpty(extAppInstallDir) && extAppPriority != null && !priorityList.ContainsKey(extAppPriority.Value))
                    {
                        priorityList.Add(extAppPriority.Value, extAppInstallDir);
                    }
                }
            }

            var installDirList = new List<string>();
            foreach (var installDir in priorityList.Values)
            {
                installDirList.Add(installDir);
            }

            return installDirList;
        }

        public static bool IsUseSurveyConfirmationFirstLaunch() {
            try {
                string crntVersion = GetAppVersion();
                if (string.IsNullOrEmpty(crntVersion)) {
                    return false;
                }

                Version crntVer = new Version(crntVersion);

                if (string.IsNullOrEmpty(Settings.Default.UseSurveyVersion)) {
                    return true;
                }

            Version preVer = new Version(Settings.Default.UseSurveyVersion);

                return crntVer.CompareTo(preVer) > 0;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// 案内版バージョンを更新する
        /// </summary>
        public static void UpdateInformationVersion() {
            try {
                var appVersion = GetAppVersion();

                // Stores whatever GetAppVersion returned, which can be an empty string, and saves
                // at once; failures are silently ignored.
                Settings.Default.InformationVersion = appVersion;
                Settings.Default.Save();
            }
            catch (Exception) { }
        }

        public static void UpdateUseSurveyConfirmationVersion() {
            try {
                var appVersion = GetAppVersion();

                // Once a non-empty version is stored here, IsUseSurveyConfirmationFirstLaunch
                // returns false until the application version increases.
                Settings.Default.UseSurveyVersion = appVersion;
                Settings.Default.Save();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// アプリケーションのバージョンを取得
        /// </summary>
        /// <returns>アプリケーションバージョン</returns>
        public static string GetAppVersion()
        {
            // インストール直後はアセンブリにバージョン情報が含まれていないので、レジストリから取得する
            string version = string.Empty;

            // The registry value is preferred; the assembly version is used only when the registry
            // gives null or empty.
            version = GetAppVersionByRegistry();

            if (string.IsNullOrEmpty(version))
            {
                version = GetAppVersionByAssembly();
            }

            if (version == null)
            {
                return string.Empty;
            }

            return version;
        }

        /// <summary>
        /// アプリケーションのバージョンを取得(インストール直後は空になる)
        /// </summary>
        /// <returns></returns>
        public static string GetAppVersionByRegistry()
        {
            try
            {
                // Only the 32-bit view is read here, unlike GetExtTemplateDirList, which also
                // falls back to the 64-bit view.
                using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(RegKey_PhotoPlus))
                {
                    if (regKey == null)
                    {
                        return string.Empty;
                    }

                    // Returns null rather than empty when the key exists but Version is missing or
                    // not a string.
                    return regKey?.GetValue("Version") as string;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// アセンブリからアプリケーションのバージョンを取得
        /// </summary>
        /// <returns></returns>
        public static string GetAppVersionByAssembly()
        {
            var assembly = Assembly.GetExecutingAssembly();
            if (assembly == null)
            {
                return string.Empty;
            }

            var version = assembly.GetName().Version;
            if (version == null)
            {
                return string.Empty;
            }

            return version.ToString();
        }
    }
}
