/*
 * A UserControl for a save toolbar item that exposes icon geometry, text, a command with its
 * parameter, and a checked flag as dependency properties for its markup to bind. When its inner
 * toggle button loads, that button's checked state is bound to its own context menu's IsOpen, so
 * the button reads as pressed exactly while the menu is showing. The Save and Save As command
 * handlers do no work themselves. They forward the ExecutedRoutedEventArgs through two internal
 * events, with this control as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace EPPlus.UI
{
    /// <summary>
    /// FileSaveToolBarToggleButton.xaml の相互作用ロジック
    /// </summary>
    public partial class FileSaveToolBarToggleButton : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Defaults to Geometry.Empty rather than null, so a path bound to it draws nothing until
        /// an icon is set.
        /// </summary>
        public static readonly DependencyProperty IconPathDataProperty =
            DependencyProperty.Register("IconPathData", typeof(Geometry),
            typeof(FileSaveToolBarToggleButton), new FrameworkPropertyMetadata(Geometry.Empty));
        public Geometry IconPathData
        {
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(FileSaveToolBarToggleButton), new FrameworkPropertyMetadata((string)null));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty CommandProperty =
           DependencyProperty.Register("Command", typeof(ICommand), typeof(FileSaveToolBarToggleButton),
           new UIPropertyMetadata((ICommand)null));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(FileSaveToolBarToggleButton),
            new UIPropertyMetadata((object)null));
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        /// <summary>
        /// Registered with plain UIPropertyMetadata, so unlike ToggleButton.IsChecked this flag
        /// does not bind two-way by default.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(FileSaveToolBarToggleButton),
            new UIPropertyMetadata(false));

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public enum SaveType
        {
            Save, SaveAs
        }
        internal event EventHandler<ExecutedRoutedEventArgs> FileSaveSelected;
        internal event EventHandler<ExecutedRoutedEventArgs> FileSaveAsSelected;

        public FileSaveToolBarToggleButton()
        {
            InitializeComponent();
        }

        private void FileSaveToolToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            // ToggleButton.IsChecked binds two-way by default, so clicking the button also sets
            // IsOpen and opens the menu, and closing the menu unchecks the button. The sender must
            // carry a ContextMenu, or the placement lines throw NullReferenceException.
            ToggleButton btn = (ToggleButton)sender;
            btn.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding("IsOpen") { Source = btn.ContextMenu });
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = PlacementMode.Bottom;
        }

        /// <summary>
        /// With no subscriber, the invocation is silently dropped.
        /// </summary>
        private void FileMenuCommand_Save(object sender, ExecutedRoutedEventArgs e)
        {
            if (FileSaveSelected != null) FileSaveSelected(this, e);
        }

        private void FileMenuCommand_SaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            if (FileSaveAsSelected != null) FileSaveAsSelected(this, e);
        }
    }
}
