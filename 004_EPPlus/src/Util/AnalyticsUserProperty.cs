/*
 * Collects environment facts for the analytics user properties: country code, culture name, OS
 * description with bitness, and the running assembly's file version. The constructor gathers them
 * once into private properties. sendParams wraps each non-null value as {"value": ...} under its
 * key and leaves nulls out. The analytics manager builds one instance and attaches its output to
 * every payload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using System.Management;

namespace EPPlus.Util
{
    public class AnalyticsUserProperty
    {
        #region "パラメーターキー"

        /// <summary>
        /// Every user property is sent as a small object {"value": ...} under its own key, built by
        /// PropertyValue.
        /// </summary>
        private static string Paramkey_Value        = "value";

        private static string CustomParamKey_Country        = "country";        // 国
        private static string CustomParamKey_Language       = "language";       // 言語
        private static string CustomParamKey_OSVersion      = "os_version";     // OS
        private static string CustomParamKey_AppVersion     = "app_version";    // アプリバージョン

        #endregion

        #region "プロパティ"

        // 国
        private string Country { get; set; }
        // 言語
        private string Language { get; set; }
        // OS
        private string OSVersion { get; set; }
        // アプリバージョン
        private string ApplicationVersion { get; set; }

        #endregion

        #region "コンストラクタ＆インスタンス生成繰り返し処理"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AnalyticsUserProperty()
        {
            // All four values are read once, here. Later culture changes are not picked up by this
            // instance.
            this.Country                = GetCountryString();
            this.Language               = System.Globalization.CultureInfo.CurrentCulture.Name;
            this.OSVersion              = GetOSVersionString();
            this.ApplicationVersion     = GetAppVersionString();
        }

        #endregion

        #region "送信内容"

        /// <summary>
        /// 送信用データ作成
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> sendParams()
        {
            // Function
            Dictionary<string, object> PropertyValue(string value)
            {
                // Null input yields null, so AddIfNotNull leaves that property out instead of
                // sending {"value": null}.
                Dictionary<string, object> ret = null;
                if (value != null)
                {
                    ret     = new Dictionary<string, object>()
                    {
                        { Paramkey_Value    , value },
                    };
                }
                return ret;
            }
            // Function End

            // 送信内容の作成
            var sendData    = new CustomDictionary<string, object>();
            sendData.AddIfNotNull(CustomParamKey_Country        , PropertyValue(this.Country));
            sendData.AddIfNotNull(CustomParamKey_Language       , PropertyValue(this.Language));
            sendData.AddIfNotNull(CustomParamKey_OSVersion      , PropertyValue(this.OSVersion));
            sendData.AddIfNotNull(CustomParamKey_AppVersion     , PropertyValue(this.ApplicationVersion));

            return sendData;
        }

        /// <summary>
        /// 国取得
        /// </summary>
        /// <returns></returns>
        private string GetCountryString()
        {
            // If RegionInfo cannot be created for the current LCID, the exception is swallowed and
            // this non-null initial value is kept, so the country property is still sent.
            var ret     = string.Empty;
            try
            {
                ret     = new System.Globalization.RegionInfo(System.Globalization.CultureInfo.CurrentCulture.LCID).TwoLetterISORegionName;
            }
            catch
            {
            }
            return ret;
        }
        /// <summary>
        /// OSバージョン取得
        /// </summary>
        /// <returns></returns>
        private string GetOSVersionString()
        {
            var osVersion   = OsUtil.GetOSVersionString();
            
            var is64Bit     = System.Environment.Is64BitOperatingSystem;
            var bitStr      = (is64Bit ? "x64" : "x32");
            
            // Produces text of the form "Windows <version> x64". 32-bit systems are labelled
            // "x32".
            return "Windows " + osVersion.ToString() + " " + bitStr;
        }
        /// <summary>
        /// アプリバージョン取得
        /// </summary>
        /// <returns></returns>
        private string GetAppVersionString()
        {
            // Reads the file version resource of the assembly running this code. If FileVersion is
            // null, PropertyValue makes app_version disappear from the payload.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
        #endregion
    }
}
