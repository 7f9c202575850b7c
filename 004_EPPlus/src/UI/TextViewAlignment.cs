/*
 * Names the three horizontal alignments a text view can use: left, center and right.
 */
namespace EPPlus.UI
{
    public enum TextViewAlignment
    {
        Left,
        Center,
        Right
    }
}
