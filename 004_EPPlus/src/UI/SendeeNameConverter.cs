/*
 * Builds the display string for a multi-binding from a text value and a SendeeRect: empty text
 * yields null, a missing rect leaves the text as is, vertical layout swaps hyphen characters, and
 * non-justified text of two or three text elements gets spaces between them.
 */
using EPPlus.Data;
using System;
using System.Globalization;
using System.Windows.Data;

namespace EPPlus.UI
{
    class SendeeNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string txt = values[0] as string;
            if (string.IsNullOrEmpty(txt)) { return null; }    // EmptyにするとWfpText.Metrix計算時にfalseがはじかれる。
            // The binding order matters: the text must be the first value and the rect the second,
            // and the as-casts turn any other type into null.
            SendeeRect rect = values[1] as SendeeRect;
            if (rect == null)
            {
                return txt;
            }
            if (rect.Direction == SendeeTextDirection.Vertical)
            {
                // ハイフンを修正
                txt = txt.Replace("-", "・");
                txt = txt.Replace("－", "―");
            }
            if (rect.Alignment != SendeeTextAlignment.Justify)
            {
                // 均等割以外の場合、2文字、3文字の場合に文字間に空白を挿入する。
                var seInfo = new StringInfo(txt);
                int length = seInfo.LengthInTextElements;
                // For example, "AB" becomes "A B" and "ABC" becomes "A B C", while one element or
                // four or more pass through unchanged.
                if (length >= 2 && length <= 3)
                {
                    // 均等割以外の場合、2文字、3文字の場合に文字間に空白を挿入する。
                    string newStr = "";
                    for (int i = 0; i < length; i++)
                    {
                        string c = seInfo.SubstringByTextElements(i, 1); // 絵文字と濁点付き文字、サロゲートペアを合成文字として認識して一文字ずつ取り出す
                        if (i > 0) {  newStr += " "; }
                        newStr += c;
                    }
                    txt = newStr;
                }
            }
            return txt;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion is one-way, so this converter only works on bindings that never write
            // back to the source.
            throw new NotSupportedException();
        }
    }

}
