using System.Linq;
using System.Windows;
using EPPlus.Data;

namespace EPPlus.Dialog
{
    /// <summary>
    /// 選択中のテンプレートが対応する用紙から、印刷する用紙を選ぶダイアログ
    /// </summary>
    public partial class SelectPaperSizeDialog : Window
    {
        /// <summary>
        /// 選ばれた用紙（PrintManager.MediaCategory.Value）。選ばれていなければ null
        /// </summary>
        public int? SelectedPaperSizeValue { get; private set; }

        public SelectPaperSizeDialog()
        {
            InitializeComponent();

            var printManager = PrintManager.GetInstance();
            var paperSizeIds = TemplateFileInfo.GetInstance().TemplateJsonInfo.TemplateSize.ToArray();
            var mediaCategories = printManager.GetEnabledMediaCategories(paperSizeIds, printManager.CurrentBorderType);
            PaperSizeListBox.ItemsSource = mediaCategories;
            PaperSizeListBox.SelectedItem = mediaCategories?.FirstOrDefault(o => o.IsDefault);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (PaperSizeListBox.SelectedValue == null)
            {
                return;
            }
            SelectedPaperSizeValue = (int)PaperSizeListBox.SelectedValue;
            // The first page is laid out on MediaId. GetEnabledMediaCategories cleared it for
            // ordinary paper, and the caller's MediaCategoryValue sets it only when the value changes.
            PrintManager.GetInstance().MediaId = ((PrintManager.MediaCategory)PaperSizeListBox.SelectedItem).MediaId;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
