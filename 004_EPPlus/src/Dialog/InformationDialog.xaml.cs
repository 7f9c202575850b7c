/*
 * A modal window that shows the HTML page at a given URL in its browser control until closed.
 */
using System;
using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// 更新履歴ダイアログ
    /// </summary>
    public partial class InformationDialog : Window
    {
        public InformationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 更新履歴ダイアログを表示
        /// </summary>
        /// <param name="urlStr">HTMLファイルのURL</param>
        public void ShowInformationDialog(string urlStr)
        {
            // new Uri throws for a malformed string, before the dialog is shown.
            informationBrowser.Source = new Uri(urlStr);

            ShowDialog();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
