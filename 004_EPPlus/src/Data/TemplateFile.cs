/*
 * Describes one template file chosen for editing: its id, paper size, orientation, file path,
 * category and thumbnail, all set once by the constructor. Only IsDownloaded and ContentType can
 * change afterwards. The nested enums name the ID card workspaces and the kinds of content.
 */
namespace EPPlus.Data
{
    /// <summary>
    /// 編集に使うテンプレートファイル
    /// </summary>
    public class TemplateFile
    {
        /// <summary>
        /// IDカードのカード（ワークスペース番号）
        /// </summary>
        public enum IdCardName
        {
            /// <summary>
            /// Numbering starts at 1, so default(IdCardName), which is 0, names no card.
            /// </summary>
            CardNo1 = 1,
            CardNo2 = 2
        }

        public enum ContentTypeDefinition
        {
            Normal,
            CreatePlus
        }

        public string TemplateId { get; }
        public string PaperSizeId { get; }
        public int? OrientationId { get; }
        public string TemplateFilePath { get; }
        public string CategoryId { get; }
        public string ThumbnailPath { get; }
        public bool IsDownloaded { get; set; }
        public bool IsCustomTemplate { get; }
        /// <summary>
        /// ContentType is not a constructor parameter, so it stays Normal, the enum's first value,
        /// until it is set.
        /// </summary>
        public ContentTypeDefinition ContentType { get; set; }

        public TemplateFile(string templateId, string paperSizeId, int? orientationId, string templateFilePath,
            string categoryId, string thumbnailPath, bool isDownloaded, bool isCustomTemplate)
        {
            TemplateId = templateId;
            PaperSizeId = paperSizeId;
            OrientationId = orientationId;
            TemplateFilePath = templateFilePath;
            CategoryId = categoryId;
            ThumbnailPath = thumbnailPath;
            IsDownloaded = isDownloaded;
            IsCustomTemplate = isCustomTemplate;
        }
    }
}
