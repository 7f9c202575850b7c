/*
 * Declares the layout direction and four text-alignment options for sendee names.
 */
namespace EPPlus.UI
{
    public enum SendeeNameLayoutDirection
    {
        Horizontal,
        Vertical
    }

    public enum SendeeNameTextAlign
    {
        Left,
        Right,
        Justify,
        Center
    }
}
