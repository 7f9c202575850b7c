/*
 * Edits application settings in a modal window. The constructor copies values from the shared
 * AppConfig instance and the PrintManager into the controls. Handlers keep the font size within
 * limits and ask for confirmation before the usage survey is turned on or the photo save format is
 * switched. Nothing is written back until OK, which first checks the chosen printer driver and can
 * refuse to close. Only after that check are all control values copied into AppConfig, and a
 * changed printer type is saved to application settings. While the window is shown, AppConfig's
 * IsMultipleExecutionProhibited flag is set, and closing the window clears it.
 */
using EPPlus.Data;
using EPPlus.Properties;
using EPPlus.UI;
using EPPlus.Util;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EPPlus.Dialog
{
    /// <summary>
    /// 설정 다이얼로그 클래스입니다.
    /// </summary>
    public partial class SettingDialog : Window
    {
        /// <summary>
        /// Holds the singleton AppConfig; the constructor reads every initial value from this
        /// reference and OkButton_Click writes every result back to it.
        /// </summary>
        private AppConfig _appConfig = AppConfig.GetInstance();

        /// <summary>
        /// 생성자입니다.
        /// </summary>
        public SettingDialog()
        {
            InitializeComponent();

            AutoPhotoLayoutToggleSwitch.IsChecked = _appConfig.IsAutoPhotoLayout;

            RulerToggleSwitch.IsChecked = _appConfig.IsRulerVisible;

            DateTimeFormatComboBox.ItemsSource = _appConfig.DateTimeFormats;
            DateTimeFormatComboBox.Text = _appConfig.DateTimeFormat;

            TimeDisplaysCheckBox.IsChecked = _appConfig.TimeDisplays;

            DateTimeColorPalette.SelectedColor = _appConfig.DateTimeColor;

            EdgeToggleButton.IsChecked = _appConfig.IsDateTimeEdge;
            EdgeColorPalette.SelectedColor = _appConfig.DateTimeEdgeColor;

            FontFamilyComboBox.SelectedFontFamilyName = _appConfig.DateTimeFontFamily;
            FontSizeComboBox.Text = _appConfig.DateTimeFontSize.ToString(CultureInfo.InvariantCulture);
            GridIntervalTextBlock.Text = _appConfig.GridInterval.ToString();
            // Seeds the fallback that the LostFocus handler restores when the font size box holds
            // text that is not an integer.
            _lastValidFontSize = _appConfig.DateTimeFontSize;

            // Validation runs when the font size box loses focus, so a typed value is clamped and
            // normalized before OK parses it.
            FontSizeComboBox.LostFocus += FontFamilyComboBox_LostFocus;

            UseSurveyToggleSwitch.IsChecked = _appConfig.IsUseSurveyValid;
            // Subscribed after the initial IsChecked assignment, so loading a saved true value
            // does not open the confirmation dialog.
            UseSurveyToggleSwitch.IsCheckedChanged += UseSurveyToggleSwitch_IsCheckedChanged;

            ConfirmsTemplateUpdateSwitch.IsChecked = _appConfig.ConfirmsTemplateUpdateOnLaunch;

            InitSaveFormat();

            PrintManager printManager = PrintManager.GetInstance();
            PrinterComboBox.ItemsSource = printManager.PrinterTypes;
            PrinterComboBox.SelectedValue = printManager.PrinterTypeValue;

            // The multiple-execution flag is tied to Loaded and Closed, so it is set only while
            // the window is actually on screen.
            Loaded += SettingDialog_Loaded;
            Closed += SettingDialog_Closed;
        }

        private void SettingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            AppConfig.GetInstance().IsMultipleExecutionProhibited = true;
        }

        private void SettingDialog_Closed(object sender, EventArgs e)
        {
            AppConfig.GetInstance().IsMultipleExecutionProhibited = false;
        }

        /// <summary>
        /// AppConfig 객체를 가져옵니다.
        /// </summary>
        public AppConfig AppConfig { get { return _appConfig; } }

        /// <summary>
        /// 선택 가능한 폰트 크기 목록을 가져옵니다.
        /// </summary>
        public static string[] AvailableFontSizes
        {
            get
            {
                return FontUtil.AvailableFontSizes;
            }
        }

        private int _lastValidFontSize;

        /// <summary>
        /// Clamps the typed font size to the FontUtil minimum and maximum and rewrites it in
        /// invariant form; text that does not parse as an int is replaced by the last accepted
        /// size. For example, if the minimum were 8, typing 3 would show 8 and store 8 as the last
        /// valid size, while typing "abc" would restore whatever was accepted before.
        /// </summary>
        private void FontFamilyComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(FontSizeComboBox.Text, out int num))
            {
                if (num < (int)FontUtil.GetMinFontSize())
                {
                    FontSizeComboBox.Text = ((int)FontUtil.GetMinFontSize()).ToString(CultureInfo.InvariantCulture);
                    _lastValidFontSize = (int)FontUtil.GetMinFontSize();
                }
                else if (num > (int)FontUtil.GetMaxFontSize())
                {
                    FontSizeComboBox.Text = ((int)FontUtil.GetMaxFontSize()).ToString(CultureInfo.InvariantCulture);
                    _lastValidFontSize = (int)FontUtil.GetMaxFontSize();
                }
                else
                {
                    FontSizeComboBox.Text = num.ToString(CultureInfo.InvariantCulture);
                    _lastValidFontSize = num;
                }
            }
            else
            {
                // _lastValidFontSize is left unchanged here, so repeated invalid input keeps
                // restoring the same value.
                FontSizeComboBox.Text = _lastValidFontSize.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// OnSourceInitialized 이벤트를 처리합니다.
        /// </summary>
        /// <param name="e">이벤트 데이터</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native window handle exists from this point on, so the chrome changes below are
            // made here rather than in the constructor.
            base.OnSourceInitialized(e);
            WindowHelper.RemoveIcon(this);
            WindowHelper.HideMinimizeAndMaximizeButtons((Window)this);

            WindowHelper.DeleteSystemMenu((Window)this, 61728); // SC_RESTORE
            WindowHelper.DeleteSystemMenu((Window)this, 61440); // SC_SIZE
            WindowHelper.DeleteSystemMenu((Window)this, 61488); // SC_MAXIMIZE
            WindowHelper.DeleteSystemMenu((Window)this, 61472); // SC_MINIMIZE
        }

        /// <summary>
        /// Only turning the switch on prompts; turning it off is accepted without a dialog.
        /// </summary>
        private void UseSurveyToggleSwitch_IsCheckedChanged(object sender, EventArgs e)
        {
            if (UseSurveyToggleSwitch.IsChecked == true)
            {
                // Deferred through the dispatcher so the dialog opens after the current change
                // notification has finished. Its DialogResult then becomes the switch state, so
                // cancelling turns the switch back off; that raises this handler again, but it
                // does not prompt because the switch is then off.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var dialog = new UseSurveyConfirmationDialog
                    {
                        ShowInTaskbar = false,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = this
                    };

                    dialog.ShowDialog();
                    UseSurveyToggleSwitch.IsChecked = dialog.DialogResult;
                }), null);
            }
        }

        /// <summary>
        /// Turning the edge on opens the edge color drop-down at once so a color can be picked.
        /// </summary>
        private void EdgeToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (EdgeToggleButton.IsChecked == true)
            {
                EdgeColorPalette.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Maps each SaveFormat value to its display text; the order of the keys serves as the
        /// combo box index order in InitSaveFormat, SaveFormatOnChanged and SelectedSaveFormat.
        /// </summary>
        private static Dictionary<Enum, string> saveFormatTtems = new Dictionary<Enum, string>
        {
            {SaveFormat.PhotoInclude, Properties.Resources.SAVE_FORMAT_PHOTO_INCLUDE},
            {SaveFormat.PhotoPath, Properties.Resources.SAVE_FORMAT_PHOTO_PATH}
        };

        /// <summary>
        /// Binds the combo box to the key/value pairs, shows each Value, and selects the index of
        /// the stored format's key.
        /// </summary>
        private void InitSaveFormat()
        {
            SaveFormatComboBox.ItemsSource = saveFormatTtems;
            SaveFormatComboBox.DisplayMemberPath = "Value";

            var keys = new List<Enum>(saveFormatTtems.Keys);
            SelectedSaveFormatProperty = _appConfig.SavePhotoFormat;
            SaveFormatComboBox.SelectedIndex = keys.IndexOf(SelectedSaveFormatProperty);
            // Attached after the initial selection, so loading the stored format does not trigger
            // the confirmation prompt.
            SaveFormatComboBox.SelectionChanged += SaveFormatOnChanged;
        }

        /// <summary>
        /// Choosing PhotoPath asks for confirmation. On Cancel the combo box is put back at the
        /// index of the previously accepted format, which raises this handler again for the
        /// restored item. The resulting format is then kept in SelectedSaveFormatProperty.
        /// </summary>
        private void SaveFormatOnChanged(object sender, SelectionChangedEventArgs e)
        {
            var chkSaveFormat = SelectedSaveFormat();
            if (SaveFormat.PhotoPath == chkSaveFormat)
            {
                var detailInfo =
                    string.Format(Properties.Resources.IDS_C17_2, Properties.Resources.SAVE_FORMAT_PHOTO_INCLUDE,
                        Properties.Resources.SAVE_FORMAT_PHOTO_PATH);
                var msgRet = MessageBoxUtil.ShowConfirmation(
                    Properties.Resources.IDS_C17 + Environment.NewLine + Properties.Resources.CONF_DETAILE_INFO + Environment.NewLine +
                    detailInfo, Properties.Resources.IDS_OK, Properties.Resources.IDS_CANCEL);
                if (msgRet == MessageBoxResult.Cancel)
                {
                    var keys = new List<Enum>(saveFormatTtems.Keys);
                    SaveFormatComboBox.SelectedIndex = keys.IndexOf(SelectedSaveFormatProperty);
                    chkSaveFormat = SelectedSaveFormat();
                }
            }

            if (chkSaveFormat != SelectedSaveFormatProperty)
            {
                SelectedSaveFormatProperty = chkSaveFormat;
            }
        }

        /// <summary>
        /// Casts the combo box index to SaveFormat, finds the position of that value in the key
        /// list, and returns that position cast back to SaveFormat.
        /// </summary>
        private SaveFormat SelectedSaveFormat()
        {
            var keys = new List<Enum>(saveFormatTtems.Keys);
            SaveFormat eType = (SaveFormat)SaveFormatComboBox.SelectedIndex;
            return (SaveFormat)keys.IndexOf(eType);
        }

        /// <summary>
        /// The format accepted so far; OK copies it into AppConfig.SavePhotoFormat.
        /// </summary>
        public SaveFormat SelectedSaveFormatProperty { get; set; }

        /// <summary>
        /// All printer checks come before any write, so a rejected printer choice leaves every
        /// AppConfig value untouched and the dialog open.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            PrintManager printManager = PrintManager.GetInstance();
            string printerOid = PrinterComboBox.SelectedValue as string;
            if (printManager.IsPrintDriverEnabled(printerOid) == false)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                return;
            }


            // When the type changed, a simple driver or a driver without picture support is
            // refused. If the main window is showing the edit page, the switch is also applied
            // through ChangePrinterType, and the dialog stays open if that call reports failure.
            bool isChanged = printManager.IsPrinterTypeChanged(printerOid);
            if (isChanged)
            {
                if (PrintManager.IsSimpleDriver(printerOid))
                {
                    MessageBoxUtil.ShowError(Properties.Resources.IDS_E07);
                    return;
                }
                else if (PrintManager.IsPicSupportedDriver(printerOid) == false)
                {
                    MessageBoxUtil.ShowError(Properties.Resources.IDS_E08);
                    return;
                }
                else if (Owner is Views.MainWindow && Owner.Content is Views.EditContentPage)
                {
                    bool isValid = printManager.ChangePrinterType(printerOid);
                    if (!isValid)
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A19);
                        return;
                    }
                }
            }

            // From here every control value is copied into AppConfig.
            _appConfig.IsAutoPhotoLayout = AutoPhotoLayoutToggleSwitch.IsChecked == true;
            _appConfig.IsRulerVisible = RulerToggleSwitch.IsChecked == true;

            _appConfig.DateTimeFormat = DateTimeFormatComboBox.Text;
            _appConfig.TimeDisplays = (bool)TimeDisplaysCheckBox.IsChecked;

            _appConfig.DateTimeColor = DateTimeColorPalette.SelectedColor;
            _appConfig.IsDateTimeEdge = (bool)EdgeToggleButton.IsChecked;
            _appConfig.DateTimeEdgeColor = EdgeColorPalette.SelectedColor;

            _appConfig.DateTimeFontFamily = FontFamilyComboBox.SelectedFontFamilyName;
            // Parses the text already normalized by the LostFocus handler, using the invariant
            // culture it was written in.
            _appConfig.DateTimeFontSize = int.Parse(FontSizeComboBox.Text, CultureInfo.InvariantCulture);
            _appConfig.GridInterval = int.Parse(GridIntervalTextBlock.Text);

            _appConfig.IsUseSurveyValid = UseSurveyToggleSwitch.IsChecked == true;
            _appConfig.ConfirmsTemplateUpdateOnLaunch = ConfirmsTemplateUpdateSwitch.IsChecked == true;
            _appConfig.SavePhotoFormat = SelectedSaveFormatProperty;

            // The printer type is stored in PrintManager and persisted to application settings
            // only when it differs from the current one.
            if (isChanged)
            {
                printManager.PrinterTypeValue = printerOid;

                Properties.Settings.Default.PrinterType = printerOid;
                Properties.Settings.Default.Save();
            }

            // Setting DialogResult to true tells the ShowDialog caller that the settings were
            // accepted.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #region - Visibility Functions -

        /// <summary>
        /// This property and the two below it back the visibility of the survey, template update
        /// and save format rows; each returns Visible.
        /// </summary>
        public Visibility UseSurveyVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public Visibility CheckTemplateUpdateVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public Visibility SaveFormatVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        #endregion
    }
}
