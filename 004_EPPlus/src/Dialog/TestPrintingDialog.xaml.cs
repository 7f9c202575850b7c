using EPPlus.Data;
using System.Linq;
using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// TestPrintingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class TestPrintingDialog : Window
    {
        /// <summary>
        /// The work copy that ChangeSettingsForTestPrinting has prepared. Set it before ShowDialog.
        /// </summary>
        public PrintManager PrintManager { get; set; }

        public TestPrintingDialog()
        {
            InitializeComponent();

            Loaded += Window_Loaded;
        }

        /// <summary>
        /// The list holds only the sizes test printing offers; the region's default is selected.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PaperSizeComboBox.ItemsSource = PrintManager.MediaCategories;
            PaperSizeComboBox.SelectedItem = PrintManager.MediaCategories.FirstOrDefault(x => x.IsDefault);
        }

        /// <summary>
        /// The chosen size becomes the copy's page size, so the test print is laid out on it.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (PaperSizeComboBox.SelectedItem is PrintManager.MediaCategory mediaCategory)
            {
                PrintManager.MediaCategoryValue = mediaCategory.Value;
            }
            DialogResult = true;
        }
    }
}
