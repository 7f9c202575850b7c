/*
 * Code-behind for a layout settings panel that keeps its state in dependency properties: an
 * orientation flag, a work-space flag, a frame-printing flag with its margin, and a cutoff-line
 * flag. Each of these groups has a Visibility property so a host can hide it. The margin text box
 * carries the only logic. Leaving it, or pressing Return, parses the text, clamps it to
 * MIN_FRAME_MARGIN..MAX_FRAME_MARGIN and stores it in FrameMargin. It then rewrites the box
 * through DoubleToFrameMarginStringConverter, which shows the value snapped to STEP_VALUE.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// LayoutSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LayoutSettingsControl
    {
        /// <summary>
        /// Defaults to true, i.e. vertical.
        /// </summary>
        public static readonly DependencyProperty IsVerticalProperty = DependencyProperty.Register("IsVertical",
            typeof(bool), typeof(LayoutSettingsControl), new UIPropertyMetadata(true, OnPropertyChanged));

        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>縦判か横判 true=縦 false=横</summary>
        public bool IsVertical
        {
            get { return (bool)GetValue(IsVerticalProperty); }
            set { SetValue(IsVerticalProperty, value); }
        }

        /// <summary>
        /// All four Visibility properties default to Visible, so every group shows until a host
        /// sets one to Collapsed or Hidden.
        /// </summary>
        public static readonly DependencyProperty OrientationVisibilityProperty = DependencyProperty.Register
    (
        "OrientationVisibility",
        typeof(Visibility),
        typeof(LayoutSettingsControl),
        new PropertyMetadata(Visibility.Visible)
    );

        /// <summary>縦判か横判ラジオボタンの表示/非表示</summary>
        public Visibility OrientationVisibility
        {
            get { return (Visibility)GetValue(OrientationVisibilityProperty); }
            set { SetValue(OrientationVisibilityProperty, value); }
        }

        //dependency property
        public static readonly DependencyProperty SelectedWorkSpaceProperty = DependencyProperty.Register("SelectedWorkSpace",
       typeof(bool), typeof(LayoutSettingsControl), new UIPropertyMetadata(false, OnPropertyChanged));

        /// <summary>
        /// Defaults to false and shares the change callback registered for IsVertical.
        /// </summary>
        public bool SelectedWorkSpace
        {
            get { return (bool)GetValue(SelectedWorkSpaceProperty); }
            set { SetValue(SelectedWorkSpaceProperty, value); }
        }

        public static readonly DependencyProperty SelectedWorkSpaceVisibilityProperty = DependencyProperty.Register
        (
        "SelectedWorkSpaceVisibility",
         typeof(Visibility),
         typeof(LayoutSettingsControl),
        new PropertyMetadata(Visibility.Visible)
        );

        public Visibility SelectedWorkSpaceVisibility
        {
            get { return (Visibility)GetValue(SelectedWorkSpaceVisibilityProperty); }
            set { SetValue(SelectedWorkSpaceVisibilityProperty, value); }
        }

        public static readonly DependencyProperty IsFrameEnabledProperty = DependencyProperty.Register
    (
        "IsFrameEnabled",
        typeof(bool),
        typeof(LayoutSettingsControl),
        new PropertyMetadata(false)
    );

        /// <summary>フレーム印刷の有効/無効</summary>
        public bool IsFrameEnabled
        {
            get { return (bool)GetValue(IsFrameEnabledProperty); }
            set { SetValue(IsFrameEnabledProperty, value); }
        }

        /// <summary>
        /// The default of 3.0 lies inside the 1.0 to 30.0 range and on the 0.5 grid, so the
        /// converter shows it as "3".
        /// </summary>
        public static readonly DependencyProperty FrameMarginProperty = DependencyProperty.Register
        (
        "FrameMargin",
        typeof(double),
        typeof(LayoutSettingsControl),
        new PropertyMetadata(3.0)
        );

        /// <summary>
        /// The property applies no range or step of its own; only FrameMarginTextBox_LostFocus
        /// clamps, so a value set from code or a binding is stored as given.
        /// </summary>
        public double FrameMargin
        {
            get { return (double)GetValue(FrameMarginProperty); }
            set { SetValue(FrameMarginProperty, value); }
        }

        /// <summary>
        /// These constants are shared with DoubleToFrameMarginStringConverter.ConvertStepValue,
        /// which counts STEP_VALUE steps from MIN_FRAME_MARGIN; 30.0 is 58 steps from 1.0, so both
        /// ends lie on the grid.
        /// </summary>
        public const double MIN_FRAME_MARGIN = 1.0;
        public const double MAX_FRAME_MARGIN = 30.0;
        public const double STEP_VALUE = 0.5;

        public static readonly DependencyProperty FrameVisibilityProperty = DependencyProperty.Register
    (
        "FrameVisibility",
        typeof(Visibility),
        typeof(LayoutSettingsControl),
        new PropertyMetadata(Visibility.Visible)
    );

        /// <summary>フレーム印刷の枠線幅とチェックボックスの表示/非表示</summary>
        public Visibility FrameVisibility
        {
            get { return (Visibility)GetValue(FrameVisibilityProperty); }
            set { SetValue(FrameVisibilityProperty, value); }
        }

        public static readonly DependencyProperty IsCutoffLineCheckedProperty = DependencyProperty.Register
        (
        "IsCutoffLineChecked",
        typeof(bool),
        typeof(LayoutSettingsControl),
        new PropertyMetadata(false)
        );
        public bool IsCutoffLineChecked
        {
            get { return (bool)GetValue(IsCutoffLineCheckedProperty); }
            set { SetValue(IsCutoffLineCheckedProperty, value); }
        }

        public static readonly DependencyProperty CutoffLineCheckboxVisibilityProperty = DependencyProperty.Register
        (
            "CutoffLineCheckboxVisibility",
            typeof(Visibility),
            typeof(LayoutSettingsControl),
            new PropertyMetadata(Visibility.Visible)
        );

        /// <summary>丁合いマークチェックボックスの表示/非表示</summary>
        public Visibility CutoffLineCheckboxVisibility
        {
            get { return (Visibility)GetValue(CutoffLineCheckboxVisibilityProperty); }
            set { SetValue(CutoffLineCheckboxVisibilityProperty, value); }
        }

        public enum CardCountRadioButton
        {
            TwoCard,
            No1Card,
            No2Card
        }

        public LayoutSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Return runs the same commit logic as losing focus, so the value is applied without
        /// leaving the box.
        /// </summary>
        private void FrameMarginTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FrameMarginTextBox_LostFocus(sender, e);
            }
        }

        private void FrameMarginTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var converter = new DoubleToFrameMarginStringConverter();
            double result;
            // Parsing uses the invariant culture, so the decimal separator is a period; text that
            // does not parse leaves FrameMargin unchanged and the last line restores the box to
            // the current margin.
            if (double.TryParse(frameMarginTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
            {
                // Out-of-range input is clamped, not rejected: "0.2" becomes 1.0 and "45" becomes
                // 30.0.
                if (result < MIN_FRAME_MARGIN)
                {
                    result = MIN_FRAME_MARGIN;
                }
                else if (MAX_FRAME_MARGIN < result)
                {
                    result = MAX_FRAME_MARGIN;
                }
                // FrameMargin keeps the clamped value unsnapped: typing "2.3" stores 2.3 while the
                // box shows "2.5".
                FrameMargin = result;
            }
            // Convert is called directly with a null target type and parameter, which it does not
            // read, so the margin is formatted exactly as the binding converter would format it.
            frameMarginTextBox.Text = converter.Convert(FrameMargin, null, null, CultureInfo.InvariantCulture) as string;
        }
    }
}
