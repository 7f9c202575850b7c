/*
 * Shows a print result and closes with DialogResult true on OK, while a close-window system
 * command is passed to the EPPlus.Port.SystemCommands helper.
 */
using EPPlus.Port;
using System.Windows;
using System.Windows.Input;

namespace EPPlus.Dialog
{
    /// <summary>
    /// PrintResultDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PrintResultDialog : Window
    {
        public PrintResultDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        public void SystemCommand_CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            EPPlus.Port.SystemCommands.CloseWindow(this);
        }

    }
}
