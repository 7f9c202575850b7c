/*
 * A modal choice dialog: Import, Export and Reset store their choice in ClickStateValue and close
 * with DialogResult true. The close button leaves DialogResult unset, so ShowDialog returns false
 * and ClickStateValue keeps its default of Import.
 */
using EPPlus.Util;
using System.Diagnostics;
using System.Windows;

namespace EPPlus.Dialog
{
    public partial class ImportAndExportSendeeDialog : Window
    {
        public enum ClickState
        {
            Import,
            Export,
            Reset
        }

        public ClickState ClickStateValue
        {
            get;
            private set;
        }

        public ImportAndExportSendeeDialog()
        {
            InitializeComponent();
        }

        private void importButton_Click(object sender, RoutedEventArgs e)
        {
            ClickStateValue = ClickState.Import;
            this.DialogResult = true;
            Close();
        }
        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            ClickStateValue = ClickState.Export;
            this.DialogResult = true;
            Close();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            ClickStateValue = ClickState.Reset;
            this.DialogResult = true;
            Close();
        }
        private void informationButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the URI from AppConfig through the shell; the dialog stays open.
            Process.Start(AppConfig.GetMivolixAddressUri());
        }
    }
}
