/*
 * Measures and slices strings by text elements through StringInfo, so a surrogate pair or a letter
 * with combining marks counts as one position. It also turns backslashes in paths into forward
 * slashes.
 */
using System.Globalization;

namespace EPPlus.Util
{
    /// <summary>
    /// 文字列ユーティリティ
    /// 長さと位置は文字要素（サロゲートペアや結合文字を一文字とする）で数える
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// 文字要素数を返す
        /// </summary>
        public static int GetLength(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            // A string made of one non-BMP emoji and "a" has a Length of 3 but gives 2 here.
            return new StringInfo(text).LengthInTextElements;
        }

        /// <summary>
        /// 文字要素単位で部分文字列を取り出す
        /// </summary>
        public static string Substring(string text, int startIndex, int length)
        {
            return new StringInfo(text).SubstringByTextElements(startIndex, length);
        }

        /// <summary>
        /// パスの区切り文字 '\' を '/' に変換する
        /// </summary>
        public static string ConvertSlashPathString(string path)
        {
            // A null path gives back null instead of throwing.
            return path?.Replace('\\', '/');
        }
    }
}
