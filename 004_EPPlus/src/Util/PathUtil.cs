/*
 * Builds the app's folder paths under the local application data root and beside the executing
 * assembly, and offers file-system helpers for listing, copying and deleting directories. Most
 * path getters chain: the daily and monthly print log folders sit under GetPrintLogDirPath, which
 * sits under GetUserDataDirPath, which sits under the shared root. DeleteUserFile scans that root
 * for subfolders whose name contains the executable's file name, deletes each one with
 * DeleteDirectory and then polls with CheckDeletedDirectory until it is gone. The path getters
 * only combine strings and never create the folders they name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace EPPlus.Util
{
    static class PathUtil
    {
        //------------------------------------
        // constant
        //------------------------------------
        #region constant
        private const string INFORMATION_FILE_NAME = "information";
        private const string CATEGORYGROUPINFO_JSON = "_categoryGroupInfo.json";
        private const string USER_DATA_MIVOLIX_DIR = "Ixvomex_Mivolix_Corporation";
        private const string PHOTOPLUS_DIR = "PhotoPlus";
        private const string CREATEPLUS_CONTENT_DIR = "CreatePlusContents";
        private const string TEMPLATE_DIR = "templates";
        private const string CUSTOM_BASE_DIR = "CUSTOM_BASE";
        private const string CUSTOM_BASE_TEMPLATE_NAME = "CustomBaseTemplate.etdx";

        /// <summary>
        /// Exposes the constant read-only; nothing in this class combines it into a path.
        /// </summary>
        public static string CategoryGroupInfoJson { get { return CATEGORYGROUPINFO_JSON; } }

        private static readonly string PRINTLOG_DIR = "PrintLog";
        private static readonly string PRINTLOG_DAILY_DIR = "PrintDailyLog";
        private static readonly string PRINTLOG_MONTHLY_DIR = "PrintMonthlyLog";
        #endregion

        //------------------------------------
        // path
        //------------------------------------
        #region public method
        /// <summary>
        /// 基本フォルダのルートパスを取得する
        /// </summary>
        public static string GetUserDataRootPath()
        {
            // Root shared by the company's apps, for example
            // %LOCALAPPDATA%\Ixvomex_Mivolix_Corporation.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), USER_DATA_MIVOLIX_DIR);
        }
        /// <summary>
        /// 基本フォルダのパスを取得する
        /// </summary>
        public static string GetUserDataDirPath()
        {
            // Same root as GetUserDataRootPath plus the app subfolder; the print log, information
            // and template-store paths all derive from this.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), USER_DATA_MIVOLIX_DIR, PHOTOPLUS_DIR);
        }
        //---------------------------------------------------------------------
        // PrintLog
        //---------------------------------------------------------------------
        /// <summary>
        /// 印刷ログ(日次)フォルダのパスの取得
        /// </summary>
        /// <returns>印刷ログ(日次)フォルダのパス</returns>
        public static string GetPrintDailyLogDirPath()
        {
            // Gives the user-data folder, then PrintLog, then PrintDailyLog.
            return Path.Combine(GetPrintLogDirPath(), PRINTLOG_DAILY_DIR);
        }

        /// <summary>
        /// 印刷ログ(月次)フォルダのパスの取得
        /// </summary>
        /// <returns>印刷ログ(月次)フォルダのパス</returns>
        public static string GetPrintMonthlyLogDirPath()
        {
            return Path.Combine(GetPrintLogDirPath(), PRINTLOG_MONTHLY_DIR);
        }

        /// <summary>
        /// 印刷ログフォルダのパスの取得
        /// </summary>
        /// <returns>印刷ログフォルダのパス</returns>
        public static string GetPrintLogDirPath()
        {
            return Path.Combine(GetUserDataDirPath(), PRINTLOG_DIR);
        }

        /// <summary>
        /// デフォルトテンプレートパスの取得
        /// </summary>
        public static string GetIncludeTemplatesPath()
        {
            // Resolved from the folder that holds the executing assembly, so templates shipped
            // next to the binary are found whatever the current working directory is.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), TEMPLATE_DIR);
        }
        /// <summary>
        /// 情報パスの取得
        /// </summary>
        public static string GetInformationBaseDirPath()
        {
            // Only the user-data folder plus one segment; it is returned as a path and not checked
            // for existence.
            return Path.Combine(GetUserDataDirPath(), INFORMATION_FILE_NAME);
        }

        /// <summary>
        /// CreatePlusのテンプレート置き場パス取得
        /// </summary>
        public static string GetCreatePlusTemplatesDirPath()
        {
            return Path.Combine(GetUserDataDirPath(), CREATEPLUS_CONTENT_DIR, TEMPLATE_DIR);
        }

        /// <summary>
        /// ベースカスタムテンプレートのパスを取得
        /// </summary>
        /// <returns>ベースカスタムテンプレートのパス</returns>
        public static string GetBaseCustomTemplatePath()
        {
            // Points into the shipped templates folder beside the binary, not into the user-data
            // folder.
            return Path.Combine(GetIncludeTemplatesPath(), CUSTOM_BASE_DIR, CUSTOM_BASE_TEMPLATE_NAME);
        }

        /// <summary>
        /// 指定したパスのフォルダ名もしくはファイル名を取得する
        /// </summary>
        /// <param name="path">対象となるパス</param>
        /// <returns>最後のディレクトリ名もしくはファイル名</returns>
        public static string GetPathComponent(string path)
        {
            // GetFullPath makes the path absolute, TrimEnd drops a trailing separator so C:\a\b\
            // yields b instead of an empty string, and the last segment after the split is
            // returned; a drive root such as C:\ yields C:.
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar).Last();
        }

        /// <summary>
        /// 指定したディレクトリを削除する
        /// </summary>
        /// <param name="dirPath">ディレクトリパス</param>
        public static void DeleteDirectory(string dirPath)
        {
            // A null or empty path and a missing folder both return silently, so callers can pass
            // unchecked paths.
            if (string.IsNullOrEmpty(dirPath))
            {
                return;
            }
            if (!Directory.Exists(dirPath))
            {
                return;
            }
            try
            {
                // Deletes recursively; any exception, such as a locked file, is swallowed, so
                // callers must check existence afterwards, as DeleteUserFile does.
                Directory.Delete(dirPath, true);
            }
            catch (Exception)
            {
                // 失敗しても気にしない
            }
        }

        /// <summary>
        /// ディレクトリが削除されたかチェックする
        /// </summary>
        /// <param name="directryName">対象のディレクトリ</param>
        /// <param name="retry">リトライ回数</param>
        /// <param name="waitTime">リトライまでの待ち時間</param>
        /// <returns>ディレクトリが削除されていればtrue、それ以外ならfalse</returns>
        private static bool CheckDeletedDirectory(string directryName, int retry, int waitTime)
        {
            // Checks up to retry times and sleeps waitTime milliseconds after each failed check;
            // with 5 and 1000 it gives up after about five seconds, and a retry of zero or less
            // returns false without checking.
            for (var i = 0; i < retry; i++)
            {
                if (!Directory.Exists(directryName))
                {
                    return true;
                }

                Thread.Sleep(waitTime);
            }
            return false;
        }

        /// <summary>
        /// 基本データフォルダにあるファイルを削除する
        /// </summary>
        public static bool DeleteUserFile()
        {
            // The match key is the assembly name plus .exe, so an assembly named X gives X.exe.
            var dirName = (Assembly.GetExecutingAssembly().GetName().Name) + ".exe";
            string[] userDirectories;

            try
            {
                // A missing or unreadable root makes the whole operation report failure.
                userDirectories = Directory.GetDirectories(PathUtil.GetUserDataRootPath());
            }
            catch (Exception)
            {
                return false;
            }

            foreach (var userDirectory in userDirectories)
            {
                // Contains is a case-sensitive substring test, so any folder whose name merely
                // includes the key is deleted, not only an exact match.
                if (PathUtil.GetPathComponent(userDirectory).Contains(dirName))
                {
                    PathUtil.DeleteDirectory(userDirectory);
                    // 削除されてないファイルがあればエラー
                    if (CheckDeletedDirectory(userDirectory, 5, 1000) == false)
                    {
                        // Stops at the first folder that still exists; folders later in the list
                        // are left untouched.
                        return false;
                    }
                }
            }
            // Also true when no folder matched at all.
            return true;
        }

        /// <summary>
        /// ディレクトリの中にあるファイル名一覧を取得する
        /// </summary>
        /// <param name="folderPath">対象ディレクトリのパス</param>
        /// <returns>引数で指定されたディレクトリにあるファイル名一覧</returns>
        public static List<string> GetFileNames(string folderPath)
        {
            List<string> ret = new List<string>();

            // A missing folder gives an empty list rather than an exception.
            if (!Directory.Exists(folderPath))
            {
                return ret;
            }
            foreach (var srcPath in Directory.GetFiles(folderPath))
            {
                // Keeps bare file names only; subfolders are not listed, and the order is whatever
                // Directory.GetFiles returns.
                ret.Add(Path.GetFileName(srcPath));
            }

            return ret;
        }

        /// <summary>
        /// 一意な文字列を返す
        /// </summary>
        /// <returns>ファイル名が被らない文字列</returns>
        public static string GetUniqueString()
        {
            // The yyyyMMddHHmmss_ stamp makes names sort by creation second, the 36-character GUID
            // keeps two calls in the same second distinct, and InvariantCulture keeps the digits
            // independent of the user's culture.
            return DateTime.Now.ToString("yyyyMMddHHmmss_", CultureInfo.InvariantCulture) + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// ディレクトリコピー
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destinationDir)
        {
            // Creates the destination, including any missing parent folders, before anything is
            // copied into it.
            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            foreach (var srcPath in Directory.GetFiles(sourceDir))
            {
                Path.GetFileName(srcPath);
                string destinationFilename = Path.Combine(destinationDir, Path.GetFileName(srcPath));
                // Overwrites same-named files; files that exist only in the destination are kept.
                File.Copy(srcPath, destinationFilename, true);
            }

            foreach (var srcPath in Directory.GetDirectories(sourceDir))
            {
                string destinationDirecotry = Path.Combine(destinationDir, Path.GetFileName(srcPath));
                // Recurses for each subfolder, and the call creates the matching destination
                // folder before copying its files.
                CopyDirectory(srcPath, destinationDirecotry);
            }
        }
       
        #endregion
    }
}
