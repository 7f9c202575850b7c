/*
 * Builds the application's folder paths from constants and offers small file-system helpers.
 * User-data paths hang off a folder under LocalApplicationData, through GetUserDataRootPath and
 * GetUserDataDirPath. The information, content-template and print-log folders sit beneath
 * GetUserDataDirPath. Bundled template paths hang off the directory of the executing assembly. The
 * path getters only compose strings, so a folder they name may not exist yet. DeleteUserFile
 * combines GetPathComponent, DeleteDirectory and CheckDeletedDirectory to remove matching folders
 * under the root and then poll until they are gone.
 */
namespace EPPlus.Util
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    using Newtonsoft.Json;


    /// <summary>
    /// パス操作用クラス
    /// </summary>
    ///
    static class PathUtil
    {
        //==========================================================================================
        // member variables
        //==========================================================================================

        // ===============================
        // 各ファイルのパス名
        // ===============================
        private static readonly string INFORMATION_FILE_NAME = "information";
        private static readonly string CATEGORYGROUPINFO_JSON = "_categoryGroupInfo.json";

        // ===============================
        // ユーザーデータのディレクトリ
        // ===============================
        private static readonly string USER_DATA_MIVOLIX_DIR = "Ixvomex_Mivolix_Corporation";
        /// <summary>
        /// Subfolder of the root that GetUserDataDirPath adds. The information, content-template
        /// and print-log paths all build on it.
        /// </summary>
        private static readonly string PHOTOPLUS_DIR = "PhotoPlus";
        private static readonly string CREATEPLUS_CONTENT_DIR = "CreatePlusContents";

        /// <summary>
        /// Used twice: under the assembly directory for bundled templates, and under the user
        /// content folder.
        /// </summary>
        private static readonly string TEMPLATE_DIR = "templates";
        private static readonly string CUSTOM_BASE_DIR = "CUSTOM_BASE";
        private static readonly string CUSTOM_BASE_TEMPLATE_NAME = "CustomBaseTemplate.etdx";

        // printlog
        private static readonly string PRINTLOG_DIR = "PrintLog";
        /// <summary>
        /// The daily and monthly log folders both sit inside PRINTLOG_DIR.
        /// </summary>
        private static readonly string PRINTLOG_DAILY_DIR = "PrintDailyLog";
        private static readonly string PRINTLOG_MONTHLY_DIR = "PrintMonthlyLog";

        //==========================================================================================
        // properties
        //==========================================================================================

        public static string CategoryGroupInfoJson
        {
            // Only the file name is exposed; callers choose the directory it is combined with.
            get { return CATEGORYGROUPINFO_JSON; }
        }

        //==========================================================================================
        // ディレクトリのパス取得
        //==========================================================================================

        /// <summary>
        /// ユーザーデータの公開用ルートパスを取得する
        /// EPSONディレクトリのパスを返す
        /// </summary>
        /// <returns>パス文字列</returns>
        public static string GetUserDataRootPath()
        {
            // DeleteUserFile scans the direct subfolders of this root.
            return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), // ローカルパス
                    USER_DATA_MIVOLIX_DIR);
        }

        /// <summary>
        /// ユーザーデータ保存用ディレクトリのパスを取得
        /// </summary>
        /// <returns>ユーザーデータのパス</returns>
        public static string GetUserDataDirPath()
        {
            // Rebuilds the root path inline rather than calling GetUserDataRootPath. If the root
            // folder constant or its base changes, both methods follow it because they share that
            // constant.
            return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), // ローカルパス
                    USER_DATA_MIVOLIX_DIR,
                    PHOTOPLUS_DIR);
        }

        /// <summary>
        /// テンプレートパスの取得
        /// </summary>
        /// <returns>テンプレートファイルが配置されているパス</returns>
        public static string GetIncludeTemplatesPath()
        {
            // Resolves against the folder of the assembly containing PathUtil, not the current
            // working directory.
            return Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    TEMPLATE_DIR);
        }

        /// <summary>
        /// インフォメーションファイルが配置されているパスの取得
        /// </summary>
        /// <returns>インフォメーションファイルが配置されているパス</returns>
        public static string GetInformationBaseDirPath()
        {
            // INFORMATION_FILE_NAME is used here as a folder name under the user data directory.
            return Path.Combine(GetUserDataDirPath(), INFORMATION_FILE_NAME);
        }

        /// <summary>
        /// クリプラテンプレートのパス取得
        /// </summary>
        /// <returns>クリプラテンプレートが配置されているパス</returns>
        public static string GetCreatePlusTemplatesDirPath()
        {
            return Path.Combine(GetUserDataDirPath(), CREATEPLUS_CONTENT_DIR, TEMPLATE_DIR);
        }

        //---------------------------------------------------------------------
        // Base Custom Template
        //---------------------------------------------------------------------
        /// <summary>
        /// カスタムベーステンプレートパスの取得
        /// </summary>
        /// <returns>ベーステンプレートが配置されているパス</returns>
        public static string GetBaseCustomTemplatePath()
        {
            // The base custom template is read from the bundled template folder beside the
            // assembly, not from user data.
            return Path.Combine(GetIncludeTemplatesPath(), CUSTOM_BASE_DIR, CUSTOM_BASE_TEMPLATE_NAME);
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
            // Shared base for the daily and monthly log paths above.
            return Path.Combine(GetUserDataDirPath(), PRINTLOG_DIR);
        }

        //==========================================================================================
        // 文字列操作系メソッド
        //==========================================================================================

        /// <summary>
        /// パスの末尾要素の名前を返す
        /// </summary>
        /// <param name="path">パス（ファイル・ディレクトリ）</param>
        /// <returns>末尾のファイル名またはディレクトリ名</returns>
        public static string GetPathComponent(string path)
        {
            // Full path, trailing separator trimmed, last segment taken. Example: a full path
            // ending in "\logs\" trims to "...\logs" and yields "logs". For a drive root such as
            // "C:\" the result is "C:".
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar).Last();
        }

        //==========================================================================================
        // ファイル操作系メソッド
        //==========================================================================================
        /// <summary>
        /// ディレクトリの削除処理
        /// </summary>
        /// <param name="dirPath"></param>
        public static void DeleteDirectory(string dirPath)
        {
            // Null, empty or missing paths are a silent no-op.
            if (!string.IsNullOrEmpty(dirPath) && Directory.Exists(dirPath))
            {
                try
                {
                    // Recursive delete. Any exception is swallowed, so callers cannot see failure
                    // here and DeleteUserFile verifies by polling instead.
                    Directory.Delete(dirPath, true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// ディレクトリが消失したことを確認する処理
        /// </summary>
        /// <param name="directryName">確認するディレクトリのパス</param>
        /// <param name="retry">Sleepしながら確認するチェック回数</param>
        /// <param name="waitTime">1チェックあたり待機時間</param>
        /// <returns></returns>
        private static bool CheckDeletedDirectory(string directryName, int retry, int waitTime)
        {
            // Checks up to retry times and sleeps waitTime milliseconds after each failed check.
            // With 5 and 1000, a folder that never disappears blocks the caller for about five
            // seconds.
            for (int i = 0; i < retry; i++)
            {
                if (Directory.Exists(directryName) == false)
                {
                    return true;
                }
                Thread.Sleep(waitTime);
            }
            // Also reached at once when retry is 0 or negative, even if the folder is already
            // gone.
            return false;
        }

        /// <summary>
        /// Recursively copies sourceDir into destinationDir, creating missing folders. sourceDir
        /// must exist, or Directory.GetFiles throws.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destinationDir)
        {
            // コピー先のディレクトリがなければ作成
            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            //Get files of specified directory
            foreach (string sourceFile in Directory.GetFiles(sourceDir))
            {
                string fileName = Path.GetFileName(sourceFile);
                // Existing files of the same name are overwritten because of the true flag below.
                string destinationFile = Path.Combine(destinationDir, Path.GetFileName(sourceFile));
                //Copy the file from sourcepath and place into mentioned target path, 
                //Overwrite the file if same file is exist in target path
                File.Copy(sourceFile, destinationFile, true);
            }

            //Get Child directories of specified directory
            foreach (string directory in Directory.GetDirectories(sourceDir))
            {
                //Copy Directory to target directory and the same process will continue until the directory level reaches the empty.
                string destinationFile = Path.Combine(destinationDir, Path.GetFileName(directory));
                // Each subfolder is copied into a same-named folder under the destination,
                // depth-first.
                CopyDirectory(directory, destinationFile);

            }
        }

        /// <summary>
        /// ユーザーデータ以下にあるユーザーファイルを削除する
        /// </summary>
        public static bool DeleteUserFile()
        {
            // 実行中のアプリケーションの名前を取得
            string excuteExe = Assembly.GetExecutingAssembly().GetName().Name + ".exe";

            // ユーザーデータのディレクトリに対して、正常に取得できなかった場合はそのままreturnする
            string[] directories;
            // Any failure reading the root, such as the folder not existing, ends the whole
            // operation with false.
            try
            {
                directories = Directory.GetDirectories(PathUtil.GetUserDataRootPath());
            }
            catch (Exception)
            {
                return false;
            }

            // ディレクトリのパスから、実行中アプリのパスと重複するものを取得して削除を行う
            foreach (string directory in directories)
            {
                string pathElement = PathUtil.GetPathComponent(directory);
                // Substring match on the last path segment. With an assembly named "App", a folder
                // named "App.exe_x" matches, and so does any name merely containing "App.exe".
                if (pathElement.Contains(excuteExe))
                {
                    // 削除処理
                    PathUtil.DeleteDirectory(directory);

                    // 削除されていることを確認
                    if (CheckDeletedDirectory(directory, 5, 1000) == false)
                    {
                        // Stops at the first folder that survives polling; later matching folders
                        // are left untouched.
                        return false;
                    }
                }
            }

            // Also true when no folder matched at all.
            return true;
        }

        /// <summary>
        /// 指定したフォルダに格納されているファイルのファイル名の一覧をList<string>にして返す
        /// </summary>
        /// <param name="folderPath">指定フォルダのパス</param>
        /// <returns>ファイル名の一覧</returns>
        public static List<string> GetFileNames(string folderPath)
        {
            List<string> filenames = new List<string>();

            // A missing folder yields an empty list rather than an exception.
            if (Directory.Exists(folderPath))
            {
                string[] paths = Directory.GetFiles(folderPath);

                foreach (var path in paths)
                {
                    // Only top-level files are listed, as bare names without their directory.
                    filenames.Add(Path.GetFileName(path));
                }
            }

            return filenames;
        }

        //==========================================================================================
        // その他
        //=======================================================================================
        /// <summary>
        /// 一意な文字列取得
        /// </summary>
        /// <returns></returns>
        public static string GetUniqueString()
        {
            // Local time to the second as 14 digits, an underscore, then a new GUID. The timestamp
            // prefix makes names sort by creation time, and the GUID keeps calls within the same
            // second distinct.
            return DateTime.Now.ToString("yyyyMMddHHmmss_", CultureInfo.InvariantCulture) + Guid.NewGuid().ToString();
        }
    }
}
