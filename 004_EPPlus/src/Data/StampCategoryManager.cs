using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using EPPlus.Util;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// Stamp categories of the built-in folder and of every installed or downloaded content folder.
    /// </summary>
    public class StampCategoryManager
    {
        private static StampCategoryManager _instance = null;

        /// <summary>
        /// Created on the first call, which loads all categories from disk.
        /// </summary>
        public static StampCategoryManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new StampCategoryManager();
            }
            return _instance;
        }

        /// <summary>
        /// Category id mapped to the base folder that first defined it; its thumbnail is read there.
        /// </summary>
        private Dictionary<string, string> _categoryIdSavedPathDictionary = new Dictionary<string, string>();

        private StampCategoryCollection _stampCategories = new StampCategoryCollection();
        internal StampCategoryCollection StampCategories
        {
            get { return _stampCategories; }
        }

        private StampCategoryManager()
        {
            string builtinTemplateDirPath = AppConfig.GetBuiltinTemplateInstallDirPath();
            TemplateCategoryManager.MergeCategories(_stampCategories, new StampCategoryCollection(builtinTemplateDirPath), builtinTemplateDirPath, _categoryIdSavedPathDictionary);
            foreach (string dirPath in UpdateInfoManager.GetInstance().GetExtTemplateDirPathInfo().Keys)
            {
                TemplateCategoryManager.MergeCategories(_stampCategories, new StampCategoryCollection(dirPath), dirPath, _categoryIdSavedPathDictionary);
            }
        }

        /// <summary>
        /// Root categories in load order.
        /// </summary>
        internal ObservableCollection<StampCategoryData> GetRootCategories()
        {
            return new ObservableCollection<StampCategoryData>(_stampCategories.Where(c => c.root).Select(CreateCategoryData));
        }

        /// <summary>
        /// Children in the order of subids; a null or empty parent id gives the root list.
        /// </summary>
        internal ObservableCollection<StampCategoryData> GetSubCategories(string parentId)
        {
            if (string.IsNullOrEmpty(parentId))
            {
                return GetRootCategories();
            }
            TemplateCategory parent = _stampCategories.FirstOrDefault(c => c.id == parentId);
            var subCategories = new ObservableCollection<StampCategoryData>();
            foreach (string subId in parent?.subids ?? Enumerable.Empty<string>())
            {
                TemplateCategory category = _stampCategories.FirstOrDefault(c => c.id == subId);
                if (category != null)
                {
                    subCategories.Add(CreateCategoryData(category));
                }
            }
            return subCategories;
        }

        internal string GetCategoryName(string categoryId)
        {
            return _stampCategories.FirstOrDefault(c => c.id == categoryId)?.Name;
        }

        private StampCategoryData CreateCategoryData(TemplateCategory category)
        {
            return new StampCategoryData(category.id, category.Name, null, category.HasSubCategory,
                TemplateCategoryManager.GetCategoryImage(_categoryIdSavedPathDictionary[category.id], AppConfig.StampsDirName, category.id, category.thumbnail));
        }
    }

    /// <summary>
    /// Stamp categories read from &lt;base&gt;/stamps/_info.json. Setting BaseDir reloads them; a
    /// missing or unreadable file, or another version, leaves the collection empty.
    /// </summary>
    public class StampCategoryCollection : ObservableCollection<TemplateCategory>
    {
        private static readonly string INFO_JSON_FILENAME = "_info.json";

        private DirectoryInfo _baseDir;
        public DirectoryInfo BaseDir
        {
            get { return _baseDir; }
            set { _baseDir = value; Update(); }
        }

        public StampCategoryCollection()
        {
        }

        public StampCategoryCollection(string baseDirPath)
        {
            BaseDir = new DirectoryInfo(baseDirPath);
        }

        private void Update()
        {
            Clear();
            try
            {
                string infoPath = Path.Combine(_baseDir.FullName, AppConfig.StampsDirName, INFO_JSON_FILENAME);
                TemplateCategoryRoot root = JsonConvert.DeserializeObject<TemplateCategoryRoot>(File.ReadAllText(infoPath));
                if (root.version != TemplateCategoryRoot.CurrentVersion || root.categories == null)
                {
                    return;
                }
                foreach (TemplateCategory category in root.categories)
                {
                    foreach (TemplateContentInfo stamp in category.objects ?? Enumerable.Empty<TemplateContentInfo>())
                    {
                        stamp.DirPath = _baseDir.FullName;
                    }
                    Add(category);
                }
            }
            catch
            {
                Clear();
            }
        }

        /// <summary>
        /// Null when the id is unknown or the category has no objects; otherwise a new array.
        /// </summary>
        public TemplateContentInfo[] GetTemplatesContentInfo(string categoryId)
        {
            return this.FirstOrDefault(c => c.id == categoryId)?.objects?.ToArray();
        }
    }
}
