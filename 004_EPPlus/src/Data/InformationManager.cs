/*
 * Decides whether to show the server-side information page, and shows it. LoadInformation
 * downloads information.json into the cache folder and then parses both that copy and the local
 * copy. Both copies are looked up by the current region code. The page is shown when the
 * downloaded entry's informationId differs from the one stored locally and notification is on.
 * After the page is shown, the downloaded entry is written into the local file, so the same id is
 * not offered again at the next start.
 */
using EPPlus.Dialog;
using EPPlus.Properties;
using EPPlus.Util;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;

namespace EPPlus.Data
{
    public class InformationManager
    {
        private InformationJson downloadedInformationJson;
        private InformationJson localInformationJson;

        private const string INFORMATION_JSON_NAME = "information.json";
        private const string INFORMATION_URL = "http://appinfo.example/appinfo/photoplus/information";
        private const string INDEX_HTML_NAME = "index.html";
        private const string INFORMATION_JSON_URL = "http://appinfo.example/appinfo/photoplus/information/information.json";

        /// <summary>
        /// Lazily creates a single shared instance on first call. The constructor is public as
        /// well, so other instances can still exist.
        /// </summary>
        public static InformationManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new InformationManager();
            }
            return _instance;
        }


        public InformationManager()
        {
            Initialize();
        }

        /// <summary>
        /// Both folders are created up front, so the later download and write calls have a target
        /// directory.
        /// </summary>
        private void Initialize()
        {
            //Information.jsonフォルダがなかったら作る
            string informationDir = PathUtil.GetInformationBaseDirPath();
            if (!Directory.Exists(informationDir))
            {
                Directory.CreateDirectory(informationDir);
            }

            //キャッシュフォルダがなかったら作る
            string tempInformaionDir = CacheManager.GetInstance().GetTempInformationDirPath();
            if (!Directory.Exists(tempInformaionDir))
            {
                Directory.CreateDirectory(tempInformaionDir);
            }

            downloadedInformationJson = new InformationJson();
            localInformationJson = new InformationJson();
        }

        private string GetCurrentCountry()
        {
            // This two-letter code, such as "JP", is the key used for every lookup.
            return System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        //使用中のjsonファイルパスを返却する
        private string GetLocalInformationJsonPath()
        {
            return Path.Combine(PathUtil.GetInformationBaseDirPath(), INFORMATION_JSON_NAME);
        }

        private string GetDownloadedInformationJsonPath()
        {
            return Path.Combine(CacheManager.GetInstance().GetTempInformationDirPath(), INFORMATION_JSON_NAME);
        }

        /// <summary>
        /// Download must come first so that the parse reads the fresh cache file.
        /// </summary>
        public void LoadInformation()
        {
            DownloadInformationJson();
            DeserializeInformationJson();
        }

        /// <summary>
        /// jsonファイルをキャッシュへダウンロードする
        /// </summary>
        private void DownloadInformationJson()
        {
            // Without a connection nothing is downloaded. Any earlier cached file is then parsed
            // instead.
            if (!NetworkUtil.NetworkIsConnect())
            {
                return;
            }

            Uri informationJsonUri = new Uri(INFORMATION_JSON_URL);
            try
            {
                // 5000 is passed as this downloader's timeout setting.
                var fileDonwloader = new FileDownloader(5000);
                fileDonwloader.DownloadFile(informationJsonUri, GetDownloadedInformationJsonPath());
                fileDonwloader.Dispose();
            }
            catch (Exception)
            {
                // Any failure surfaces as FailedDownloadFileException, and the parse step in
                // LoadInformation does not run.
                throw new FailedDownloadFileException();
            }
        }

        //jsonファイルを読み込みパースする
        private void DeserializeInformationJson()
        {
            InformationJson json = new InformationJson();
            // A null parse result, for example from a missing file, keeps the previous object.
            // Initially that object is an empty list, so all lookups return null.
            json = JsonUtil.ParseJsonContents<InformationJson>(GetDownloadedInformationJsonPath());
            if (json != null)
            {
                downloadedInformationJson = json;
            }

            json = new InformationJson();
            json = JsonUtil.ParseJsonContents<InformationJson>(GetLocalInformationJsonPath());

            if (json != null)
            {
                localInformationJson = json;
            }
        }

        /// <summary>
        /// ダイアログ表示:全国共通メニューから利用
        /// </summary>
        public void DisplayInformation(Window ownerWindow)
        {
            //ネット接続されているか
            if (!NetworkUtil.NetworkIsConnect())
            {
                return;
            }

            //ダウンロードしたjsonからinformationIdを引き出し、地点にてhtmlファイルを指定する
            string targetInformationUrl = GetCurrentCountryInformationUrl();

            //URLが存在するか
            if (!NetworkUtil.FileIExists(targetInformationUrl))
            {
                return;
            }

            // The local record is updated after the page is shown, so it counts as seen.
            var dialog = new InformationDialog() { Owner = ownerWindow };
            dialog.ShowInformationDialog(targetInformationUrl);

            //ローカルのjsonを更新
            UpdateLocalInformationJson();
        }

        /// <summary>
        /// ダイアログ表示:起動時に利用
        /// </summary>
        public bool IsDisplayNewInformation()
        {
            // Both lookups fall back to the "OTHER" entry when the region has no entry of its own.
            var downloadedCountryData = downloadedInformationJson.GetCountryData(GetCurrentCountry());
            var localCountryData = localInformationJson.GetCountryData(GetCurrentCountry());

            if (downloadedCountryData == null)
            {
                return false;
            }

            // Example: downloaded JP id "2" and local JP id "1", with isNotification true, gives
            // true. If both ids are "1" the result is false.
            if (localCountryData != null && downloadedCountryData.informationId.Equals(localCountryData.informationId))
            {
                return false;
            }
            else
            {
                if (!downloadedCountryData.isNotification)
                {
                    return false;
                }
            }
            return true;
        }

        //実際に起動時に表示するべきダイアログを表示するメソッド
        public void NewDisplayInformation(Window ownerWindow)
        {
            if (IsDisplayNewInformation())
            {
                DisplayInformation(ownerWindow);
            }
        }

        public string GetCurrentCountryInformationUrl()
        {
            var targetInformationUrl =
                    downloadedInformationJson.GetCountryData(GetCurrentCountry());

            // Requires a downloaded entry for the region or "OTHER". Otherwise informationId is
            // read from null. EnableInformationMenu checks this condition.
            return Path.Combine(INFORMATION_URL,
                        targetInformationUrl.informationId, INDEX_HTML_NAME);
        }

        /// <summary>
        /// メニューボタンを有効/無効に利用
        /// </summary>
        public bool EnableInformationMenu()
        {
            //ダウンロードデータが読み込めているか
            if (downloadedInformationJson == null)
            {
                return false;
            }

            //ダウンロードしたinformationJsonデータの中にその国のテーブルがあるか
            if (downloadedInformationJson.GetCountryData(GetCurrentCountry()) == null)
            {
                return false;
            }

            return true;
        }

        public void UpdateLocalInformationJson()
        {
            //現在ダウンロードしているJSONから国情報を更新し、JSONにて書き出し
            var data = downloadedInformationJson.GetCountryData(GetCurrentCountry());
            // Replaces the local entry for the region, or its fallback, with the downloaded one,
            // then saves the whole file indented.
            localInformationJson.UpdateCountry(data);

            JsonUtil.WriteData(localInformationJson, GetLocalInformationJsonPath(), Formatting.Indented);
        }
        //配信JSONキャッシュ削除
        public void DeleteCacheJsonFile()
        {
            if (System.IO.File.Exists(GetDownloadedInformationJsonPath()))
            {
                System.IO.File.Delete(GetDownloadedInformationJsonPath());
            }
        }

        private static InformationManager _instance;

        #region exception

        [Serializable]
        internal class FailedDownloadFileException : Exception
        {
            public FailedDownloadFileException() { }
            public FailedDownloadFileException(string message) : base(message) { }
        }
        #endregion

        /// <summary>
        /// Finalization removes the downloaded cache file.
        /// </summary>
        ~InformationManager()
        {
            DeleteCacheJsonFile();
        }
    }
}
