/*
 * Runs the three content downloaders of one named group as a unit. The constructor points each of
 * them at the group URL and at a shared temp folder under the cache directory. InitializeAsync
 * recreates that temp folder and initializes the downloaders in order. GetDownloadEnumerable
 * merges their download lists. ExtractToLocalAsync rebuilds the group folder at the destination
 * and has each downloader extract into it. Disposal deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EPPlus.Util;
using System.IO;

namespace EPPlus.Data
{
    /// <summary>
    /// 一括でダウンロードするための、グループ情報を抽象化するクラスとします。
    /// </summary>
    public class ContentGroupDownloader : IDisposable
    {
        private static readonly string UPDATEINFO_DIR_NAME
            = "updateinfo";
        /// <summary>
        /// The backslash is written literally, so this relative path assumes Windows separators.
        /// </summary>
        private static readonly string UPDATEINFO_TEMP_DIR_NAME
            = UPDATEINFO_DIR_NAME + "\\" + "temp";

        private Uri _baseUri;
        private string _workingDir;

        /// <summary>
        /// グループ名
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// コンテンツダウンローダー列挙
        /// </summary>
        public IList<ContentDownloader> ContentDownloaders { get; private set; }

        public ContentGroupDownloader(Uri baseUri, string groupName)
        {
            _baseUri = baseUri;
            GroupName = groupName;
            _workingDir = Path.Combine( CacheManager.GetInstance().GetBaseDirPath(), UPDATEINFO_TEMP_DIR_NAME, GroupName);
            var categoryBaseUri = new Uri(_baseUri, GroupName + "/");
            // All three share the same URL and working folder; each appends its own type folder
            // name, so their files do not mix.
            ContentDownloaders = new List<ContentDownloader> { 
                new ContentDownloader(categoryBaseUri, _workingDir, ContentDownloader.ContentType.Templates),
                new ContentDownloader(categoryBaseUri, _workingDir, ContentDownloader.ContentType.Stamps),
                new ContentDownloader(categoryBaseUri, _workingDir, ContentDownloader.ContentType.Backgrounds),
            };

        }


        public async Task InitializeAsync()
        {
            // The folder is wiped first so files left by an earlier run cannot be listed or
            // extracted again.
            if(Directory.Exists(_workingDir))
            {
                Directory.Delete(_workingDir, true);
            }
            Directory.CreateDirectory(_workingDir);

            // Initialization runs one downloader at a time. An exception, such as a catalogue
            // version mismatch, stops the loop and leaves the later downloaders uninitialized.
            foreach (var downloader in ContentDownloaders)
            {
                await downloader.InitializeAsync();
            }
        }

        public IEnumerable<ContentDownloader.DownloadInfo> GetDownloadEnumerable()
        {
           // SelectMany is lazy, so each downloader's InfoJson is read only when the caller
           // enumerates, which must happen after InitializeAsync.
           return ContentDownloaders.SelectMany(o => o.GetDownloadEnumerable());
        }

        /// <summary>
        /// ExtractToLocalAsync
        /// </summary>
        /// <param name="dstPath">ローカルパス</param>
        public async Task<bool> ExtractToLocalAsync(string dstPath)
        {
            string dir = Path.Combine(dstPath, GroupName);
            // 前の残りかすディレクトリは不要

            if(Directory.Exists(dir))
            {
                // A failed delete is ignored, and extraction continues over whatever remains.
                try
                {
                    Directory.Delete(dir, true);
                }
                catch
                {

                }
            }
             // 作り直し
            Directory.CreateDirectory(dir);

            foreach (var downloader in ContentDownloaders)
            {
                // Each downloader's result is ignored, so this method returns true whenever no
                // exception is thrown, even if every catalogue is missing.
                await downloader.ExtractToLocalAsync(dir);
            }


            return true;
        }

        ~ContentGroupDownloader()
        {
            Dispose(false);
        }

        public bool IsDisposed { get; protected set; }

        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);
        }

        public void Dispose()
        {
			Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            // Runs for both explicit disposal and finalization; the temp folder is deleted and any
            // failure is ignored.
            if (Directory.Exists(_workingDir))
            {
                try
                {
                    Directory.Delete(_workingDir, true);
                }
                catch
                {

                }
            }
            IsDisposed = true;
        }

    }

}
