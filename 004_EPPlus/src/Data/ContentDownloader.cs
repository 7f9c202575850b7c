/*
 * Downloads one content type's catalogue and zip files and then unpacks them into a local folder.
 * InitializeAsync must run first: it creates the working folders, downloads _info.json and reads
 * it into InfoJson. GetDownloadEnumerable then lists the zips named by the categories in InfoJson,
 * for the caller to fetch into the working directory. ExtractToLocalAsync unpacks whichever of
 * those zips exist into the destination. When InfoJson stays null, the listing is empty and
 * extraction returns false. Every local path is checked with IsInsideDir, so category ids or zip
 * entry names that resolve outside their base folder are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using EPPlus.Util;
using Ionic.Zip;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// テンプレート、プリセット、パターン、スタンプなどコンテンツのダウンロードを行うクラスです。
    /// </summary>
    public class ContentDownloader : IDisposable
    {
        private static readonly string INFOJSON_NAME = "_info.json";
        /// <summary>
        /// Summary zips use this folder name in three places: under the working directory, under
        /// the download URL, and at the extraction destination.
        /// </summary>
        private static readonly string INFOFILES_DIR_NAME = "infofiles";
        private Uri _baseUri;
        private string _workingDir;
        private WebClientWithTimeout _webClient;

        /// <summary>
        /// コンテンツタイプ
        /// </summary>
        public enum ContentType
        {
            Templates = 0,
            Stamps,
            Backgrounds,

        };

        /// <summary>
        /// Pairs one remote zip with the local path to save it to. SaveDir holds a full file path
        /// ending in the category id plus ".zip", not a folder.
        /// </summary>
        public class DownloadInfo
        {

            /// <summary>
            /// ダウンロードURL
            /// </summary>
            public Uri Uri { get; private set; }
            /// <summary>
            /// 保存先ディレクトリ
            /// </summary>
            public string SaveDir { get; private set;}
            public DownloadInfo(Uri uri, string dir)
            {
                Uri = uri;
                SaveDir = dir;
            }
        }

        /// <summary>
        /// コンテンツタイプ
        /// </summary>
        public ContentType Type { get; private set; }
        /// <summary>
        /// info.json情報
        /// </summary>
        public TemplateCategoryRoot InfoJson { get; private set; }

        public ContentDownloader(Uri baseUri, string workingDir, ContentType type)
        {
            Type = type;
            string typeName = GetTypeName();
            // The trailing slash matters because relative Uri resolution replaces the last segment
            // of a base without one. With it, "_info.json" resolves to base/Type/_info.json rather
            // than replacing "Type".
            _baseUri = new Uri(baseUri, typeName + "/");
            _workingDir = Path.Combine(workingDir, typeName);
            // 30000 is passed as the client's timeout setting, and the client is reused for every
            // download made by this instance.
            _webClient = new WebClientWithTimeout(30000);
        }

        public async Task InitializeAsync()
        {
            // Both folders must exist before the download, because the file is written straight
            // into _workingDir and the zips are later saved under infofiles.
            Directory.CreateDirectory(_workingDir);
            Directory.CreateDirectory(Path.Combine(_workingDir, INFOFILES_DIR_NAME));

            try
            {
                var url = new Uri(_baseUri, INFOJSON_NAME);

                // info.json
                await _webClient.DownloadFileTaskAsync(url, Path.Combine(_workingDir, INFOJSON_NAME));

                ReadInfoJson();
            }
            catch (WebException e)
            {
                // The enum has only these three values, so a WebException is rethrown only for an
                // out-of-range Type. For the normal types a failed download skips ReadInfoJson and
                // leaves InfoJson null.
                if (Type != ContentType.Templates && Type != ContentType.Stamps && Type != ContentType.Backgrounds)
                {
                    throw e;
                }
            }
        }

        private string GetTypeName()
        {
            string typeName = String.Empty;
            // An unmapped Type yields an empty string, which makes every path and URL built from
            // it collapse onto the parent folder.
            switch (Type)
            {
                case ContentType.Templates:
                    typeName = AppConfig.TemplatesDirName;
                    break;
                case ContentType.Stamps:
                    typeName = AppConfig.StampsDirName;
                    break;
                case ContentType.Backgrounds:
                    typeName = AppConfig.BgPatternsDirName;
                    break;
            }
            return typeName;
        }

        private void ReadInfoJson()
        {
            var infoJsonPath = Path.Combine(_workingDir, INFOJSON_NAME);

            // info.jsonファイルから読み込む
            if(!File.Exists(infoJsonPath))
            {
                throw new FileNotFoundException();
            }
            // The file is read as UTF-8, the encoding named by Encoding.UTF8.BodyName.
            using (var sr = new StreamReader(infoJsonPath, Encoding.GetEncoding(Encoding.UTF8.BodyName)))
            {
                var content = sr.ReadToEnd();
                this.InfoJson = JsonConvert.DeserializeObject<TemplateCategoryRoot>(content);
            }

            // 現状のデータと照らし合わせてチェック。
            if(InfoJson.version < TemplateCategoryRoot.CurrentVersion || InfoJson.version > TemplateCategoryRoot.CurrentVersion)
            {
                // フォーマットが古い時、新しい時はエラー
                throw new Exception();
            }
        }

        public IEnumerable<DownloadInfo> GetDownloadEnumerable()
        {
            // Without a parsed catalogue nothing is listed.
            if(InfoJson == null)
            {
                yield break;
            }

            // info.jsonのカテゴリごとのダウンロードURLを列挙する
            foreach(var item in InfoJson.categories)
            {
                // For example, an id of "..\x" resolves to _workingDir\x.zip, which lies outside
                // infofiles, so that category is skipped.
                string saveDir = Path.Combine(_workingDir, INFOFILES_DIR_NAME, item.id + ".zip");
                if (!IsInsideDir(Path.Combine(_workingDir, INFOFILES_DIR_NAME), saveDir))
                {
                    continue;
                }
                yield return new DownloadInfo(new Uri(_baseUri, INFOFILES_DIR_NAME + "/" + item.id + ".zip"),
                    saveDir);
            }

            // Templates have only summary zips. Other types also get one data zip per category,
            // stored directly under _workingDir.
            if (Type != ContentType.Templates)
            {
                foreach (var item in InfoJson.categories)
                {
                    string saveDir = Path.Combine(_workingDir,  item.id + ".zip");
                    if (!IsInsideDir(_workingDir, saveDir))
                    {
                        continue;
                    }
                    yield return new DownloadInfo(new Uri(_baseUri, item.id + ".zip"),
                        saveDir);
                }
            }
        }


        public async Task<bool> ExtractToLocalAsync(string dstPath)
        {
            // False tells the caller that InitializeAsync produced no catalogue.
            if (InfoJson == null)
            {
                return false;
            }

            string targetDir = Path.Combine(dstPath, GetTypeName());

            // The info.json copy below does not overwrite, so targetDir must not already contain
            // one. ContentGroupDownloader deletes the group folder before calling this method.
            Directory.CreateDirectory(targetDir);

            // info.json
            File.Copy(Path.Combine(_workingDir, INFOJSON_NAME), Path.Combine(targetDir, INFOJSON_NAME));

            // サマリ情報zip
            foreach (var item in InfoJson.categories)
            {
                string src = Path.Combine(_workingDir, INFOFILES_DIR_NAME, item.id + ".zip");
                // A null id becomes "", which makes dst the infofiles folder itself. IsInsideDir
                // accepts that, because both paths end in the same separator.
                string dst = Path.Combine(targetDir, INFOFILES_DIR_NAME, item.id ?? "");
                // The source must have been downloaded, and both source and destination must stay
                // inside their base folders, or the category is silently skipped.
                if (File.Exists(src) && IsInsideDir(Path.Combine(targetDir, INFOFILES_DIR_NAME), dst)
                    && IsInsideDir(Path.Combine(_workingDir, INFOFILES_DIR_NAME), src))
                {
                    using (var zipFile = ZipFile.Read(src))
                    {
                        zipFile.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;

                        // Each zip is fully extracted before the next is opened, because every
                        // TaskUtil.Run is awaited inside the using block.
                        await TaskUtil.Run(() =>
                        {
                            ExtractAllInside(zipFile, dst);
                        });

                    }
                }
            }

            // データファイルzip
            if (Type != ContentType.Templates)
            {
                // Data zips unpack into targetDir\id, next to the infofiles folder.
                foreach (var item in InfoJson.categories)
                {
                    string src = Path.Combine(_workingDir,  item.id + ".zip");
                    string dst = Path.Combine(targetDir,  item.id ?? "");
                    if (File.Exists(src) && IsInsideDir(targetDir, dst) && IsInsideDir(_workingDir, src))
                    {
                        using (var zipFile = ZipFile.Read(src))
                        {
                            zipFile.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;

                            await TaskUtil.Run(() =>
                            {
                                ExtractAllInside(zipFile, dst);
                            });
                        }
                    }
                }
            }
            return true;
        }

        private static bool IsInsideDir(string baseDir, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Appending a separator prevents prefix false positives. Base C:\a\b becomes "C:\a\b\"
            // and C:\a\bc\x becomes "C:\a\bc\x\", which does not start with it, so the result is
            // false.
            string basePath = Path.GetFullPath(baseDir).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            // Comparison ignores case, matching Windows path rules.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static void ExtractAllInside(ZipFile zipFile, string dst)
        {
            foreach (ZipEntry entry in zipFile)
            {
                // Entries whose names resolve outside dst, such as "../x.txt", are skipped. The
                // rest overwrite existing files.
                if (IsInsideDir(dst, Path.Combine(dst, entry.FileName)))
                {
                    entry.Extract(dst, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        ~ContentDownloader()
        {
            // The finalizer passes false, so the web client is left alone and only IsDisposed is
            // set.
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
            // The web client is released only on an explicit Dispose call.
            if (disposing)
            {
                _webClient.Dispose();
            }
            IsDisposed = true;
        }

    }

}
