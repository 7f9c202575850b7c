/*
 * Formats a name string for display from two bound values: the name and a SenderRect. Vertical
 * text gets two dash characters swapped for other glyphs. Unless the alignment is Justify, a name
 * of two or three text elements gets single spaces between its elements.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.Globalization;
using System.Windows.Data;

namespace EPPlus.UI
{
    class SenderNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is the name, and values[1] is read below, so the binding must supply at
            // least two values. A null or empty name yields null.
            string text = values[0] as string;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            // With no SenderRect in values[1], the name passes through unchanged.
            SenderRect senderRect = values[1] as SenderRect;
            if (senderRect == null)
            {
                return text;
            }
            if (senderRect.Direction == SenderTextDirection.Vertical)
            {
                text = text.Replace("-", "・");
                text = text.Replace("－", "―");
            }
            if (senderRect.Alignment != SenderTextAlignment.Justify)
            {
                // StringInfo counts text elements, so a surrogate pair or combining sequence
                // counts as one. For example, "ABC" becomes "A B C", while names of one, four or
                // more elements are left as they are.
                StringInfo textInfo = new StringInfo(text);
                int length = textInfo.LengthInTextElements;
                if (2 <= length && length <= 3)
                {
                    string space = "";
                    for (int i = 0; i < length; i++)
                    {
                        string letter = textInfo.SubstringByTextElements(i, 1);
                        if (i > 0)
                        {
                            space += " ";
                        }
                        space += letter;
                    }
                    text = space;
                }
            }

            return text;
        }

        /// <summary>
        /// One-way only; converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
