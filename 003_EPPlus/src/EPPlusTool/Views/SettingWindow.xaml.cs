using System;
using System.Windows;
using EPPlus.Util;
using EPPlusTool.Data;

namespace EPPlusTool.Views
{
    /// <summary>
    /// SettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingWindow : Window
    {
        private static LogUtil logUtil = LogUtil.GetInstance();

        public SettingWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows the settings that SettingDataManager holds. Each change of a photo or clip setting
        /// checks it against the paper loaded in the printer.
        /// </summary>
        public void Initialize()
        {
            logUtil.I("S");
            var manager = SettingDataManager.GetInstance();
            manager.SettingDataPhoto.SettingValueChanged += OnSettingValueChanged;
            manager.SettingDataClip.SettingValueChanged += OnSettingValueChanged;
            // The checks share one lock that a second check does not wait for, so the clip check
            // starts once the photo check has ended.
            manager.SettingDataPhoto.CheckPrinterSettingsASync().ContinueWith(_ => manager.SettingDataClip.CheckPrinterSettingsASync());
            DataContext = manager;
            logUtil.I("E");
        }

        private void OnSettingValueChanged(object sender, SettingWindowData.ListValueChangedEventArgs e)
        {
            ((SettingWindowData)sender).CheckPrinterSettingsASync();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SettingDataManager.GetInstance().SaveSettings();
            DialogResult = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            var manager = SettingDataManager.GetInstance();
            manager.SettingDataPhoto.SettingValueChanged -= OnSettingValueChanged;
            manager.SettingDataClip.SettingValueChanged -= OnSettingValueChanged;
            // Cancelled: the edited values are read back from the saved settings.
            if (DialogResult != true)
            {
                manager.LoadSettings();
            }
        }
    }
}
