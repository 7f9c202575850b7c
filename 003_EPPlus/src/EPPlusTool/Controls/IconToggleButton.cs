using System.Windows.Controls.Primitives;

namespace EPPlusTool.Controls
{
    /// <summary>
    /// The tab buttons of the main window; App.xaml holds their default style.
    /// </summary>
    public class IconToggleButton : ToggleButton
    {
    }
}
