/*
 * Turns a text direction and an alignment name into the tooltip text for an alignment button, for
 * use in WPF bindings. The binding passes the direction as the value and the alignment name as the
 * converter parameter. Convert parses the name, then picks a resource string based on the
 * direction. Only one-way conversion is offered.
 */
using EPPlus.Properties;
using System;
using System.Globalization;
using System.Windows.Data;


namespace EPPlus.UI
{
    /// <summary>
    /// テキストの向き(TextLayout)と配置(パラメータ)から配置ボタンのツールチップ文字列へ変換するコンバーター.
    /// </summary>
    [ValueConversion(typeof(TextLayout), typeof(string))]   // ソースの型はテキストの向き、結果は文字列に変換します。
    class TextLayoutToAlignToolTipConverter : IValueConverter
    {
        #region インターフェイス実装

        /// <summary>
        /// テキストの向きと配置からツールチップ文字列へ変換します.
        /// </summary>
        /// <param name="value">テキストの向き(TextLayout型)</param>
        /// <param name="targetType">変換特性プロパティと同じ型を渡します</param>
        /// <param name="parameter">文字列で渡します。配置(TextViewAlignment型)の名前です</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>ツールチップ文字列</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty string is the fallback result for a missing parameter, an unparsable name,
            // or any direction and alignment pair not matched below.
            string alignment = "";

            // パラメータは必須
            if(parameter==null)
            {
                return alignment;
            }

            // テキストの向き
            TextLayout textLayout = (TextLayout)value;
            TextViewAlignment textAlign;
            // Enum.TryParse is case-sensitive here, so "left" fails and yields the empty string.
            // The value must be a boxed TextLayout, since the cast above runs with no check.
            if(Enum.TryParse((string)parameter, out textAlign)==false)
            {
                return alignment;
            }

            // 横書き時
            if(textLayout==TextLayout.Horizontal)
            {
                if(textAlign==TextViewAlignment.Left)
                {
                    alignment = EPPlus.Properties.Resources.IDS_TEXT_EDITOR_ALIGNLEFT_TT;
                }
                else if(textAlign==TextViewAlignment.Center)
                {
                    alignment = EPPlus.Properties.Resources.IDS_TEXT_EDITOR_ALIGNCENTER_TT;
                }
                else if(textAlign==TextViewAlignment.Right)
                {
                    alignment = EPPlus.Properties.Resources.IDS_TEXT_EDITOR_ALIGNRIGHT_TT;
                }
            }
            // 縦書き時
            else if(textLayout==TextLayout.Vertical)
            {
                // In vertical text the Left and Right names map to top and bottom. For example,
                // parameter "Left" with Vertical yields the align-top tooltip, while Center uses
                // the same resource as in horizontal text.
                if (textAlign == TextViewAlignment.Left)
                {
                    alignment = EPPlus.Properties.Resources.IDS_TEXT_EDITOR_ALIGNTOP_TT;
                }
                else if (textAlign == TextViewAlignment.Center)
                {
                    alignment = EPPlus.Properties.Resources.IDS_TEXT_EDITOR_ALIGNCENTER_TT;
                }
                else if (textAlign == TextViewAlignment.Right)
                {
                    alignment = EPPlus.Properties.Resources.IDS_TEXT_EDITOR_ALIGNBOTTOM_TT;
                }
            }
            
            return alignment;
        }


        /// <summary>
        /// 逆変換はサポートしません.
        /// </summary>
        /// <param name="value">使用しません</param>
        /// <param name="targetType">使用しません</param>
        /// <param name="parameter">使用しません</param>
        /// <param name="culture">使用しません</param>
        /// <returns>なし</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack always throws, so bindings that use this converter must stay one-way,
            // from source to target.
            throw new NotSupportedException();
        }
        #endregion
    }
}
