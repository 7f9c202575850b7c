/*
 * Declares alignment and direction enums for two kinds of text, sendee and sender; each pair has
 * the same members but they are separate types.
 */
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.Data
{
    public enum SendeeTextAlignment
    {
        Left,
        Right,
        Top,
        Bottom,
        Justify
    }

    public enum SendeeTextDirection
    {
        Horizontal,
        Vertical
    }

    public enum SenderTextAlignment
    {
        Left,
        Right,
        Top,
        Bottom,
        Justify
    }

    public enum SenderTextDirection
    {
        Horizontal,
        Vertical
    }
}
