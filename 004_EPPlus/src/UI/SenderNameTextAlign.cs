/*
 * Two enums: the name layout direction and the sender name text alignment choices.
 */
namespace EPPlus.UI
{
    public enum SenderNameLayoutDirection
    {
        Horizontal,
        Vertical
    }

    public enum SenderNameTextAlign
    {
        Left,
        Right,
        Justify,
        Center
    }
}
