/*
 * A WPF dialog for editing a disc's inside and outside diameters and its vertical and horizontal
 * offsets. The constructor loads the current values from the shared AppConfig instance and fills
 * the range labels. The user edits the values through the bound controls, the reset button or the
 * 0.1-step buttons. OK writes all four values back to AppConfig and returns true from ShowDialog.
 * Cancel returns false and saves nothing. The offset setters pass every value through the offset
 * text boxes, so those boxes must exist before any offset is assigned.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using EPPlus.Util;
using EPPlus.UI;
using EPPlus.Properties;

namespace EPPlus.Dialog
{
	/// <summary>
	/// DiscSettingsDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class DiscSettingsDialog : Window
	{
		#region DependencyProperty Settings

		/// <summary>
		/// Diameters are plain dependency properties with no coercion here; any limit on them comes
		/// from the controls bound to them.
		/// </summary>
		public static readonly DependencyProperty InsideDiameterProperty = DependencyProperty.Register("InsideDiameter", typeof(int), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(0));
		public int InsideDiameter
		{
			get { return (int)GetValue(InsideDiameterProperty); }
			set { SetValue(InsideDiameterProperty, value); }
		}

		public static readonly DependencyProperty OutsideDiameterProperty = DependencyProperty.Register("OutsideDiameter", typeof(int), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(0));
		public int OutsideDiameter
		{
			get { return (int)GetValue(OutsideDiameterProperty); }
			set { SetValue(OutsideDiameterProperty, value); }
		}

		public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(0.0));
		public double VerticalOffset
		{
			get { return (double)GetValue(VerticalOffsetProperty); }
			// The value is written into the box first and read back from it, so the property ends
			// up holding whatever the box's Value reports after the assignment. A binding that
			// targets this property calls SetValue directly and skips this wrapper.
			set
			{
				VerticalOffsetTextBox.Value = value;
				double newValue = VerticalOffsetTextBox.Value;
				SetValue(VerticalOffsetProperty, newValue);
			}
		}

		public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(0.0));
		/// <summary>
		/// Works the same way as VerticalOffset, using the horizontal offset box.
		/// </summary>
		public double HorizontalOffset
		{
			get { return (double)GetValue(HorizontalOffsetProperty); }
			set
			{
				HorizontalOffsetTextBox.Value = value;
				double newValue = HorizontalOffsetTextBox.Value;
				SetValue(HorizontalOffsetProperty, newValue);
			}
		}

		/// <summary>
		/// The min, max and default properties start from the AppConfig constants through their
		/// metadata defaults and are exposed for binding in the markup.
		/// </summary>
		public static readonly DependencyProperty InsideDiameterMinSizeProperty = DependencyProperty.Register("InsideDiameterMinSize", typeof(int), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(AppConfig.DiscInsideDiameter_MinSize));
		public int InsideDiameterMinSize
		{
			get { return (int)GetValue(InsideDiameterMinSizeProperty); }
			set { SetValue(InsideDiameterMinSizeProperty, value); }
		}

		public static readonly DependencyProperty InsideDiameterMaxSizeProperty = DependencyProperty.Register("InsideDiameterMaxSize", typeof(int), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(AppConfig.DiscInsideDiameter_MaxSize));
		public int InsideDiameterMaxSize
		{
			get { return (int)GetValue(InsideDiameterMaxSizeProperty); }
			set { SetValue(InsideDiameterMaxSizeProperty, value); }
		}

		public static readonly DependencyProperty InsideDiameterDefaultSizeProperty = DependencyProperty.Register("InsideDiameterDefaultSize", typeof(int), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(AppConfig.DiscInsideDiameter_DefaultSize));
		/// <summary>
		/// Has no setter, so Reset always gets the AppConfig default for this property.
		/// </summary>
		public int InsideDiameterDefaultSize
		{
			get { return (int)GetValue(InsideDiameterDefaultSizeProperty); }
		}

		public static readonly DependencyProperty OutsideDiameterMinSizeProperty = DependencyProperty.Register("OutsideDiameterMinSize", typeof(int), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(AppConfig.DiscOutsideDiameter_MinSize));
		public int OutsideDiameterMinSize
		{
			get { return (int)GetValue(OutsideDiameterMinSizeProperty); }
			set { SetValue(OutsideDiameterMinSizeProperty, value); }
		}

		public static readonly DependencyProperty OutsideDiameterMaxSizeProperty = DependencyProperty.Register("OutsideDiameterMaxSize", typeof(int), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(AppConfig.DiscOutsideDiameter_MaxSize));
		public int OutsideDiameterMaxSize
		{
			get { return (int)GetValue(OutsideDiameterMaxSizeProperty); }
			set { SetValue(OutsideDiameterMaxSizeProperty, value); }
		}

		public static readonly DependencyProperty OutsideDiameterDefaultSizeProperty = DependencyProperty.Register("OutsideDiameterDefaultSize", typeof(int), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(AppConfig.DiscOutsideDiameter_DefaultSize));
		public int OutsideDiameterDefaultSize
		{
			get { return (int)GetValue(OutsideDiameterDefaultSizeProperty); }
		}

		public static readonly DependencyProperty DiscOffsetMinValueProperty = DependencyProperty.Register("DiscOffsetMinValue", typeof(double), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(AppConfig.DiscOffset_MinValue));
		public double DiscOffsetMinValue
		{
			get { return (double)GetValue(DiscOffsetMinValueProperty); }
			set { SetValue(DiscOffsetMinValueProperty, value); }
		}

		public static readonly DependencyProperty DiscOffsetMaxValueProperty = DependencyProperty.Register("DiscOffsetMaxValue", typeof(double), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(AppConfig.DiscOffset_MaxValue));
		public double DiscOffsetMaxValue
		{
			get { return (double)GetValue(DiscOffsetMaxValueProperty); }
			set { SetValue(DiscOffsetMaxValueProperty, value); }
		}

		public static readonly DependencyProperty DiscOffsetDefaultValueProperty = DependencyProperty.Register("DiscOffsetDefaultValue", typeof(double), typeof(DiscSettingsDialog), new FrameworkPropertyMetadata(AppConfig.DiscOffset_DefaultValue));
		public double DiscOffsetDefaultValue
		{
			get { return (double)GetValue(DiscOffsetDefaultValueProperty); }
			set { SetValue(DiscOffsetDefaultValueProperty, value); }
		}

		/// <summary>
		/// Both coordinates are half the preview canvas diameter. For example, a diameter of 200
		/// gives the point (100, 100).
		/// </summary>
		public Point CanvasCenter
		{
			get { return new Point(AppConfig.DiscSettingDialog_PreviewCanvasOutsideDiameter / 2, AppConfig.DiscSettingDialog_PreviewCanvasOutsideDiameter / 2); }
		}

		/// <summary>
		/// This is the single AppConfig instance. Every load and save in this dialog goes through
		/// it.
		/// </summary>
		public AppConfig AppConfig { get; } = AppConfig.GetInstance();

		#endregion

		public DiscSettingsDialog()
		{
			// This must run before the offset assignments below, because their setters use the
			// named text boxes that it creates.
			this.InitializeComponent();

			// Each value is read from the saved settings. The offsets pass through their text
			// boxes, so a stored value is shown as the box reports it.
			this.OutsideDiameter = AppConfig.GetDiscOutsideDiameter();
			this.InsideDiameter = AppConfig.GetDiscInsideDiameter();
			this.VerticalOffset = AppConfig.GetDiscVerticalOffset();
			this.HorizontalOffset = AppConfig.GetDiscHorizontalOffset();

			// The labels are formatted with the invariant culture, so decimal limits always use a
			// point as the separator. This matches the invariant parse done in OKButton_Click.
			this.InsideDiameterRangeTextBlock.Text = string.Format(CultureInfo.InvariantCulture, Properties.Resources.IDS_DISC_DIAMETER_RANGE_TEXT_FRMT, AppConfig.DiscInsideDiameter_MinSize, AppConfig.DiscInsideDiameter_MaxSize);
			this.OutsideDiameterRangeTextBlock.Text = string.Format(CultureInfo.InvariantCulture, Properties.Resources.IDS_DISC_DIAMETER_RANGE_TEXT_FRMT, AppConfig.DiscOutsideDiameter_MinSize, AppConfig.DiscOutsideDiameter_MaxSize);
			this.DiscVerticalOffsetRangeTextBlock.Text = string.Format(CultureInfo.InvariantCulture, Properties.Resources.IDS_PRINT_OFFSET_RANGE_TEXT_FRMT, AppConfig.DiscOffset_MinValue, AppConfig.DiscOffset_MaxValue);
			this.DiscHorizontalOffsetRangeTextBlock.Text = string.Format(CultureInfo.InvariantCulture, Properties.Resources.IDS_PRINT_OFFSET_RANGE_TEXT_FRMT, AppConfig.DiscOffset_MinValue, AppConfig.DiscOffset_MaxValue);
		}

		/*
		* ウィンドウハンドルが作成された直後に発生します。
		*/
		protected override void OnSourceInitialized(EventArgs e)
		{
			// The window handle exists only from this point, so the icon, the minimize and
			// maximize buttons and the listed system-menu commands can only be removed here. The
			// base call comes first.
			base.OnSourceInitialized(e);

			WindowHelper.RemoveIcon(this);
			WindowHelper.HideMinimizeAndMaximizeButtons(this);
			WindowHelper.DeleteSystemMenu(this, WindowHelper.SC_RESTORE);
			WindowHelper.DeleteSystemMenu(this, WindowHelper.SC_SIZE);
			WindowHelper.DeleteSystemMenu(this, WindowHelper.SC_MAXIMIZE);
			WindowHelper.DeleteSystemMenu(this, WindowHelper.SC_MINIMIZE);
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Enter presses this default button without moving focus. Taking the focus lets the
			// offset box that had it turn empty or unreadable text into its default value first.
			this.OKButton.Focus();
			// Diameters are taken straight from the dependency properties, which the bound
			// controls update.
			AppConfig.SetDiscOutsideDiameter(this.OutsideDiameter);
			AppConfig.SetDiscInsideDiameter(this.InsideDiameter);
			// Offsets are read from the box text, not the properties, so values typed into the box
			// are saved too. A box that has lost focus holds an invariant-culture number.
			AppConfig.SetDiscVerticalOffset(double.Parse(this.VerticalOffsetTextBox.Text, CultureInfo.InvariantCulture));
			AppConfig.SetDiscHorizontalOffset(double.Parse(this.HorizontalOffsetTextBox.Text, CultureInfo.InvariantCulture));
			// Setting DialogResult on a window shown with ShowDialog ends the modal loop and makes
			// ShowDialog return this value.
			this.DialogResult = true;
			this.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is written to AppConfig here, so any edits made in the dialog are discarded.
			this.DialogResult = false;
			this.Close();
		}

		private void ResetButton_Click(object sender, RoutedEventArgs e)
		{
			// Diameters are set directly. The offsets go through their setters and are routed
			// through the text boxes like any other offset change. Nothing is saved until OK is
			// clicked.
			this.InsideDiameter = this.InsideDiameterDefaultSize;
			this.OutsideDiameter = this.OutsideDiameterDefaultSize;
			this.VerticalOffset = this.DiscOffsetDefaultValue;
			this.HorizontalOffset = this.DiscOffsetDefaultValue;
		}

		private void IncVerticalOffsetButton_Click(object sender, RoutedEventArgs e)
		{
			// This reads the current property and writes the sum back through the setter, so the
			// new value passes through the vertical box. For example, 1.0 becomes 1.1, or whatever
			// the box reports for 1.1.
			this.VerticalOffset += 0.1; ;
		}

		private void DecVerticalOffsetButton_Click(object sender, RoutedEventArgs e)
		{
			// Works like the increment, subtracting 0.1 through the same setter path.
			this.VerticalOffset -= 0.1; ;
		}

		private void IncHorizontalOffsetButton_Click(object sender, RoutedEventArgs e)
		{
			// Steps the horizontal offset up by 0.1 through its text box, the same way as the
			// vertical buttons.
			this.HorizontalOffset += 0.1; ;
		}

		private void DecHorizontalOffsetButton_Click(object sender, RoutedEventArgs e)
		{
			// Steps the horizontal offset down by 0.1 through its text box.
			this.HorizontalOffset -= 0.1; ;
		}
	}
}
