/*
 * Supplies font defaults and lists for the UI. These are a default size and family chosen by
 * region, the selectable sizes, and the installed families with names in the current culture's
 * language listed first. There is also a DPI-based factor, and a text conversion that appends a
 * full-width space and can widen characters or turn digits into kanji numerals. The static fields
 * are filled once at type initialization, so the default families reflect the region at that
 * moment. The name properties and FontFamilyList are recomputed on every read.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Markup;
using System.Threading;

namespace EPPlus.Util
{
    /// <summary>
    /// フォントに関するUtility
    /// </summary>
    class FontUtil
    {
        public static string DefaultFontSize { get; } = "20";
        /// <summary>
        /// Static initializers run in textual order, so DefaultFontSize must stay above this line.
        /// Otherwise the parse would get null and the type initialization would fail.
        /// </summary>
        public static int DefaultFontSizeValue { get; } = int.Parse(DefaultFontSize, System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// The entries are kept in ascending numeric order, because GetMinFontSize and
        /// GetMaxFontSize read the first and last ones. AvailableFontSizes hands out this same
        /// array.
        /// </summary>
        private static readonly string[] _availableFontSizes = new[] { "3", "4", "5", "6", "8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "26", "28", "30", "32", "34", "36", "38", "40", "42", "44", "46", "48", "72", "192" };

        /// <summary>
        /// Both families are built from DefaultFontFamilyName when the type initializes, and later
        /// region changes do not affect them.
        /// </summary>
        private static FontFamily _defaultFontFamily = new FontFamily(DefaultFontFamilyName);
        private static FontFamily _defaultFontFamilyForEditItem = new FontFamily(DefaultFontFamilyName);

        /// <summary>
        /// デフォルトのフォントFamily
        /// </summary>
        public static FontFamily DefaultFontFamily
        {
            get
            {
                return _defaultFontFamily;
            }
        }

        /// <summary>
        /// デフォルトのフォント名
        /// </summary>
        public static string DefaultFontFamilyName
        {
            get
            {
                // 日本の時だけメイリオ
                // 日本以外はシステム フォント
                if (System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName == "JP")
                {
                    return "メイリオ";
                }
                return System.Drawing.SystemFonts.DefaultFont.Name;
            }
        }

        /// <summary>
        /// デフォルトのフォント名(編集用)
        /// </summary>
        public static string DefaultFontFamilyNameForEditItem
        {
            get
            {
                XmlLanguage currentLang = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
                // When no family name is registered for the current culture's language,
                // FirstOrDefault yields a default pair whose Value is null, and that leads to the
                // system-font fallback.
                string fontName = _defaultFontFamilyForEditItem.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value;
                if (fontName != null)
                {
                    return fontName;
                }
                else
                {
                    return System.Drawing.SystemFonts.DefaultFont.Name;
                }
            }

        }

        /// <summary>
        /// 使用可能なフォントForFamily一覧
        /// </summary>
        public static ICollection<FontFamily> FontFamilies
        {
            get
            {
                return System.Windows.Media.Fonts.SystemFontFamilies;
            }
        }

        /// <summary>
        /// 使用可能なフォント名一覧
        /// </summary>
        public static List<FontFamily> FontFamilyList
        {
            get
            {
                // ユーザーのカルチャの言語名を持つフォントを先頭に並べる
                List<FontFamily> fontFamilyList = new List<FontFamily>();
                XmlLanguage currentLang = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
                // Families are first sorted by Source. Those with a name in the current language
                // are then inserted at the front in arrival order, so each group stays sorted.
                // Example: A, B(ja), C, D(ja) become B, D, A, C.
                List<FontFamily> sourceFontFamilyList = FontFamilies.OrderBy(o => o.Source).ToList();
                int japaneseFontFamilyCount = 0;
                foreach (FontFamily fontFamily in sourceFontFamilyList)
                {
                    string japaneseFontFamily = fontFamily.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value;
                    // 使用言語の名称がある場合の処理
                    if (japaneseFontFamily != null)
                    {
                        fontFamilyList.Insert(japaneseFontFamilyCount, fontFamily);
                        japaneseFontFamilyCount++;
                    }
                    else
                    {
                        fontFamilyList.Add(fontFamily);
                    }
                }
                return fontFamilyList;
            }
        }

        /// <summary>
        /// 使用可能なフォントサイズ一覧
        /// </summary>
        public static string[] AvailableFontSizes
        {
            get
            {
                return _availableFontSizes;
            }
        }

        /// <summary>
        /// 最小フォントサイズの取得処理
        /// </summary>
        /// <returns></returns>
        public static double GetMinFontSize()
        {
            return double.Parse(_availableFontSizes[0], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 最大フォントサイズの取得処理
        /// </summary>
        /// <returns></returns>
        public static double GetMaxFontSize()
        {
            return double.Parse(_availableFontSizes[_availableFontSizes.Length - 1], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// DIP取得処理
        /// </summary>
        /// <returns></returns>
        public static double GetDIP()
        {
            int dpiX, dpiY;
            ScreenUtil.GetScreenDpi(out dpiX, out dpiY);
            // Uses only the horizontal DPI, divided by 72, so 96 DPI gives about 1.333.
            return dpiX / 72.0;
        }

        public static string ConvertString(string s, bool isConvertFullWidth, bool isConvertChineseNumeral)
        {
            if (s != null)
            {
                if (isConvertFullWidth)
                {
                    if (!isConvertChineseNumeral)
                    {
                        //空白挿入
                        return Microsoft.VisualBasic.Strings.StrConv(s + "　", Microsoft.VisualBasic.VbStrConv.Wide);
                    }
                    else
                    {
                        //空白挿入
                        return ConvertChineseNumeral(Microsoft.VisualBasic.Strings.StrConv(s + "　", Microsoft.VisualBasic.VbStrConv.Wide));
                    }
                }
                else
                {
                    if (!isConvertChineseNumeral)
                    {
                        //空白挿入
                        return s + "　";
                    }
                    else
                    {
                        //空白挿入
                        return ConvertChineseNumeral(s + "　");
                    }
                }
            }
            else
            {
                //文字列がない場合は空文字列を返す
                return string.Empty;
            }
        }

        public static string ConvertChineseNumeral(string txt)
        {
            string rtn = "";
            foreach (char ch in txt)
            {
                // Each character is widened only to test it against the full-width digits.
                // Characters that don't match are appended unchanged, not widened. Example: "A5"
                // gives "A五".
                switch (Microsoft.VisualBasic.Strings.StrConv(ch.ToString(), Microsoft.VisualBasic.VbStrConv.Wide))
                {
                    case "０":
                        rtn += "〇";
                        continue;
                    case "１":
                        rtn += "一";
                        continue;
                    case "２":
                        rtn += "二";
                        continue;
                    case "３":
                        rtn += "三";
                        continue;
                    case "４":
                        rtn += "四";
                        continue;
                    case "５":
                        rtn += "五";
                        continue;
                    case "６":
                        rtn += "六";
                        continue;
                    case "７":
                        rtn += "七";
                        continue;
                    case "８":
                        rtn += "八";
                        continue;
                    case "９":
                        rtn += "九";
                        continue;
                }
                rtn += ch.ToString();
            }
            return rtn;
        }
    }
}
