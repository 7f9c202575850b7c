using System.Windows.Controls.Primitives;

namespace EPPlusTool.Controls
{
    /// <summary>
    /// The tab buttons of the main window; App.xaml holds their default style.
    /// </summary>
    public class IconToggleButton : ToggleButton
    {
        /// <summary>
        /// A checked tab stays checked when clicked; only checking the other tab unchecks it.
        /// </summary>
        protected override void OnToggle()
        {
            if (IsChecked != true)
            {
                base.OnToggle();
            }
        }
    }
}
