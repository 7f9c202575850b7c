/*
 * Modal yes/no prompt: each button sets DialogResult and closes the window, so ShowDialog returns
 * true on agreement and false on refusal, and closing it any other way also leaves false.
 */
using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// 利用状況調査への協力を確認するダイアログ（同意で DialogResult が true）
    /// </summary>
    public partial class UseSurveyConfirmationDialog : Window
    {
        public UseSurveyConfirmationDialog()
        {
            InitializeComponent();
        }

        private void AgreeButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void DisagreeButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
