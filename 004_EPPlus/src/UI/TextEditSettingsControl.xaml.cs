/*
 * Binds a WPF settings panel to the CustomTextFrameView inside a target TextEditView, so font,
 * colour, decoration, paragraph, spacing and shadow settings move between the panel and the frame
 * view. Most editable dependency properties share one static callback. That callback writes the
 * changed value into the frame view, updates which groups are shown for the current template
 * message, and then reads every value back from the frame view into the panel. Nothing is
 * forwarded until TargetTextEditViewItem is set, and setting it triggers an initial load. The
 * shadow angle is pushed only on Return, focus loss or its spinner buttons, and a converter turns
 * the text layout into a fixed icon rotation.
 */
using EPPlus.Data;
using EPPlus.Util;
using EPPlus.Views;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace EPPlus.UI
{
	/// <summary>
	/// 文字設定コントロール
	/// </summary>
	public partial class TextEditSettingsControl : UserControl
	{
		/// <summary>
		/// The text edit view this panel edits; it is set only through TargetTextEditViewItem so
		/// the initial load runs. While it is null, both the change callback and
		/// SetDependencyProperty do nothing.
		/// </summary>
		private TextEditView _targetTextEditViewItem;

		/// <summary>
		/// True only inside FontSizeComboBox_LostFocus. It tells the callback that font size
		/// changes are a display refresh, so the value is neither written to the frame view nor
		/// followed by a full reload.
		/// </summary>
		private bool _isForceUpdateFontSizeUI;

		#region DependencyProperty

		// 選択中のタブ
		public static readonly DependencyProperty SelectedTabIdProperty =
			DependencyProperty.Register(
				"SelectedTabId",
				typeof(SettingTabIds),
				typeof(TextEditSettingsControl),
				new FrameworkPropertyMetadata(SettingTabIds.Edit));

		// 選択中のフォント名
		public static readonly DependencyProperty SelectedFontFamilyNameProperty =
			DependencyProperty.Register(
				"SelectedFontFamilyName",
				typeof(string),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					FontUtil.DefaultFontFamilyName,
					OnPropertyChanged));
		/// <summary>
		/// Private wrapper; the constructor sets it to the first tab in the tab list, which is
		/// Edit.
		/// </summary>
		private SettingTabIds SelectedTabId
		{
			get { return (SettingTabIds)GetValue(SelectedTabIdProperty); }
			set { SetValue(SelectedTabIdProperty, value); }
		}

		// 選択中のフォント名
		public string SelectedFontFamilyName
		{
			get { return (string)GetValue(SelectedFontFamilyNameProperty); }
			set { SetValue(SelectedFontFamilyNameProperty, value); }
		}

		// 選択中のフォントサイズ
		public static readonly DependencyProperty SelectedFontSizeProperty =
			DependencyProperty.Register(
				"SelectedFontSize",
				typeof(string),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					FontUtil.DefaultFontSize,
					OnPropertyChanged));
		/// <summary>
		/// Held as text because it comes from an editable combo box. The callback forwards it only
		/// when it parses as a whole number, so "12" reaches the frame view but "12.5" or "abc" is
		/// ignored.
		/// </summary>
		public string SelectedFontSize
		{
			get { return (string)GetValue(SelectedFontSizeProperty); }
			set { SetValue(SelectedFontSizeProperty, value); }
		}

		//アーチ設定が可能か
		public static readonly DependencyProperty CanArcProperty =
			DependencyProperty.Register(
				"CanArc",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					true,
					OnPropertyChanged));
		/// <summary>
		/// Not assigned anywhere in this class; a change from outside still runs the shared
		/// callback, which only refreshes group visibility and reloads the panel.
		/// </summary>
		public bool CanArc
		{
			get { return (bool)GetValue(CanArcProperty); }
			set { SetValue(CanArcProperty, value); }
		}


		// 選択中のフォント色
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register(
				"SelectedColor",
				typeof(Color),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					Colors.Black,
					OnPropertyChanged));
		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		// 太字
		public static readonly DependencyProperty IsBoldProperty =
			DependencyProperty.Register(
				"IsBold",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					false,
					OnPropertyChanged));
		public bool IsBold
		{
			get { return (bool)GetValue(IsBoldProperty); }
			set { SetValue(IsBoldProperty, value); }
		}

		// 斜体
		public static readonly DependencyProperty IsItalicProperty =
			DependencyProperty.Register(
				"IsItalic",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					false,
					OnPropertyChanged));
		public bool IsItalic
		{
			get { return (bool)GetValue(IsItalicProperty); }
			set { SetValue(IsItalicProperty, value); }
		}

		// 下線
		public static readonly DependencyProperty IsUnderLineProperty =
			DependencyProperty.Register(
				"IsUnderLine",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					false,
					OnPropertyChanged));
		public bool IsUnderLine
		{
			get { return (bool)GetValue(IsUnderLineProperty); }
			set { SetValue(IsUnderLineProperty, value); }
		}

		// 下線設定可能か
		public static readonly DependencyProperty CanUnderLineProperty =
			DependencyProperty.Register(
				"CanUnderLine",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					true,
					OnPropertyChanged));
		/// <summary>
		/// Filled from the frame view in SetDependencyProperty but given no branch in the callback,
		/// so changing it here never changes the frame view.
		/// </summary>
		public bool CanUnderLine
		{
			get { return (bool)GetValue(CanUnderLineProperty); }
			set { SetValue(CanUnderLineProperty, value); }
		}

		// 袋文字
		public static readonly DependencyProperty IsEdgeProperty =
			DependencyProperty.Register(
				"IsEdge",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					false,
					OnPropertyChanged));
		public bool IsEdge
		{
			get { return (bool)GetValue(IsEdgeProperty); }
			set { SetValue(IsEdgeProperty, value); }
		}

		// 袋文字の色
		public static readonly DependencyProperty SelectedEdgeColorProperty =
			DependencyProperty.Register(
				"SelectedEdgeColor",
				typeof(Color),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					Colors.Black,
					OnPropertyChanged));
		public Color SelectedEdgeColor
		{
			get { return (Color)GetValue(SelectedEdgeColorProperty); }
			set { SetValue(SelectedEdgeColorProperty, value); }
		}

		// 影
		public static readonly DependencyProperty IsShadowProperty =
			DependencyProperty.Register(
				"IsShadow",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					false,
					OnPropertyChanged));
		public bool IsShadow
		{
			get { return (bool)GetValue(IsShadowProperty); }
			set { SetValue(IsShadowProperty, value); }
		}

		// 文字段落(横位置)
		public static readonly DependencyProperty TextViewAlignmentProperty =
			DependencyProperty.Register(
				"TextViewAlignment",
				typeof(TextViewAlignment),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					TextViewAlignment.Left,
					OnPropertyChanged));
		public TextViewAlignment TextViewAlignment
		{
			get { return (TextViewAlignment)GetValue(TextViewAlignmentProperty); }
			set { SetValue(TextViewAlignmentProperty, value); }
		}

		// 段落レイアウト(横書き,縦書き）
		public static readonly DependencyProperty TextLayoutProperty =
			DependencyProperty.Register(
				"TextLayout",
				typeof(TextLayout),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					TextLayout.Horizontal,
					OnPropertyChanged));
		public TextLayout TextLayout
		{
			get { return (TextLayout)GetValue(TextLayoutProperty); }
			set { SetValue(TextLayoutProperty, value); }
		}

		// アーチ設定
		public static readonly DependencyProperty IsArcProperty =
			DependencyProperty.Register(
				"IsArc",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					false,
					 OnPropertyChanged));
		public bool IsArc
		{
			get { return (bool)GetValue(IsArcProperty); }
			set { SetValue(IsArcProperty, value); }
		}

		// 行間の作業値
		public static readonly DependencyProperty WorkLineSpacingProperty =
			DependencyProperty.Register(
				"WorkLineSpacing",
				typeof(int),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					0,
					OnPropertyChanged));
		public int WorkLineSpacing
		{
			get { return (int)GetValue(WorkLineSpacingProperty); }
			set { SetValue(WorkLineSpacingProperty, value); }
		}

		// 行間
		public static readonly DependencyProperty LineSpacingProperty =
			DependencyProperty.Register(
				"LineSpacing",
				typeof(int),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					0,
					OnPropertyChanged));
		public int LineSpacing
		{
			get { return (int)GetValue(LineSpacingProperty); }
			set { SetValue(LineSpacingProperty, value); }
		}

		// 行間調整可能か
		public static readonly DependencyProperty CanLineSpacingProperty =
			DependencyProperty.Register(
				"CanLineSpacing",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					true,
					OnPropertyChanged));
		/// <summary>
		/// Like CanUnderLine, this flows only from the frame view into the panel and is never
		/// written back.
		/// </summary>
		public bool CanLineSpacing
		{
			get { return (bool)GetValue(CanLineSpacingProperty); }
			set { SetValue(CanLineSpacingProperty, value); }
		}

		// アーチが使用可能か

		public static readonly DependencyProperty IsArcSupportedProperty =
			DependencyProperty.Register(
				"IsArcSupported",
				typeof(bool),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					false));
		/// <summary>
		/// Registered without a change callback, so setting it neither reaches the frame view nor
		/// triggers a reload.
		/// </summary>
		public bool IsArcSupported
		{
			get { return (bool)GetValue(IsArcSupportedProperty); }
			set { SetValue(IsArcSupportedProperty, value); }
		}

		// 影ぼかしの作業値
		public static readonly DependencyProperty WorkShadowBlurProperty =
			DependencyProperty.Register(
				"WorkShadowBlur",
				typeof(int),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					0,
					OnPropertyChanged));
		public int WorkShadowBlur
		{
			get { return (int)GetValue(WorkShadowBlurProperty); }
			set { SetValue(WorkShadowBlurProperty, value); }
		}

		// 影ぼかし
		public static readonly DependencyProperty ShadowBlurProperty =
			DependencyProperty.Register(
				"ShadowBlur",
				typeof(int),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					0,
					OnPropertyChanged));
		public int ShadowBlur
		{
			get { return (int)GetValue(ShadowBlurProperty); }
			set { SetValue(ShadowBlurProperty, value); }
		}

		// 影の間隔
		public static readonly DependencyProperty WorkShadowOffsetProperty =
			DependencyProperty.Register(
				"WorkShadowOffset",
				typeof(int),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					0,
					OnPropertyChanged));
		public int WorkShadowOffset
		{
			get { return (int)GetValue(WorkShadowOffsetProperty); }
			set { SetValue(WorkShadowOffsetProperty, value); }
		}

		// 影の間隔
		public static readonly DependencyProperty ShadowOffsetProperty =
			DependencyProperty.Register(
				"ShadowOffset",
				typeof(int),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					0,
					OnPropertyChanged));
		public int ShadowOffset
		{
			get { return (int)GetValue(ShadowOffsetProperty); }
			set { SetValue(ShadowOffsetProperty, value); }
		}

		// 影の角度
		public static readonly DependencyProperty ShadowAngleProperty =
			DependencyProperty.Register(
				"ShadowAngle",
				typeof(int),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					0));
		/// <summary>
		/// Registered without a change callback, so binding updates alone do not reach the frame
		/// view; TextEnter forwards the angle on Return, focus loss or a spinner click.
		/// </summary>
		public int ShadowAngle
		{
			get { return (int)GetValue(ShadowAngleProperty); }
			set { SetValue(ShadowAngleProperty, value); }
		}

		// 影の色
		public static readonly DependencyProperty ShadowColorProperty =
			DependencyProperty.Register(
				"ShadowColor",
				typeof(Color),
				typeof(TextEditSettingsControl),
				new PropertyMetadata(
					Colors.Black,
					OnPropertyChanged));
		public Color ShadowColor
		{
			get { return (Color)GetValue(ShadowColorProperty); }
			set { SetValue(ShadowColorProperty, value); }
		}

		/// <summary>
		/// Writes the single changed property into the frame view, rebuilds group visibility, then
		/// calls SetDependencyProperty to pull every value back. That reload sets the properties
		/// again, but WPF raises this callback only for values that actually differ, so the cycle
		/// stops once panel and frame view agree. Whatever the frame view holds after an assignment
		/// is what the panel then shows.
		/// </summary>
		private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var self = obj as TextEditSettingsControl;
			if (self == null)
				return;

			// Changes made before a target is assigned, including registered defaults, stop here;
			// the load in SetTargetEditViewItem later overwrites them from the frame view.
			if (self.TargetTextEditViewItem == null)
				return;

			var updateFontSize = true;

			// Only CustomTextFrameView is handled; any other inner view type leaves both the frame
			// view and group visibility untouched.
			var cv = self.TargetTextEditViewItem.InnerCustomTextView as CustomTextFrameView;
			if (cv == null)
				return;

			if (e.Property == SelectedFontFamilyNameProperty) {
				cv.FontFamily = self.SelectedFontFamilyName;
			} else if (e.Property == SelectedFontSizeProperty) {
				// During the focus-loss refresh, both the write and the reload are skipped, so the
				// refresh cannot feed back into the frame view.
				if (self._isForceUpdateFontSizeUI) {
					updateFontSize = false;
				} else {
					int fontsize = 0;
					// TryParse only validates the text; the original string, not the parsed
					// number, is what gets assigned.
					if (int.TryParse(self.SelectedFontSize, out fontsize))
						cv.FontSize = self.SelectedFontSize;
				}
			} else if (e.Property == SelectedColorProperty) {
				cv.SelectedColor = self.SelectedColor;
			} else if (e.Property == IsBoldProperty) {
				// Only Bold and Normal are written. SetDependencyProperty maps back by comparing
				// with Bold, so any other weight in the frame view reads as not bold.
				cv.FontWeight = self.IsBold ? FontWeights.Bold : FontWeights.Normal;
			} else if (e.Property == IsItalicProperty) {
				cv.FontStyle = self.IsItalic ? FontStyles.Italic : FontStyles.Normal;
			} else if (e.Property == IsUnderLineProperty) {
				cv.IsUnderLine = self.IsUnderLine;
			} else if (e.Property == IsEdgeProperty) {
				cv.IsEdge = self.IsEdge;
			} else if (e.Property == SelectedEdgeColorProperty) {
				cv.Stroke = self.SelectedEdgeColor;
			} else if (e.Property == IsShadowProperty) {
				cv.IsDropShadow = self.IsShadow;
			} else if (e.Property == TextViewAlignmentProperty) {
				cv.Alignment = self.TextViewAlignment;
			} else if (e.Property == TextLayoutProperty) {
				// Layout and arc changes record an undo entry from the current template message
				// before the frame view is altered; none of the other branches record one.
				self.TargetTextEditViewItem.RegisterUndoChange(self.TargetTextEditViewItem.TemplateMessage);
				cv.Layout = self.TextLayout;
			} else if (e.Property == IsArcProperty) {
				self.TargetTextEditViewItem.RegisterUndoChange(self.TargetTextEditViewItem.TemplateMessage);
				cv.IsArcText = self.IsArc;
			} else if (e.Property == WorkLineSpacingProperty) {
				cv.WorkLineSpacing = self.WorkLineSpacing;
			} else if (e.Property == LineSpacingProperty) {
				cv.LineSpacing = self.LineSpacing;
			} else if (e.Property == WorkShadowBlurProperty) {
				cv.WorkShadowBlur = self.WorkShadowBlur;
			} else if (e.Property == ShadowBlurProperty) {
				cv.ShadowBlur = self.ShadowBlur;
			} else if (e.Property == WorkShadowOffsetProperty) {
				cv.WorkShadowOffset = self.WorkShadowOffset;
			} else if (e.Property == ShadowOffsetProperty) {
				cv.ShadowOffset = self.ShadowOffset;
			} else if (e.Property == ShadowAngleProperty) {
				cv.ShadowAngle = self.ShadowAngle;
			} else if (e.Property == ShadowColorProperty) {
				cv.ShadowColor = self.ShadowColor;
			}
			
			// Sendee templates hide the bold, paragraph and spacing groups, and every other type
			// shows them. This runs on every forwarded change, so visibility follows the current
			// template message.
			if(self.TargetTextEditViewItem.TemplateMessage.type == TemplateMessage.Type.sendee) {
				self.boldColumnGrid.Visibility = Visibility.Collapsed;
				self.paragraphTitleGrid.Visibility = Visibility.Collapsed;
				self.paragraphGrid.Visibility = Visibility.Collapsed;
				self.spacingTitleGrid.Visibility = Visibility.Collapsed;
				self.spacingGrid.Visibility = Visibility.Collapsed;
			}
			else {
				self.boldColumnGrid.Visibility = Visibility.Visible;
				self.paragraphTitleGrid.Visibility = Visibility.Visible;
				self.paragraphGrid.Visibility = Visibility.Visible;
				self.spacingTitleGrid.Visibility = Visibility.Visible;
				self.spacingGrid.Visibility = Visibility.Visible;
			}

			// This is false only in the font size refresh case above.
			if (updateFontSize)
				self.SetDependencyProperty();
		}
		#endregion

		/// <summary>
		/// Assigning goes through SetTargetEditViewItem, which replaces the old target and, when
		/// the new one is not null, loads the panel from it.
		/// </summary>
		internal TextEditView TargetTextEditViewItem
		{
			get { return _targetTextEditViewItem; }
			set { SetTargetEditViewItem(value); }
		}

		/// <summary>
		/// アーチのテキストが選択で自動切り替えているか
		/// </summary>
		internal bool IsTextSelectChanging { get; set; }

		/// <summary>
		/// Tabs shown by TextTabView, Edit then Font. The constructor picks the first entry, so
		/// reordering changes the initial tab.
		/// </summary>
		private ObservableCollection<SettingTabInfo> _tabListCollection =
			new ObservableCollection<SettingTabInfo>()
			{
				SettingTabInfo.GetSettingTabInfo(SettingTabIds.Edit),
			SettingTabInfo.GetSettingTabInfo(SettingTabIds.Font),
			};

		public TextEditSettingsControl()
		{
			InitializeComponent();
			// Bindings in the XAML resolve against this control's own dependency properties.
			this.DataContext = this;
			this.TextTabView.ItemsSource = this._tabListCollection;
			this.SelectedTabId = this._tabListCollection.FirstOrDefault().TabId;

			// Restores the combo box text from the frame view when focus leaves it.
			this.FontSizeComboBox.LostFocus += FontSizeComboBox_LostFocus;

			// The spinner buttons change the angle, which has no change callback, so each click
			// forwards it explicitly.
			this.ShadowAngle_NumericText.upButton.Click += this.ShadowAngle_UpDownButtonClick;
			this.ShadowAngle_NumericText.downButton.Click += this.ShadowAngle_UpDownButtonClick;
		}

		#region Event method

		/// <summary>
		/// Assigning string.Empty first makes the second assignment a real value change, so
		/// bindings refresh even when the stored text already equals the frame view's size. For
		/// example, if the stored text is "1x", which the callback ignored, and the frame view
		/// holds "12", the box shows "12" again. The flag keeps both assignments from being
		/// forwarded or reloading.
		/// </summary>
		private void FontSizeComboBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (this._targetTextEditViewItem != null) {
				this._isForceUpdateFontSizeUI = true;
				this.SelectedFontSize = string.Empty;
				this.SelectedFontSize = this._targetTextEditViewItem.InnerCustomTextView.FontSize;
				this._isForceUpdateFontSizeUI = false;
			}
		}

		private void ShadowAngle_LostFocus(object sender, RoutedEventArgs e)
		{
			if (this._targetTextEditViewItem != null) {
				this.TextEnter(TextEnterType.Shadow_Angle);
			}
		}

		private void ShadowAngle_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return) {
				this.TextEnter(TextEnterType.Shadow_Angle);
			}
		}

		private void ShadowAngle_UpDownButtonClick(object sender, EventArgs e)
		{
			this.TextEnter(TextEnterType.Shadow_Angle);
		}

		/// <summary>
		/// The synthetic change args carry null old and new values. The callback reads ShadowAngle
		/// from the control itself, so only the property identity matters, and its reload then
		/// pulls the angle back from the frame view.
		/// </summary>
		private void TextEnter(TextEnterType type)
		{
			if (type == TextEnterType.Shadow_Angle) {
				OnPropertyChanged(this, new DependencyPropertyChangedEventArgs(ShadowAngleProperty, null, null));
			}
		}

		#endregion

		#region AssetEditViewItem

		/// <summary>
		/// Clears the old target first; a null item leaves the panel detached, still showing its
		/// last values.
		/// </summary>
		private void SetTargetEditViewItem(TextEditView item)
		{
			UnsetTargetEditViewItem();
			this._targetTextEditViewItem = item;
			// CanArc has no branch in the callback, so this only refreshes group visibility and reloads the panel.
			if (this._targetTextEditViewItem != null)
				OnPropertyChanged(this, new DependencyPropertyChangedEventArgs(CanArcProperty, null, null));
		}

		/// <summary>
		/// Only drops the reference; nothing else about the old view is touched.
		/// </summary>
		private void UnsetTargetEditViewItem()
		{
			if (this._targetTextEditViewItem != null) {
				this._targetTextEditViewItem = null;
			}
		}

		/// <summary>
		/// Copies every frame view value into the panel properties, including CanUnderLine and
		/// CanLineSpacing, which flow only this way. Each assignment that changes a value re-enters
		/// OnPropertyChanged, which writes the same value back and reloads until nothing differs.
		/// </summary>
		private void SetDependencyProperty()
		{
			if (_targetTextEditViewItem == null)
				return;

			var cv = this._targetTextEditViewItem.InnerCustomTextView as CustomTextFrameView;
			if (cv == null)
				return;
			this.SelectedFontFamilyName = cv.FontFamily;
			this.SelectedFontSize = cv.FontSize;
			this.SelectedColor = cv.SelectedColor;
			this.IsBold = cv.FontWeight == FontWeights.Bold;
			this.IsItalic = cv.FontStyle == FontStyles.Italic;
			this.IsUnderLine = cv.IsUnderLine;
			this.CanUnderLine = cv.CanUnderLine;
			this.IsEdge = cv.IsEdge;
			this.SelectedEdgeColor = cv.Stroke;
			this.IsShadow = cv.IsDropShadow;
			this.TextViewAlignment = cv.Alignment;
			this.TextLayout = cv.Layout;
			this.IsArc = cv.IsArcText;
			this.WorkLineSpacing = cv.WorkLineSpacing;
			this.LineSpacing = cv.LineSpacing;
			this.CanLineSpacing = cv.CanLineSpacing;
			this.WorkShadowBlur = cv.WorkShadowBlur;
			this.ShadowBlur = cv.ShadowBlur;
			this.WorkShadowOffset = cv.WorkShadowOffset;
			this.ShadowOffset = cv.ShadowOffset;
			// The explicit cast fits the frame view's angle into the int property.
			this.ShadowAngle = (int)cv.ShadowAngle;
			this.ShadowColor = cv.ShadowColor;
		}

		#endregion


		/// <summary>
		/// Opens the edge colour drop-down only when the toggle turns on; turning it off leaves the
		/// palette as it is.
		/// </summary>
		private void EdgeToggleButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.EdgeToggleButton.IsChecked == true)
				this.EdgeColorPalette.IsDropDownOpen = true;
		}

		private void ResetButton_Click(object sender, RoutedEventArgs e)
		{
			this.SpacingSlider.CompletedValue = 0;
		}

		/// <summary>
		/// Single member; TextEnter uses it to choose which property to forward.
		/// </summary>
		private enum TextEnterType
		{
			Shadow_Angle
		};

		/// <summary>
		/// Switching to arc text updates the view's template message, passing false while
		/// IsTextSelectChanging marks an automatic switch from selection. It then reloads because
		/// the frame view may now hold different values.
		/// </summary>
		private void TextTypeToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			if (_targetTextEditViewItem != null) {
				_targetTextEditViewItem.UpdateArcTemplateMessage(!IsTextSelectChanging);
				SetDependencyProperty();
			}
		}

		/// <summary>
		/// Mirror of the checked handler for the rectangle template; no selection flag is passed.
		/// </summary>
		private void TextTypeToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_targetTextEditViewItem != null) {
				_targetTextEditViewItem.UpdateRectangleTemplateMessage();
				SetDependencyProperty();
			}
		}
	}

	/// <summary>
	/// One-way converter that picks an icon rotation for the alignment buttons from the text
	/// layout.
	/// </summary>
	[ValueConversion(typeof(TextLayout), typeof(RotateTransform))]
	class TextLayoutToRotateTransformConverter : IValueConverter
	{
		/// <summary>
		/// Both transforms are created once per converter, and the same instance is returned on
		/// every call, so modifying a returned one would affect every binding that uses this
		/// converter.
		/// </summary>
		private RotateTransform _alignButtonHorizontalIconTransform = new RotateTransform(0, 0.5, 0.5);
		private RotateTransform _alignButtonVerticalIconTransform = new RotateTransform(90, 0.5, 0.5);

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Vertical gives the 90-degree transform, and Horizontal or any other layout gives 0
			// degrees. A null or non-TextLayout value makes the cast throw.
			if ((TextLayout)value == TextLayout.Vertical) {
				return _alignButtonVerticalIconTransform;
			} else {
				return _alignButtonHorizontalIconTransform;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only layout-to-rotation is supported; a TwoWay binding would throw here.
			throw new NotSupportedException();
		}
	}
}
