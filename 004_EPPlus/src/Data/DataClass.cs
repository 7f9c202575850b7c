/*
 * Builds the data behind a background picker: a singleton manager loads category definitions from
 * the built-in template directory and from extra template directories, merges categories that
 * share an id, and turns them into BackgroundPatternCategoryData entries for display.
 * BackgroundPatternCollection fills a chosen entry with items: a fixed color palette, image files
 * listed under a category, or images placed in a custom folder. Each
 * BackgroundPatternCategoryCollection reads one _info.json per base directory and stamps every
 * listed item with that directory, so later file lookups resolve against the directory that listed
 * the item. UserColorCollection keeps a list of recently chosen colors whose length it never
 * changes, and saves it after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using EPPlus.Util;
using System.ComponentModel;

namespace EPPlus.Data
{
    /// <summary>
    /// Observable list of pickable background items; the static factories below build one per
    /// category kind.
    /// </summary>
    public class BackgroundPatternCollection : ObservableCollection<BackgroundPatternBase>
    {
        public BackgroundPatternCollection()
            :base()
        {
        }

        #region API
        /// <summary>
        /// Dispatches on the category kind; only Pattern uses categoryId. A kind outside the three
        /// cases leaves the result null, and Pattern can also yield null when its lookup fails.
        /// </summary>
        public static BackgroundPatternCollection Create(BackgroundPatternCategoryData.PatternType type, string categoryId)
        {
            BackgroundPatternCollection backgroundPatterns = null;
            switch (type)
            {
                case BackgroundPatternCategoryData.PatternType.Color:
                    {
                        backgroundPatterns = CreateSolidColorCollection();
                    }
                    break;
                case BackgroundPatternCategoryData.PatternType.Pattern:
                    {
                        backgroundPatterns = CreateFromCategoryId(categoryId);
                    }
                    break;
                case BackgroundPatternCategoryData.PatternType.Original:
                    {
                        backgroundPatterns = CreateOriginalPatternCollection();
                    }
                    break;
            }
            return backgroundPatterns;
        }

        public static BackgroundPatternCollection CreateFromCategoryId(string categoryId)
        {
            BackgroundPatternCollection backgroundPatterns = new BackgroundPatternCollection();
            try
            {
                // Category data comes from the singleton manager, so the first call here triggers
                // its scan of all template directories.
                BackgroundPatternCategoryCollection categories = BackgroundPatternCategoryManager.GetInstance().BgPatternCategories;
                // First throws when no category has this id. If the category has no objects list,
                // GetTemplatesContentInfo returns null and the foreach throws. Both cases end in
                // the catch below.
                string targetCategoryId = categories.First(o => (o.id == categoryId)).id;
                foreach (TemplateContentInfo info in categories.GetTemplatesContentInfo(targetCategoryId))
                {
                    // Each item resolves to DirPath/BgPatternsDirName/categoryId/fileName, where
                    // DirPath is the base directory whose _info.json listed it, so merged items
                    // from different directories keep their own roots. Listed files missing on
                    // disk are skipped.
                    string backgroundPatternPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(info.DirPath, AppConfig.BgPatternsDirName), targetCategoryId), info.fileName);
                    if (System.IO.File.Exists(backgroundPatternPath) == true)
                    {
                        BackgroundPattern backgroundPattern = new BackgroundPattern(backgroundPatternPath, targetCategoryId);
                        backgroundPatterns.Add(backgroundPattern);
                    }
                }
            }
            catch
            {
                // Any failure returns null rather than a partial or empty collection, so callers
                // must check for null.
                return null;
            }
            
            return backgroundPatterns;
        }

        /// <summary>
        /// Adds one SolidColorBackgroundPattern per palette entry, in the order the Colors array
        /// lists them.
        /// </summary>
        public static BackgroundPatternCollection CreateSolidColorCollection()
        {
            BackgroundPatternCollection backgroundPatterns = new BackgroundPatternCollection();
            foreach (Color color in Colors)
            {
                backgroundPatterns.Add(new SolidColorBackgroundPattern(color));
            }
            return backgroundPatterns;
        }

        /// <summary>
        /// Lists user-supplied images from
        /// TemplatesBaseDir/CustomDataDirName/CustomBackgroundDirName.
        /// </summary>
        public static BackgroundPatternCollection CreateOriginalPatternCollection()
        {
            BackgroundPatternCollection backgroundPatterns = new BackgroundPatternCollection();
            string customFileDir = System.IO.Path.Combine(UpdateInfoManager.GetInstance().TemplatesBaseDir, AppConfig.CustomDataDirName, AppConfig.CustomBackgroundDirName);
            // The folder is created when absent so EnumerateFiles below has a directory to read; a
            // newly created folder yields an empty collection.
            if (System.IO.Directory.Exists(customFileDir) == false)
            {
                System.IO.Directory.CreateDirectory(customFileDir);
            }

            // Keeps only files whose extension, including the leading dot that Path.GetExtension
            // returns, equals an entry of SupportedPhotoFrameFileExtList ignoring case. Only the
            // top level of the folder is listed, in the order the file system enumerates it.
            IEnumerable<string> customFilePaths = System.IO.Directory.EnumerateFiles(customFileDir).Where(o => (AppConfig.GetInstance().SupportedPhotoFrameFileExtList.Any(p => (p.Equals(System.IO.Path.GetExtension(o), StringComparison.OrdinalIgnoreCase)))));
            foreach (string customFilePath in customFilePaths)
            {
                // The query is lazy, so a file can vanish between listing and this check; such
                // files are skipped.
                if (System.IO.File.Exists(customFilePath) == true)
                {
                    OriginalBackgroundPattern backgroundPattern = new OriginalBackgroundPattern(customFilePath);
                    backgroundPatterns.Add(backgroundPattern);
                }
            }
            return backgroundPatterns;
        }
        #endregion
        #region Constant
        /// <summary>
        /// Fixed palette for the Color category; its order is the display order produced by
        /// CreateSolidColorCollection.
        /// </summary>
        private static readonly Color[] Colors =
        {
            Color.FromRgb(0x00, 0x00, 0x00),
            Color.FromRgb(0x33, 0x33, 0x33),
            Color.FromRgb(0x66, 0x66, 0x66),
            Color.FromRgb(0x99, 0x99, 0x99),
            Color.FromRgb(0xcc, 0xcc, 0xcc),
            Color.FromRgb(0xE5, 0xE5, 0xE5),
            Color.FromRgb(0xff, 0xff, 0xff),
            Color.FromRgb(0x00, 0x33, 0x00),
            Color.FromRgb(0x00, 0x47, 0x00),
            Color.FromRgb(0x00, 0x66, 0x00),
            Color.FromRgb(0x00, 0x7f, 0x00),
            Color.FromRgb(0x33, 0x99, 0x33),
            Color.FromRgb(0x66, 0xb2, 0x66),
            Color.FromRgb(0x99, 0xcc, 0x99),
            Color.FromRgb(0x00, 0x4d, 0x00),
            Color.FromRgb(0x00, 0x73, 0x00),
            Color.FromRgb(0x00, 0x9a, 0x00),
            Color.FromRgb(0x00, 0xc0, 0x00),
            Color.FromRgb(0x33, 0xcd, 0x33),
            Color.FromRgb(0x66, 0xd9, 0x66),
            Color.FromRgb(0x99, 0xe6, 0x99),
            Color.FromRgb(0x00, 0x44, 0x3e),
            Color.FromRgb(0x00, 0x66, 0x5c),
            Color.FromRgb(0x00, 0x88, 0x7b),
            Color.FromRgb(0x00, 0xaa, 0x9a),
            Color.FromRgb(0x33, 0xbb, 0xae),
            Color.FromRgb(0x66, 0xcc, 0xc2),
            Color.FromRgb(0x99, 0xdd, 0xd7),
            Color.FromRgb(0x00, 0x33, 0x66),
            Color.FromRgb(0x00, 0x4d, 0x99),
            Color.FromRgb(0x00, 0x66, 0xcc),
            Color.FromRgb(0x00, 0x80, 0xff),
            Color.FromRgb(0x33, 0x99, 0xff),
            Color.FromRgb(0x66, 0xb3, 0xff),
            Color.FromRgb(0x99, 0xcc, 0xff),
            Color.FromRgb(0x00, 0x20, 0x53),
            Color.FromRgb(0x00, 0x30, 0x7d),
            Color.FromRgb(0x00, 0x40, 0xa6),
            Color.FromRgb(0x00, 0x50, 0xd0),
            Color.FromRgb(0x33, 0x73, 0xd9),
            Color.FromRgb(0x66, 0x96, 0xe3),
            Color.FromRgb(0x99, 0xb9, 0xec),
            Color.FromRgb(0x00, 0x00, 0x66),
            Color.FromRgb(0x00, 0x00, 0x99),
            Color.FromRgb(0x00, 0x00, 0xcc),
            Color.FromRgb(0x00, 0x00, 0xff),
            Color.FromRgb(0x33, 0x33, 0xff),
            Color.FromRgb(0x66, 0x66, 0xff),
            Color.FromRgb(0x99, 0x99, 0xff),
            Color.FromRgb(0x5C, 0x00, 0x20),
            Color.FromRgb(0x8a, 0x00, 0x2f),
            Color.FromRgb(0xb8, 0x00, 0x3f),
            Color.FromRgb(0xe6, 0x00, 0x4f),
            Color.FromRgb(0xee, 0x33, 0x72),
            Color.FromRgb(0xf0, 0x66, 0x95),
            Color.FromRgb(0xf5, 0x99, 0xb9),
            Color.FromRgb(0x42, 0x00, 0x00),
            Color.FromRgb(0x62, 0x00, 0x00),
            Color.FromRgb(0x83, 0x00, 0x00),
            Color.FromRgb(0xa4, 0x00, 0x00),
            Color.FromRgb(0xb6, 0x33, 0x33),
            Color.FromRgb(0xc8, 0x66, 0x66),
            Color.FromRgb(0xdb, 0x99, 0x99),
            Color.FromRgb(0x66, 0x00, 0x00),
            Color.FromRgb(0x99, 0x00, 0x00),
            Color.FromRgb(0xcc, 0x00, 0x00),
            Color.FromRgb(0xff, 0x00, 0x00),
            Color.FromRgb(0xff, 0x33, 0x33),
            Color.FromRgb(0xff, 0x66, 0x66),
            Color.FromRgb(0xff, 0x99, 0x99),
            Color.FromRgb(0x66, 0x33, 0x00),
            Color.FromRgb(0x99, 0x4d, 0x00),
            Color.FromRgb(0xcc, 0x66, 0x00),
            Color.FromRgb(0xff, 0x80, 0x00),
            Color.FromRgb(0xff, 0x99, 0x33),
            Color.FromRgb(0xff, 0xb3, 0x66),
            Color.FromRgb(0xff, 0xcc, 0x99),
            Color.FromRgb(0x66, 0x5f, 0x00),
            Color.FromRgb(0x99, 0x8f, 0x00),
            Color.FromRgb(0xcc, 0xbe, 0x00),
            Color.FromRgb(0xff, 0xee, 0x00),
            Color.FromRgb(0xff, 0xf1, 0x33),
            Color.FromRgb(0xff, 0xf5, 0x66),
            Color.FromRgb(0xff, 0xf8, 0x99),
        };
        #endregion
    }

    /// <summary>
    /// One slot in the recent-color list. An empty slot holds opaque white as a placeholder and
    /// reports itself as not selectable.
    /// </summary>
    public class UserColor : BackgroundPatternBase
    {
        #region Constructor
        public UserColor()
            :base()
        {
            // Empty slot: the white value below is only a placeholder until Register fills the
            // slot.
            IsEmpty = true;
            Color = Color.FromArgb(0xff, 0xff, 0xff, 0xff);
        }

        public UserColor(Color color)
            :base()
        {
            Color = color;
            IsEmpty = false;
        }

        #endregion

        #region Field
        private Color _color;
        private bool _isEmpty;
        #endregion

        #region Property

        public Color Color
        {
            get { return _color; }
            set { _color = value; NotifyPropertyChanged("Color"); }
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            // IsSelectable is derived from IsEmpty, so its change is raised here as well;
            // otherwise bindings to it would keep the old value.
            set { _isEmpty = value;  NotifyPropertyChanged("IsEmpty"); NotifyPropertyChanged("IsSelectable"); }
        }

        public bool IsSelectable
        {
            get { return !IsEmpty; }
        }
        #endregion
    }

    /// <summary>
    /// Recent-color list. Register keeps the number of slots unchanged and relies on filled slots
    /// coming before empty ones.
    /// </summary>
    public class UserColorCollection : ObservableCollection<UserColor>
    {
        /// <summary>
        /// Walks the slots in order and takes the first case that applies. An empty slot is filled
        /// with the color. A slot already holding the color is moved to the end of the filled run.
        /// If neither is found, the entry at index 0 is dropped and the color is appended. Every
        /// path saves through AppConfig.SaveUserColors.
        /// </summary>
        public void Register(Color color)
        {
            foreach (UserColor userColor in this)
            {
                if (userColor.IsEmpty)
                {
                    userColor.Color = color;
                    userColor.IsEmpty = false;
                    AppConfig.SaveUserColors();
                    return;
                }
                else if (userColor.Color.Equals(color))
                {
                    // Example: with [A, B, C, empty], registering B removes it to give [A, C,
                    // empty]. RegisteredColorCount is then 2, and inserting at 2 gives [A, C, B,
                    // empty]. A new UserColor object replaces the old one.
                    Remove(userColor);
                    Insert(RegisteredColorCount, new UserColor(color));
                    AppConfig.SaveUserColors();
                    return;
                }
            }
            // Reached only when no slot is empty and none matches. Example: [A, B, C] plus a new D
            // becomes [B, C, D].
            RemoveAt(0);
            Add(new UserColor(color));
            AppConfig.SaveUserColors();
            return;
        }

        /// <summary>
        /// Counts filled slots anywhere in the list; Register uses it as the index just past the
        /// filled run.
        /// </summary>
        public int RegisteredColorCount
        {
            get
            {
                return this.Count(c => !c.IsEmpty);
            }
        }
    }





    /// <summary>
    /// Singleton holding every background category from all template directories, plus the
    /// directory in which each category id was first seen.
    /// </summary>
    public class BackgroundPatternCategoryManager
    {
        /// <summary>
        /// Created on first call. Construction runs Initialize, so the first call reads category
        /// files from disk.
        /// </summary>
        public static BackgroundPatternCategoryManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new BackgroundPatternCategoryManager();
            }
            return _instance;
        }

        #region Singleton
        private static BackgroundPatternCategoryManager _instance = null;
        #endregion

        #region field
        private static string THUMBNAILS_SAVED_DIR_NAME = "infofiles";
        /// <summary>
        /// Maps each category id to the base directory that first defined it. GetCategorySavedPath
        /// uses this map to find thumbnails, so a merged category takes its thumbnail only from
        /// that first directory.
        /// </summary>
        private Dictionary<string, string> _categoryIdSavedPathDictionary = new Dictionary<string, string>();
        #endregion

        #region Property
        private BackgroundPatternCategoryCollection _bgPatternCategories = new BackgroundPatternCategoryCollection();
        internal BackgroundPatternCategoryCollection BgPatternCategories
        {
            get { return _bgPatternCategories; }
        }
        #endregion

        #region constructor
        private BackgroundPatternCategoryManager()
        {
            Initialize();
        }
        #endregion

        #region internal Method

        /// <summary>
        /// Loads built-in categories first, then each external directory from UpdateInfoManager in
        /// the dictionary's enumeration order. Built-in definitions therefore win when ids clash,
        /// and later directories can only add to them.
        /// </summary>
        internal void Initialize()
        {
            string builtinTemplateDirPath = AppConfig.GetBuiltinTemplateInstallDirPath();
            BackgroundPatternCategoryCollection builtinCategoryCollection = new BackgroundPatternCategoryCollection(builtinTemplateDirPath);
            foreach (TemplateCategory category in builtinCategoryCollection)
            {
                // Records only the first directory seen for an id.
                if (_categoryIdSavedPathDictionary.ContainsKey(category.id) == false)
                {
                    _categoryIdSavedPathDictionary.Add(category.id, builtinTemplateDirPath);
                }
            }
            _bgPatternCategories.AddRange(builtinCategoryCollection);

            // Only the keys (directory paths) of this dictionary are used; its bool values are not
            // read here.
            IDictionary<string, bool> extDirPathInfo = UpdateInfoManager.GetInstance().GetExtTemplateDirPathInfo();
            if (extDirPathInfo != null && extDirPathInfo.Count > 0)
            {
                foreach (KeyValuePair<string, bool> kvpair in extDirPathInfo)
                {
                    // Each external directory is parsed on its own. A directory without a valid
                    // _info.json yields an empty collection and adds nothing.
                    BackgroundPatternCategoryCollection extCategoryCollection = new BackgroundPatternCategoryCollection(kvpair.Key);
                    foreach (TemplateCategory category in extCategoryCollection)
                    {
                        if (_categoryIdSavedPathDictionary.ContainsKey(category.id) == false)
                        {
                            _categoryIdSavedPathDictionary.Add(category.id, kvpair.Key);
                            _bgPatternCategories.Add(category);
                        }
                        else
                        {
                            // An id already present is merged into the existing category object
                            // instead of being added again; the linear search takes the first
                            // match.
                            TemplateCategory samedCategory = null;
                            foreach (TemplateCategory o in _bgPatternCategories)
                            {
                                if (o.id == category.id)
                                {
                                    samedCategory = o;
                                    break;
                                }
                            }
                            if (samedCategory != null)
                            {
                                // Merging happens only when both definitions agree on having
                                // subcategories; if they differ, the external definition is
                                // dropped. With subcategories, subids are unioned, keeping the
                                // existing order and appending new ids. Without subcategories,
                                // objects are unioned by fileName.
                                if (samedCategory.HasSubCategory == category.HasSubCategory)
                                {
                                    if (samedCategory.HasSubCategory == true)
                                    {
                                        foreach (System.String subId in category.subids)
                                        {
                                            if (samedCategory.subids.Contains(subId) == false)
                                            {
                                                samedCategory.subids.Add(subId);
                                            }
                                        }
                                    }
                                    else if (category.objects != null)
                                    {
                                        if (samedCategory.objects == null)
                                        {
                                            samedCategory.objects = new List<TemplateContentInfo>();
                                        }
                                        foreach (TemplateContentInfo bgPattern in category.objects)
                                        {
                                            // Items are matched by fileName alone, so a name
                                            // already listed keeps its earlier DirPath. Example:
                                            // built-in lists a.png and b.png, and an external
                                            // directory lists b.png and c.png. The result is a.png
                                            // and b.png from the built-in directory plus c.png
                                            // from the external one.
                                            if (samedCategory.objects.Exists(s => (s.fileName == bgPattern.fileName)) == false)
                                            {
                                                samedCategory.objects.Add(bgPattern);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Builds the top level of the picker in a fixed order: the Color entry first, then every
        /// category flagged root in collection order, then the Original entry last. Pattern entries
        /// start with empty item collections; their items are not loaded here.
        /// </summary>
        internal ObservableCollection<BackgroundPatternCategoryData> GetRootCategories()
        {
            ObservableCollection<BackgroundPatternCategoryData> backgroundPatternsCategories = new ObservableCollection<BackgroundPatternCategoryData>();
            // The Color entry carries four preset swatches instead of the full palette, and its
            // icon is a packed application resource.
            backgroundPatternsCategories.Add(new BackgroundPatternCategoryData(BackgroundPatternCategoryData.PatternType.Color, null, Properties.Resources.IDS_BACKGROUND_SINGLE,
                new BackgroundPatternCollection
                {
                    new SolidColorBackgroundPattern(Colors.White),
                    new SolidColorBackgroundPattern(Colors.Red),
                    new SolidColorBackgroundPattern(Colors.Blue),
                    new SolidColorBackgroundPattern(Colors.Black)
                }, false,
                new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/background_color.png"))));

            foreach (TemplateCategory category in _bgPatternCategories)
            {
                if (category.root == true)
                {
                    // The thumbnail is null when the category has no thumbnail file on disk.
                    backgroundPatternsCategories.Add(new BackgroundPatternCategoryData(BackgroundPatternCategoryData.PatternType.Pattern, category.id, category.Name,
                        new BackgroundPatternCollection(), category.HasSubCategory, GetCategoryThumbnailImage(category.thumbnail, category.id)));
                }
            }

            backgroundPatternsCategories.Add(new BackgroundPatternCategoryData(BackgroundPatternCategoryData.PatternType.Original, null, Properties.Resources.IDS_BACKGROUND_ORIGINAL,
                new BackgroundPatternCollection(), false,
                new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/background_original.png"))));
            return backgroundPatternsCategories;
        }

        /// <summary>
        /// Returns the children of parentId in the order of its subids. A null or empty parentId
        /// returns the root list instead.
        /// </summary>
        internal ObservableCollection<BackgroundPatternCategoryData> GetSubCategories(string parentId)
        {
            ObservableCollection<BackgroundPatternCategoryData> backgroundPatternsCategories = new ObservableCollection<BackgroundPatternCategoryData>();
            if (parentId == null || parentId == "")
            {
                return GetRootCategories();
            }

            foreach (TemplateCategory category in _bgPatternCategories)
            {
                if (category.id == parentId)
                {
                    // Only the first category with parentId is used. A subid with no matching
                    // category is skipped, and an unknown parentId leaves the result empty.
                    foreach (string subId in category.subids)
                    {
                        foreach (TemplateCategory o in _bgPatternCategories)
                        {
                            if (subId == o.id)
                            {
                                backgroundPatternsCategories.Add(new BackgroundPatternCategoryData(BackgroundPatternCategoryData.PatternType.Pattern, o.id, o.Name,
                        new BackgroundPatternCollection(), o.HasSubCategory, GetCategoryThumbnailImage(o.thumbnail, o.id)));
                                break;
                            }
                        }
                    }
                    break;
                }
            }
            return backgroundPatternsCategories;
        }

        /// <summary>
        /// Returns the Name of the first category with this id, or null if there is none.
        /// </summary>
        internal string GetCategoryName(string categoryId)
        {
            foreach (TemplateCategory category in _bgPatternCategories)
            {
                if (category.id == categoryId)
                {
                    return category.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the id was never loaded from any directory.
        /// </summary>
        internal string GetCategorySavedPath(string categoryId)
        {
            if (_categoryIdSavedPathDictionary.ContainsKey(categoryId))
            {
                return _categoryIdSavedPathDictionary[categoryId];
            }
            return null;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Resolves savedPath/BgPatternsDirName/infofiles/categoryId/thumbnailPath and returns null
        /// at the first missing piece: an empty argument, an unknown id, a missing directory or a
        /// missing file.
        /// </summary>
        private System.Windows.Media.ImageSource GetCategoryThumbnailImage(string thumbnailPath, string categoryId)
        {
            if (string.IsNullOrEmpty(thumbnailPath) || string.IsNullOrEmpty(categoryId))
            {
                return null;
            }

            string categorySavedPath = GetCategorySavedPath(categoryId);
            if (string.IsNullOrEmpty(categorySavedPath))
            {
                return null;
            }

            string saveDirPath = System.IO.Path.Combine(categorySavedPath, AppConfig.BgPatternsDirName);
            saveDirPath = System.IO.Path.Combine(saveDirPath, THUMBNAILS_SAVED_DIR_NAME, categoryId);
            if (System.IO.Directory.Exists(saveDirPath) == false)
            {
                return null;
            }
            string thumbnailSavedPath = System.IO.Path.Combine(saveDirPath, thumbnailPath);

            if (System.IO.File.Exists(thumbnailSavedPath) == false)
            {
                return null;
            }

            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            System.IO.FileStream imageFile = System.IO.File.OpenRead(thumbnailSavedPath);
            bitmapImage.BeginInit();
            // OnLoad makes EndInit decode the whole image immediately, which is what allows the
            // stream to be closed right after EndInit.
            bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = imageFile;
            bitmapImage.EndInit();
            imageFile.Close();
            return bitmapImage;
        }
        #endregion
    }
    /// <summary>
    /// Category list read from one base directory's _info.json; it is empty whenever that file is
    /// missing or unreadable.
    /// </summary>
    public class BackgroundPatternCategoryCollection : ObservableCollection<TemplateCategory>
    {
        private static readonly string INFO_JSON_FILENAME = "_info.json";

        private System.IO.DirectoryInfo _baseDir;
        /// <summary>
        /// Setting BaseDir reloads the collection from disk at once and replaces its contents.
        /// </summary>
        public System.IO.DirectoryInfo BaseDir
        {
            get { return _baseDir; }
            set { _baseDir = value; Update(); }
        }

        private string BgPatternsDirPath
        {
            get { return System.IO.Path.Combine(_baseDir.FullName, AppConfig.BgPatternsDirName); }
        }

        /// <summary>
        /// Returns null, not an empty array, when the collection has no categories.
        /// </summary>
        public string[] CategoryIds
        {
            get
            {
                System.Collections.Generic.List<string> returnValue = new System.Collections.Generic.List<string>();
                foreach (TemplateCategory info in this)
                {
                    returnValue.Add(info.id);
                }
                if (returnValue.Count <= 0)
                {
                    return null;
                }
                return returnValue.ToArray();
            }
        }
        public BackgroundPatternCategoryCollection() : base()
        {
        }
        public BackgroundPatternCategoryCollection(string baseDirPath)
            : this(new System.IO.DirectoryInfo(baseDirPath))
        {
        }

        /// <summary>
        /// The constructor reads the directory right away through the BaseDir setter.
        /// </summary>
        public BackgroundPatternCategoryCollection(System.IO.DirectoryInfo baseDir)
            : base()
        {
            BaseDir = baseDir;
        }

        /// <summary>
        /// Reads BaseDir/BgPatternsDirName/_info.json as UTF-8 and deserializes it into
        /// TemplateCategoryRoot.
        /// </summary>
        private void Update()
        {
            // Cleared first so that a reload never mixes old and new entries.
            Clear();
            try
            {
                string bgPatternInfoPath = System.IO.Path.Combine(BgPatternsDirPath, INFO_JSON_FILENAME);
                if (System.IO.File.Exists(bgPatternInfoPath) == false)
                {
                    // A missing file is turned into an exception so that every failure goes
                    // through the catch below, which leaves the collection empty.
                    throw new System.IO.FileNotFoundException();
                }

                System.IO.StreamReader reader = new System.IO.StreamReader(bgPatternInfoPath, System.Text.Encoding.GetEncoding(System.Text.Encoding.UTF8.BodyName));
                string json = reader.ReadToEnd();
                reader.Close();
                TemplateCategoryRoot root = Newtonsoft.Json.JsonConvert.DeserializeObject<TemplateCategoryRoot>(json);

                // Only a file whose version equals CurrentVersion is accepted; an older or newer
                // file empties the collection.
                if (root.version < TemplateCategoryRoot.CurrentVersion || root.version > TemplateCategoryRoot.CurrentVersion)
                {
                    throw new System.Exception();
                }
                if (root != null && root.categories != null)
                {
                    foreach (TemplateCategory category in root.categories)
                    {
                        if (category.objects != null)
                        {
                            foreach (TemplateContentInfo bgPattern in category.objects)
                            {
                                // Every item gets this base directory as its DirPath.
                                // CreateFromCategoryId later uses it to find the file under the
                                // directory that listed it, even after categories from several
                                // directories are merged.
                                bgPattern.DirPath = BaseDir.FullName;
                            }
                        }
                        Add(category);
                    }
                }
            }
            catch
            {
                // Clearing again drops categories added before the failure, so the collection is
                // either fully loaded or empty.
                Clear();
            }
        }

        /// <summary>
        /// Returns the items of the first category with this id. The result is null both when the
        /// id is unknown and when the category has no objects list.
        /// </summary>
        public TemplateContentInfo[] GetTemplatesContentInfo(string categoryId)
        {
            TemplateCategory category = this.FirstOrDefault(o => (o.id == categoryId));
            if (category == null)
            {
                return null;
            }
            else
            {
                return category.objects?.ToArray();
            }
        }

    }


    /// <summary>
    /// View model for one picker entry; each setter raises PropertyChanged so bound views update.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
    public class BackgroundPatternCategoryData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Constructor
        /// <summary>
        /// Geometry icon variant; _imageSource stays null.
        /// </summary>
        public BackgroundPatternCategoryData(PatternType type, string categoryId, string categoryName, BackgroundPatternCollection bgPatternFiles, bool hasSubCategories, System.Windows.Media.Geometry pathData)
        {
            _type = type;
            _categoryId = categoryId;
            _categoryName = categoryName;
            _bgPatternFiles = bgPatternFiles;
            _hasSubCategories = hasSubCategories;
            _pathData = pathData;
        }

        /// <summary>
        /// Image icon variant; _pathData stays null.
        /// </summary>
        public BackgroundPatternCategoryData(PatternType type, string categoryId, string categoryName, BackgroundPatternCollection bgPatternFiles, bool hasSubCategories, System.Windows.Media.ImageSource imageSource)
        {
            _type = type;
            _categoryId = categoryId;
            _categoryName = categoryName;
            _bgPatternFiles = bgPatternFiles;
            _hasSubCategories = hasSubCategories;
            _imageSource = imageSource;
        }
        #endregion

        #region Field
        private PatternType _type;
        private string _categoryId;
        private string _categoryName;
        private BackgroundPatternCollection _bgPatternFiles;
        private bool _hasSubCategories;
        private System.Windows.Media.Geometry _pathData;
        private System.Windows.Media.ImageSource _imageSource;


        #endregion

        #region Property

        public PatternType Type
        {
            get { return _type; }
            set { _type = value; NotifyPropertyChanged("Type"); }
        }

        public string CategoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; NotifyPropertyChanged("CategoryId"); }
        }

        public string CategoryName
        {
            get { return _categoryName; }
            set { _categoryName = value; NotifyPropertyChanged("CategoryName"); }
        }

        public BackgroundPatternCollection BgPatternFiles
        {
            get { return _bgPatternFiles; }
            set { _bgPatternFiles = value; NotifyPropertyChanged("BgPatternFiles"); }
        }

        public bool HasSubCategories
        {
            get { return _hasSubCategories; }
            set { _hasSubCategories = value; NotifyPropertyChanged("HasSubCategories"); }
        }

        public System.Windows.Media.Geometry PathData
        {
            get { return _pathData; }
            set { _pathData = value; NotifyPropertyChanged("PathData"); }
        }

        public System.Windows.Media.ImageSource ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; NotifyPropertyChanged("ImageSource"); }
        }
        #endregion

        #region enum
        /// <summary>
        /// Color uses the fixed palette, Pattern uses files listed under a category id, and
        /// Original uses images from the custom folder.
        /// </summary>
        public enum PatternType
        {
            Color,
            Pattern,
            Original
        }
        #endregion 
    }


}
