/*
 * Fetches a JSON configuration file over HTTP and writes it as config.json in the cache base
 * directory, whenever no successful download is recorded for the current calendar year. GAMark
 * checks the stored timestamp in application settings, downloads the file, and records a new
 * timestamp only on success. Failures are swallowed, so a later call simply tries again.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace EPPlus.Util
{
    /// <summary>
    /// GAタグ使用JSONのダウンロード
    /// </summary>
    public static class GADownloadConfig
    {
        /// <summary>
        /// ダウンロード対象URL
        /// </summary>
        private const string DOWNLOAD_URL = "https://download.example/contents/photoplus/config.json";

        /// <summary>
        /// JSONダウンロード日付フォーマット
        /// </summary>
        private const string DOWNLOADED_DATE_FORMAT = "yyyy/MM/dd HH:mm:ss";

        /// <summary>
        /// GAタグ送信用JSONをダウンロードし保存する
        /// </summary>
        public static async void GAMark()
        {
            // GAMark is async void, so callers cannot await it or see its errors. That is why the
            // download and save are wrapped in a catch-all.
            if (NeedDownload())
            {
                try
                {
                    if (await DownloadJsonAsync())
                    {
                        // The date is saved only after the file is written, so a failed download
                        // keeps the old date and is retried on a later call.
                        SaveDownloadedDate();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// 今年中にダウンロードを実行していない場合、trueを返します。
        /// </summary>
        /// <returns></returns>
        private static bool NeedDownload()
        {
            var now = DateTime.Now;
            DateTime downloadedDate;

            bool need = false;
            if (string.IsNullOrEmpty(Properties.Settings.Default.DownloadedDate))
            {
                // 未ダウンロードの場合。
                need = true;
            }
            else
            {
                try
                {
                    // Parsed with the same format and invariant culture that SaveDownloadedDate
                    // writes, so the two must change together.
                    downloadedDate = DateTime.ParseExact(Properties.Settings.Default.DownloadedDate, DOWNLOADED_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                    // Only the years are compared: a download on 31 December makes the next one
                    // due on 1 January.
                    need = now.Year != downloadedDate.Year;
                }
                catch
                {
                    // A stored value that cannot be parsed counts as not needing a download, and
                    // that holds until the setting changes.
                    need = false;
                }
            }

            return need;
        }

        /// <summary>
        /// JSONをダウンロードした日時を更新し、保存する。
        /// </summary>
        private static void SaveDownloadedDate()
        {
            try
            {
                var date = DateTime.Now;

                Properties.Settings.Default.DownloadedDate = date.ToString(DOWNLOADED_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                Properties.Settings.Default.Save();
            }
            catch { }
        }

        /// <summary>
        /// サーバから json を取得し保存する。
        /// </summary>
        /// <returns></returns>
        private static async Task<bool> DownloadJsonAsync()
        {
            var url = DOWNLOAD_URL;

            var baseDir = CacheManager.GetInstance().GetBaseDirPath();
            var savePath = Path.Combine(baseDir, "config.json");

            try
            {
                using (var client = new HttpClient())
                {
                    // A timeout throws, ends in the catch below, and returns false.
                    client.Timeout = TimeSpan.FromSeconds(10);

                    var response = await client.GetAsync(url);
                    // A non-success status throws here, so an error response body is never written
                    // to disk.
                    response.EnsureSuccessStatusCode();

                    var jsonString = await response.Content.ReadAsStringAsync();
                    File.WriteAllText(savePath, jsonString);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
