/*
 * Manages a per-run cache directory under a fixed folder in the user's temp path. A single shared
 * instance is created lazily on first request. Reading CacheDirPath creates a uniquely named
 * subdirectory on first use. DeleteCacheDir removes that subdirectory and clears the stored path,
 * so the next read creates a new one.
 */
using System;
using System.Globalization;
using System.IO;

namespace EPPlus.Util
{
    /// <summary>
    /// キャッシュディレクトリの管理用クラス
    /// </summary>
    internal class CacheManager
    {
        private static readonly string CACHE_DIR_BASE = "Mivolix.PhotoPlus";
        private static readonly string INFORMATION_DIR_NAME = "information";
        private static readonly string CACHE_DIR_PREFIX = "";
        /// <summary>
        /// The shared instance, created on the first GetInstance call and kept for the life of the
        /// process.
        /// </summary>
        static CacheManager _instance = null;
        /// <summary>
        /// Path of the subdirectory created for this run; null before the first CacheDirPath read,
        /// after a failed creation and after DeleteCacheDir.
        /// </summary>
        string _cacheDirPath;

        public static CacheManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CacheManager();
            }
            return _instance;
        }

        public string CacheDirPath
        {
            get
            {
                // Creation happens only while no path is stored, so repeated reads return the same
                // directory.
                if (_cacheDirPath == null)
                {
                    string baseDir = GetBaseDirPath();
                    string newDir;
                    try
                    {
                        // Each name joins the prefix, the current time down to the second with a
                        // trailing underscore, and a new GUID. The loop draws a new name while one
                        // already exists, which in practice means it runs once.
                        do
                        {
                            string newDirName = CACHE_DIR_PREFIX + DateTime.Now.ToString("yyyyMMddHHmmss_", CultureInfo.InvariantCulture) + Guid.NewGuid();
                            newDir = Path.Combine(baseDir, newDirName);
                        } while (Directory.Exists(newDir));
                        Directory.CreateDirectory(newDir);
                    }
                    catch (Exception)
                    {
                        newDir = null;
                    }
                    _cacheDirPath = newDir;
                }
                return _cacheDirPath;
            }
        }

        /// <summary>
        /// 基本ディレクトリのパス取得
        /// </summary>
        /// <returns></returns>
        public string GetBaseDirPath()
        {
            return Path.Combine(Path.GetTempPath(), CACHE_DIR_BASE);
        }

        /// <summary>
        /// キャッシュディレクトリ削除(アプリケーション終了時に使用)
        /// </summary>
        public void DeleteCacheDir()
        {
            string path = _cacheDirPath;
            // With no directory created there is nothing to delete; the stored path is cleared
            // either way.
            if (path != null)
            {
                try
                {
                    // Deletes recursively, including all files in it. A failure, such as a file
                    // still in use, is ignored, so the directory may remain on disk even though
                    // the path is then cleared.
                    Directory.Delete(path, true);
                }
                catch
                {
                }
            }
            _cacheDirPath = null;
        }

        /// <summary>
        /// キャッシュディレクトリ以下のinformationディレクトリのパスを取得する
        /// </summary>
        /// <returns></returns>
        public string GetTempInformationDirPath()
        {
            // This sits directly under the base directory, next to the per-run directories rather
            // than inside one, and this method does not create it.
            return Path.Combine(GetBaseDirPath(), INFORMATION_DIR_NAME);
        }
    }
}
