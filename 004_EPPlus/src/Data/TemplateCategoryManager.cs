using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EPPlus.Util;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// Template categories of the built-in folder, of every installed or downloaded content folder
    /// and of the user's own (custom) templates.
    /// </summary>
    public class TemplateCategoryManager
    {
        private static readonly string INFO_JSON_FILENAME = "_info.json";
        /// <summary>
        /// A root category's own templates are kept in the category &lt;root id&gt;_Custom.
        /// </summary>
        private static readonly string CUSTOM_CATEGORY_ID_SUFFIX = "_Custom";
        /// <summary>
        /// Function whose templates are filled by the automatic photo layout; all others hold
        /// fixed contents.
        /// </summary>
        private static readonly string PHOTO_LAYOUT_FUNCTION = "LA";

        private static TemplateCategoryManager _instance = null;

        /// <summary>
        /// Created on the first call, which loads all categories from disk.
        /// </summary>
        public static TemplateCategoryManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new TemplateCategoryManager();
            }
            return _instance;
        }

        /// <summary>
        /// Category id mapped to the base folder that first defined it; its images are read there.
        /// </summary>
        private Dictionary<string, string> _categoryIdSavedPathDictionary = new Dictionary<string, string>();

        private TemplateCategoryCollection _templateCategories = new TemplateCategoryCollection();
        internal TemplateCategoryCollection TemplateCategories
        {
            get { return _templateCategories; }
        }

        private TemplateCategoryManager()
        {
            LoadTemplate();
        }

        /// <summary>
        /// Reloads every category. Built-in categories come first and win over others of the same
        /// id; downloaded ones are marked to fetch their files on demand. Each custom category is
        /// added as the last sub-category of its rootId.
        /// </summary>
        internal void LoadTemplate()
        {
            _templateCategories.Clear();
            _categoryIdSavedPathDictionary.Clear();

            string builtinTemplateDirPath = AppConfig.GetBuiltinTemplateInstallDirPath();
            MergeCategories(_templateCategories, new TemplateCategoryCollection(builtinTemplateDirPath, false), builtinTemplateDirPath, _categoryIdSavedPathDictionary);
            foreach (KeyValuePair<string, bool> kvpair in UpdateInfoManager.GetInstance().GetExtTemplateDirPathInfo())
            {
                MergeCategories(_templateCategories, new TemplateCategoryCollection(kvpair.Key, kvpair.Value), kvpair.Key, _categoryIdSavedPathDictionary);
            }

            string customDataDirPath = AppConfig.GetCustomDataDirPath();
            foreach (CustomTemplateCategory category in new CustomTemplateCategoryCollection(customDataDirPath))
            {
                if (_categoryIdSavedPathDictionary.ContainsKey(category.id))
                {
                    continue;
                }
                _categoryIdSavedPathDictionary.Add(category.id, customDataDirPath);
                _templateCategories.Add(category);
                TemplateCategory parent = _templateCategories.FirstOrDefault(c => c.id == category.rootId);
                if (parent != null)
                {
                    parent.subids = parent.subids ?? new List<string>();
                    if (!parent.subids.Contains(category.id))
                    {
                        parent.subids.Add(category.id);
                    }
                }
            }
        }

        /// <summary>
        /// Root categories in load order.
        /// </summary>
        internal ObservableCollection<TemplateCategoryData> GetRootCategories()
        {
            return new ObservableCollection<TemplateCategoryData>(_templateCategories.Where(c => c.root).Select(CreateCategoryData));
        }

        /// <summary>
        /// Children in the order of subids; a null or empty parent id gives the root list.
        /// </summary>
        internal ObservableCollection<TemplateCategoryData> GetSubCategories(string parentId)
        {
            if (string.IsNullOrEmpty(parentId))
            {
                return GetRootCategories();
            }
            TemplateCategory parent = FindCategory(parentId);
            var subCategories = new ObservableCollection<TemplateCategoryData>();
            foreach (string subId in parent?.subids ?? Enumerable.Empty<string>())
            {
                TemplateCategory category = FindCategory(subId);
                if (category != null)
                {
                    subCategories.Add(CreateCategoryData(category));
                }
            }
            return subCategories;
        }

        internal string GetCategoryName(string categoryId)
        {
            return FindCategory(categoryId)?.Name;
        }

        internal TemplateCategoryData GetTemplateCategoryData(string categoryId)
        {
            TemplateCategory category = FindCategory(categoryId);
            return category == null ? null : CreateCategoryData(category);
        }

        /// <summary>
        /// The root category above categoryId (itself when it is a root); null when there is none.
        /// </summary>
        internal TemplateCategoryData GetBelongRootCategoryWhichCategoryId(string categoryId)
        {
            TemplateCategory category = FindCategory(categoryId);
            while (category != null && !category.root)
            {
                category = _templateCategories.FirstOrDefault(c => c.subids != null && c.subids.Contains(category.id));
            }
            return category == null ? null : CreateCategoryData(category);
        }

        /// <summary>
        /// The root category above the category holding the template file templateId.
        /// </summary>
        internal TemplateCategoryData GetBelongRootCategoryWhichTemplateId(string templateId)
        {
            TemplateCategory category = FindCategoryOfTemplate(templateId);
            return category == null ? null : GetBelongRootCategoryWhichCategoryId(category.id);
        }

        /// <summary>
        /// The template whose file name is templateId; null when no category holds it.
        /// </summary>
        internal TemplateId GetTemplate(string templateId)
        {
            TemplateCategory category = FindCategoryOfTemplate(templateId);
            return category == null ? null : new TemplateIdCollection(category.id).FirstOrDefault(t => t.TemplateFile == templateId);
        }

        /// <summary>
        /// A Create+ template is no catalogue entry: it is fetched to
        /// &lt;Create+ templates&gt;/&lt;id&gt;/&lt;id&gt;.etdx for the one paper size asked for.
        /// </summary>
        internal static TemplateId GetDummyTemplateForCreatePlus(string templateId, string paperSizeId)
        {
            string templateFile = templateId + "." + AppConfig.TemplateFileNameExtension;
            string templateDirPath = Path.Combine(PathUtil.GetCreatePlusTemplatesDirPath(), templateId);
            return new TemplateId(templateFile, new List<string> { paperSizeId }, templateDirPath, null, null, null,
                File.Exists(Path.Combine(templateDirPath, templateFile)), false);
        }

        internal bool IsFixedContentsCategory(string function)
        {
            return function != PHOTO_LAYOUT_FUNCTION;
        }

        /// <summary>
        /// Only root categories that have a folder for their own templates support them.
        /// </summary>
        internal bool IsCategorySupportCustomTemplate(string categoryId)
        {
            return AppConfig.GetCustomTemplatesDirPath(categoryId + CUSTOM_CATEGORY_ID_SUFFIX) != null;
        }

        /// <summary>
        /// Records a saved custom template (savedFileName without extension) in the custom
        /// _info.json, replacing an entry of the same file.
        /// </summary>
        internal void AddCustomTemplateCategoryRoot(TemplateCategoryData rootCategoryData, PaperSizeData paperSizeData, string savedFileName)
        {
            CustomTemplateCategoryRoot root = LoadCustomTemplateCategoryRoot() ?? new CustomTemplateCategoryRoot { version = TemplateCategoryRoot.CurrentVersion };
            root.categories = root.categories ?? new List<CustomTemplateCategory>();
            string categoryId = rootCategoryData.CategoryId + CUSTOM_CATEGORY_ID_SUFFIX;
            CustomTemplateCategory category = root.categories.FirstOrDefault(c => c.id == categoryId);
            if (category == null)
            {
                category = new CustomTemplateCategory { id = categoryId, rootId = rootCategoryData.CategoryId, function = rootCategoryData.Function };
                root.categories.Add(category);
            }
            category.objects = category.objects ?? new List<TemplateContentInfo>();

            string fileName = savedFileName + "." + AppConfig.TemplateFileNameExtension;
            category.objects.RemoveAll(o => o.fileName == fileName);
            category.objects.Add(new TemplateContentInfo { fileName = fileName, paperSizeIds = new List<string> { paperSizeData.PaperSizeId } });
            JsonUtil.WriteData(root, GetCustomTemplateInfoPath(), Formatting.Indented);
        }

        /// <summary>
        /// The custom _info.json; null when it is missing or unreadable.
        /// </summary>
        internal static CustomTemplateCategoryRoot LoadCustomTemplateCategoryRoot()
        {
            return JsonUtil.ParseJsonContents<CustomTemplateCategoryRoot>(GetCustomTemplateInfoPath());
        }

        /// <summary>
        /// Drops the custom entries whose template file is gone, and reloads when any was dropped.
        /// </summary>
        internal void DeleteUnnecessaryData()
        {
            CustomTemplateCategoryRoot root = LoadCustomTemplateCategoryRoot();
            if (root?.categories == null)
            {
                return;
            }
            int removed = 0;
            foreach (CustomTemplateCategory category in root.categories.Where(c => c.objects != null))
            {
                string dirPath = Path.Combine(AppConfig.GetCustomTemplatesDirPath(), category.id);
                removed += category.objects.RemoveAll(o => !File.Exists(Path.Combine(dirPath, o.fileName)));
            }
            removed += root.categories.RemoveAll(c => c.objects == null || c.objects.Count == 0);
            if (removed > 0)
            {
                JsonUtil.WriteData(root, GetCustomTemplateInfoPath(), Formatting.Indented);
                LoadTemplate();
            }
        }

        /// <summary>
        /// Folder of the built-in templates, which also holds _categoryGroupInfo.json.
        /// </summary>
        internal static string GetTemplatePath()
        {
            return PathUtil.GetIncludeTemplatesPath();
        }

        /// <summary>
        /// Adds each loaded category whose id is new and records the folder it came from. A known
        /// id is merged into the first category of that id when both have sub-categories (subids
        /// joined) or neither has (objects joined by file name, earlier entries kept); otherwise it
        /// is dropped.
        /// </summary>
        internal static void MergeCategories(ObservableCollection<TemplateCategory> categories, IEnumerable<TemplateCategory> loaded, string savedPath, Dictionary<string, string> categoryIdSavedPathDictionary)
        {
            foreach (TemplateCategory category in loaded)
            {
                if (!categoryIdSavedPathDictionary.ContainsKey(category.id))
                {
                    categoryIdSavedPathDictionary.Add(category.id, savedPath);
                    categories.Add(category);
                    continue;
                }
                TemplateCategory same = categories.FirstOrDefault(c => c.id == category.id);
                if (same == null || same.HasSubCategory != category.HasSubCategory)
                {
                    continue;
                }
                if (same.HasSubCategory)
                {
                    same.subids.AddRange(category.subids.Where(id => !same.subids.Contains(id)).ToList());
                }
                else if (category.objects != null)
                {
                    same.objects = same.objects ?? new List<TemplateContentInfo>();
                    same.objects.AddRange(category.objects.Where(o => !same.objects.Exists(s => s.fileName == o.fileName)).ToList());
                }
            }
        }

        /// <summary>
        /// Reads savedPath/typeDirName/infofiles/categoryId/fileName; null when a name is empty or
        /// the file is missing.
        /// </summary>
        internal static ImageSource GetCategoryImage(string savedPath, string typeDirName, string categoryId, string fileName)
        {
            if (string.IsNullOrEmpty(savedPath) || string.IsNullOrEmpty(categoryId) || string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            string imagePath = Path.Combine(savedPath, typeDirName, AppConfig.TemplateThumbnailsDirName, categoryId, fileName);
            if (!File.Exists(imagePath))
            {
                return null;
            }
            var bitmapImage = new BitmapImage();
            using (FileStream imageFile = File.OpenRead(imagePath))
            {
                bitmapImage.BeginInit();
                // OnLoad decodes the whole image in EndInit, so the file is not kept open.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = imageFile;
                bitmapImage.EndInit();
            }
            return bitmapImage;
        }

        private static string GetCustomTemplateInfoPath()
        {
            return Path.Combine(AppConfig.GetCustomTemplatesDirPath(), INFO_JSON_FILENAME);
        }

        private TemplateCategory FindCategory(string categoryId)
        {
            return _templateCategories.FirstOrDefault(c => c.id == categoryId);
        }

        private TemplateCategory FindCategoryOfTemplate(string templateId)
        {
            return _templateCategories.FirstOrDefault(c => c.objects != null && c.objects.Exists(o => o.fileName == templateId));
        }

        private TemplateCategoryData CreateCategoryData(TemplateCategory category)
        {
            string savedPath = _categoryIdSavedPathDictionary[category.id];
            return new TemplateCategoryData(category.id, category.Name, category.function, category.HasSubCategory, category.priority,
                GetCategoryImage(savedPath, AppConfig.TemplatesDirName, category.id, category.thumbnail),
                GetCategoryImage(savedPath, AppConfig.TemplatesDirName, category.id, category.sampleImage));
        }
    }
}
