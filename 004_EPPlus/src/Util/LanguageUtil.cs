/*
 * Derives text direction and alignment from the current culture's language, treating Arabic and
 * Hebrew as right-to-left, and returns a language code string from the resources.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace EPPlus.Util
{
    internal class LanguageUtil
    {
        public const string DEFAULT_LANGUAGE_CODE = "EN";
        public const string DEFAULT_MIVOLIX_LANGUAGE_CODE = "EN";

        public static Boolean isRtlLanguage
        {
            get
            {
                switch (CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
                {
                    case "ar":  // アラビア語を使用する国
                    case "he":  // ヘブライ語を使用する国
                        return true;
                    default:
                        return false;
                }
            }
        }

        // FlowDirectionはLTR(左から右)とするかRTL(右から左)にするか。
        public static FlowDirection flowDirection { get; } = isRtlLanguage ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        // TextAlignmentはLeft(左)Right(右)にするか。
        public static TextAlignment textAlignment { get; } = isRtlLanguage ? TextAlignment.Right : TextAlignment.Left;

        /// <summary>
        /// Maps upper-case language codes to themselves, with two entries.
        /// </summary>
        private static Dictionary<string, string> _languageCodeTable = new Dictionary<string, string>
        {
            { "EN", "EN" }, //en
            { "JA", "JA" }, //ja
        };

        public static string GetMivolixLanguageCode()
        {
            return Properties.Resources.IDS_MIVOLIX_LANGUAGE_CODE;
        }
    }
}
