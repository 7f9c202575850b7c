/*
 * Resolves and manages temporary folders under a fixed base directory in the user's temp path. A
 * per-session folder with a random name is created lazily on the first CacheDirPath read and
 * reused afterwards. DeleteCacheDir removes that folder and clears it, so the next read creates a
 * new one. DeleteAllCacheDir removes the whole base directory. The fixed-name paths are only
 * computed here, never created.
 */
using System;
using System.IO;

namespace EPPlus.Util
{
    /// <summary>
    /// キャッシュファイル管理
    /// </summary>
    internal class CacheManager
    {
        // シングルトンインスタンス
        private static CacheManager _instance = null;

        // ディレクトリ名
        private static readonly string CACHE_DIR_BASE = "Mivolix.PhotoPlus";
        /// <summary>
        /// These names are joined directly under the base directory, or under the custom template
        /// folder for the thumbnail name, so they are shared across sessions and outlive
        /// DeleteCacheDir. SAVE_TEMP is instead joined under the per-session folder.
        /// </summary>
        private static readonly string INFORMATION_DIR_NAME = "information";
        private static readonly string CUSTOM_TEMPLATE_DIR_NAME = "CustomTemplate";
        private static readonly string CUSTOM_TEMPLATE_THUMBNAIL_DIR_NAME = "Thumbnail";
        private static readonly string SAVE_TEMP = "Save";
        private static readonly string WEBVIEW2_DIR_NAME = "Webview2";

#pragma warning disable IDE0052 // 読み取られていないプライベート メンバーを削除
        private static readonly string CACHE_DIR_PREFIX = "";
#pragma warning restore IDE0052 // 読み取られていないプライベート メンバーを削除

        /// <summary>
        /// ログ
        /// </summary>
        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// キャッシュフォルダパス
        /// </summary>
        private string _cacheDirPath = null;

        /// <summary>
        /// インスタンスを返却(シングルトン)
        /// </summary>
        /// <returns></returns>
        public static CacheManager GetInstance()
        {
            // Created on first call with no locking; later calls return the same instance.
            if (_instance == null)
            {
                _instance = new CacheManager();
            }
            return _instance;
        }

        /// <summary>
        /// キャッシュディレクトリパス
        /// </summary>
        public string CacheDirPath
        {
            get
            {
                if (_cacheDirPath != null)
                {
                    return _cacheDirPath;
                }

                // 基底となるキャッシュフォルダを取得
                string tmpDirBase = GetBaseDirPath();
                string tmpDir;

                // Draws random names until one does not already exist, then creates that folder.
                // Any exception leaves the result null, and because null is not treated as cached,
                // the next read tries again.
                try
                {
                    // ランダムなフォルダ名を作り、すでにあるものとかぶっていたら繰り返す
                    do
                    {
                        // ランダムなフォルダ名を取得
                        string randomStr = RandomUtil.GenerateRandomString(RandomUtil.DefaultRandomStringLength);

                        // theme/effect/プロジェクトファイル用のキャッシュディレクトリパスを取得
                        tmpDir = Path.Combine(tmpDirBase, randomStr);
                    } while (Directory.Exists(tmpDir));

                    // ディレクトリが存在しなければ作成
                    Directory.CreateDirectory(tmpDir);
                }
                catch (Exception)
                {
                    tmpDir = null;
                }

                _cacheDirPath = tmpDir;

                return _cacheDirPath;
            }
        }

        /// <summary>
        /// キャッシュディレクトリベースパスを取得
        /// </summary>
        /// <returns></returns>
        public string GetBaseDirPath()
        {
            return Path.Combine(Path.GetTempPath(), CACHE_DIR_BASE);

        }

        /// <summary>
        /// キャッシュフォルダを削除
        /// </summary>
        public void DeleteCacheDir()
        {
            if (_cacheDirPath == null)
            {
                return;
            }

            try
            {
                Directory.Delete(_cacheDirPath, true);
            }
            catch
            {
                _logUtil.E("Failed Delete Work Cache");
            }

            // Cleared even when the delete failed, so the next CacheDirPath read makes a fresh
            // folder while the old one stays on disk.
            _cacheDirPath = null;
        }

        /// <summary>
        /// キャッシュディレクトリ(CACHE_DIR_BASE)ごと削除
        /// </summary>
        public void DeleteAllCacheDir()
        {
            _logUtil.I("S");

            try
            {
                // Removes every session folder under the base, including those of other instances,
                // along with the fixed subfolders. _cacheDirPath is left unchanged, so
                // CacheDirPath keeps returning the old path afterwards.
                Directory.Delete(GetBaseDirPath(), true);
            }
            catch
            {
                _logUtil.E("Failed Delete Cache");
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// テンポラリ情報一時データディレクトリ名を取得する
        /// </summary>
        public string GetTempInformationDirPath()
        {
            // Only builds the path; callers must create the folder themselves.
            return Path.Combine(GetBaseDirPath(), INFORMATION_DIR_NAME);
        }

        /// <summary>
        /// Webview2キャッシュディレクトリ名を取得する
        /// </summary>
        public string GetWebview2CachePath()
        {
            return Path.Combine(GetBaseDirPath(), WEBVIEW2_DIR_NAME);
        }

        /// <summary>
        /// CustomTemplate.jsonキャッシュファイルパスを取得する
        /// </summary>
        /// <returns></returns>
        public string GetCustomTemplateCachePath()
        {
            return Path.Combine(GetBaseDirPath(), CUSTOM_TEMPLATE_DIR_NAME);
        }

        /// <summary>
        /// CustomTemplateのサムネイル画像のキャッシュディレクトリを取得する
        /// </summary>
        /// <returns>CustomTemplateのサムネイル画像のキャッシュディレクトリ</returns>
        public string GetCustomTemplateThumbnailCachePath()
        {
            return Path.Combine(GetCustomTemplateCachePath(), CUSTOM_TEMPLATE_THUMBNAIL_DIR_NAME);
        }

        /// <summary>
        /// 一時保存フォルダ
        /// </summary>
        /// <returns></returns>
        public string GetSaveCachePath()
        {
            // Reading CacheDirPath through the singleton creates the session folder on first use,
            // but the Save subfolder itself is not created here.
            return Path.Combine(GetInstance().CacheDirPath, SAVE_TEMP);
        }

    }
}
