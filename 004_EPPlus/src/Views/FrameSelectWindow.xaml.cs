/*
 * Lets the user pick a page design for a new page. The constructor fills TemplateBrowser with the
 * downloaded templates whose category function matches the selected category and whose sizes
 * include the current paper id. ShowFrameSelect shows the window modally, and the OK and Cancel
 * handlers set the DialogResult it reads. On OK the selected template becomes a TemplateFile that
 * reuses the paper id found at construction, so the list and the result agree on one paper.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using EPPlus.Data;

namespace EPPlus.Views
{
    /// <summary>
    /// 追加するページのデザインを選ぶウィンドウ。選んだカテゴリと同じ機能のテンプレートのうち、
    /// 今の用紙に対応していてダウンロード済みのものを並べる
    /// </summary>
    public partial class FrameSelectWindow : Window
    {
        /// <summary>
        /// The chosen paper's id. PrintManager's MediaId is cleared for ordinary paper whenever its
        /// lists are rebuilt (a page added or removed), so it is taken from the chosen page size.
        /// </summary>
        private readonly string mediaId;

        public FrameSelectWindow()
        {
            InitializeComponent();

            string function = ProjectManager.GetInstance().SelectedCategoryData.Function;
            PrintManager printManager = PrintManager.GetInstance();
            // Takes the MediaId of the media category whose Value equals the current
            // MediaCategoryValue; if MediaCategories is null or nothing matches, PrintManager's
            // own MediaId is used.
            mediaId = printManager.MediaCategories?.FirstOrDefault(o => o.Value == printManager.MediaCategoryValue)?.MediaId ?? printManager.MediaId;
            // SelectMany flattens the template ids of every matching category into one list, and
            // ToList builds that list once, here.
            TemplateBrowser.ItemsSource = TemplateCategoryManager.GetInstance().TemplateCategories
                .Where(category => category.function == function)
                .SelectMany(category => new TemplateIdCollection(category.id))
                .Where(template => template.IsDownloaded && template.TemplateSize.Contains(mediaId))
                .ToList();
        }

        /// <summary>
        /// デザインを選ばせる。選ばれれば (true, そのテンプレートファイル)、キャンセルなら (false, null)
        /// </summary>
        public Tuple<bool, TemplateFile> ShowFrameSelect()
        {
            if (ShowDialog() != true)
            {
                return new Tuple<bool, TemplateFile>(false, null);
            }

            TemplateId template = TemplateBrowser.SelectedFile;
            var templateFile = new TemplateFile(
                template.TemplateFile,
                mediaId,
                TemplateFileInfo.GetInstance().TemplateFile?.OrientationId,
                Path.Combine(template.TemplateDirPath, template.TemplateFile),
                template.CategoryId,
                template.ThumbnailPath,
                template.IsDownloaded,
                template.IsCustomTemplate);
            return new Tuple<bool, TemplateFile>(true, templateFile);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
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
