/*
 * Loads template categories into bindable collections. TemplateCategoryCollection reads the info
 * JSON in the categories folder under its base directory, and CustomTemplateCategoryCollection
 * gets its root from TemplateCategoryManager. In both, setting BaseDir clears and reloads the list
 * and gives every content entry the base directory path. Any failure, including a version other
 * than the current one, leaves the collection empty. TemplateCategoryRoot and its custom subclass
 * are the JSON shapes and use opt-in serialization, so only attributed members are read or
 * written.
 */
using EPPlus.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace EPPlus.Data
{
    /// <summary>
    /// テンプレート群をまとめた、テンプレートカテゴリ情報の配列を格納したクラス
    /// </summary>
    class TemplateCategoryCollection : ObservableCollection<TemplateCategory>
    {
        protected static readonly string INFO_JSON_FILENAME = "_info.json";

        #region プロパティ
        private DirectoryInfo _baseDir;
        /// <summary>
        /// テンプレートのベースディレクトリ、コレクションを作成するパス
        /// 異なるパスの設定により、コレクションを再作成する
        /// </summary>
        public DirectoryInfo BaseDir
        {
            get { return _baseDir; }
            set
            {
                _baseDir = value;
                // Every assignment reloads, even to the same directory; a null value makes
                // CategoriesDirPath throw inside Update's try, which leaves the list empty.
                Update();
            }
        }
        private string CategoriesDirPath
        {
            get
            {
                return System.IO.Path.Combine( _baseDir.FullName, AppConfig.CategoriesDirName );
            }
        }
        /// <summary>
        /// テンプレートカテゴリのＩＤの配列
        /// </summary>
        public string[] CategoryIds
        {
            get
            {
                List<string> list = new List<string>();
                foreach (var item in this)
                {
                    list.Add( item.id );
                }
                // An empty collection gives null, not an empty array.
                if (list.Count <= 0)
                {
                    return null;
                }
                return list.ToArray();
            }
        }
        /// <summary>
        /// Copied onto each content entry when the list loads; changing it later does not affect
        /// entries already loaded.
        /// </summary>
        private bool _isDownloadContents;
        /// <summary>
        /// テンプレート内容をダウンロードで取得するか
        /// </summary>
        public bool IsDownloadContents
        {
            get
            {
                return _isDownloadContents;
            }
            set
            {
                _isDownloadContents = value;
            }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Leaves BaseDir null and the list empty; nothing loads until BaseDir is set.
        /// </summary>
        public TemplateCategoryCollection()
        {
        }
        public TemplateCategoryCollection( string baseDirPath, bool isDownloadContents )
            : this( new DirectoryInfo( baseDirPath ), isDownloadContents )
        {
        }
        public TemplateCategoryCollection( DirectoryInfo baseDir, bool idDownloadContents )
        {
            // IsDownloadContents must be set before BaseDir, because the BaseDir setter runs
            // Update, which copies the flag onto each entry.
            IsDownloadContents = idDownloadContents;
            BaseDir = baseDir;
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// テンプレートディレクトリのJSONファイルを読み込んで、テンプレートカテゴリ群を更新する
        /// </summary>
        private void Update()
        {
            Clear();
            try
            {
                string infoPath = System.IO.Path.Combine( CategoriesDirPath, INFO_JSON_FILENAME );
                // A missing file goes to the catch like any other failure, so the result is an
                // empty list.
                if (System.IO.File.Exists( infoPath ) == false) throw new System.IO.FileNotFoundException();
                // Reads the info file as UTF-8 text.
                System.IO.StreamReader reader = new System.IO.StreamReader( infoPath, Encoding.GetEncoding( Encoding.UTF8.BodyName ) );
                string json = reader.ReadToEnd();
                reader.Close();
                TemplateCategoryRoot root = JsonConvert.DeserializeObject<TemplateCategoryRoot>( json );
                // Only exactly CurrentVersion (3) is accepted, so 2 and 4 both throw. A JSON null
                // gives a null root, which also throws here and ends in the catch.
                if (root.version < TemplateCategoryRoot.CurrentVersion
                    || root.version > TemplateCategoryRoot.CurrentVersion)
                {
                    throw new System.Exception();
                }
                if (root != null && root.categories != null)
                {
                    foreach (var item in root.categories)
                    {
                        if (item.objects != null)
                        {
                            foreach (var templateContentInfo in item.objects)
                            {
                                if (templateContentInfo != null)
                                {
                                    // DirPath gets the base directory itself, not the categories
                                    // folder; StampFileCollection builds its file paths from it.
                                    templateContentInfo.DirPath = BaseDir.FullName;
                                    templateContentInfo.isDownloadContents = IsDownloadContents;
                                }
                            }
                        }
                        // When OsUtil reports .NET Framework 4, categories whose function is "PA"
                        // are left out, after their entries have already been given DirPath.
                        if (OsUtil.IsDotNetFramework4() && (item.function.Equals( "PA" )))
                        {
                            continue;
                        }

                        Add( item );
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure clears the list again, so a partly filled list does not remain.
                Clear();
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// テンプレートカテゴリＩＤを指定して、含まれるテンプレート情報を取得する
        /// </summary>
        /// <param name="categoryId">テンプレートカテゴリＩＤ</param>
        /// <returns>テンプレート情報の配列</returns>
        public TemplateContentInfo[] GetTemplatesContentInfo( string categoryId )
        {
            // Returns null for an unknown id or for a category without objects; otherwise returns
            // a new array copy of its list.
            TemplateCategory category = this
                .FirstOrDefault( c => c.id == categoryId );
            if (category == null) return null;
            return category.objects?.ToArray();
        }
        #endregion

    }

    /// <summary>
    /// カスタムテンプレートカテゴリ情報の配列を格納したクラス
    /// </summary>
    class CustomTemplateCategoryCollection : ObservableCollection<CustomTemplateCategory>
    {
        protected static readonly string INFO_JSON_FILENAME = "_info.json";
        private DirectoryInfo _baseDir;
        public DirectoryInfo BaseDir
        {
            get { return _baseDir; }
            set
            {
                _baseDir = value;
                Update();
            }
        }
        protected string CategoriesDirPath
        {
            get
            {
                return System.IO.Path.Combine( _baseDir.FullName, AppConfig.CategoriesDirName );
            }
        }
        public CustomTemplateCategoryCollection( string baseDirPath )
        {
            // Setting BaseDir here runs Update at once.
            BaseDir = new DirectoryInfo( baseDirPath );
        }
        private void Update()
        {
            Clear();
            try
            {
                // The root comes from TemplateCategoryManager, not from BaseDir, and a null root
                // leaves the list empty without an exception.
                var root = TemplateCategoryManager.LoadCustomTemplateCategoryRoot();
                if (root == null)
                {
                    return;
                }
                // Uses the same exact-version rule as the standard collection, checked against
                // TemplateCategoryRoot.CurrentVersion.
                if (root.version < TemplateCategoryRoot.CurrentVersion
                    || root.version > TemplateCategoryRoot.CurrentVersion)
                {
                    throw new System.Exception();
                }
                if (root != null && root.categories != null)
                {
                    foreach (var item in root.categories)
                    {
                        if (item.objects != null)
                        {
                            foreach (var templateContentInfo in item.objects)
                            {
                                if (templateContentInfo != null)
                                {
                                    // Only DirPath is set here; custom categories get no download
                                    // flag and no function filter.
                                    templateContentInfo.DirPath = BaseDir.FullName;
                                }
                            }
                        }

                        Add( item );
                    }
                }
            }
            catch (Exception ex)
            {
                Clear();
            }
        }
    }

    [Newtonsoft.Json.JsonObject( Newtonsoft.Json.MemberSerialization.OptIn )]
    public class TemplateCategoryRoot
    {
        public static readonly int CurrentVersion = 3;
        public static readonly int Version2 = 2;

        /// <summary>
        /// With DefaultValueHandling.Ignore, a version of 0 is left out when writing, and a file
        /// without a version reads as 0, which both loaders reject.
        /// </summary>
        [Newtonsoft.Json.JsonProperty( DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore )]
        public int version { get; set; }

        [Newtonsoft.Json.JsonProperty( DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore )]
        public List<TemplateCategory> categories { get; set; }
    }
    [Newtonsoft.Json.JsonObject( Newtonsoft.Json.MemberSerialization.OptIn )]
    public class CustomTemplateCategoryRoot : TemplateCategoryRoot
    {
        /// <summary>
        /// Hides the base list with one typed for CustomTemplateCategory, so each category in a
        /// custom root also carries rootId.
        /// </summary>
        [Newtonsoft.Json.JsonProperty( DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore )]
        public new List<CustomTemplateCategory> categories { get; set; }
    }
    [Newtonsoft.Json.JsonObject( Newtonsoft.Json.MemberSerialization.OptIn )]
    public class CustomTemplateCategory : TemplateCategory
    {
        /// <summary>
        /// 親のテンプレートカテゴリID
        /// </summary>
        [Newtonsoft.Json.JsonProperty( DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore )]
        public string rootId { get; set; }

        /// <summary>
        /// Uses the ORIGINAL_TEMPLATE resource text when no name is set.
        /// </summary>
        public override string Name => base.Name ?? Properties.Resources.ORIGINAL_TEMPLATE;
    }
}
