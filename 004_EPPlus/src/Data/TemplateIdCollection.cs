/*
 * Builds the observable list of TemplateId entries for one category, with one entry per content
 * info in TemplateCategoryManager's loaded catalogues. The parameterless constructor gives an
 * empty list that is filled by hand.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using EPPlus.Util;

namespace EPPlus.Data
{
    class TemplateIdCollection : ObservableCollection<TemplateId>
    {
        public TemplateIdCollection()
        {
        }

        /// <summary>
        /// The templates of one category, from the loaded catalogues; empty for an unknown id. A
        /// template lies in &lt;base&gt;/templates/&lt;category&gt;/ and its thumbnail, named after
        /// it, in &lt;base&gt;/templates/infofiles/&lt;category&gt;/.
        /// </summary>
        public TemplateIdCollection(string categoryId)
        {
            TemplateCategoryCollection categories = TemplateCategoryManager.GetInstance().TemplateCategories;
            // A category counts as custom only when its first match by id is a
            // CustomTemplateCategory; an unknown id gives false.
            bool isCustomTemplate = categories.FirstOrDefault(c => c.id == categoryId) is CustomTemplateCategory;
            foreach (TemplateContentInfo info in categories.GetTemplatesContentInfo(categoryId) ?? new TemplateContentInfo[0])
            {
                string templateDirPath = Path.Combine(info.DirPath, AppConfig.TemplatesDirName, categoryId);
                // The thumbnail takes the template's file name with a new extension, so "a.x"
                // becomes "a." plus AppConfig's thumbnail extension.
                string thumbnailPath = Path.Combine(info.DirPath, AppConfig.TemplatesDirName, AppConfig.TemplateThumbnailsDirName, categoryId,
                    Path.GetFileNameWithoutExtension(info.fileName) + "." + AppConfig.TemplateThumbnailImageExtension);
                // Content that is not a download counts as present; downloadable content counts
                // only once its file exists in the template folder.
                bool isDownloaded = !info.isDownloadContents || File.Exists(Path.Combine(templateDirPath, info.fileName));
                // GroupName is the last path segment of the content's DirPath.
                Add(new TemplateId(info.fileName, info.paperSizeIds, templateDirPath, categoryId, Path.GetFileName(info.DirPath), thumbnailPath, isDownloaded, isCustomTemplate));
            }
        }
    }
}
