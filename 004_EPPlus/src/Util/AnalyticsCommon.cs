/*
 * Declares enums whose members name categories for analytics: file format version, one-sided or
 * two-sided ID card, whether information text was read, and whether information came from a pop-up
 * or a menu.
 */
using System.Management;
using System.Security.Cryptography;
using System.Windows;

namespace EPPlus.Util
{
    /// <summary>
    /// ファイルバージョン(WebGL)
    /// </summary>
    public enum FileFormatVersionForGA4
    {
        /// <summary>
        /// Values follow declaration order from zero, so inserting or reordering members changes
        /// later numeric values.
        /// </summary>
        NewEdit,
        Win_V2,
        Win_V3,
        Win_V3_Image_Quality_Improvement,
        PrintCD,
    }

    /// <summary>
    /// IDカード両面(WebGL)
    /// </summary>
    public enum IDCardDuplexForGA4
    {
        OneSide,
        TwoSide,
    }

    /// <summary>
    /// 情報取得文言確認(WebGL)
    /// </summary>
    public enum InformationReadForGA4
    {
        NotRead,
        Read,
    }

    /// <summary>
    ///  状態(WebGL)
    /// </summary>
    public enum InformationTypeForGA4
    {
        PopUp,
        Menu,
    }
}
