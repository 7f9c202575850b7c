/*
 * A WPF user control that lets the user choose one of several edit modes, holds the chosen mode in
 * SelectedEditType and can be collapsed or expanded. Its expanded state is read from AppConfig
 * when the control is built and written back whenever IsExpanded changes. A click handler reports
 * the current mode, first through EditTypeClicked and then through EditTypeSelected. Two
 * converters serve bindings: one turns the expanded flag into a width, the other maps the selected
 * mode to a per-button checked state and back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// Interaction logic for EditTypeButtons.xaml
    /// </summary>
    public partial class EditTypeButtons : UserControl
    {
        /// <summary>
        /// None comes first, so it is the enum's zero value; it is both SelectedEditType's default
        /// and what Enum.TryParse yields on failure.
        /// </summary>
        public enum EditType
        {
            None,
            Photo,
            Stamp,
            Text,
            Color,
            QrCode,
            Disc,
            Layout,
            Shapes,
            Card
        }

        /// <summary>
        /// Immutable carrier for the edit type that both EditTypeSelected and EditTypeClicked
        /// report.
        /// </summary>
        internal class EditTypeButtonsEventArgs : EventArgs
        {
            private readonly EditType _type;

            public EditTypeButtonsEventArgs(EditType type)
            {
                _type = type;
            }

            public EditType Type
            {
                get { return _type; }
            }
        }

        internal delegate void EditTypeButtonsEventHandler(object sender, EditTypeButtonsEventArgs e);

        /// <summary>
        /// Plain delegate fields rather than events, so they stay null until someone subscribes,
        /// and every raise is guarded by a null check.
        /// </summary>
        internal EditTypeButtonsEventHandler EditTypeSelected;
        internal EditTypeButtonsEventHandler EditTypeClicked;


        /// <summary>
        /// Defaults to false and has no change callback, so changing it runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty IsTemplateLoadedProperty = DependencyProperty.Register("IsTemplateLoaded", typeof (bool), typeof (EditTypeButtons), new FrameworkPropertyMetadata(false));

        public bool IsTemplateLoaded
        {
            get { return (bool) GetValue(IsTemplateLoadedProperty); }
            set { SetValue(IsTemplateLoadedProperty, value); }
        }

        /// <summary>
        /// Defaults to true; the constructor overwrites it from AppConfig, and each later change is
        /// saved back through OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(EditTypeButtons), new FrameworkPropertyMetadata(true, OnPropertyChanged));

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Shares OnPropertyChanged with IsExpanded, but that callback does nothing for this
        /// property.
        /// </summary>
        public static readonly DependencyProperty SelectedEditTypeProperty = DependencyProperty.Register("SelectedEditType", typeof(EditType), typeof(EditTypeButtons), new FrameworkPropertyMetadata(EditType.None, OnPropertyChanged));

        public EditType SelectedEditType
        {
            get { return (EditType)GetValue(SelectedEditTypeProperty); }
            set { SetValue(SelectedEditTypeProperty, value); }
        }

        public static readonly DependencyProperty CanSetPhotoProperty = DependencyProperty.Register("CanSetPhoto", typeof(bool), typeof(EditTypeButtons), new FrameworkPropertyMetadata(false));

        public bool CanSetPhoto
        {
            get { return (bool)GetValue(CanSetPhotoProperty); }
            set { SetValue(CanSetPhotoProperty, value); }
        }

        public static readonly DependencyProperty CanSetStampProperty = DependencyProperty.Register("CanSetStamp", typeof(bool), typeof(EditTypeButtons), new FrameworkPropertyMetadata(false));

        public bool CanSetStamp
        {
            get { return (bool)GetValue(CanSetStampProperty); }
            set { SetValue(CanSetStampProperty, value); }
        }

        public static readonly DependencyProperty CanSetTextProperty = DependencyProperty.Register("CanSetText", typeof(bool), typeof(EditTypeButtons), new FrameworkPropertyMetadata(false));

        public bool CanSetText
        {
            get { return (bool)GetValue(CanSetTextProperty); }
            set { SetValue(CanSetTextProperty, value); }
        }

        public static readonly DependencyProperty CanSetBackgroundColorProperty = DependencyProperty.Register("CanSetBackgroundColor", typeof(bool), typeof(EditTypeButtons), new FrameworkPropertyMetadata(false));

        public bool CanSetBackgroundColor
        {
            get { return (bool)GetValue(CanSetBackgroundColorProperty); }
            set { SetValue(CanSetBackgroundColorProperty, value); }
        }

        public static readonly DependencyProperty CanSetQrCodeProperty = DependencyProperty.Register("CanSetQrCode", typeof(bool), typeof(EditTypeButtons), new FrameworkPropertyMetadata(false));

        public bool CanSetQrCode
        {
            get { return (bool)GetValue(CanSetQrCodeProperty); }
            set { SetValue(CanSetQrCodeProperty, value); }
        }

        /// <summary>
        /// Unlike the CanSet flags, the disc and card entries are controlled by a Visibility, which
        /// starts Collapsed.
        /// </summary>
        public static readonly DependencyProperty DiscVisibilityProperty = DependencyProperty.Register("DiscVisibility", typeof(Visibility), typeof(EditTypeButtons), new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility DiscVisibility
        {
            get { return (Visibility) GetValue(DiscVisibilityProperty); }
            set { SetValue(DiscVisibilityProperty, value); }
        }

        public static readonly DependencyProperty CanSetShapesProperty = DependencyProperty.Register("CanSetShapes", typeof(bool), typeof(EditTypeButtons), new FrameworkPropertyMetadata(false));

        public bool CanSetShapes
        {
            get { return (bool)GetValue(CanSetShapesProperty); }
            set { SetValue(CanSetShapesProperty, value); }
        }

        public static readonly DependencyProperty CardVisibilityProperty = DependencyProperty.Register("CardVisibility", typeof(Visibility), typeof(EditTypeButtons), new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility CardVisibility
        {
            get { return (Visibility)GetValue(CardVisibilityProperty); }
            set { SetValue(CardVisibilityProperty, value); }
        }

        /// <summary>
        /// Registered with plain PropertyMetadata and a default of true, so this button starts
        /// enabled while the CanSet flags start false.
        /// </summary>
        public static readonly DependencyProperty IsLayoutButtonEnabledProperty = DependencyProperty.Register("IsLayoutButtonEnabled", typeof(bool), typeof(EditTypeButtons), new PropertyMetadata(true));

        public bool IsLayoutButtonEnabled
        {
            get { return (bool)GetValue(IsLayoutButtonEnabledProperty); }
            set { SetValue(IsLayoutButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Change callback shared by several properties; it tells them apart by the registered
        /// property name.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {           
            var b = obj as EditTypeButtons;

            if (b == null)
            {
                return;
            }

            if (e.Property.Name == "IsExpanded")
            {
                // Persists the new state so the next instance created by the constructor starts
                // the same way.
                AppConfig.GetInstance().IsEditTypeButtonsExpanded = b.IsExpanded;
            }
        }

        public EditTypeButtons()
        {
            InitializeComponent();

            // Runs after InitializeComponent. When the saved value differs from the default true,
            // this assignment goes through OnPropertyChanged and writes the same value back to
            // AppConfig. The use of .Value requires the setting to hold a value.
            IsExpanded = AppConfig.GetInstance().IsEditTypeButtonsExpanded.Value;
        }

        /// <summary>
        /// Raises EditTypeSelected with the given type when there is a subscriber and does nothing
        /// otherwise.
        /// </summary>
        private void OnSelected(EditType type)
        {
            if (EditTypeSelected != null)
            {
                EditTypeSelected(this,
                    new EditTypeButtonsEventArgs(type));
            }
        }

        /// <summary>
        /// Ignores the sender and reports SelectedEditType as it stands when Click fires. With None
        /// nothing is raised; with any other value EditTypeClicked fires first and EditTypeSelected
        /// second, both with that same value.
        /// </summary>
        private void EditTypePhotoButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedEditType != EditType.None)
            {
                var editType = SelectedEditType;

                if (EditTypeClicked != null)
                {
                    EditTypeClicked(this,
                        new EditTypeButtonsEventArgs(editType));
                }

                OnSelected(editType);
            }
        }
    }

    /// <summary>
    /// One-way converter: true gives the expander's maximum width, and false or null gives the
    /// minimum.
    /// </summary>
    internal class EditTypeButtonsExpanderWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool?) value == true ? AppConfig.EditTypeButtonsExpander_MaxWidth : AppConfig.EditTypeButtonsExpander_MinWidth);
        }

        /// <summary>
        /// Only one-way bindings are supported, so converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,

        System.Globalization.CultureInfo culture)

        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Connects a single SelectedEditType to many buttons; each binding passes the enum member's
    /// name as its converter parameter.
    /// </summary>
    internal class SelectedEditTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value becomes the text "null", so it cannot match a real member name. For
            // example, value EditType.Stamp with parameter "Stamp" returns true, and with
            // parameter "Text" returns false.
            var type = (value == null ? "null" : value.ToString());
            var typeName = parameter as string;
            return (type == typeName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? isChecked = (bool?) value;
            var typeName = parameter as string;
            // Starts at None, so an unchecked or null state clears the selection.
            var type = EditTypeButtons.EditType.None;

            if (isChecked == true)
            {
                // Only a checked button sets its own type. A parameter that does not parse leaves
                // type at the enum's zero value, None. For example, checking the "QrCode" button
                // returns EditType.QrCode.
                Enum.TryParse(typeName, out type);
            }

            return (type);
        }
    }
}
