/*
 * Checks a remote server for updated template categories and postcode data, works out what must be
 * downloaded, fetches and extracts it under a per-user folder, and records what is installed in
 * local JSON files. A caller first runs UpdateCheck or UpdatePostcodeCheck. These resolve the base
 * URI, read both the saved JSON and the server (or working-directory) JSON, and fill a download
 * queue through MergeUpdateInfoData or AddPostcodeData. DownloadUpdateContentAsync or
 * DownloadUpdatePostcodeAsync then fetch and extract the files, and RefreshUpdateInfoJson or
 * RefreshUpdatePostcodeJson write the new saved state. All steps share the fields of one lazily
 * created instance, so queues, flags and cached URIs persist between calls until Initialize or the
 * Init...Flag methods reset them. Search keywords and external template folders are gathered from
 * the same base directory.
 */
using EPPlus.Dialog;
using EPPlus.Port;
using EPPlus.Properties;
using EPPlus.UI;
using EPPlus.Util;
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace EPPlus.Data
{
    public class UpdateInfoManager
    {
        /// <summary>
        /// Names of files kept directly in the base directory; _search.json is looked up inside
        /// each category subfolder instead.
        /// </summary>
        private static readonly string UPDATEINFO_JSON_FILENAME = "updateinfo.json";
        private static readonly string UPDATEPOSTCODE_JSON_FILENAME = "updatepostcode.json";
        private static readonly string SEARCH_JSON_FILENAME = "_search.json";
        /// <summary>
        /// Subfolder of the cache base directory where downloaded JSON and the postcode zip are
        /// staged before use.
        /// </summary>
        private static readonly string UPDATEINFO_TEMP_DIR_NAME = "updateinfo";

        public static readonly string TEMPLATES_DIR_NAME = "Templates";
        public static readonly string POSTCODE_ZIP_NAME = "PostcodeData.zip";
        /// <summary>
        /// Relative path resolved against the update-info base URI with new Uri(base, relative), so
        /// the zip comes from a subpath of that base.
        /// </summary>
        public static readonly string POSTCODE_ZIP_PATH = "PostcodeData/PostcodeData.zip";
        public static readonly string POSTCODE_CSV_FILENAME = "PostcodeList.csv";
        /// <summary>
        /// Category version string compared by exact string equality: an external template folder
        /// whose server entry still has this version is not queued for download, and
        /// GetExtTemplateDirPathInfo prefers the external folder for it.
        /// </summary>
        private static readonly string TEMPLATE_DIRECTORY_INITIAL_VERSION = "1.0";

        #region Singleton
        private static UpdateInfoManager _instance = null;

        /// <summary>
        /// Creates the single instance on the first call; the constructor runs Initialize, so any
        /// instance returned already has its local and temp folders created.
        /// </summary>
        public static UpdateInfoManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new UpdateInfoManager();
            }
            return _instance;
        }

        private UpdateInfoManager()
        {
            Initialize();
        }

        /// <summary>
        /// Creates the base and temp folders if absent and resets the download queues and cached
        /// base URI; runs once per instance.
        /// </summary>
        private void Initialize()
        {
            _localBaseDir = GetUpdateInfoBaseDirPath();
            if (!Directory.Exists(_localBaseDir))
            {
                Directory.CreateDirectory(_localBaseDir);
            }
            // Temp folder for downloaded updateinfo.json copies, named with a timestamp and GUID
            // by UpdateCheck.
            _tempUpdateInfoDirPath = Path.Combine(CacheManager.GetInstance().GetBaseDirPath(), UPDATEINFO_TEMP_DIR_NAME);
            if (!Directory.Exists(_tempUpdateInfoDirPath))
            {
                Directory.CreateDirectory(_tempUpdateInfoDirPath);
            }
            // Resolves to the same path as the line above, so info and postcode temp files share
            // one directory and DeleteTempFile clears both kinds.
            _tempUpdatePostcodeDirPath = Path.Combine(CacheManager.GetInstance().GetBaseDirPath(), UPDATEINFO_TEMP_DIR_NAME);
            if (!Directory.Exists(_tempUpdatePostcodeDirPath))
            {
                Directory.CreateDirectory(_tempUpdatePostcodeDirPath);
            }
            // Setting _needsDownloadPostcode to null here overrides its field initializer, so
            // IsNeedsDownload stays false until AddPostcodeData queues something.
            _needsDownloadCategories.Clear();
            _latestUpdateInfoUri = null;
            _needsDownloadPostcode = null;
        }
        #endregion

        #region Localbase
        private string _localBaseDir;
        public string LocalBaseDir
        {
            get { return _localBaseDir; }
            private set { _localBaseDir = value; }
        }
        /// <summary>
        /// Same path as LocalBaseDir: downloaded categories are extracted as subfolders here, and
        /// DeleteOldDirectory and GetExtTemplateDirPathInfo build category paths from it.
        /// </summary>
        public string TemplatesBaseDir
        {
            get { return _localBaseDir; }
        }

        /// <summary>
        /// Per-user folder under LocalApplicationData with a fixed two-level subpath; it holds the
        /// saved JSON files, the category folders and the extracted postcode CSV.
        /// </summary>
        private string GetUpdateInfoBaseDirPath()
        {
            string categoriesBaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixvomex_Mivolix_Corporation\\PhotoPlus");
            return categoriesBaseDir;
        }
        #endregion

        #region BaseURI
        /// <summary>
        /// Base URI for updateinfo.json, category content, search files and the postcode zip;
        /// GetLatestUpdateInfoUri fetches it only while it is null, and Initialize resets it.
        /// </summary>
        private Uri _latestUpdateInfoUri;
        public Uri LatestUpdateInfoUri
        {
            get { return _latestUpdateInfoUri; }
            set { _latestUpdateInfoUri = value; }
        }
        public bool IsLatestUpdateInfoUriCached
        {
            get { return (_latestUpdateInfoUri != null); }
        }

        /// <summary>
        /// Set by GetTemplatesDownloadUri; unlike the update-info URI it is fetched again on every
        /// call and overwritten.
        /// </summary>
        private Uri _templatesDownloadUri;
        public Uri TemplatesDownloadUri
        {
            get { return _templatesDownloadUri; }
            set { _templatesDownloadUri = value; }
        }
        public bool IsTemplatesDownloadUriCached
        {
            get { return (_templatesDownloadUri != null); }
        }

        /// <summary>
        /// Set by GetCreatePlusTemplatesDownloadUri, which also fetches on every call; a failed
        /// fetch leaves the previous value in place.
        /// </summary>
        private Uri _createPlusTemplatesDownloadUri;
        public Uri CreatePlusTemplatesDownloadUri
        {
            get { return _createPlusTemplatesDownloadUri; }
            set { _createPlusTemplatesDownloadUri = value; }
        }
        public bool IsCreatePlusTemplatesDownloadUriCached
        {
            get { return (_createPlusTemplatesDownloadUri != null); }
        }
        #endregion

        #region UpdateInfo(updateinfo.json)
        /// <summary>
        /// Categories to download. MergeUpdateInfoData appends to it and UpdateCheck does not clear
        /// it first, so entries build up across checks until InitNeedDownloadCategoriesFlag or
        /// Initialize clears them.
        /// </summary>
        private List<UpdateInfo> _needsDownloadCategories = new List<UpdateInfo>();
        public List<UpdateInfo> NeedsDownloadCategories
        {
            get { return _needsDownloadCategories; }
        }
        /// <summary>
        /// Refers to the category queue; IsNeedsDownload below refers to the postcode queue.
        /// </summary>
        public bool NeedsDownload
        {
            get { return _needsDownloadCategories.Count > 0; }
        }

        /// <summary>
        /// Saved updateinfo.json as read by UpdateCheck; DeleteOldDirectory later trims its list to
        /// entries still in the merged list, and that trimmed form is written back to disk.
        /// </summary>
        private UpdateInfoRoot _oldUpdateInfoData;
        public UpdateInfoRoot OldUpdateInfoData
        {
            get { return _oldUpdateInfoData; }
        }
        /// <summary>
        /// Server copy of updateinfo.json, or the working-directory copy when one exists; input to
        /// MergeUpdateInfoData.
        /// </summary>
        private UpdateInfoRoot _newUpdateInfoData;

        /// <summary>
        /// Directory list kept after a check, in server-list order: new entries where added or
        /// changed, old entries where unchanged or held back by region.
        /// </summary>
        private UpdateInfoRoot _margedUpdateInfoData;
        public UpdateInfoRoot MargedUpdateInfoData
        {
            get { return _margedUpdateInfoData; }
            set
            {
                _margedUpdateInfoData = value;
            }
        }

        private string _tempUpdateInfoDirPath;
        public string TempUpdateInfoDirPath
        {
            get { return _tempUpdateInfoDirPath; }
        }

        /// <summary>
        /// Set when the server file's format version is above UpdateInfoRoot.CurrentVersion; only
        /// InitNeedUpdateAppFlag clears it.
        /// </summary>
        private bool _isServerUpdateInfoJsonVersionUnsupported = false;

        public bool IsServerUpdateInfoJsonVersionUnsupported
        {
            get { return _isServerUpdateInfoJsonVersionUnsupported; }
        }

        /// <summary>
        /// Fetched on a best-effort basis when an unsupported server format is found; it stays null
        /// if that fetch fails.
        /// </summary>
        private Uri _appUpdateUrl;

        public Uri AppUpdateUri
        {
            get { return _appUpdateUrl; }
        }

        public bool IsAppUpdateUrlCached
        {
            get { return _appUpdateUrl != null; }
        }
        #endregion

        #region UpdatePostcode(updatepostcode.json)
        /// <summary>
        /// Postcode data queued for download; Initialize replaces this initial object with null.
        /// </summary>
        private UpdatepostcodeRoot _needsDownloadPostcode = new UpdatepostcodeRoot();
        public UpdatepostcodeRoot NeedsDownloadPostcode
        {
            get { return _needsDownloadPostcode; }
        }
        /// <summary>
        /// True once AddPostcodeData has queued postcode data; InitNeedDownloadPostcodeFlag sets it
        /// back to false.
        /// </summary>
        public bool IsNeedsDownload
        {
            get { return _needsDownloadPostcode != null; }
        }

        /// <summary>
        /// Saved updatepostcode.json as read by UpdatePostcodeCheck; AddPostcodeData compares its
        /// version with the server's.
        /// </summary>
        private UpdatepostcodeRoot _oldUpdatePostcodeData;
        public UpdatepostcodeRoot OldUpdatePostcodeData
        {
            get { return _oldUpdatePostcodeData; }
        }
        /// <summary>
        /// Server (or working-directory) postcode data; RefreshUpdatePostcodeJson writes this
        /// object as the saved file.
        /// </summary>
        private UpdatepostcodeRoot _newUpdatePostcodeData;

        /// <summary>
        /// Replaced as a whole each time LoadSearchJson runs.
        /// </summary>
        public SearchRoot SearchRootData
        {
            get; set;
        }

        private string _tempUpdatePostcodeDirPath;
        public string TempUpdatePostcodeDirPath
        {
            get { return _tempUpdatePostcodeDirPath; }
        }

        /// <summary>
        /// Same role as the update-info flag, set from the postcode file's formatVersion.
        /// </summary>
        private bool _isServerUpdatePostcodeJsonVersionUnsupported = false;

        public bool IsServerUpdatePostcodeJsonVersionUnsupported
        {
            get { return _isServerUpdatePostcodeJsonVersionUnsupported; }
        }
        #endregion

        #region updateinfo.json Check
        [Serializable]
        internal class NetworkDisableException : Exception
        {
            public NetworkDisableException() { }
            public NetworkDisableException(string message) : base(message) { }
        }

        /// <summary>
        /// Thrown by both check methods when no base URI could be resolved.
        /// </summary>
        [Serializable]
        internal class ConnectServerException : Exception
        {
            public ConnectServerException() { }
            public ConnectServerException(string message) : base(message) { }
        }

        /// <summary>
        /// Thrown when a download throws or leaves no temp file behind.
        /// </summary>
        [Serializable]
        internal class FailedDownloadFileException : Exception
        {
            public FailedDownloadFileException() { }
            public FailedDownloadFileException(string message) : base(message) { }
        }

        /// <summary>
        /// Thrown when a strict read of the saved or new JSON fails, or when the new data
        /// deserializes to null.
        /// </summary>
        [Serializable]
        internal class ParseJsonException : Exception
        {
            public ParseJsonException() { }
            public ParseJsonException(string message) : base(message) { }
        }

        /// <summary>
        /// Thrown by both check methods when the server's format version is newer than this
        /// build's, after the app update URL has been tried.
        /// </summary>
        [Serializable]
        internal class UpdateInfoJsonVersionUnmatchException : Exception
        {
            public UpdateInfoJsonVersionUnmatchException() { }
            public UpdateInfoJsonVersionUnmatchException(string message) : base(message) { }
        }

        /// <summary>
        /// Fills the category queue from updateinfo.json. It returns true or throws one of the
        /// nested exceptions, so callers use the exception type to tell which stage failed.
        /// </summary>
        public async Task<bool> UpdateCheck()
        {
            // GetLatestUpdateInfoUri swallows its own failures, so the cached URI is checked here
            // instead and a null one becomes ConnectServerException.
            await GetLatestUpdateInfoUri();
            if (!IsLatestUpdateInfoUriCached)
            {
                throw new ConnectServerException();
            }
            // An updateinfo.json in the process working directory takes the place of the server
            // copy; that branch downloads nothing and creates no temp file.
            string strLocalPath = Path.Combine(Directory.GetCurrentDirectory(), UPDATEINFO_JSON_FILENAME);
            if (File.Exists(strLocalPath))
            {
                string strServerSavePath = Path.Combine(_localBaseDir, UPDATEINFO_JSON_FILENAME);

                UpdateInfoRoot readOldUpdateInfoData = null;
                if (File.Exists(strServerSavePath))
                {
                    try
                    {
                        // Lenient read that ignores unknown members, used only to read the
                        // version; a broken saved file leaves this null instead of failing the
                        // check.
                        readOldUpdateInfoData = ReadUpdateInfoJsonFile(strServerSavePath, MissingMemberHandling.Ignore);
                    }
                    catch
                    {
                    }
                }

                UpdateInfoRoot readNewUpdateInfoData = null;
                if (File.Exists(strLocalPath))
                {
                    try
                    {
                        readNewUpdateInfoData = ReadUpdateInfoJsonFile(strLocalPath, MissingMemberHandling.Ignore);
                    }
                    catch
                    {
                    }
                }
                // If the server format is newer than this build understands, the flag is set, the
                // app update URL is tried with errors ignored, and the method stops before
                // anything local is touched.
                if (readNewUpdateInfoData != null && readNewUpdateInfoData.version > UpdateInfoRoot.CurrentVersion)
                {
                    _isServerUpdateInfoJsonVersionUnsupported = true;
                    try
                    {
                        this._appUpdateUrl = await GoMivolix.GetAppUpdateURLAsync();
                    }
                    catch
                    {
                    }
                    throw new UpdateInfoJsonVersionUnmatchException();
                }

                // If the saved file is in another format, every category folder it lists and the
                // file itself are deleted, so the strict read below finds no saved file.
                if (readOldUpdateInfoData != null && readOldUpdateInfoData.version != UpdateInfoRoot.CurrentVersion)
                {
                    DeleteLocalDownloadTemplateData();
                }

                // Strict reads with MissingMemberHandling.Error: any JSON property without a
                // matching member throws, and that becomes ParseJsonException.
                try
                {
                    if (File.Exists(strServerSavePath))
                    {
                        _oldUpdateInfoData = ReadUpdateInfoJsonFile(strServerSavePath, MissingMemberHandling.Error);
                    }
                    _newUpdateInfoData = ReadUpdateInfoJsonFile(strLocalPath, MissingMemberHandling.Error);
                }
                catch
                {
                    DeleteTempFile();
                    throw new ParseJsonException();
                }
                // Empty text or a JSON null deserializes to null rather than throwing, so a null
                // result is checked separately.
                if (_newUpdateInfoData == null)
                {
                    throw new ParseJsonException();
                }

                // Merge must run first: DeleteOldDirectory compares the old list against the
                // merged one and then trims the old list.
                MergeUpdateInfoData();
                DeleteOldDirectory();

                // Writes the trimmed old list, not the merged one, so dropped categories leave the
                // saved file while kept entries keep their pre-download versions until
                // RefreshUpdateInfoJson runs.
                if (File.Exists(strServerSavePath))
                {
                    string jsonData = JsonConvert.SerializeObject(_oldUpdateInfoData, Formatting.Indented);
                    WriteUpdateInfoJsonDataToLocalFile(jsonData, UPDATEINFO_JSON_FILENAME);
                }
            }
            else
            {
                // new Uri(base, name) replaces the last path segment unless the base ends with
                // '/'; for example, a base of .../info/ gives .../info/updateinfo.json.
                Uri infoJsonUri = new Uri(_latestUpdateInfoUri, UPDATEINFO_JSON_FILENAME);
                // Name is a yyyyMMdd_HHmmss_ timestamp plus a GUID, so two checks in the same
                // second still get different files.
                string tempFilePath = Path.Combine(_tempUpdateInfoDirPath, DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString() + ".json");

                try
                {
                    DownloadFile(infoJsonUri, tempFilePath);
                }
                catch
                {
                    // The original download error is replaced and not kept as an inner exception.
                    throw new FailedDownloadFileException();
                }

                string strServerSavePath = Path.Combine(_localBaseDir, UPDATEINFO_JSON_FILENAME);

                UpdateInfoRoot readOldUpdateInfoData = null;
                if (File.Exists(strServerSavePath))
                {
                    try
                    {
                        readOldUpdateInfoData = ReadUpdateInfoJsonFile(strServerSavePath, MissingMemberHandling.Ignore);
                    }
                    catch
                    {
                    }
                }

                UpdateInfoRoot readNewUpdateInfoData = null;
                // A download that returned without leaving a file is treated as a failed download.
                if (File.Exists(tempFilePath))
                {
                    try
                    {
                        readNewUpdateInfoData = ReadUpdateInfoJsonFile(tempFilePath, MissingMemberHandling.Ignore);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    throw new FailedDownloadFileException();
                }
                if (readNewUpdateInfoData != null && readNewUpdateInfoData.version > UpdateInfoRoot.CurrentVersion)
                {
                    _isServerUpdateInfoJsonVersionUnsupported = true;
                    try
                    {
                        this._appUpdateUrl = await GoMivolix.GetAppUpdateURLAsync();
                    }
                    catch
                    {
                    }
                    throw new UpdateInfoJsonVersionUnmatchException();
                }

                if (readOldUpdateInfoData != null && readOldUpdateInfoData.version != UpdateInfoRoot.CurrentVersion)
                {
                    DeleteLocalDownloadTemplateData();
                }

                try
                {
                    if (File.Exists(strServerSavePath))
                    {
                        _oldUpdateInfoData = ReadUpdateInfoJsonFile(strServerSavePath, MissingMemberHandling.Error);
                    }
                    _newUpdateInfoData = ReadUpdateInfoJsonFile(tempFilePath, MissingMemberHandling.Error);
                }
                catch
                {
                    DeleteTempFile();
                    throw new ParseJsonException();
                }
                if (_newUpdateInfoData == null)
                {
                    throw new ParseJsonException();
                }

                MergeUpdateInfoData();
                DeleteOldDirectory();

                if (File.Exists(strServerSavePath))
                {
                    string jsonData = JsonConvert.SerializeObject(_oldUpdateInfoData, Formatting.Indented);
                    WriteUpdateInfoJsonDataToLocalFile(jsonData, UPDATEINFO_JSON_FILENAME);
                }

                // On success, only this branch clears the temp folder; the working-directory
                // branch created no temp file.
                DeleteTempFile();
            }
            return true;
        }

        /// <summary>
        /// Refreshes _search.json in every category folder from the server; returns false only when
        /// no base URI could be resolved.
        /// </summary>
        public async Task<bool> DownloadSearchJson()
        {
            await GetLatestUpdateInfoUri();
            if (IsLatestUpdateInfoUriCached)
            {
                // Every subfolder of the base directory is treated as a category, and its folder
                // name is used as the path segment under the base URI.
                foreach (string dir in Directory.EnumerateDirectories(_localBaseDir))
                {
                    string categoriesDirName = Path.GetFileName(dir);
                    Uri searchJsonUri = new Uri(_latestUpdateInfoUri, categoriesDirName + "/" + SEARCH_JSON_FILENAME);
                    string strSearchLocalPath = Path.Combine(dir, SEARCH_JSON_FILENAME);
                    if (File.Exists(strSearchLocalPath))
                    {
                        // The old copy is deleted before downloading, so a failed download leaves
                        // that folder without a search file rather than with a stale one.
                        File.Delete(strSearchLocalPath);
                    }
                    // Errors are not caught, so one failed download ends the loop and later
                    // folders keep their current files.
                    DownloadFile(searchJsonUri, strSearchLocalPath);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gathers keywords from every category's _search.json into a fresh SearchRootData and
        /// deletes files whose format does not match.
        /// </summary>
        public void LoadSearchJson()
        {
            SearchRootData = new SearchRoot();
            SearchRootData.keywords = new List<Keyword>();
            foreach (string dir in Directory.EnumerateDirectories(_localBaseDir))
            {
                string strSearchLocalPath = Path.Combine(dir, SEARCH_JSON_FILENAME);
                if (File.Exists(strSearchLocalPath))
                {
                    // A malformed file throws out of this method; a file that parses to null or
                    // has another formatVersion is deleted.
                    SearchRoot tmp = ReadSearchJsonFile(strSearchLocalPath, MissingMemberHandling.Ignore);
                    if (tmp?.formatVersion == SearchRoot.CurrentFormatVersion)
                    {
                        SearchRootData.keywords.AddRange(tmp.keywords);
                    }
                    else
                    {
                        File.Delete(strSearchLocalPath);
                    }
                }
            }

            // Keeps the first keyword for each key, in folder enumeration order; for example, keys
            // a, b, a become a, b.
            SearchRootData.keywords = SearchRootData.keywords
                .GroupBy(keyword => keyword.key)
                .Select(group => group.First())
                .ToList();
        }

        /// <summary>
        /// Same flow as UpdateCheck for updatepostcode.json, with formatVersion as the
        /// compatibility check. It ends in AddPostcodeData instead of a merge and writes nothing to
        /// the saved file.
        /// </summary>
        public async Task<bool> UpdatePostcodeCheck()
        {
            await GetLatestUpdateInfoUri();
            if (!IsLatestUpdateInfoUriCached)
            {
                throw new ConnectServerException();
            }
            string strLocalPath = Path.Combine(Directory.GetCurrentDirectory(), UPDATEPOSTCODE_JSON_FILENAME);
            if (File.Exists(strLocalPath))
            {
                string strServerSavePath = Path.Combine(_localBaseDir, UPDATEPOSTCODE_JSON_FILENAME);

                UpdatepostcodeRoot readOldUpdatepostcodeData = null;
                if (File.Exists(strServerSavePath))
                {
                    try
                    {
                        readOldUpdatepostcodeData = ReadUpdatePostcodeJsonFile(strServerSavePath, MissingMemberHandling.Ignore);
                    }
                    catch
                    {
                    }
                }

                UpdatepostcodeRoot readNewUpdatepostcodeData = null;
                if (File.Exists(strLocalPath))
                {
                    try
                    {
                        readNewUpdatepostcodeData = ReadUpdatePostcodeJsonFile(strLocalPath, MissingMemberHandling.Ignore);
                    }
                    catch
                    {
                    }
                }
                // Reuses UpdateInfoJsonVersionUnmatchException, so callers tell the two checks
                // apart by which one they called or by the postcode flag.
                if (readNewUpdatepostcodeData != null && readNewUpdatepostcodeData.formatVersion > UpdatepostcodeRoot.CurrentVersion)
                {
                    _isServerUpdatePostcodeJsonVersionUnsupported = true;
                    try
                    {
                        this._appUpdateUrl = await GoMivolix.GetAppUpdateURLAsync();
                    }
                    catch
                    {
                    }
                    throw new UpdateInfoJsonVersionUnmatchException();
                }

                if (readOldUpdatepostcodeData != null && readOldUpdatepostcodeData.formatVersion != UpdatepostcodeRoot.CurrentVersion)
                {
                    // Removes the postcode CSV and the saved updatepostcode.json from the base
                    // directory; the argument is not used for the path.
                    DeleteLocalPostcodeData(_localBaseDir);
                }

                try
                {
                    if (File.Exists(strServerSavePath))
                    {
                        _oldUpdatePostcodeData = ReadUpdatePostcodeJsonFile(strServerSavePath, MissingMemberHandling.Error);
                    }
                    _newUpdatePostcodeData = ReadUpdatePostcodeJsonFile(strLocalPath, MissingMemberHandling.Error);
                }
                catch
                {
                    // DeleteTempFile empties the shared temp folder, which also holds downloaded
                    // postcode JSON.
                    DeleteTempFile();
                    throw new ParseJsonException();
                }
                if (_newUpdatePostcodeData == null)
                {
                    throw new ParseJsonException();
                }

                // Can throw FormatException when a version string is not numeric; it is not caught
                // here.
                AddPostcodeData();
            }
            else
            {
                Uri infoJsonUri = new Uri(_latestUpdateInfoUri, UPDATEPOSTCODE_JSON_FILENAME);
                // Placed in the postcode temp path, which is the same folder DeleteTempFile
                // clears.
                string tempFilePath = Path.Combine(_tempUpdatePostcodeDirPath, DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString() + ".json");

                try
                {
                    DownloadFile(infoJsonUri, tempFilePath);
                }
                catch
                {
                    throw new FailedDownloadFileException();
                }

                string strServerSavePath = Path.Combine(_localBaseDir, UPDATEPOSTCODE_JSON_FILENAME);

                UpdatepostcodeRoot readOldUpdatepostcodeData = null;
                if (File.Exists(strServerSavePath))
                {
                    try
                    {
                        readOldUpdatepostcodeData = ReadUpdatePostcodeJsonFile(strServerSavePath, MissingMemberHandling.Ignore);
                    }
                    catch
                    {
                    }
                }

                UpdatepostcodeRoot readNewUpdatepostcodeData = null;
                if (File.Exists(tempFilePath))
                {
                    try
                    {
                        readNewUpdatepostcodeData = ReadUpdatePostcodeJsonFile(tempFilePath, MissingMemberHandling.Ignore);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    throw new FailedDownloadFileException();
                }
                if (readNewUpdatepostcodeData != null && readNewUpdatepostcodeData.formatVersion > UpdatepostcodeRoot.CurrentVersion)
                {
                    _isServerUpdatePostcodeJsonVersionUnsupported = true;
                    try
                    {
                        this._appUpdateUrl = await GoMivolix.GetAppUpdateURLAsync();
                    }
                    catch
                    {
                    }
                    throw new UpdateInfoJsonVersionUnmatchException();
                }

                if (readOldUpdatepostcodeData != null && readOldUpdatepostcodeData.formatVersion != UpdatepostcodeRoot.CurrentVersion)
                {
                    DeleteLocalPostcodeData(_localBaseDir);
                }

                try
                {
                    if (File.Exists(strServerSavePath))
                    {
                        _oldUpdatePostcodeData = ReadUpdatePostcodeJsonFile(strServerSavePath, MissingMemberHandling.Error);
                    }
                    _newUpdatePostcodeData = ReadUpdatePostcodeJsonFile(tempFilePath, MissingMemberHandling.Error);
                }
                catch
                {
                    DeleteTempFile();
                    throw new ParseJsonException();
                }
                if (_newUpdatePostcodeData == null)
                {
                    throw new ParseJsonException();
                }

                AddPostcodeData();

                DeleteTempFile();
            }
            return true;
        }
        #endregion

        #region Get URI
        /// <summary>
        /// Fetches the base URI only while it is not cached. It returns false on error and leaves
        /// the field null, which callers detect through IsLatestUpdateInfoUriCached.
        /// </summary>
        public async Task<bool> GetLatestUpdateInfoUri()
        {
            try
            {
                if (!IsLatestUpdateInfoUriCached)
                {
                    this._latestUpdateInfoUri = await GoMivolix.GetUpdateInfoBaseURLAsync();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        public async Task<bool> GetTemplatesDownloadUri()
        {
            try
            {
                this._templatesDownloadUri = await GoMivolix.GetDownloadBaseURLAsync();
            }
            catch
            {
                return false;
            }
            return true;
        }
        public async Task<bool> GetCreatePlusTemplatesDownloadUri()
        {
            try
            {
                this._createPlusTemplatesDownloadUri = await GoMivolix.GetDownloadCreatePlusBaseURLAsync();
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region DownloadTemplatesAsync
        /// <summary>
        /// Synchronous single-file download; each call builds a new downloader with 5 * 1000 (5000)
        /// as its argument and disposes it afterwards.
        /// </summary>
        public void DownloadFile(Uri uri, string dstPath)
        {
            using (FileDownloader fileDL = new FileDownloader(5 * 1000))
            {
                fileDL.DownloadFile(uri, dstPath);
            }
        }

        /// <summary>
        /// Downloads and extracts every queued category, reporting progress 0–90 for downloads, 90
        /// after them and 100 after extraction.
        /// </summary>
        public async Task DownloadUpdateContentAsync(Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            List<ContentGroupDownloader> groups = new List<ContentGroupDownloader>();

            try
            {
                // One downloader per queued category, built from the base URI and the category's
                // directory name.
                foreach (UpdateInfo group in _needsDownloadCategories)
                {
                    ContentGroupDownloader downloader = new ContentGroupDownloader(_latestUpdateInfoUri, group.directory);
                    groups.Add(downloader);
                }

                // Retries the whole download pass until it succeeds, the token is cancelled, or
                // the user picks Cancel.
                await DownloadAllFiles(groups, progress, cancellationToken);

                progress.Report(new CommonProgressDialog.ProgressInfo(90, false));

                // Extraction runs one group at a time into TemplatesBaseDir, only after every
                // download has finished.
                foreach (ContentGroupDownloader group in groups)
                {
                    await group.ExtractToLocalAsync(this.TemplatesBaseDir);
                }
                progress.Report(new CommonProgressDialog.ProgressInfo(100, false));
                await TaskUtil.Delay(200);
            }
            finally
            {
                // Disposes every downloader created so far, including when download, extraction or
                // cancellation throws.
                foreach (ContentGroupDownloader group in groups)
                {
                    group.Dispose();
                }
            }
        }

        /// <summary>
        /// Downloads the postcode zip and extracts it into the base directory, only when postcode
        /// data is queued.
        /// </summary>
        public async Task DownloadUpdatePostcodeAsync(Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            try
            {
                if (this.IsNeedsDownload)
                {
                    // Same folder as the temp info folder, which the finally block empties.
                    string workingDir = Path.Combine(CacheManager.GetInstance().GetBaseDirPath(), UPDATEINFO_TEMP_DIR_NAME);
                    using (WebClientWithTimeout webClient = new WebClientWithTimeout(2 * 60 * 1000))
                    {
                        // Cancelling the token calls CancelAsync on the client, which aborts the
                        // awaited download.
                        using (CancellationTokenRegistration ctr = cancellationToken.Register(() => { webClient.CancelAsync(); }))
                        {
                            Uri dlUri = new Uri(_latestUpdateInfoUri, POSTCODE_ZIP_PATH);
                            await webClient.DownloadFileTaskAsync(dlUri, Path.Combine(workingDir, POSTCODE_ZIP_NAME));
                        }
                    }
                    using (var zip = ZipFile.Read(Path.Combine(workingDir, POSTCODE_ZIP_NAME)))
                    {
                        zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                        // The existing CSV is deleted before extraction; OverwriteSilently also
                        // replaces any other file the zip contains.
                        if (File.Exists(Path.Combine(GetUpdateInfoBaseDirPath(), POSTCODE_CSV_FILENAME)))
                        {
                            File.Delete(Path.Combine(GetUpdateInfoBaseDirPath(), POSTCODE_CSV_FILENAME));
                        }
                        zip.ExtractAll(GetUpdateInfoBaseDirPath());
                    }
                    progress.Report(new CommonProgressDialog.ProgressInfo(100, false));
                }
            }
            finally
            {
                // This is awaited, so the method returns only after TaskUtil.Delay(1000) and the
                // temp cleanup, on success or failure.
                await TaskUtil.Run(async () =>
                {
                    await TaskUtil.Delay(1000);
                    DeleteTempFile();
                });
            }
        }

        /// <summary>
        /// Runs InitializeAsync on every group and then downloads all their files in parallel; on
        /// failure it asks the user whether to retry.
        /// </summary>
        private static async Task DownloadAllFiles(IEnumerable<ContentGroupDownloader> groups, Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            while (true)
            {
                try
                {
                    // Each attempt restarts progress at 0 and initializes every group again, so a
                    // retry downloads the full list again.
                    progress.Report(new CommonProgressDialog.ProgressInfo(0, true));

                    foreach (ContentGroupDownloader group in groups)
                    {
                        await group.InitializeAsync();
                    }

                    progress.Report(new CommonProgressDialog.ProgressInfo(10, true));

                    IEnumerable<ContentDownloader.DownloadInfo> downloadList = groups.SelectMany(o => o.GetDownloadEnumerable());
                    int downloadCount = 0;
                    int downloadMax = downloadList.Count();
                    // Runs the blocking Parallel.ForEach away from the caller with at most four
                    // downloads at a time.
                    if (!await TaskUtil.Run(() =>
                    {
                        var r = Parallel.ForEach(downloadList, new ParallelOptions { MaxDegreeOfParallelism = 4 }, (item) =>
                        {
                            // Checked before each item: once the token is cancelled, new items
                            // throw and in-flight ones are cancelled through the registration.
                            cancellationToken.ThrowIfCancellationRequested();
                            using (WebClientWithTimeout webClient = new WebClientWithTimeout(-1))
                            {
                                using (CancellationTokenRegistration ctr = cancellationToken.Register(() => { webClient.CancelAsync(); }))
                                {
                                    webClient.DownloadFile(item.Uri, item.SaveDir);
                                    System.Threading.Interlocked.Increment(ref downloadCount);
                                    // Maps completed downloads onto 10..90; for example, 3 of 12
                                    // gives 10 + (int)(0.25 * 80) = 30 and the last item gives 90.
                                    // Interlocked keeps the count right, but reports can arrive
                                    // out of order.
                                    int value = 10 + (int)((float)downloadCount / (float)downloadMax * 80);
                                    progress.Report(new CommonProgressDialog.ProgressInfo(value, true));
                                }
                            }
                        });
                        return r.IsCompleted;
                    }))
                    {
                        throw new OperationCanceledException();
                    }
                }
                catch (Exception)
                {
                    // Cancellation takes priority over retry: with the token cancelled,
                    // OperationCanceledException leaves the method here and no dialog is shown.
                    cancellationToken.ThrowIfCancellationRequested();
                    // Any other failure, including the AggregateException from Parallel.ForEach,
                    // shows a retry/cancel prompt; Cancel becomes DownloadCancelException and any
                    // other answer starts another attempt.
                    var messageBoxResult = MessageBoxUtil.ShowConfirmation(Resources.IDS_A24, Resources.IDS_RETRY, Resources.IDS_CANCEL);
                    if (messageBoxResult == MessageBoxResult.Cancel)
                    {
                        throw new DownloadCancelException();
                    }
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Thrown by DownloadAllFiles when the user declines to retry after a failed download.
        /// </summary>
        [Serializable]
        internal class DownloadCancelException : Exception
        {
            public DownloadCancelException() { }
            public DownloadCancelException(string message) : base(message) { }
        }
        #endregion

        #region UpdateJson
        /// <summary>
        /// After a successful download, builds the saved updateinfo.json from the trimmed old list
        /// plus the downloaded entries, stores it as the merged data and writes it. It requires
        /// MargedUpdateInfoData to be set by UpdateCheck.
        /// </summary>
        public void RefreshUpdateInfoJson()
        {
            UpdateInfoRoot refreshData = new UpdateInfoRoot();
            refreshData.version = MargedUpdateInfoData.version;
            // Assigns the old list object itself, so the edits below also change
            // OldUpdateInfoData.directories.
            refreshData.directories = OldUpdateInfoData != null ? OldUpdateInfoData.directories : new List<UpdateInfo>();
            foreach (UpdateInfo group in _needsDownloadCategories)
            {
                // An entry already saved is replaced in place and keeps its position.
                UpdateInfo findGroup = refreshData.directories.FirstOrDefault(d => { return d.directory == group.directory; });
                if (findGroup != null)
                {
                    int index = refreshData.directories.IndexOf(findGroup);
                    refreshData.directories.Remove(findGroup);
                    refreshData.directories.Insert(index, group);
                }
                else
                {
                    // A new category is inserted at its merged-list index, clamped to the end; for
                    // example, refresh [A, C] with merged [A, B, C] puts B at index 1, and merged
                    // index 5 with two entries appends at 2.
                    UpdateInfo AddFind = MargedUpdateInfoData.directories.FirstOrDefault(d => { return d.directory == group.directory; });
                    if (AddFind != null)
                    {
                        int index = MargedUpdateInfoData.directories.IndexOf(AddFind);
                        if (index > refreshData.directories.Count)
                        {
                            index = refreshData.directories.Count;
                        }
                        refreshData.directories.Insert(index, group);
                    }
                }
            }
            MargedUpdateInfoData = refreshData;
            string localJsonData = JsonConvert.SerializeObject(refreshData, Formatting.Indented);
            WriteUpdateInfoJsonDataToLocalFile(localJsonData, UPDATEINFO_JSON_FILENAME);
        }

        /// <summary>
        /// Saves the server postcode data as updatepostcode.json only when a postcode download was
        /// queued; otherwise the saved file is left unchanged.
        /// </summary>
        public void RefreshUpdatePostcodeJson()
        {
            UpdatepostcodeRoot refreshData = new UpdatepostcodeRoot();
            if (this.IsNeedsDownload)
            {
                string strLocalPath = Path.Combine(_localBaseDir, UPDATEPOSTCODE_JSON_FILENAME);
                if (File.Exists(strLocalPath))
                {
                    File.Delete(strLocalPath);
                }
                string localJsonData = JsonConvert.SerializeObject(_newUpdatePostcodeData, Formatting.Indented);
                WriteUpdateInfoJsonDataToLocalFile(localJsonData, UPDATEPOSTCODE_JSON_FILENAME);
            }
        }
        #endregion

        #region JsonFile
        /// <summary>
        /// Reads a whole file as UTF-8 and deserializes it. It throws FileNotFoundException for a
        /// missing file and passes parse errors to the caller.
        /// </summary>
        private static T ReadJsonFile<T>(string jsonFilePath, MissingMemberHandling settings = MissingMemberHandling.Error)
        {
            try
            {
                if (!File.Exists(jsonFilePath))
                {
                    throw new FileNotFoundException();
                }
                // Encoding.UTF8.BodyName is "utf-8", so the file is decoded as UTF-8.
                StreamReader sr = new StreamReader(jsonFilePath, Encoding.GetEncoding(Encoding.UTF8.BodyName));
                string jsonData = sr.ReadToEnd();
                sr.Close();
                // Error makes any JSON property without a matching member throw; Ignore skips it.
                // Empty text or a JSON null returns null.
                return JsonConvert.DeserializeObject<T>(jsonData, new JsonSerializerSettings { MissingMemberHandling = settings });
            }
            catch (Exception)
            {
                throw;
            }
        }

        private UpdateInfoRoot ReadUpdateInfoJsonFile(string jsonFilePath, MissingMemberHandling settings = MissingMemberHandling.Error)
        {
            return ReadJsonFile<UpdateInfoRoot>(jsonFilePath, settings);
        }

        private UpdatepostcodeRoot ReadUpdatePostcodeJsonFile(string jsonFilePath, MissingMemberHandling settings = MissingMemberHandling.Error)
        {
            return ReadJsonFile<UpdatepostcodeRoot>(jsonFilePath, settings);
        }

        private static SearchRoot ReadSearchJsonFile(string jsonFilePath, MissingMemberHandling settings = MissingMemberHandling.Error)
        {
            return ReadJsonFile<SearchRoot>(jsonFilePath, settings);
        }

        /// <summary>
        /// Writes into the base directory under the given name; used for both updateinfo.json and
        /// updatepostcode.json.
        /// </summary>
        public void WriteUpdateInfoJsonDataToLocalFile(string jsonData, string jsonName)
        {
            string jsonPath = Path.Combine(_localBaseDir, jsonName);
            WriteData(jsonData, jsonPath);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file, and Encoding.UTF8.GetBytes emits no
        /// byte-order mark. Write errors are swallowed, so callers get no sign that a save failed.
        /// </summary>
        private void WriteData(string jsonData, string jsonPath)
        {
            byte[] sendBytes = Encoding.UTF8.GetBytes(jsonData);
            try
            {
                using (FileStream newFile = new FileStream(jsonPath, FileMode.Create, FileAccess.Write))
                {
                    newFile.Write(sendBytes, 0, sendBytes.Length);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region MergeUpdateInfoData
        /// <summary>
        /// Builds the merged list in server order and queues downloads. For example, with saved A
        /// 1.0 and server A 1.1 and B 1.0 (countries JP) in region US, A 1.1 is merged and queued
        /// while B is dropped.
        /// </summary>
        private void MergeUpdateInfoData()
        {
            _margedUpdateInfoData = new UpdateInfoRoot();
            _margedUpdateInfoData.version = _newUpdateInfoData.version;
            _margedUpdateInfoData.directories = new List<UpdateInfo>();

            // Folder names of external template installs, lower-cased invariantly so they can be
            // matched without regard to case.
            List<string> extTemplateDirPathList = AppConfig.GetExtTemplateInstallDirPathList();
            List<string> extTemplateDirNameList = new List<string>();
            if (extTemplateDirPathList != null)
            {
                foreach (string dp in extTemplateDirPathList)
                {
                    string n = Path.GetFileName(dp);
                    extTemplateDirNameList.Add(n.ToLower(CultureInfo.InvariantCulture));
                }
            }
            // Two-letter code of the current region, such as "JP", compared case-sensitively with
            // each entry's countries list.
            string currentRegionCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            // With no saved data, every server entry counts as new.
            if (_oldUpdateInfoData == null)
            {
                foreach (UpdateInfo updateInfo in _newUpdateInfoData.directories)
                {
                    if (updateInfo.notUpdate == true)
                    {
                        continue;
                    }
                    // A null countries list means any region; a list without the current code
                    // drops the entry from both the merged list and the queue.
                    if (updateInfo.countries != null)
                    {
                        string sameRegion = updateInfo.countries.FirstOrDefault((c) => c == currentRegionCode);
                        if (sameRegion == null)
                        {
                            continue;
                        }
                    }
                    _margedUpdateInfoData.directories.Add(updateInfo);
                    // A matching external template folder stands in for the download only while
                    // the server version is still the initial version: "1.0" is merged but not
                    // queued, while "1.1" is also queued.
                    string findExtTemplate = extTemplateDirNameList.FirstOrDefault((n) => n == updateInfo.directory.ToLower(CultureInfo.InvariantCulture));
                    if (findExtTemplate != null)
                    {
                        if (updateInfo.version != TEMPLATE_DIRECTORY_INITIAL_VERSION)
                        {
                            _needsDownloadCategories.Add(updateInfo);
                        }
                    }
                    else
                    {
                        _needsDownloadCategories.Add(updateInfo);
                    }
                }

            }
            else
            {
                foreach (UpdateInfo newUpdateInfo in _newUpdateInfoData.directories)
                {
                    // A notUpdate entry is left out of the merged list, so if it was saved before,
                    // DeleteOldDirectory removes its folder.
                    if (newUpdateInfo.notUpdate == true)
                    {
                        continue;
                    }
                    // Matched by exact, case-sensitive directory name, unlike the external
                    // template match.
                    var oldDir = _oldUpdateInfoData.directories.FirstOrDefault(d => { return d.directory == newUpdateInfo.directory; });
                    if (oldDir == null)
                    {
                        if (newUpdateInfo.countries != null)
                        {
                            string sameRegion = newUpdateInfo.countries.FirstOrDefault((c) => c == currentRegionCode);
                            if (sameRegion == null)
                            {
                                continue;
                            }
                        }

                        _margedUpdateInfoData.directories.Add(newUpdateInfo);
                        string findExtTemplate = extTemplateDirNameList.FirstOrDefault((n) => n == newUpdateInfo.directory.ToLower(CultureInfo.InvariantCulture));
                        if (findExtTemplate != null)
                        {
                            if (newUpdateInfo.version != TEMPLATE_DIRECTORY_INITIAL_VERSION)
                            {
                                _needsDownloadCategories.Add(newUpdateInfo);
                            }
                        }
                        else
                        {
                            _needsDownloadCategories.Add(newUpdateInfo);
                        }
                    }
                    else if (oldDir.version != newUpdateInfo.version)
                    {
                        if (newUpdateInfo.countries != null)
                        {
                            string sameRegion = newUpdateInfo.countries.FirstOrDefault((c) => c == currentRegionCode);
                            if (sameRegion == null)
                            {
                                // Outside the entry's regions, the old entry is kept, so the
                                // installed version stays and nothing is queued.
                                _margedUpdateInfoData.directories.Add(oldDir);
                                continue;
                            }
                        }
                        _margedUpdateInfoData.directories.Add(newUpdateInfo);
                        string findExtTemplate = extTemplateDirNameList.FirstOrDefault((n) => n == newUpdateInfo.directory.ToLower(CultureInfo.InvariantCulture));
                        if (findExtTemplate != null)
                        {
                            if (newUpdateInfo.version != TEMPLATE_DIRECTORY_INITIAL_VERSION)
                            {
                                _needsDownloadCategories.Add(newUpdateInfo);
                            }
                        }
                        else
                        {
                            _needsDownloadCategories.Add(newUpdateInfo);
                        }
                    }
                    else
                    {
                        // Unchanged version: the old entry is kept as is.
                        _margedUpdateInfoData.directories.Add(oldDir);
                    }
                }

            }
        }
        #endregion

        #region AddPostcodeData
        /// <summary>
        /// Queues the server postcode data when there is no saved data or the server version is
        /// higher, as long as the region check passes.
        /// </summary>
        private void AddPostcodeData()
        {
            string currentRegionCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            // Versions are parsed as invariant-culture doubles: old "1.5" with new "2.0" queues,
            // but old "1.9" with new "1.10" does not, because "1.10" parses as 1.1.
            if (_oldUpdatePostcodeData == null || (double.Parse(_oldUpdatePostcodeData.version, CultureInfo.InvariantCulture) < double.Parse(_newUpdatePostcodeData.version, CultureInfo.InvariantCulture)))
            {
                // Starts non-null, so a null countries list means any region; a list without the
                // current code leaves this null and nothing is queued.
                string sameRegion = "";
                if (_newUpdatePostcodeData.countries != null)
                {
                    sameRegion = _newUpdatePostcodeData.countries.FirstOrDefault((c) => c == currentRegionCode);
                }
                if (sameRegion != null)
                {
                    _needsDownloadPostcode = _newUpdatePostcodeData;
                }
            }
        }
        #endregion

        #region DeleteOldDirectory
        /// <summary>
        /// Deletes the folders of saved categories missing from the merged list, then trims the
        /// saved list to entries still merged, in merged order.
        /// </summary>
        private void DeleteOldDirectory()
        {
            if (_margedUpdateInfoData == null)
            {
                return;
            }
            if (_margedUpdateInfoData.directories == null)
            {
                return;
            }
            if (_oldUpdateInfoData != null && _oldUpdateInfoData.directories != null)
            {
                foreach (UpdateInfo oldDir in _oldUpdateInfoData.directories)
                {
                    UpdateInfo findMargedDir = _margedUpdateInfoData.directories.FirstOrDefault(d => { return d.directory == oldDir.directory; });
                    if (findMargedDir == null)
                    {
                        try
                        {
                            // CombineInsideBaseDir returns null for names that resolve outside the
                            // base directory, so those entries are skipped rather than deleted
                            // elsewhere.
                            string path = CombineInsideBaseDir(TemplatesBaseDir, oldDir.directory);
                            if (path != null && Directory.Exists(path))
                            {
                                Directory.Delete(path, true);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Keeps the saved (pre-download) version of each merged entry; categories that are new
            // on the server are not added here.
            if (_oldUpdateInfoData != null)
            {
                List<UpdateInfo> refreshDirectories = new List<UpdateInfo>();
                foreach (UpdateInfo margedDir in _margedUpdateInfoData.directories)
                {
                    UpdateInfo findOldDir = _oldUpdateInfoData.directories.FirstOrDefault(d => d.directory == margedDir.directory);
                    if (findOldDir != null)
                    {
                        refreshDirectories.Add(findOldDir);
                    }
                }
                _oldUpdateInfoData.directories = refreshDirectories;
            }
        }
        #endregion

        #region GetUpdateInfo
        /// <summary>
        /// Builds one formatted line per queued category, joined with newlines, and adds the
        /// postcode line between extra newlines when postcode data is queued.
        /// </summary>
        public string GetUpdateCategoriesMessage()
        {
            string dispCategories = "";
            foreach (UpdateInfo category in _needsDownloadCategories)
            {
                dispCategories += string.Format(CultureInfo.CurrentCulture, Resources.IDS_DOWNLOAD_DIRECTORIES_TEXT_FRMT, category.Name);
                if (category != _needsDownloadCategories.Last())
                {
                    dispCategories += Environment.NewLine;
                }
            }
            if (this.IsNeedsDownload)
            {
                dispCategories += Environment.NewLine + string.Format(CultureInfo.CurrentCulture, Resources.IDS_DOWNLOAD_DIRECTORIES_TEXT_FRMT, _needsDownloadPostcode.Name) + Environment.NewLine;
            }
            return dispCategories;
        }

        /// <summary>
        /// Total queued download size in whole megabytes.
        /// </summary>
        public long GetUpdateCategoriesTotalSize()
        {
            long sizeCategories = 0;

            // Returns 0 whenever no category is queued, without looking at the postcode entry.
            if (_needsDownloadCategories == null || _needsDownloadCategories.Count <= 0)
            {
                return 0;
            }

            foreach (UpdateInfo category in _needsDownloadCategories)
            {
                sizeCategories += category.size;
            }
            // The null-conditional makes the pattern fail when no postcode data is queued, so the
            // postcode size is added only when some is.
            if (_needsDownloadPostcode?.size is long pcDlSize)
            {
                sizeCategories += _needsDownloadPostcode.size;
            }
            // Integer division truncates: 5,767,168 bytes gives 5, and anything under 1,048,576
            // gives 0.
            return (sizeCategories / 1024 / 1024); // to MB

        }

        /// <summary>
        /// Maps template folder paths to a flag: false for external install folders and true for
        /// downloaded category folders under TemplatesBaseDir.
        /// </summary>
        public IDictionary<string, bool> GetExtTemplateDirPathInfo()
        {
            Dictionary<string, bool> extTemplateDirPathInfo = new Dictionary<string, bool>();

            List<string> argInstallDirPathList = AppConfig.GetExtTemplateInstallDirPathList();

            UpdateInfoRoot nowRootInfo = _margedUpdateInfoData;
            if (nowRootInfo == null)
            {
                try
                {
                    // Used when no check has run in this instance: the saved file is read
                    // strictly, and any failure leaves this null.
                    nowRootInfo = ReadUpdateInfoJsonFile(Path.Combine(_localBaseDir, UPDATEINFO_JSON_FILENAME));
                }
                catch { }
            }
            // Saved data in another format is ignored completely, as if there were none.
            if (nowRootInfo != null && nowRootInfo.version != UpdateInfoRoot.CurrentVersion)
            {
                nowRootInfo = null;
            }

            if (argInstallDirPathList == null && nowRootInfo == null)
            {
                return extTemplateDirPathInfo;
            }

            if (argInstallDirPathList != null)
            {
                foreach (string pfPath in argInstallDirPathList)
                {
                    if (nowRootInfo != null && nowRootInfo.directories != null)
                    { // 取得したdirectoriesはカテゴリ群
                        // Compares the downloaded category's name with the external folder's name
                        // without regard to case.
                        UpdateInfo extTemplateInfo = nowRootInfo.directories.FirstOrDefault(i => i.directory.ToLower(CultureInfo.InvariantCulture).Equals(Path.GetFileName(pfPath).ToLower(CultureInfo.InvariantCulture)));
                        if (extTemplateInfo != null)
                        {
                            // Still at the initial version, so the external folder is used and the
                            // entry is removed so the loop below does not add it. When nowRootInfo
                            // is _margedUpdateInfoData, this also removes it from the merged list.
                            if (extTemplateInfo.version == TEMPLATE_DIRECTORY_INITIAL_VERSION)
                            {
                                extTemplateDirPathInfo.Add(pfPath, false);
                                nowRootInfo.directories.Remove(extTemplateInfo);
                            }
                        }
                        else
                        {
                            // No downloaded category has this name, so the external folder is
                            // used.
                            extTemplateDirPathInfo.Add(pfPath, false);
                        }
                    }
                    else
                    {
                        extTemplateDirPathInfo.Add(pfPath, false);
                    }
                }
            }

            string currentRegionCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            if (nowRootInfo != null && nowRootInfo.directories != null)
            {
                foreach (var updateInfo in nowRootInfo.directories)
                {
                    // A null countries list adds the downloaded folder for any region.
                    if (updateInfo.countries == null)
                    {
                        // Dictionary.Add throws ArgumentException if the same path has already
                        // been added.
                        extTemplateDirPathInfo.Add(Path.Combine(TemplatesBaseDir, updateInfo.directory), true);
                    }
                    else
                    {
                        string sameRegion = updateInfo.countries.FirstOrDefault((c) => c == currentRegionCode);
                        if (sameRegion != null)
                        {
                            extTemplateDirPathInfo.Add(Path.Combine(TemplatesBaseDir, updateInfo.directory), true);
                        }
                    }
                }
            }

            return extTemplateDirPathInfo;
        }
        #endregion

        #region InitFlag
        /// <summary>
        /// Clears the category queue; needed before another UpdateCheck, which only appends.
        /// </summary>
        public void InitNeedDownloadCategoriesFlag()
        {
            _needsDownloadCategories.Clear();
        }

        public void InitNeedUpdateAppFlag()
        {
            _isServerUpdateInfoJsonVersionUnsupported = false;
        }

        /// <summary>
        /// Clears the queued postcode data and the postcode format flag; UpdatePostcodeCheck does
        /// not reset them itself.
        /// </summary>
        public void InitNeedDownloadPostcodeFlag()
        {
            _needsDownloadPostcode = null;
            _isServerUpdatePostcodeJsonVersionUnsupported = false;
            _isServerUpdatePostcodeJsonVersionUnsupported = false;
        }
        #endregion

        #region Zip
        /// <summary>
        /// Extracts every entry into dstPath, overwriting existing files; errors pass to the
        /// caller.
        /// </summary>
        public void Unzip(string zipFilePath, string dstPath)
        {
            try
            {
                using (var zip = ZipFile.Read(zipFilePath))
                {
                    zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                    zip.ExtractAll(dstPath);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region delete
        /// <summary>
        /// Deletes files at the top level of the shared temp folder only; subfolders stay. The
        /// first error stops the loop silently, so later files may remain.
        /// </summary>
        public void DeleteTempFile()
        {
            if (string.IsNullOrEmpty(_tempUpdateInfoDirPath))
            {
                return;
            }
            if (!Directory.Exists(_tempUpdateInfoDirPath))
            {
                return;
            }
            try
            {
                DirectoryInfo di = new DirectoryInfo(_tempUpdateInfoDirPath);
                FileInfo[] files = di.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                foreach (FileInfo file in files)
                {
                    file.Delete();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the saved updateinfo.json and every subfolder of the base directory, not only
        /// those listed in the file; the argument is not used for the path.
        /// </summary>
        private void DeleteLocalTemplateData(string dirPath)
        {
            if (!string.IsNullOrEmpty(_localBaseDir) && Directory.Exists(_localBaseDir))
            {
                try
                {
                    foreach (string filePath in Directory.GetFiles(_localBaseDir))
                    {
                        if (Path.GetFileName(filePath).Equals(UPDATEINFO_JSON_FILENAME, StringComparison.OrdinalIgnoreCase) && File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                    foreach (string categoryPath in Directory.GetDirectories(_localBaseDir))
                    {
                        if (Directory.Exists(categoryPath))
                        {
                            Directory.Delete(categoryPath, true);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Deletes only the folders listed in the saved updateinfo.json, then the file. If the file
        /// has no directories list it stays, and any error ends the work silently.
        /// </summary>
        public void DeleteLocalDownloadTemplateData()
        {
            if (string.IsNullOrEmpty(_localBaseDir) || !Directory.Exists(_localBaseDir))
            {
                return;
            }

            try
            {
                string updateInfoJsonPath = Path.Combine(_localBaseDir, UPDATEINFO_JSON_FILENAME);
                if (!File.Exists(updateInfoJsonPath))
                {
                    return;
                }

                var updateInfoRoot = JsonUtil.ParseJsonContents<UpdateInfoRoot>(updateInfoJsonPath);
                if (updateInfoRoot?.directories == null)
                {
                    return;
                }

                foreach (var updateInfo in updateInfoRoot.directories)
                {
                    string dirName = updateInfo.directory;
                    if (!string.IsNullOrEmpty(dirName))
                    {
                        string dirPath = CombineInsideBaseDir(_localBaseDir, dirName);
                        if (dirPath != null)
                        {
                            // Each path has passed CombineInsideBaseDir, so only folders that
                            // resolve inside the base directory are deleted.
                            PathUtil.DeleteDirectory(dirPath);
                        }
                    }
                }

                File.Delete(updateInfoJsonPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the full path of name under baseDir, or null when name is empty or resolves
        /// outside it. For example, base C:\Base with "Cat" gives C:\Base\Cat, while "..\Other",
        /// "." or a rooted path give null.
        /// </summary>
        private static string CombineInsideBaseDir(string baseDir, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // The added trailing separator keeps a sibling such as C:\Base2 from passing as inside
            // C:\Base.
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, name));
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Deletes the postcode CSV and the saved updatepostcode.json from the base directory,
        /// ignoring case in the file names; errors are swallowed.
        /// </summary>
        private void DeleteLocalPostcodeData(string dirPath)
        {
            if (!string.IsNullOrEmpty(_localBaseDir) && Directory.Exists(_localBaseDir))
            {
                try
                {
                    foreach (string filePath in Directory.GetFiles(_localBaseDir))
                    {
                        string fileName = Path.GetFileName(filePath);
                        if (fileName.Equals(POSTCODE_CSV_FILENAME, StringComparison.OrdinalIgnoreCase) || fileName.Equals(UPDATEPOSTCODE_JSON_FILENAME, StringComparison.OrdinalIgnoreCase))
                        {
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
