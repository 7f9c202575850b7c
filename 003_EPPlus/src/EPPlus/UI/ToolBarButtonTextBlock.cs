/*
 * A TextBlock subclass that adds nothing beyond a distinct type.
 */
using System.Windows;
using System.Windows.Controls;


namespace EPPlus.UI
{
    public class ToolBarButtonTextBlock : TextBlock
    {
        public ToolBarButtonTextBlock()
            : base()
        {
        }
    }

}
