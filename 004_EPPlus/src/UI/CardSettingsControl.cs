/*
 * Lets the user adjust the borderless margin for card printing along two screen axes, and saves
 * each change to AppConfig. Changes to the dependency properties UpDownAdjustment and
 * LeftRightAdjustment go through OnPropertyChanged. It maps each screen axis to the card's short
 * or long side, based on the template's paper orientation, and then raises PropertyChanged.
 * UpdateControles reads the stored values back with the same mapping, and the reset button writes
 * the default sizes through the same setters. The setters write to the named text boxes, so they
 * can run only after InitializeComponent.
 */
using EPPlus.Data;
using EPPlus.Properties;
using EPPlus.Util;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
	public partial class CardSettingsControl : UserControl
	{
		public enum TabIds
		{
			BorderlessMargin
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		internal class CatdTabInfo
		{
			public TabIds TabId { get; set; }

			public string TabName { get; set; }

			public Geometry PathData { get; set; }

			public CatdTabInfo(TabIds id, string tabName, Geometry pathData)
			{
				TabId = id;
				TabName = tabName;
				PathData = pathData;
			}
		}

		/// <summary>
		/// Registered with OnPropertyChanged like the two adjustments, but the callback does
		/// nothing when this property changes.
		/// </summary>
		public static readonly DependencyProperty SelectedCardTabIdProperty = DependencyProperty.Register("SelectedCardTabId", typeof(TabIds), typeof(CardSettingsControl), new FrameworkPropertyMetadata(TabIds.BorderlessMargin, OnPropertyChanged));

		public static readonly DependencyProperty UpDownAdjustmentProperty = DependencyProperty.Register("UpDownAdjustment", typeof(double), typeof(CardSettingsControl), new FrameworkPropertyMetadata(0.0, OnPropertyChanged));

		public static readonly DependencyProperty LeftRightAdjustmentProperty = DependencyProperty.Register("LeftRightAdjustment", typeof(double), typeof(CardSettingsControl), new FrameworkPropertyMetadata(0.0, OnPropertyChanged));

		/// <summary>
		/// The min, max and default size properties start from AppConfig values and have no change
		/// callback, so changing them saves nothing.
		/// </summary>
		public static readonly DependencyProperty UpDownAdjustmentMinSizeProperty = DependencyProperty.Register("UpDownAdjustmentMinSize", typeof(double), typeof(CardSettingsControl), new FrameworkPropertyMetadata(AppConfig.IdCardBorderlessMargin_Min));

		public static readonly DependencyProperty UpDownAdjustmentMaxSizeProperty = DependencyProperty.Register("UpDownAdjustmentMaxSize", typeof(double), typeof(CardSettingsControl), new FrameworkPropertyMetadata(AppConfig.IdCardBorderlessMargin_Max));

		public static readonly DependencyProperty UpDownAdjustmentDefaultSizeProperty = DependencyProperty.Register("UpDownAdjustmentDefaultSize", typeof(double), typeof(CardSettingsControl), new FrameworkPropertyMetadata(AppConfig.IdCardBorderlessMargin_Default));

		public static readonly DependencyProperty LeftRightAdjustmentMinSizeProperty = DependencyProperty.Register("LeftRightAdjustmentMinSize", typeof(double), typeof(CardSettingsControl), new FrameworkPropertyMetadata(AppConfig.IdCardBorderlessMargin_Min));

		public static readonly DependencyProperty LeftRightAdjustmentMaxSizeProperty = DependencyProperty.Register("LeftRightAdjustmentMaxSize", typeof(double), typeof(CardSettingsControl), new FrameworkPropertyMetadata(AppConfig.IdCardBorderlessMargin_Max));

		public static readonly DependencyProperty LeftRightAdjustmentDefaultSizeProperty = DependencyProperty.Register("LeftRightAdjustmentDefaultSize", typeof(double), typeof(CardSettingsControl), new FrameworkPropertyMetadata(AppConfig.IdCardBorderlessMargin_Default));

		/// <summary>
		/// Holds the one tab entry shown by CardTabView, with its icon geometry looked up in the
		/// application resources when the control is constructed.
		/// </summary>
		private ObservableCollection<CatdTabInfo> _tabListCollection = new ObservableCollection<CatdTabInfo>
		{
			new CatdTabInfo(TabIds.BorderlessMargin, Properties.Resources.PRINT_EXCEPTION, Application.Current.FindResource("IconPath_BorderlessMargin") as Geometry)
		};

		/// <summary>
		/// Raised with null event args and the control as sender, after an adjustment has been
		/// written to AppConfig.
		/// </summary>
		public event EventHandler PropertyChanged;

		/// <summary>
		/// WPF calls this only when a property's effective value changes, so setting an adjustment
		/// to its current value neither saves it nor raises PropertyChanged.
		/// </summary>
		private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == UpDownAdjustmentProperty || e.Property == LeftRightAdjustmentProperty)
			{
				CardSettingsControl cardSettingsControl = obj as CardSettingsControl;
				SetCardBorderlessMarginAdjustment(cardSettingsControl, e);
				cardSettingsControl?.PropertyChanged?.Invoke(cardSettingsControl, null);
			}
		}

		private TabIds SelectedCardTabId
		{
			get
			{
				return (TabIds)GetValue(SelectedCardTabIdProperty);
			}
			set
			{
				SetValue(SelectedCardTabIdProperty, value);
			}
		}

		private double UpDownAdjustment
		{
			get
			{
				return (double)GetValue(UpDownAdjustmentProperty);
			}
			set
			{
				// The value goes into the text box first, and the text box's Value is what gets
				// stored, so the property holds what the text box kept rather than the raw
				// argument.
				UpDownAdjustmentTextBox.Value = value;
				SetValue(UpDownAdjustmentProperty, UpDownAdjustmentTextBox.Value);
			}
		}

		private double UpDownAdjustmentMinSize
		{
			get
			{
				return (double)GetValue(UpDownAdjustmentMinSizeProperty);
			}
			set
			{
				SetValue(UpDownAdjustmentMinSizeProperty, value);
			}
		}

		private double UpDownAdjustmentMaxSize
		{
			get
			{
				return (double)GetValue(UpDownAdjustmentMaxSizeProperty);
			}
			set
			{
				SetValue(UpDownAdjustmentMaxSizeProperty, value);
			}
		}

		private double UpDownAdjustmentDefaultSize
		{
			get
			{
				return (double)GetValue(UpDownAdjustmentDefaultSizeProperty);
			}
			set
			{
				SetValue(UpDownAdjustmentDefaultSizeProperty, value);
			}
		}

		private double LeftRightAdjustment
		{
			get
			{
				return (double)GetValue(LeftRightAdjustmentProperty);
			}
			set
			{
				// Same order as UpDownAdjustment: the stored value is read back from the text box.
				LeftRightAdjustmentTextBox.Value = value;
				SetValue(LeftRightAdjustmentProperty, LeftRightAdjustmentTextBox.Value);
			}
		}

		private double LeftRightAdjustmentMinSize
		{
			get
			{
				return (double)GetValue(LeftRightAdjustmentMinSizeProperty);
			}
			set
			{
				SetValue(LeftRightAdjustmentMinSizeProperty, value);
			}
		}

		private double LeftRightAdjustmentMaxSize
		{
			get
			{
				return (double)GetValue(LeftRightAdjustmentMaxSizeProperty);
			}
			set
			{
				SetValue(LeftRightAdjustmentMaxSizeProperty, value);
			}
		}

		private double LeftRightAdjustmentDefaultSize
		{
			get
			{
				return (double)GetValue(LeftRightAdjustmentDefaultSizeProperty);
			}
			set
			{
				SetValue(LeftRightAdjustmentDefaultSizeProperty, value);
			}
		}

		public CardSettingsControl()
		{
			// Must run first, because the range text blocks and the setters called by
			// UpdateControles use controls it creates.
			InitializeComponent();
			CardTabView.ItemsSource = _tabListCollection;
			// The invariant culture makes the range always use a period as decimal separator; both
			// axes share the same min and max.
			string text = string.Format(CultureInfo.InvariantCulture, Properties.Resources.IDS_PRINT_OFFSET_RANGE_TEXT_FRMT, AppConfig.IdCardBorderlessMargin_Min, AppConfig.IdCardBorderlessMargin_Max);
			UpDownRangeTextBlock.Text = text;
			LeftRightRangeTextBlock.Text = text;
			UpdateControles();
		}

		private void BorderlessMarginResetButton_Click(object sender, RoutedEventArgs e)
		{
			ResetBorderlessMarginAdjustment();
		}

		/// <summary>
		/// In vertical layout, up/down is the short side and left/right the long side; otherwise
		/// the two swap. For example, with a horizontal template, setting UpDownAdjustment to 1.5
		/// stores 1.5 as the long-side adjustment.
		/// </summary>
		private static void SetCardBorderlessMarginAdjustment(CardSettingsControl control, DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == UpDownAdjustmentProperty)
			{
				double upDownAdjustment = control.UpDownAdjustment;
				if (isVerticalLayout())
				{
					AppConfig.SetCardShortSideAdjustment(upDownAdjustment);
				}
				else
				{
					AppConfig.SetCardLongSideAdjustment(upDownAdjustment);
				}
			}
			else if (e.Property == LeftRightAdjustmentProperty)
			{
				double leftRightAdjustment = control.LeftRightAdjustment;
				if (isVerticalLayout())
				{
					AppConfig.SetCardLongSideAdjustment(leftRightAdjustment);
				}
				else
				{
					AppConfig.SetCardShortSideAdjustment(leftRightAdjustment);
				}
			}
		}

		public void UpdateControles()
		{
			// This must mirror the mapping in SetCardBorderlessMarginAdjustment, or a saved value
			// comes back on the wrong axis.
			// Going through the setters passes each value through its text box and the change
			// callback, which may write it back to AppConfig.
			UpDownAdjustment = isVerticalLayout() ? AppConfig.GetCardShortSideAdjustment() : AppConfig.GetCardLongSideAdjustment();
			LeftRightAdjustment = isVerticalLayout() ? AppConfig.GetCardLongSideAdjustment() : AppConfig.GetCardShortSideAdjustment();
		}

		/// <summary>
		/// With no TemplateDataManager the left side is null, the comparison yields false, and the
		/// horizontal mapping is used.
		/// </summary>
		private static bool isVerticalLayout()
		{
			return ProjectManager.GetInstance().TemplateDataManager?.Data.orientation == (int)TemplateDataManager.PaperOrientation.Vertical;
		}

		private void ResetBorderlessMarginAdjustment()
		{
			// Going through the setters means each default passes through its text box and, if it
			// differs from the current value, is saved to AppConfig and reported by
			// PropertyChanged.
			UpDownAdjustment = UpDownAdjustmentDefaultSize;
			LeftRightAdjustment = LeftRightAdjustmentDefaultSize;
		}
	}
}
