/*
 * Supplies font defaults and font lists for a WPF interface, and reshapes text for Japanese
 * display. Default family names depend on the current region or culture, and each falls back to
 * the System.Drawing default font. The family list is built from the installed WPF system fonts:
 * it is sorted, and fonts that carry a name in the current language are moved to the front. Font
 * sizes come from an ascending string table whose ends give the minimum and the maximum.
 * ConvertString and ConvertStringForPostCode can widen characters and then turn digits into kanji
 * numerals through ConvertChineseNumeral.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;
using global::EPPlus.Util;
using FontFamily = System.Windows.Media.FontFamily;

namespace EPPlus.Util
{
    class FontUtil
    {
        /// <summary>
        /// Built once during type initialization from DefaultFontFamilyName, so a later change of
        /// region does not change this family. DefaultFontFamily returns this same instance.
        /// </summary>
        private static FontFamily _defaultFontFamily = new FontFamily(DefaultFontFamilyName);
        /// <summary>
        /// Only its FamilyNames table is read, by DefaultFontFamilyNameForEditItem, to find the
        /// family's name in the current culture's language.
        /// </summary>
        private static FontFamily _defaultFontFamilyForEditItem = new FontFamily("MS PGothic");

        /// <summary>
        /// get default font family.
        /// </summary>
        public static FontFamily DefaultFontFamily
        {
            get
            {
                return _defaultFontFamily;
            }
        }

        /// <summary>
        /// get default font family name.
        /// </summary>
        public static string DefaultFontFamilyName
        {
            get
            {
                // Region code JP selects MS UI Gothic; every other region uses the name of the
                // System.Drawing default font.
                if (RegionInfo.CurrentRegion.TwoLetterISORegionName == "JP") {
                    return "MS UI Gothic";
                }
                return SystemFonts.DefaultFont.Name;
            }
        }

        /// <summary>
        /// get default font family name For EditItem.
        /// </summary>
        public static string DefaultFontFamilyNameForEditItem
        {
            get
            {
                XmlLanguage currentLang = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                // FamilyNames maps XmlLanguage to a name. When no entry matches, FirstOrDefault
                // yields a default pair whose Value is null, which sends the getter to the
                // System.Drawing default font name.
                string result = _defaultFontFamilyForEditItem.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value;
                if (result != null)
                {
                    return result;
                }
                return SystemFonts.DefaultFont.Name;
            }
        }

        /// <summary>
        /// get font family collection.
        /// </summary>
        public static ICollection<FontFamily> FontFamilies
        {
            get
            {
                return Fonts.SystemFontFamilies;
            }
        }

        /// <summary>
        /// get font family collection.
        /// </summary>
        public static List<FontFamily> FontFamilyList
        {
            get
            {
                List<FontFamily> fontFamilies = new List<FontFamily>();

                XmlLanguage currentLang = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                // Sorting by Source first keeps both groups built below in alphabetical order.
                List<FontFamily> tmpFontFamilies = FontFamilies.OrderBy(o => o.Source).ToList();
                int count = 0;
                foreach (FontFamily ff in tmpFontFamilies)
                {
                    // A family with a name in the current language is inserted at the end of the
                    // front group, and any other family is appended. For example, sorted A(ja), B,
                    // C(ja), D under a ja culture becomes A, C, B, D.
                    if (ff.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value != null)
                    {
                        fontFamilies.Insert(count, ff);
                        count++;
                    }
                    else
                    {
                        fontFamilies.Add(ff);
                    }
                }
                return fontFamilies;
            }
        }

        /// <summary>
        /// get default font size.
        /// </summary>
        public static string DefaultFontSize
        {
            get;
        } = "20";

        /// <summary>
        /// get default font size.
        /// </summary>
        public static int DefaultFontSizeValue
        {
            // Static initializers run in textual order, so DefaultFontSize is already "20" here
            // and this parses to 20. Placing this initializer above DefaultFontSize would pass
            // null to int.Parse and fail type initialization.
            get;
        } = int.Parse(DefaultFontSize, CultureInfo.InvariantCulture);

        /// <summary>
        /// get available font size.
        /// </summary>
        public static string[] AvailableFontSizes
        {
            get
            {
                // Returns the internal array itself, so a caller that writes into it changes what
                // GetMinFontSize and GetMaxFontSize read.
                return _availableFontSizes;
            }
        }

        /// <summary>
        /// get available font size.
        /// </summary>
        private static readonly string[] _availableFontSizes = new string[] { "3", "4", "5", "6", "8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "26", "28", "30", "32", "34", "36", "38", "40", "42", "44", "46", "48", "72", "192" };

        /// <summary>
        /// get font size of min value
        /// </summary>
        /// <returns></returns>
        public static double GetMinFontSize()
        {
            // Relies on the table being in ascending order, so the first entry (3) is the minimum
            // and the last (192) is the maximum.
            return double.Parse(_availableFontSizes[0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// get font size of max value
        /// </summary>
        /// <returns></returns>
        public static double GetMaxFontSize()
        {
            return double.Parse(_availableFontSizes[_availableFontSizes.Length - 1], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Get the horizontal screen DPI divided by 72.
        /// </summary>
        public static double GetDIP()
        {
            int dpiX;
            int dpiY;
            // Only the horizontal DPI from ScreenUtil is used. Dividing by 72 points per inch
            // gives pixels per point; for example, 96 dpi gives about 1.333.
            ScreenUtil.GetScreenDpi(out dpiX, out dpiY);
            return dpiX / 72.0;
        }

        /// <summary>
        /// Convert to wide-character and kanji numerals in the string.
        /// </summary>
        public static string ConvertString(string s, bool isConvertFullWidth, bool isConvertChineseNumeral)
        {
            // A null input yields an empty string, without the trailing full-width space that
            // every non-null result of this method ends with.
            if (s == null)
            {
                return string.Empty;
            }

            // Widening runs first, but ConvertChineseNumeral widens each character itself, so
            // half-width digits are converted either way. With both flags, "12A" becomes "１２Ａ"
            // plus the full-width space, then "一二Ａ" plus that space.
            if (isConvertFullWidth)
            {
                if (!isConvertChineseNumeral)
                {
                    return Microsoft.VisualBasic.Strings.StrConv(s + "　", Microsoft.VisualBasic.VbStrConv.Wide, 0);
                }
                return ConvertChineseNumeral(Microsoft.VisualBasic.Strings.StrConv(s + "　", Microsoft.VisualBasic.VbStrConv.Wide, 0));
            }
            else
            {
                if (!isConvertChineseNumeral)
                {
                    return s + "　";
                }
                return ConvertChineseNumeral(s + "　");
            }
        }

        /// <summary>
        /// Same flow as ConvertString but without appending the full-width space; with neither flag
        /// set, s is returned unchanged.
        /// </summary>
        public static string ConvertStringForPostCode(string s, bool isConvertFullWidth, bool isConvertChineseNumeral)
        {
            if (s == null)
            {
                return string.Empty;
            }

            if (isConvertFullWidth)
            {
                if (!isConvertChineseNumeral)
                {
                    return Microsoft.VisualBasic.Strings.StrConv(s, Microsoft.VisualBasic.VbStrConv.Wide, 0);
                }
                return ConvertChineseNumeral(Microsoft.VisualBasic.Strings.StrConv(s, Microsoft.VisualBasic.VbStrConv.Wide, 0));
            }
            else
            {
                if (!isConvertChineseNumeral)
                {
                    return s;
                }
                return ConvertChineseNumeral(s);
            }
        }

        /// <summary>
        /// Convert kanji arabic numeral in the string.
        /// </summary>
        public static string ConvertChineseNumeral(string txt)
        {
            // txt must not be null, because its Length is read directly; both callers in this
            // class pass non-null strings.
            string str = "";
            string sTXT1 = txt;

            for (int i = 0; i <= sTXT1.Length - 1; i++)
            {
                char c = sTXT1[i];

                // Each character is widened before matching, so half-width and full-width digits 0
                // to 9 both map to kanji numerals. Any other character is appended in its
                // original, unwidened form; for example, "a5" becomes "a五".
                switch (Microsoft.VisualBasic.Strings.StrConv(c.ToString(), Microsoft.VisualBasic.VbStrConv.Wide, 0))
                {
                    case "０":
                        str = str + "〇";
                        break;
                    case "１":
                        str = str + "一";
                        break;
                    case "２":
                        str = str + "二";
                        break;
                    case "３":
                        str = str + "三";
                        break;
                    case "４":
                        str = str + "四";
                        break;
                    case "５":
                        str = str + "五";
                        break;
                    case "６":
                        str = str + "六";
                        break;
                    case "７":
                        str = str + "七";
                        break;
                    case "８":
                        str = str + "八";
                        break;
                    case "９":
                        str = str + "九";
                        break;
                    default:
                        str = str + c;
                        break;
                }
            }
            return str;
        }
        
    }
}
