/*
 * Names the two text directions a view can use: horizontal or vertical.
 */
namespace EPPlus.UI
{
    public enum TextLayout
    {
        Horizontal,
        Vertical
    }
}
