/*
 * Holds the template chosen in layout selection for the whole process, in one instance created on
 * the first GetInstance call. IsSelected is true once TemplateFile is set, and Initialize clears
 * both the file and its JSON info.
 */
namespace EPPlus.Data
{
    /// <summary>
    /// レイアウト選択で選んだテンプレートの情報
    /// </summary>
    internal class TemplateFileInfo
    {
        private static TemplateFileInfo _instance = null;

        public static TemplateFileInfo GetInstance()
        {
            if (_instance == null)
            {
                _instance = new TemplateFileInfo();
            }
            return _instance;
        }

        public TemplateFile TemplateFile { get; set; }

        public TemplateId TemplateJsonInfo { get; set; }

        public bool IsSelected => TemplateFile != null;

        public void Initialize()
        {
            TemplateFile = null;
            TemplateJsonInfo = null;
        }
    }
}
