/*
 * Edits the settings of one photo edit view, held in TargetEditViewItem, through APF correction,
 * transparency, blur, cropping and replacement controls. Assigning a target first tears down the
 * previous one: it unhooks the handler, disposes the ApfManager and resets the controls. It then
 * builds a fresh TemplateApfInfo and an ApfManager over it, and pushes the target's values into
 * dependency properties. One static change callback routes those properties: the APF switch and
 * mode go to the ApfManager, the transparency and blur values go to the target, and the color
 * correction flag goes to the Correction tab's visibility. The ApfManager's
 * CorrectionPropetyChanged event calls ApplyApf, which hands _tapf to the target.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using EPPlus.Data;
using EPPlus.Util;
using EPPlus.Views;


namespace EPPlus.UI
{
    /// <summary>
    /// Interaction logic for ImageSettingsControl.xaml
    /// </summary>
    public partial class ImageSettingsControl : UserControl
    {
        //----------------------------------------
        // Dependency Properties
        //----------------------------------------

        // 選択中のタブID
        public static readonly DependencyProperty SelectedTabIdProperty = DependencyProperty.Register(
        nameof(SelectedTabId), typeof(SettingTabIds),
        typeof(ImageSettingsControl), new FrameworkPropertyMetadata(SettingTabIds.Edit)
        );

        /// <summary>
        /// This property has no change callback. The constructor sets it to the first tab, and it
        /// is switched back to that tab when the Correction tab is hidden.
        /// </summary>
        private SettingTabIds SelectedTabId
        {
            get { return (SettingTabIds)GetValue(SelectedTabIdProperty); }
            set { SetValue(SelectedTabIdProperty, value); }
        }

        // コントロールが使用可能かどうか
        public static readonly DependencyProperty IsEnablePanelControlProperty = DependencyProperty.Register(
            nameof(IsEnablePanelControl), typeof(bool),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(false));

        private bool IsEnablePanelControl
        {
            get { return (bool)GetValue(IsEnablePanelControlProperty); }
            set { SetValue(IsEnablePanelControlProperty, value); }
        }

        // カラー補正を持つコンテンツかどうか
        public static readonly DependencyProperty CanColorCorrectionProperty = DependencyProperty.Register(
            nameof(CanColorCorrection), typeof(bool),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(true, OnPropertyChanged));

        /// <summary>
        /// Its default is true, and WPF calls OnPropertyChanged only when the value actually
        /// changes. As a result, the tab callback does not run while the value stays true.
        /// </summary>
        public bool CanColorCorrection
        {
            get { return (bool)GetValue(CanColorCorrectionProperty); }
            set { SetValue(CanColorCorrectionProperty, value); }
        }

        // 切り取り可能かどうか
        public static readonly DependencyProperty CanCroppingProperty = DependencyProperty.Register(
            nameof(CanCropping), typeof(bool),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(false));

        public bool CanCropping
        {
            get { return (bool)GetValue(CanCroppingProperty); }
            set { SetValue(CanCroppingProperty, value); }
        }

        // 差し替え可能かどうか
        public static readonly DependencyProperty CanPhotoReplaceProperty = DependencyProperty.Register(
            nameof(CanPhotoReplace), typeof(bool),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(false));

        public bool CanPhotoReplace
        {
            get { return (bool)GetValue(CanPhotoReplaceProperty); }
            set { SetValue(CanPhotoReplaceProperty, value); }
        }

        // APFマネージャ
        public static readonly DependencyProperty ApfManagerProperty = DependencyProperty.Register(
            nameof(ApfManager), typeof(ApfManager),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(null));

        private ApfManager ApfManager
        {
            get { return (ApfManager)GetValue(ApfManagerProperty); }
            set { SetValue(ApfManagerProperty, value); }
        }

        // APFを適用するかどうか
        public static readonly DependencyProperty IsAPFProperty = DependencyProperty.Register(
            nameof(IsAPF), typeof(bool),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(true, OnPropertyChanged));

        private bool IsAPF
        {
            get { return (bool)GetValue(IsAPFProperty); }
            set { SetValue(IsAPFProperty, value); }
        }

        // ApfManagerモードコレクション
        public static readonly DependencyProperty ApfModesProperty = DependencyProperty.Register(
            nameof(ApfModes), typeof(ObservableCollection<ApfManager.Mode>),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(null));

        private ObservableCollection<ApfManager.Mode> ApfModes
        {
            get { return (ObservableCollection<ApfManager.Mode>)GetValue(ApfModesProperty); }
            set { SetValue(ApfModesProperty, value); }
        }

        // ApfManagerモード
        public static readonly DependencyProperty ApfModeValueProperty = DependencyProperty.Register(
            nameof(ApfModeValue), typeof(TemplateApfInfo.ModeEnum),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(TemplateApfInfo.ModeEnum.standard, OnPropertyChanged));

        private TemplateApfInfo.ModeEnum ApfModeValue
        {
            get { return (TemplateApfInfo.ModeEnum)GetValue(ApfModeValueProperty); }
            set { SetValue(ApfModeValueProperty, value); }
        }

        // 透過率
        public static readonly DependencyProperty TransparencyProperty = DependencyProperty.Register(
            nameof(Transparency), typeof(int),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(0, OnPropertyChanged));

        // 透過率の調整値
        public static readonly DependencyProperty WorkTransparencyProperty = DependencyProperty.Register(
            nameof(WorkTransparency), typeof(int),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(0, OnPropertyChanged));

        private int Transparency
        {
            get { return (int)GetValue(TransparencyProperty); }
            set { SetValue(TransparencyProperty, value); }
        }

        private int WorkTransparency
        {
            get { return (int)GetValue(WorkTransparencyProperty); }
            set { SetValue(WorkTransparencyProperty, value); }
        }

        // ぼかし
        public static readonly DependencyProperty BlurProperty = DependencyProperty.Register(
            nameof(Blur), typeof(int),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(0, OnPropertyChanged));

        // ぼかしの調整値
        public static readonly DependencyProperty WorkBlurProperty = DependencyProperty.Register(
            nameof(WorkBlur), typeof(int),
            typeof(ImageSettingsControl), new FrameworkPropertyMetadata(0, OnPropertyChanged));

        private int Blur
        {
            get { return (int)GetValue(BlurProperty); }
            set { SetValue(BlurProperty, value); }
        }

        private int WorkBlur
        {
            get { return (int)GetValue(WorkBlurProperty); }
            set { SetValue(WorkBlurProperty, value); }
        }

        //----------------------------------------
        // OnPropertyChangedの実装
        //----------------------------------------

        /// <summary>
        /// 依存関係プロパティが変更された時
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Shared by several registered properties. Each branch compares e.Property to decide
            // what the new value drives.
            var owner = obj as ImageSettingsControl;
            if (owner == null)
            {
                return;
            }

            // Turning APF off writes mode none to the ApfManager but leaves ApfModeValue
            // untouched. Turning it back on restores that stored mode.
            if (e.Property == IsAPFProperty)
            {
                if (owner.ApfManager != null)
                {
                    if ((bool)e.NewValue)
                    {
                        owner.ApfManager.ModeValue = owner.ApfModeValue;
                    }
                    else
                    {
                        owner.ApfManager.ModeValue = TemplateApfInfo.ModeEnum.none;
                    }
                }
            }
            else if (e.Property == ApfModeValueProperty)
            {
                if (owner.ApfManager != null)
                {
                    if (owner.IsAPF)
                    {
                        owner.ApfManager.ModeValue = (TemplateApfInfo.ModeEnum)e.NewValue;
                    }
                    else
                    {
                        owner.ApfManager.ModeValue = TemplateApfInfo.ModeEnum.none;
                    }
                }
            }
            else if (e.Property == CanColorCorrectionProperty)
            {
                // Only the Correction tab is shown or hidden here. The tab list always holds Edit,
                // Correction and Effect, in that order.
                if (owner.CanColorCorrection)
                {
                    var target = owner._tabListCollection.FirstOrDefault(o => o.TabId == SettingTabIds.Correction);
                    if (target != null)
                    {
                        target.ItemVisibility = Visibility.Visible;
                    }
                }
                else
                {
                    var target = owner._tabListCollection.FirstOrDefault(o => o.TabId == SettingTabIds.Correction);
                    if (target != null)
                    {
                        target.ItemVisibility = Visibility.Collapsed;
                        if (owner.SelectedTabId == SettingTabIds.Correction)
                        {
                            // When the hidden tab was the selected one, selection moves to the
                            // first entry, which is Edit.
                            owner.SelectedTabId = owner._tabListCollection.FirstOrDefault().TabId;
                        }
                    }
                }
            }
            else if (e.Property == WorkTransparencyProperty)
            {
                // The working value is written to the target's WorkTransparency property, while
                // Transparency itself goes through SetTransparency. WorkBlur and Blur follow the
                // same split. With no target, all four values are only stored.
                if (owner.TargetEditViewItem != null)
                {
                    owner.TargetEditViewItem.WorkTransparency = (int)e.NewValue;
                }
            }
            else if (e.Property == TransparencyProperty)
            {
                if (owner.TargetEditViewItem != null)
                {
                    owner.TargetEditViewItem.SetTransparency((int)e.NewValue);
                }
            }
            else if (e.Property == WorkBlurProperty)
            {
                if (owner.TargetEditViewItem != null)
                {
                    owner.TargetEditViewItem.WorkBlur = (int)e.NewValue;
                }
            }
            else if (e.Property == BlurProperty)
            {
                if (owner.TargetEditViewItem != null)
                {
                    owner.TargetEditViewItem.SetBlur((int)e.NewValue);
                }
            }
        }

        /// <summary>
        /// With a multi-selection only the Edit tab is visible. A single selection makes all three
        /// tabs visible, whatever CanColorCorrection holds.
        /// </summary>
        public void UpdataTabVisibility(bool isMultiSelect)
        {
            foreach (var tab in _tabListCollection)
            {
                if (isMultiSelect)
                {
                    if (tab.TabId != SettingTabIds.Edit)
                    {
                        tab.ItemVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        tab.ItemVisibility = Visibility.Visible;
                    }
                }
                else
                {
                    tab.ItemVisibility = Visibility.Visible;
                }
            }
        }

        //----------------------------------------
        // メンバ
        //----------------------------------------

        /// <summary>
        /// 編集中の写真コントロール
        /// </summary>
        private PhotoEditViewBase _targetEditViewItem = null;
        /// <summary>
        /// Setting this property runs SetTargetEditViewItem. Setting it to null leaves the panel
        /// disabled, with the placeholder ApfManager made by UnsetTargetEditViewItem.
        /// </summary>
        public PhotoEditViewBase TargetEditViewItem
        {
            get { return _targetEditViewItem; }
            set { SetTargetEditViewItem(value); }
        }

        /// <summary>
        /// APF情報
        /// </summary>
        private TemplateApfInfo _tapf = null;

        /// <summary>
        /// タブリストデータ
        /// </summary>
        private ObservableCollection<SettingTabInfo> _tabListCollection
            = new ObservableCollection<SettingTabInfo>()
            {
                SettingTabInfo.GetSettingTabInfo(SettingTabIds.Edit),
                SettingTabInfo.GetSettingTabInfo(SettingTabIds.Correction),
                SettingTabInfo.GetSettingTabInfo(SettingTabIds.Effect)
            };

        /// <summary> ログユーティリティ </summary>
        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ImageSettingsControl()
        {
            InitializeComponent();
            // SelectedTabId starts on Edit, the first of the three fixed entries.
            ImageTabView.ItemsSource = _tabListCollection;
            SelectedTabId =_tabListCollection.FirstOrDefault().TabId;

            // This manager is created only to supply the mode list for ApfModes.
            var tmpApfManager = new ApfManager();
            ApfModes = tmpApfManager.Modes;
        }

        /// <summary>
        /// 編集中の写真コントロールを設定する
        /// </summary>
        private void SetTargetEditViewItem(PhotoEditViewBase item)
        {
            // The previous target is torn down first. This removes its handler from the old
            // ApfManager before that manager is disposed and replaced.
            UnsetTargetEditViewItem();

            if (item == null)
            {
                IsEnablePanelControl = false;
                return;
            }

            _targetEditViewItem = item;
            IsEnablePanelControl = true;   // コントロールを使可能にします

            // カラー補正の内容によってタブを無効にする
            CanColorCorrection = item.CanColorCorrection;

            // APF情報
            bool isAPF;
            if (CanColorCorrection)     // 編集アイテムがTemplatePhotoを持つなら
            {
                var photoData = item.TemplatePhoto;
                // An item that allows color correction but has no TemplatePhoto stops here. In
                // that case the target is set and the panel is enabled, but the placeholder
                // ApfManager stays, and the effect values and cropping and replace flags keep the
                // values they had before.
                if (photoData == null)
                {
                    return;
                }

                // _tapf is always a new TemplateApfInfo. It is filled through CopyTo when the
                // photo has APF info, and otherwise set to mode none.
                _tapf = new TemplateApfInfo();

                if (photoData.apfInfo != null)
                {
                    photoData.apfInfo.CopyTo(_tapf);
                }
                else
                {
                    _tapf.mode = TemplateApfInfo.ModeEnum.none;
                }
            }
            else                        // 編集アイテムがTemplatPhotoを持たないなら
            {
                _tapf = new TemplateApfInfo();
                _tapf.mode = TemplateApfInfo.ModeEnum.none;
            }

            // APFマネージャ―
            ApfManager = new ApfManager(_tapf);
            isAPF = ApfManager.IsAPF;   // APFが有効
            // When APF is off, the mode shown is ApfManager.TempMode rather than ModeValue.
            if (ApfManager.IsAPF)
            {
                ApfModeValue = ApfManager.ModeValue;
            }
            else
            {
                ApfModeValue = ApfManager.TempMode;
            }

            // Trace with APF off: ApfModeValue is set while IsAPF still holds its old value. If
            // that value was true, the mode callback writes TempMode to the manager, and then
            // setting IsAPF to false fires its own callback, which writes none. If IsAPF was
            // already false, the mode callback writes none and the IsAPF callback does not fire.
            IsAPF = isAPF;  // 最後に変えないとApfModeValue等が意図しない動作する、ちゃんと後のバインドをみよ

            // UnsetTargetEditViewItem removes this handler under the same CanColorCorrection test.
            // It therefore relies on that flag keeping the value it has here until the target is
            // replaced.
            if (CanColorCorrection)
            {
                // カラー値変更
                ApfManager.CorrectionPropetyChanged += OnCorrectionPropetyChanged;
                _logUtil.I("Register EventHandler (CorrectionPropetyChanged)");
            }

            // 加工情報
            // ※透過とぼかしは値がないときがあるかも
            Transparency = WorkTransparency = item.TemplatePhoto?.effectInfo != null ? item.TemplatePhoto.effectInfo.Transparency : 0;
            // An item without a TemplatePhoto falls back to zero for both values.
            Blur = WorkBlur = item.TemplatePhoto?.effectInfo != null ? item.TemplatePhoto.effectInfo.blur : 0;

            CanCropping = item.CanCropping;
            CanPhotoReplace = item.CanPhotoReplace;
        }

        /// <summary>
        /// Steps in order: unhook the handler, clear the target and _tapf, dispose the old manager,
        /// then install a placeholder ApfManager over an empty TemplateApfInfo and reset the
        /// controls.
        /// </summary>
        private void UnsetTargetEditViewItem()
        {
            if (_targetEditViewItem != null)
            {
                if (CanColorCorrection)
                {
                    ApfManager.CorrectionPropetyChanged -= OnCorrectionPropetyChanged;
                    _logUtil.I("Unregister EventHandler (CorrectionPropetyChanged)");
                }
            }

            _targetEditViewItem = null;
            _tapf = null;
            ApfManager?.Dispose();
            ApfManager = null;
            ApfManager = new ApfManager(new TemplateApfInfo());
            InitControl();
        }

        /// <summary>
        /// コントロールを初期化
        /// </summary>
        private void InitControl()
        {
            // Resets the controls themselves: automatic APF selected, standard mode, and both
            // sliders at zero.
            AutoCorrectionApfRadioButton.IsChecked = true;
            CorrectionModeComboBox.SelectedValue = TemplateApfInfo.ModeEnum.standard;
            TransparencySlider.Value = 0;
            BlurSlider.Value = 0;
        }

        /// <summary>
        /// ApfManager の色味プロパティー変更イベントハンドラ
        /// </summary>
        private void OnCorrectionPropetyChanged(object sender, ApfManager.CorrectionPropetyChangedEventArgs e)
        {
            // Events that arrive with no target are ignored.
            if (_targetEditViewItem == null)
            {
                return;
            }

            _logUtil.I("OnCorrectionPropetyChanged e.PropertyName=" + e?.PropertyName);

            ApplyApf();
        }

        /// <summary>
        /// APF情報を適用
        /// </summary>
        private void ApplyApf()
        {
            // Sends the current _tapf to the target. Without a target this does nothing.
            if (_targetEditViewItem == null)
            {
                return;
            }

            _targetEditViewItem.SetApf(_tapf);
        }

        /// <summary>
        /// Returns without doing anything when there is no target or the content cannot be color
        /// corrected.
        /// </summary>
        private void CorrectionResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetEditViewItem == null)
            {
                return;
            }

            if (!CanColorCorrection)
            {
                return;
            }

            // 初期値に戻す
            ApfManager.CorrectionPropetyChanged -= OnCorrectionPropetyChanged;
            _logUtil.I("Unregister EventHandler (CorrectionPropetyChanged)");
            ApfManager.Reset();

            // ApfModeValue is set before IsAPF, as in SetTargetEditViewItem, so both callbacks
            // leave the manager on the reset mode with APF on.
            ApfModeValue = ApfManager.ModeValue;
            IsAPF = true;

            ApfManager.CorrectionPropetyChanged += OnCorrectionPropetyChanged;
            _logUtil.I("Register EventHandler (CorrectionPropetyChanged)");

            // APF情報再設定
            ApplyApf();
        }

        /// <summary>
        /// Hands cropping to the target and does nothing without one.
        /// </summary>
        private void TrimmingButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetEditViewItem == null)
            {
                return;
            }

            _targetEditViewItem.TrimPhoto();
        }

        /// <summary>
        /// Requires both a target and CanPhotoReplace before handing replacement to the target.
        /// </summary>
        private void PhotoReplaceButton_Click(object sender, RoutedEventArgs e)
        {
            if (_targetEditViewItem == null)
            {
                return;
            }

            if (!CanPhotoReplace)
            {
                return;
            }

            _targetEditViewItem.ReplacePhoto();
        }

        /// <summary>
        /// Sets the CompletedValue of both sliders to zero, with no check for a target.
        /// </summary>
        private void EffectResetButton_Click(object sender, RoutedEventArgs e)
        {
            TransparencySlider.CompletedValue = 0;
            BlurSlider.CompletedValue = 0;
        }
    }
}
