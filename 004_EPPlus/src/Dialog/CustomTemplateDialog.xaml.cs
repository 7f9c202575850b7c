/*
 * Dialog for choosing the paper of a custom template and saving it. The constructor lists the
 * loaded template's paper sizes that the printer supports for its border type and selects the
 * current size, which fires SelectionChanged. That handler reloads the template through
 * ProjectManager when the size differs and redraws the preview canvas. Save passes the same canvas
 * and the chosen size to ProjectManager.SaveCustomTemplate, and the dialog closes with
 * DialogResult true only when a file name comes back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Data;
using EPPlus.UI;
using EPPlus.Util;

namespace EPPlus.Dialog
{
    /// <summary>
    /// ProjectManager.LoadCustomTemplate で読み込んだカスタムテンプレートの用紙を選び、保存するダイアログ
    /// </summary>
    public partial class CustomTemplateDialog : Window
    {
        public enum EditMode
        {
            Add,
            Edit
        }

        /// <summary>
        /// Add or Edit, fixed at construction and passed on to SaveCustomTemplate.
        /// </summary>
        private readonly EditMode _editMode;

        /// <summary>
        /// 保存したテンプレートのファイル名
        /// </summary>
        public string saveTemplateName { get; private set; }

        public CustomTemplateDialog(EditMode editMode)
        {
            InitializeComponent();

            _editMode = editMode;

            // テンプレートの用紙のうち、プリンタが対応するものを並べる
            var templateDataManager = ProjectManager.GetInstance().TemplateDataManager;
            var paperSizeIds = templateDataManager.DataRoot.paperSizeList.Select(o => o.paperSizeId).ToArray();
            // If GetEnabledMediaCategories returns null, the ?. leaves paperSizes null, so the
            // combo box gets no items and nothing is selected.
            var paperSizes = PrintManager.GetInstance().GetEnabledMediaCategories(paperSizeIds, templateDataManager.DataRoot.borderType)
                ?.Select(o => new PaperSizeData(o.MediaId, o.Name)).ToList();
            PaperSizeComboBox.ItemsSource = paperSizes;
            // Selecting the loaded size draws the preview through SelectionChanged.
            PaperSizeComboBox.SelectedItem = paperSizes?.FirstOrDefault(o => o.PaperSizeId == templateDataManager.CurrentPaperSizeID);
        }

        /// <summary>
        /// 選んだ用紙でテンプレートを読み直し、プレビューを描く
        /// </summary>
        private async void PaperSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var paperSize = PaperSizeComboBox.SelectedItem as PaperSizeData;
            if (paperSize == null)
            {
                return;
            }

            var projectManager = ProjectManager.GetInstance();
            // The first selection from the constructor matches CurrentPaperSizeID, so it only
            // draws the preview and does not reload.
            if (projectManager.TemplateDataManager.CurrentPaperSizeID != paperSize.PaperSizeId)
            {
                projectManager.LoadCustomTemplate(projectManager.SaveFilePath, paperSize.PaperSizeId);
            }

            // Cleared first so the new preview is not drawn over the old one.
            PreviewCanvas.Children.Clear();
            await new EditViewControl().LoadTemplateDataForThumbnail(projectManager.TemplateDataManager, PreviewCanvas);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var paperSize = PaperSizeComboBox.SelectedItem as PaperSizeData;
            if (paperSize == null)
            {
                return;
            }

            try
            {
                // If this throws, the exception is logged and saveTemplateName keeps its old
                // value, so a failed save still shows the alert below.
                saveTemplateName = ProjectManager.GetInstance().SaveCustomTemplate(PreviewCanvas, paperSize, _editMode);
            }
            catch (Exception ex)
            {
                LogUtil.GetInstance().E(ex.ToString());
            }
            // An empty name means nothing was saved, and the dialog stays open.
            if (string.IsNullOrEmpty(saveTemplateName))
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A13);
                return;
            }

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
