/*
 * Drives the file menu in the title bar and pages. Checking the menu button recomputes which items
 * are enabled: Save and Save As need an open project that allows archiving, and the information
 * item asks the information manager. Save and Save As both call ProjectManager.SaveTemplateData,
 * with false and true. Settings opens a modal dialog owned by the hosting window. Help looks up a
 * URI asynchronously and hands it to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// タイトルバーとページのファイルメニュー（保存、名前を付けて保存、設定、ヘルプ、お知らせ）
    /// </summary>
    public partial class FileMenuControl : UserControl
    {
        public FileMenuControl()
        {
            InitializeComponent();
            // States are recomputed each time the button becomes checked, so they match the
            // project at the moment the menu opens, not at construction.
            FileMenuButton.Checked += FileMenuButton_Checked;
        }

        /// <summary>
        /// ヘルプのページをブラウザで開く。開けなければインターネットにつながらない旨を出す
        /// </summary>
        internal static async void ShowHelp()
        {
            // The method is async void, so an exception escaping it would reach no caller; lookup
            // failures are logged as warnings and leave helpUri null.
            Uri helpUri = null;
            try
            {
                helpUri = await AppConfig.GetMivolixHelpUri();
            }
            catch (Exception e)
            {
                LogUtil.GetInstance().W(e.ToString());
            }

            // A null URI, whether returned or caused by an exception, shows the no-internet alert
            // instead of starting a process.
            if (helpUri == null)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_CANNOT_CONNECT_INTERNET);
                return;
            }
            Process.Start(helpUri.AbsoluteUri);
        }

        /// <summary>
        /// 開いているプロジェクトがあり、保存が許されている時だけ保存できる
        /// </summary>
        private void FileMenuButton_Checked(object sender, EventArgs e)
        {
            // Both conditions are needed: having a project open is not enough if archiving is
            // disallowed.
            bool canSave = ProjectManager.GetInstance().Count > 0 && ProjectManager.GetInstance().CanArchiveFile;
            SaveMenuItem.IsEnabled = canSave;
            SaveAsMenuItem.IsEnabled = canSave;
            InformationMenuItem.IsEnabled = InformationManager.GetInstance().EnableInformationMenu();
        }

        private void SaveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The same entry point serves Save As with true; the flag's meaning lives in
            // ProjectManager.
            ProjectManager.GetInstance().SaveTemplateData(false);
        }

        private void SaveAsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ProjectManager.GetInstance().SaveTemplateData(true);
        }

        private void SettingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new SettingDialog { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void InformationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            InformationManager.GetInstance().DisplayInformation(Window.GetWindow(this));
        }
    }
}
