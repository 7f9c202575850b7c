using System.Runtime.InteropServices;
using System.Text;

namespace EPPlus.Util
{
    /// <summary>
    /// WindowsAPIを使ってOSの国コードを取得するヘルパー
    /// </summary>
    internal class GeoHelper
    {

        // GeoClassTypes の NATION (16) の値
        private const int GEOCLASS_NATION = 16;

        // SYSGEOTYPE の ISO2 形式 (4)
        private const int GEO_ISO2 = 4;

        private const int MAX_BUFFER = 10;

        private const int GEO_NAME_MAX_LENGTH = 16;

        #region DllImport

        // GetUserGeoID は、ユーザーのジオロケーション識別子を返します。
        // geoClass には GEOCLASS の値を指定します。
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetUserGeoID(int geoClass);

        // GetGeoInfo は、指定された場所の GEO_ISO2 値 (2 文字の ISO 国コード) を取得します。
        // lpGeoData に値が書き込まれます。
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetGeoInfo(
            int location,
            int geoType,
            [Out] StringBuilder lpGeoData,
            int geoDataCount,
            int langId);

        // GetUserDefaultGeoName は、現在のユーザーの地理情報を識別する 2 文字の ISO 3166-1 国/地域コードを示す文字列を取得します。
        // geoName は、現在のユーザーの地理情報を識別する 2 文字の ISO 3166-1 国/リージョン コードを受け取るバッファーへのポインタです。このポインターは null であってはなりません。
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetUserDefaultGeoName(
            [Out] StringBuilder geoName,
            int geoNameCount);

        #endregion 

        /// <summary>
        /// 現在のOSが Windows 8.1 以降かどうか判定
        /// </summary>
        private static bool IsWindows81OrGreater()
        {
            var version = System.Environment.OSVersion.Version;
            // Version 6.3 is Windows 8.1. Under .NET Framework without a compatibility manifest,
            // later Windows versions may also report 6.2, so those would take the older path.
            return version.Major > 6 || (version.Major == 6 && version.Minor >= 3);
        }

        /// <summary>
        /// OSが認識しているユーザーの国コードを取得
        /// 取得できない場合はブランク("")を返す
        /// ※Windows8.1以降は GetUserDefaultGeoName() から取得する
        /// 　Windows8.1より前は GeoID から GetGeoInfo() で取得する
        /// </summary>
        /// <returns>2文字 の国コード</returns>
        public static string GetCurrentCountryCode()
        {
            try
            {

                // Windows 8.1 以降は GetUserDefaultGeoName() API が提供されており、これを使って国コードを取得できる
                if (IsWindows81OrGreater())
                {
                    StringBuilder sb = new StringBuilder(GEO_NAME_MAX_LENGTH);
                    // Capacity is passed as the buffer size in characters; a zero return means
                    // failure and gives an empty string.
                    int result = GetUserDefaultGeoName(sb, sb.Capacity);
                    if (result != 0)
                    {
                        return sb.ToString();
                    }
                    else
                    {
                        return "";
                    }
                }
                // Windows 8.1より前
                else
                {

                    int geoId = GetUserGeoID(GEOCLASS_NATION);
                    // GetUserGeoID returns -1 when no nation is set.
                    if (geoId == -1)   // GEOID が無い場合、エラーとして扱う
                    {
                        return "";
                    }

                    StringBuilder geoData = new StringBuilder(MAX_BUFFER);  // 国コードは短い文字数（通常2文字）なので、十分なバッファを用意
                    // Zero means failure; the last argument is the language ID, and 0 is passed
                    // here.
                    if (GetGeoInfo(geoId, GEO_ISO2, geoData, geoData.Capacity, 0) > 0)
                    {
                        return geoData.ToString(); // 取得成功
                    }
                }
                return ""; // 取得失敗
            }
            catch
            {
                // Errors from the native calls, such as a missing entry point, also give an empty
                // string.
                return ""; // エラー発生時は空で返却
            }
        }
    }
}
