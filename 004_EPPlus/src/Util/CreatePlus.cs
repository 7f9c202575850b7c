/*
 * Builds the addresses used to open the web-based create feature, and decides whether the feature
 * is offered at all. The built-in address starts from a fixed constant. A non-empty debug URL from
 * DebugUtil can replace it. It then always gets a LOG=ON or LOG=OFF parameter from the survey
 * setting, and finally an optional debug locale. The plain address applies only the debug URL
 * override. Support depends on the OS check and on the UI language direction.
 */
using EPPlus.Data;
using System;

namespace EPPlus.Util
{
    static class CreatePlus
    {
        public const string CREATE_PLUS_KEY = "CreatePlus";
        public const string CREATE_PLUS_URL = "https://support.printmaker.example/dvc_sn/?DeviceID=%@&PINF=create&EXE=PHOTOPLUS";
        public const string CREATE_PLUS_URL_BUILDIN = "https://support.printmaker.example/fun/createplus/app?EXE=BUILTIN_PHOTOPLUS";
        public const string LOG_ON_PARAMETER = "LOG=ON";
        public const string LOG_OFF_PARAMETER = "LOG=OFF";
        public const string CREATE_PLUS_TEMPLATE_INFOJSON_URL = "https://support.printmaker.example/fun/data/createplus_templates/";

        public static string GetCreatePlusURLForBuildIn()
        {
            String url = CREATE_PLUS_URL_BUILDIN;

            // Stays null unless debug mode supplies a non-empty locale. The locale is appended
            // after the log parameter, so the order is always log first, then locale.
            String debugLocale = null;
            if (DebugUtil.GetInstance().IsDebugMode)
            {
                if (!String.IsNullOrEmpty((DebugUtil.GetInstance().DebugItemData.createPlusURL)))
                {
                    url = DebugUtil.GetInstance().DebugItemData.createPlusURL;
                }
                if (!String.IsNullOrEmpty((DebugUtil.GetInstance().DebugItemData.createPlusLocale)))
                {
                    debugLocale = "locale=" + DebugUtil.GetInstance().DebugItemData.createPlusLocale;
                }
            }

            if (AppConfig.GetInstance().IsUseSurveyValid)
            {
                // The parameter is joined with "&" because the base address already carries a
                // query string, and a debug override gets the same "&". Example: with the survey
                // enabled and debug locale "ja", the result ends
                // "EXE=BUILTIN_PHOTOPLUS&LOG=ON&locale=ja".
                url = url + "&" + LOG_ON_PARAMETER;
            } else
            {
                url = url + "&" + LOG_OFF_PARAMETER;
            }
            
            if (debugLocale != null)
            {
                url = url + "&" + debugLocale;
            }

            return url;
        }

        /// <summary>
        /// Unlike the built-in variant, this adds no log or locale parameters. It returns the
        /// constant untouched unless debug mode holds a non-empty URL override.
        /// </summary>
        public static string GetCreatePlusURL()
        {
            String url = CREATE_PLUS_URL;

            if (DebugUtil.GetInstance().IsDebugMode)
            {
                if (!String.IsNullOrEmpty((DebugUtil.GetInstance().DebugItemData.createPlusURL)))
                {
                    url = DebugUtil.GetInstance().DebugItemData.createPlusURL;
                }
            }

            return url;
        }

        /// <summary>
        /// True only when OsUtil.IsMoreThanWindows10 holds and the current UI language is not
        /// right-to-left; any other case yields false.
        /// </summary>
        public static bool IsCreatePlusSupported()
        {
            if (OsUtil.IsMoreThanWindows10())
            {
                if (LanguageUtil.isRtlLanguage)
                    return false;

                return true;
            } else
            {
                return false;
            }
        }
    }
}
