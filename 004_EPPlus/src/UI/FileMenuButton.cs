/*
 * A toggle button that drops a context menu below itself while checked, and unchecks itself once
 * that menu closes, so the button's state and the menu's visibility stay paired. Checking places
 * and opens the menu and subscribes to its Closed event. Unchecking closes the menu and removes
 * that handler, so the handler is added once per open and removed on close. Without a menu, only
 * the plain Checked and Unchecked events fire.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.UI
{
    public sealed class FileMenuButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public static readonly DependencyProperty DropDownContextMenuProperty =
            DependencyProperty.Register("DropDownContextMenu", typeof(System.Windows.Controls.ContextMenu),
            typeof(FileMenuButton), new System.Windows.UIPropertyMetadata(null));
        public System.Windows.Controls.ContextMenu DropDownContextMenu
        {
            get
            {
                return this.GetValue(DropDownContextMenuProperty) as System.Windows.Controls.ContextMenu;
            }
            set { this.SetValue(DropDownContextMenuProperty, value); }
        }

        public event EventHandler Checked;
        public event EventHandler Unchecked;

        /// <summary>
        /// Base OnUnchecked is not called, so the toggle's routed Unchecked event is not raised;
        /// listeners receive only the plain event declared above.
        /// </summary>
        protected override void OnUnchecked(System.Windows.RoutedEventArgs e)
        {
            if (Unchecked != null) Unchecked(this, new EventArgs());
            if (DropDownContextMenu == null) return;
            DropDownContextMenu.IsOpen = false;
            DropDownContextMenu.Closed -= DropDownContextMenu_Closed;
        }

        protected override void OnChecked(System.Windows.RoutedEventArgs e)
        {
            if (Checked != null) Checked(this, new EventArgs());
            if (DropDownContextMenu == null) return;
            DropDownContextMenu.PlacementTarget = this;
            DropDownContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            DropDownContextMenu.IsOpen = !DropDownContextMenu.IsOpen;
            DropDownContextMenu.Closed += DropDownContextMenu_Closed;
        }

        private void DropDownContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
        }
    }
}
