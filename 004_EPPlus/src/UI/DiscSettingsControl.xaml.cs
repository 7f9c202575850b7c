/*
 * Hosts the disc settings panel: inner and outer diameters with a list of saved presets, plus
 * vertical and horizontal offsets, each held in a dependency property and written to the shared
 * AppConfig instance. One static change callback saves each diameter or offset as it changes. For
 * diameter edits it also raises PropertyChanged and clears the preset selection, unless the change
 * came from picking a preset. Button handlers step the offsets by 0.1, reset values to their
 * defaults, and add or remove presets; clicking the name header cycles the list sort order and
 * saves it. Two value converters turn a diameter into a radius and scale an offset by a number
 * given as the binding parameter, for the preview.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Properties;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// 円盤設定コントロールを提供します。
    /// </summary>
    public partial class DiscSettingsControl : UserControl
    {
        /// <summary>
        /// 見出し一覧に現れる識別番号を提供します。
        /// </summary>
        public enum TabIds
        {
            /// <summary>
            /// 内径・外径の画面番号を提供します。
            /// </summary>
            Diameter,

            /// <summary>
            /// 調整画面番号を提供します。
            /// </summary>
            AdjustPosition
        }

        /// <summary>
        /// Shared change callback for the registered properties, dispatched on e.Property. WPF
        /// calls it only when a value actually changes, so assigning the current value again saves
        /// nothing and leaves the preset selection as it is. SelectedTabId is also registered with
        /// this callback but matches no branch here.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as DiscSettingsControl;
            if (e.Property == InsideDiameterProperty)
            {
                AppConfig.SetDiscInsideDiameter(control.InsideDiameter);
                // Raised with null event args, and only for the two diameters, never for the
                // offsets.
                control?.PropertyChanged?.Invoke(control, null);
                // A manual diameter edit clears the preset selection, so the list never highlights
                // a preset whose values no longer match. While a preset is being applied, the flag
                // keeps that selection in place.
                if (!control._isDuringChangePresetListSelection)
                    control.PresetSettingListView.SelectedItem = null;
            }
            else if (e.Property == OutsideDiameterProperty)
            {
                AppConfig.SetDiscOutsideDiameter(control.OutsideDiameter);
                control?.PropertyChanged?.Invoke(control, null);
                if (!control._isDuringChangePresetListSelection)
                    control.PresetSettingListView.SelectedItem = null;
            }
            else if (e.Property == HorizontalOffsetProperty)
            {
                // Offsets are saved from e.NewValue, which is the value the setter read back from
                // the text box.
                AppConfig.SetDiscHorizontalOffset((double) e.NewValue);
            }
            else if (e.Property == VerticalOffsetProperty)
            {
                AppConfig.SetDiscVerticalOffset((double) e.NewValue);
            }
        }

        /// <summary>
        /// ページ 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty SelectedTabIdProperty
            = DependencyProperty.Register(nameof(SelectedTabId),
                typeof(TabIds),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(TabIds.Diameter, OnPropertyChanged));

        /// <summary>
        /// Private CLR wrapper; the dependency property itself stays public, so it can be bound
        /// from outside.
        /// </summary>
        private TabIds SelectedTabId
        {
            get { return (TabIds) GetValue(SelectedTabIdProperty); }
            set { SetValue(SelectedTabIdProperty, value); }
        }

        #region Diameter

        /// <summary>
        /// 内径 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty InsideDiameterProperty
            = DependencyProperty.Register(nameof(InsideDiameter),
                typeof(int),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(default(int), OnPropertyChanged));

        /// <summary>
        /// 外径 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty OutsideDiameterProperty
            = DependencyProperty.Register(nameof(OutsideDiameter),
                typeof(int),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(default(int), OnPropertyChanged));

        /// <summary>
        /// 内径 記号キーを取得または設定します。
        /// </summary>
        public int InsideDiameter
        {
            get
            {
                // Diameters are whole numbers; DiameterToRadiusConverter halves them into a double
                // radius for the preview.
                var value = (int) GetValue(InsideDiameterProperty);
                return value;
            }
            set { SetValue(InsideDiameterProperty, value); }
        }

        /// <summary>
        /// 外径 記号キーを取得または設定します。
        /// </summary>
        public int OutsideDiameter
        {
            get
            {
                var value = (int) GetValue(OutsideDiameterProperty);
                return value;
            }
            set { SetValue(OutsideDiameterProperty, value); }
        }

        #endregion

        #region Positioning

        /// <summary>
        /// 垂直オフセット 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty
            = DependencyProperty.Register(nameof(VerticalOffset),
                typeof(double),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(default(double), OnPropertyChanged));

        /// <summary>
        /// 水平オフセット 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty
            = DependencyProperty.Register(nameof(HorizontalOffset),
                typeof(double),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(default(double), OnPropertyChanged));

        /// <summary>
        /// 垂直オフセット 記号キーを取得または設定します。
        /// </summary>
        public double VerticalOffset
        {
            get
            {
                var value = (double) GetValue(VerticalOffsetProperty);
                return value;
            }
            set
            {
                // The value goes through the text box first, and the property then stores whatever
                // Value the box reports back. Any adjustment the box makes is therefore what the
                // callback saves to AppConfig. The text box must already exist, so this setter
                // works only after InitializeComponent.
                VerticalOffsetTextBox.Value = value;
                var val = VerticalOffsetTextBox.Value;
                // This assignment triggers OnPropertyChanged, which calls
                // AppConfig.SetDiscVerticalOffset.
                SetValue(VerticalOffsetProperty, val);
            }
        }

        /// <summary>
        /// 水平オフセット 記号キーを取得または設定します。
        /// </summary>
        public double HorizontalOffset
        {
            get
            {
                var value = (double) GetValue(HorizontalOffsetProperty);
                return value;
            }
            set
            {
                // Same round trip through the text box as VerticalOffset, so the stored and saved
                // value is the one the box reports.
                HorizontalOffsetTextBox.Value = value;
                var val = HorizontalOffsetTextBox.Value;
                SetValue(HorizontalOffsetProperty, val);
            }
        }

        #endregion

        #region Diameter

        /// <summary>
        /// 内径 最小径 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty InsideDiameterMinSizeProperty
            = DependencyProperty.Register(nameof(InsideDiameterMinSize),
                typeof(int),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(AppConfig.DiscInsideDiameter_MinSize));

        /// <summary>
        /// 内径 最大径 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty InsideDiameterMaxSizeProperty
            = DependencyProperty.Register(nameof(InsideDiameterMaxSize),
                typeof(int),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(AppConfig.DiscInsideDiameter_MaxSize));

        /// <summary>
        /// 内径 既定の径 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty InsideDiameterDefaultSizeProperty
            = DependencyProperty.Register(nameof(InsideDiameterDefaultSize),
                typeof(int),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(AppConfig.DiscInsideDiameter_DefaultSize));

        /// <summary>
        /// 外径 最小径 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty OutsideDiameterMinSizeProperty
            = DependencyProperty.Register(nameof(OutsideDiameterMinSize),
                typeof(int),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(AppConfig.DiscOutsideDiameter_MinSize));

        /// <summary>
        /// 外径 最大径 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty OutsideDiameterMaxSizeProperty
            = DependencyProperty.Register(nameof(OutsideDiameterMaxSize),
                typeof(int),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(AppConfig.DiscOutsideDiameter_MaxSize));

        /// <summary>
        /// 外径 既定の径 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty OutsideDiameterDefaultSizeProperty
            = DependencyProperty.Register(nameof(OutsideDiameterDefaultSize),
                typeof(int),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(AppConfig.DiscOutsideDiameter_DefaultSize));

        /// <summary>
        /// 内径 最小径 記号キーを取得または設定します。
        /// </summary>
        public int InsideDiameterMinSize
        {
            get
            {
                var value = (int) GetValue(InsideDiameterMinSizeProperty);
                return value;
            }
            set { SetValue(InsideDiameterMinSizeProperty, value); }
        }

        /// <summary>
        /// 内径 最大径 記号キーを取得または設定します。
        /// </summary>
        public int InsideDiameterMaxSize
        {
            get
            {
                var value = (int) GetValue(InsideDiameterMaxSizeProperty);
                return value;
            }
            set { SetValue(InsideDiameterMaxSizeProperty, value); }
        }

        /// <summary>
        /// 内径 既定の径 記号キーを取得します。
        /// </summary>
        public int InsideDiameterDefaultSize
        {
            // Getter only, but the value can still be set through the dependency property, for
            // example from XAML. SetDefaultDiameterValue reads this and
            // OutsideDiameterDefaultSize.
            get
            {
                var value = (int) GetValue(InsideDiameterDefaultSizeProperty);
                return value;
            }
        }

        /// <summary>
        /// 外径 最小径 記号キーを取得または設定します。
        /// </summary>
        public int OutsideDiameterMinSize
        {
            get
            {
                var value = (int) GetValue(OutsideDiameterMinSizeProperty);
                return value;
            }
            set { SetValue(OutsideDiameterMinSizeProperty, value); }
        }

        /// <summary>
        /// 外径 最大径 記号キーを取得または設定します。
        /// </summary>
        public int OutsideDiameterMaxSize
        {
            get
            {
                var value = (int) GetValue(OutsideDiameterMaxSizeProperty);
                return value;
            }
            set { SetValue(OutsideDiameterMaxSizeProperty, value); }
        }

        /// <summary>
        /// 外径 既定の径 記号キーを取得します。
        /// </summary>
        public int OutsideDiameterDefaultSize
        {
            get
            {
                var value = (int) GetValue(OutsideDiameterDefaultSizeProperty);
                return value;
            }
        }


        /// <summary>
        /// 円盤オフセット 最小オフセット値 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty DiscOffsetMinValueProperty
            = DependencyProperty.Register(nameof(DiscOffsetMinValue),
                typeof(double),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(AppConfig.DiscOffset_MinValue));

        /// <summary>
        /// 円盤オフセット 最大オフセット値 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty DiscOffsetMaxValueProperty
            = DependencyProperty.Register(nameof(DiscOffsetMaxValue),
                typeof(double),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(AppConfig.DiscOffset_MaxValue));

        /// <summary>
        /// 円盤オフセット 既定オフセット値 記号キーをアプリケーションから取得または設定するために使用されます。
        /// </summary>
        public static readonly DependencyProperty DiscOffsetDefaultValueProperty
            = DependencyProperty.Register(nameof(DiscOffsetDefaultValue),
                typeof(double),
                typeof(DiscSettingsControl),
                new FrameworkPropertyMetadata(AppConfig.DiscOffset_DefaultValue));


        /// <summary>
        /// 円盤オフセット 最小オフセット値 記号キーを取得または設定します。
        /// </summary>
        public double DiscOffsetMinValue
        {
            get
            {
                var value = (double) GetValue(DiscOffsetMinValueProperty);
                return value;
            }
            set { SetValue(DiscOffsetMinValueProperty, value); }
        }

        /// <summary>
        /// 円盤オフセット 最大オフセット値 記号キーを取得または設定します。
        /// </summary>
        public double DiscOffsetMaxValue
        {
            get
            {
                var value = (double) GetValue(DiscOffsetMaxValueProperty);
                return value;
            }
            set { SetValue(DiscOffsetMaxValueProperty, value); }
        }

        /// <summary>
        /// 円盤オフセット 既定オフセット値 記号キーを取得したり、設定したりするために使用されます。
        /// </summary>
        public double DiscOffsetDefaultValue
        {
            // AdjustPositionResetButton_Click applies this single value to both offsets.
            get
            {
                var value = (double) GetValue(DiscOffsetDefaultValueProperty);
                return value;
            }
            set { SetValue(DiscOffsetDefaultValueProperty, value); }
        }

        #endregion

        /// <summary>
        /// 用紙の中央座標を取得します。
        /// </summary>
        public Point CanvasCenter
        {
            get
            {
                // The preview canvas is square, so both coordinates are half its outside diameter;
                // a diameter of 300 gives (150, 150).
                return new Point(AppConfig.DiscSettingDialog_PreviewCanvasOutsideDiameter / 2,
                    AppConfig.DiscSettingDialog_PreviewCanvasOutsideDiameter / 2);
            }
        }

        /// <summary>
        /// 円盤の直径のプリセットリストを取得できます。
        /// </summary>
        public ObservableCollection<DiscDiameterPreset> DiscDiameterPresetCollection
            => AppConfig.DiscDiameterPresetCollection;

        /// <summary>
        /// アプリケーションの設定を取得できます。
        /// </summary>
        public AppConfig AppConfig { get; } = AppConfig.GetInstance();

        /// <summary>
        /// Items for DiscTabView, created by the field initializer before the constructor body
        /// runs. FindResource throws if an icon key is missing from the application resources, and
        /// "as Geometry" yields null if the resource is some other type.
        /// </summary>
        private ObservableCollection<DiscTabInfo> _tabListCollection = new ObservableCollection<DiscTabInfo>
        {
            new DiscTabInfo(TabIds.Diameter,
                EPPlus.Properties.Resources.IDS_DISCDIAMETER_SETTINGS, EPPlus.Properties.Resources.IDS_DISC_INOUT_DIAMETER,
                Application.Current.FindResource("IconPath_DiscSettings") as Geometry),

            new DiscTabInfo(TabIds.AdjustPosition,
                EPPlus.Properties.Resources.IDS_POSITION, EPPlus.Properties.Resources.IDS_DISC_ADUST_POSITION,
                Application.Current.FindResource("IconPath_TabDiscposition") as Geometry)
        };

        /// <summary>
        /// True only while SettingListBox_SelectionChanged is applying a preset. Without it,
        /// setting the preset's diameters would clear the selection that caused them.
        /// </summary>
        private bool _isDuringChangePresetListSelection;

        /// <summary>
        /// <see cref="DiscSettingsControl"/> クラスのために新しいインスタンスを生成します。
        /// </summary>
        public DiscSettingsControl()
        {
            // Must run first, because the offset setters and the change callback reach named
            // controls that exist only after this call.
            InitializeComponent();
            DiscTabView.ItemsSource = _tabListCollection;

            // These assignments load the saved values. Each one that differs from the property's
            // current value passes through OnPropertyChanged, which writes it back to AppConfig
            // and clears any preset selection.
            OutsideDiameter = AppConfig.GetDiscOutsideDiameter();
            InsideDiameter = AppConfig.GetDiscInsideDiameter();
            VerticalOffset = AppConfig.GetDiscVerticalOffset();
            HorizontalOffset = AppConfig.GetDiscHorizontalOffset();

            // The same range format resource is used for both diameters, filled with that
            // diameter's minimum and maximum. Invariant culture keeps the number formatting the
            // same on every system locale.
            InsideDiameterRangeTextBlock.Text = string.Format(
                CultureInfo.InvariantCulture, EPPlus.Properties.Resources.IDS_DISC_DIAMETER_RANGE_TEXT_FRMT2,
                AppConfig.DiscInsideDiameter_MinSize, AppConfig.DiscInsideDiameter_MaxSize);
            OutsideDiameterRangeTextBlock.Text = string.Format(
                CultureInfo.InvariantCulture, EPPlus.Properties.Resources.IDS_DISC_DIAMETER_RANGE_TEXT_FRMT2,
                AppConfig.DiscOutsideDiameter_MinSize, AppConfig.DiscOutsideDiameter_MaxSize);

            // Both offset range labels show the same limits, because the vertical and horizontal
            // offsets share one minimum and maximum.
            DiscVerticalOffsetRangeTextBlock.Text = string.Format(
                CultureInfo.InvariantCulture, EPPlus.Properties.Resources.IDS_PRINT_OFFSET_RANGE_TEXT_FRMT,
                AppConfig.DiscOffset_MinValue, AppConfig.DiscOffset_MaxValue);
            DiscHorizontalOffsetRangeTextBlock.Text = string.Format(
                CultureInfo.InvariantCulture, EPPlus.Properties.Resources.IDS_PRINT_OFFSET_RANGE_TEXT_FRMT,
                AppConfig.DiscOffset_MinValue, AppConfig.DiscOffset_MaxValue);

            // Restores the saved sort direction of the preset list when the control is created.
            InitializePresetListSortDirection();
        }

        /// <summary>
        /// Raised by OnPropertyChanged when InsideDiameter or OutsideDiameter changes, with null
        /// event args.
        /// </summary>
        public event EventHandler PropertyChanged;

        /// <summary>
        /// Resets both diameters to their defaults; if neither value differs, no callback runs and
        /// nothing is saved.
        /// </summary>
        private void DiameterResetButton_Click(object sender, RoutedEventArgs e)
        {
            SetDefaultDiameterValue();
        }

        /// <summary>
        /// Each click moves the offset by 0.1 through the property setter, so the new value is sent
        /// to the text box, stored and saved. For example, 1.0 becomes 1.1.
        /// </summary>
        private void IncVerticalOffsetButton_Click(object sender, RoutedEventArgs e)
        {
            VerticalOffset += 0.1;
        }

        private void DecVerticalOffsetButton_Click(object sender, RoutedEventArgs e)
        {
            VerticalOffset -= 0.1;
        }

        private void IncHorizontalOffsetButton_Click(object sender, RoutedEventArgs e)
        {
            HorizontalOffset += 0.1;
        }

        private void DecHorizontalOffsetButton_Click(object sender, RoutedEventArgs e)
        {
            HorizontalOffset -= 0.1;
        }

        /// <summary>
        /// Sets both offsets to the single default offset value; each one is saved only if it
        /// actually changes.
        /// </summary>
        private void AdjustPositionResetButton_Click(object sender, RoutedEventArgs e)
        {
            VerticalOffset = DiscOffsetDefaultValue;
            HorizontalOffset = DiscOffsetDefaultValue;
        }

        /// <summary>
        /// Saves the current diameters as a new preset after the user names it.
        /// </summary>
        private void DiameterSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Once the preset count reaches the configured maximum, an alert is shown and the name
            // dialog never opens.
            if (DiscDiameterPresetCollection.Count >= AppConfig.DiscDiameterPreset_MaxCount)
            {
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A36);
                return;
            }

            var dialog = new NameEnterDialog();
            // Owning the dialog by the main window keeps it centred and modal over the
            // application.
            dialog.Owner = Application.Current.MainWindow;
            // ShowDialog returns bool?; both false and null count as cancel, and nothing is added.
            if (dialog.ShowDialog() != true)
                return;
            // The preset stores the current values of InsideDiameter and OutsideDiameter together
            // with the name entered.
            AppConfig.AddDiscDiameterPreset(new DiscDiameterPreset
            {
                name = dialog.NameText,
                innerDiameter = InsideDiameter,
                outerDiameter = OutsideDiameter
            });
        }

        private void DiameterDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the selected item, or null if no preset is selected, to AppConfig for
            // removal.
            AppConfig.RemoveDiscDiameterPreset(PresetSettingListView.SelectedItem as DiscDiameterPreset);
            // Diameters return to their defaults afterwards; if they change, OnPropertyChanged
            // also clears the list selection.
            SetDefaultDiameterValue();
        }

        /// <summary>
        /// Applies the selected preset's diameters and enables the delete button only while a
        /// preset is selected.
        /// </summary>
        private void SettingListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = sender as ListView;
            // Ignores senders that are not a ListView.
            if (listView == null) return;

            var preset = listView.SelectedItem as DiscDiameterPreset;

            // The flag is raised before the diameters are set, so OnPropertyChanged keeps this
            // selection instead of clearing it.
            _isDuringChangePresetListSelection = true;
            // A null selection, for example after a manual diameter edit cleared it, leaves the
            // diameters as they are.
            if (preset != null)
            {
                InsideDiameter = preset.innerDiameter;
                OutsideDiameter = preset.outerDiameter;
            }

            // This runs for every selection change, so clearing the selection also disables
            // deletion.
            DiameterDeleteButton.IsEnabled = listView.SelectedItem != null;
            // Reset right away, so any later diameter edit clears the selection again.
            _isDuringChangePresetListSelection = false;
        }

        private void PresetNameColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            SortPresetList();
        }

        /// <summary>
        /// Applies the configured default inner and outer diameters; each one goes through the
        /// normal change callback.
        /// </summary>
        private void SetDefaultDiameterValue()
        {
            InsideDiameter = InsideDiameterDefaultSize;
            OutsideDiameter = OutsideDiameterDefaultSize;
        }

        /// <summary>
        /// Rebuilds the sort from the saved direction, sorting by the preset's "name" field. Any
        /// value other than Ascending or Descending leaves the list unsorted.
        /// </summary>
        private void InitializePresetListSortDirection()
        {
            PresetSettingListView.Items.SortDescriptions.Clear();
            switch (AppConfig.DiscDiameterPresetSortDirection)
            {
                case AppConfig.DiscPresetListSortDirection.Ascending:
                    PresetSettingListView.Items.SortDescriptions.Add(
                        new SortDescription("name", ListSortDirection.Ascending));
                    break;
                case AppConfig.DiscPresetListSortDirection.Descending:
                    PresetSettingListView.Items.SortDescriptions.Add(
                        new SortDescription("name", ListSortDirection.Descending));
                    break;
            }
        }

        /// <summary>
        /// Each header click moves through three states, unsorted → ascending → descending →
        /// unsorted, and saves the new state to AppConfig.
        /// </summary>
        private void SortPresetList()
        {
            // On an empty collection, FirstOrDefault returns a default SortDescription whose
            // Direction is Ascending. The Count test below must therefore come first, or an
            // unsorted list would jump straight to descending.
            var sortDescription = PresetSettingListView.Items.SortDescriptions.FirstOrDefault();
            if (PresetSettingListView.Items.SortDescriptions.Count <= 0)
            {
                PresetSettingListView.Items.SortDescriptions.Clear();
                PresetSettingListView.Items.SortDescriptions.Add(
                    new SortDescription("name", ListSortDirection.Ascending));
                AppConfig.DiscDiameterPresetSortDirection = AppConfig.DiscPresetListSortDirection.Ascending;
            }
            else if (sortDescription.Direction == ListSortDirection.Ascending)
            {
                PresetSettingListView.Items.SortDescriptions.Clear();
                PresetSettingListView.Items.SortDescriptions.Add(
                    new SortDescription("name", ListSortDirection.Descending));
                AppConfig.DiscDiameterPresetSortDirection = AppConfig.DiscPresetListSortDirection.Descending;
            }
            else
            {
                // The descending state goes back to unsorted; the list then shows presets in
                // collection order.
                PresetSettingListView.Items.SortDescriptions.Clear();
                AppConfig.DiscDiameterPresetSortDirection = AppConfig.DiscPresetListSortDirection.None;
            }
        }

        /// <summary>
        /// Data for one tab entry: its id, label, tooltip text and icon geometry.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        internal class DiscTabInfo
        {
            public TabIds TabId { get; set; }
            public string TabName { get; set; }
            public string TabToolTip { get; set; }
            public Geometry PathData { get; set; }

            /// <summary>
            /// Only stores the four arguments; a null icon geometry is kept as it is.
            /// </summary>
            public DiscTabInfo(TabIds id, string tabName, string tabToolTip, Geometry pathData)
            {
                TabId = id;
                TabName = tabName;
                TabToolTip = tabToolTip;
                PathData = pathData;
            }
        }
    }

    /// <summary>
    /// 直径からラジウスを計算する定義を提供します。
    /// </summary>
    [ValueConversion(typeof(int), typeof(double))]
    class DiameterToRadiusConverter : IValueConverter
    {
        /// <summary>
        /// ターゲットからソースに値を渡します。
        /// </summary>
        /// <param name="value">ターゲットに受け渡される値。</param>
        /// <param name="targetType">ターゲットのデータの型。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">使用するカルチャ。</param>
        /// <returns>ターゲットに渡される値。<see cref="System.Windows.Data.Binding.DoNothing" /> の値を返した場合、データ バインディングが何も実行しないことがあります。</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is turned into text and parsed as an integer, so any value whose text form
            // is an integer works; for example, 120 becomes 60.0. Dividing by 2d gives a double,
            // so odd diameters keep their half: 25 becomes 12.5.
            return (int.Parse(value.ToString(), CultureInfo.InvariantCulture) / 2d);
        }


        /// <summary>
        /// ターゲットからソースに値を渡します。
        /// </summary>
        /// <param name="value">ターゲットに受け渡される値。</param>
        /// <param name="targetType">ターゲットのデータの型。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">使用するカルチャ。</param>
        /// <returns>ターゲットに渡される値。<see cref="System.Windows.Data.Binding.DoNothing" /> の値を返した場合、データ バインディングが何も実行しないことがあります。</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 円盤オフセットから水平垂直オフセットの値を計算する定義を提供します。
    /// </summary>
    class DiscOffsetToPreviewOffsetConverter : IValueConverter
    {
        /// <summary>
        /// ターゲットからソースに値を渡します。
        /// </summary>
        /// <param name="value">ターゲットに受け渡される値。</param>
        /// <param name="targetType">ターゲットのデータの型。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">使用するカルチャ。</param>
        /// <returns>ターゲットに渡される値。<see cref="System.Windows.Data.Binding.DoNothing" /> の値を返した場合、データ バインディングが何も実行しないことがあります。</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The bound value must be a boxed double, or the cast throws.
            var v = (double) value;
            double rate =0 ;
            // The parameter is parsed as an invariant-culture number. If it is null or not
            // numeric, TryParse fails and rate stays 0, so the preview offset becomes 0.
            double.TryParse((string) parameter,System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out rate);

            // Scales the offset for the preview; for example, an offset of 2.5 with parameter "4"
            // gives 10.0.
            return v * rate;
        }

        /// <summary>
        /// ターゲットからソースに値を渡します。
        /// </summary>
        /// <param name="value">ターゲットに受け渡される値。</param>
        /// <param name="targetType">ターゲットのデータの型。</param>
        /// <param name="parameter">使用するコンバータ パラメータ。</param>
        /// <param name="culture">使用するカルチャ。</param>
        /// <returns>ターゲットに渡される値。<see cref="System.Windows.Data.Binding.DoNothing" /> の値を返した場合、データ バインディングが何も実行しないことがあります。</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
