/*
 * Declares what a text-drawing view exposes: the message it draws and its font size, held as a
 * string.
 */
using EPPlus.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// 文字アイテムの中で文字を描くビュー
    /// </summary>
    public interface ICustomTextView
    {
        TemplateMessage TemplateMessage { get; set; }

        string FontSize { get; set; }
    }
}
