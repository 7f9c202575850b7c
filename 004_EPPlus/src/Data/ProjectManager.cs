using EPPlus.Dialog;
using EPPlus.Util;
using EPPlus.Views;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Text;
using Newtonsoft.Json;
using EPPlus.UI;
using EPPlus.Properties;
using static EPPlus.Data.TemplateDataManager;
using static EPPlus.Util.CacheManager;

namespace EPPlus.Data
{
    /// <summary>
    /// ProjectManager.Initializeで初期化し、ProjectManager.CurrentPageの値にあったTemplateDataManagerとProjectDataを利用する
    /// </summary>
    class ProjectManager : List<ProjectData>
    {
        /// <summary>
        /// ロギングユーティリティインスタンス。
        /// </summary>
        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// 現在のページ番号（１スタート）
        /// </summary>
        private int _currentPage = 1;

        /// <summary>
        /// ページ可変数
        /// </summary>
        private int _maxPage = 1;

        /// <summary>
        /// Created lazily by the UndoManager property; InitUndoRedoManager reinitializes this and
        /// the redo manager together after page removal and every auto photo layout.
        /// </summary>
        private UndoManager _undoManager;

        private RedoManager _redoManager;


        /// <summary>
        /// 編集途中のデータを保持する際に読み込んだ文字列
        /// </summary>
        private string _loadedPagesJsonForUpdateCheck;

        /// <summary>
        /// Shared instance returned by GetInstance; RemovePage and PreLoadSavedTemplateData reach
        /// back through GetInstance, so they work on this shared object rather than on the instance
        /// they were called on.
        /// </summary>
        private static ProjectManager _instance = null;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static ProjectManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ProjectManager();
            }
            return _instance;
        }

        /// <summary>
        /// The setter accepts 1 through Count + 1 and silently ignores anything else; asking for
        /// Count + 1 appends an empty ProjectData so the new page exists. Example: with 3 pages,
        /// setting 4 stores 4 and adds a fourth page, while setting 5 or 0 leaves the current page
        /// unchanged. MaxPage is not consulted here.
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                if (value < 1 || (this.Count + 1) < value)
                {
                    return;
                }
                _currentPage = value;
                int index = (_currentPage - 1);
                // Only true when value was exactly Count + 1, the single out-of-list value the
                // range check above lets through.
                if (this.Count <= index)
                {
                    Add(new ProjectData());
                }
            }
        }

        /// <summary>
        /// Upper bound that InsertPage, AddPage(ProjectData), DoSendeeLayout and DoAutoPhotoLayout
        /// compare against; Initialize sets it from its argument.
        /// </summary>
        public int MaxPage
        {
            get { return _maxPage; }
            set
            {
                _maxPage = value;
            }
        }

        public int PageCount
        {
            get { return Count; }
        }

        /// <summary>
        /// CurrentPage に対応するTemplateDataManagerを取得
        /// </summary>
        public TemplateDataManager TemplateDataManager
        {
            // ElementAtOrDefault yields null when the list is empty or the current page is past
            // the end, so this property returns null then; callers such as EnableWorkSpacesName,
            // CanArchiveFile and IsIdCardTwoSideMode guard with null checks.
            get { return this.ElementAtOrDefault(_currentPage - 1)?.TemplateDataManager; }
        }

        /// <summary>
        /// Lazily created on first access so InitUndoManager always has an object to initialize.
        /// </summary>
        public UndoManager UndoManager
        {
            get
            {
                if (_undoManager == null)
                {
                    _undoManager = new UndoManager();
                }
                return _undoManager;
            }
        }

        public RedoManager RedoManager
        {
            get
            {
                if (_redoManager == null)
                {
                    _redoManager = new RedoManager();
                }
                return _redoManager;
            }
        }
        /// <summary>
        /// Set to SavedTemplate by LoadSavedTemplateData, to OnlyPhoto by
        /// LoadSelectedTemplateForAutoPhotoLayout, and back to FromSelectLayoutPage by Initialize;
        /// OnlyPhoto makes the image placement methods set the page orientation from each image's
        /// size, and SavedTemplate changes DoIDCardLayout and GetJobName.
        /// </summary>
        public enum LoadTemplateMode
        {
            /// <summary>
            /// レイアウト選択ページからのテンプレート読み込み
            /// </summary>
            FromSelectLayoutPage = 1,

            /// <summary>
            /// 保存したプロジェクトファイルからのテンプレート読み込み
            /// </summary>
            SavedTemplate,

            /// <summary>
            /// 写真のみ自動レイアウトが使用できるテンプレートか？
            /// </summary>
            OnlyPhoto,

            /// <summary>
            /// 商品サンプルからのテンプレート読み込み
            /// </summary>
            Scheme
        }

        /// <summary>
        /// テンプレートを読み込んだ状態かどうか
        /// </summary>
        public bool _isTemplateLoaded;

        /// <summary>
        /// テンプレートを読み込んだ状態かどうか
        /// </summary>
        public bool IsTemplateLoaded
        {
            get { return _isTemplateLoaded; }
            set { _isTemplateLoaded = value; }
        }
        /// <summary>
        /// EmptyVersion is set while loading a page whose projectInfo.json has an empty appVersion
        /// string; ShowMessageTemplateCorrupted shows the alert and resets the value to None.
        /// </summary>
        public enum TemplateCorruptionType
        {
            None = 0,
            EmptyVersion = 1
        }

        public TemplateCorruptionType _templateCorruption;

        /// <summary>
        /// TemplateCorruptionTypeに破損の型が入って起動する時ダイアログを出力する
        /// </summary>
        public TemplateCorruptionType TemplateCorruption
        {
            get { return _templateCorruption; }
            set { _templateCorruption = value; }
        }

        /// <summary>
        /// Compared by IsSelectedCategoryOfFunctionID against function IDs such as "PB" and "IC";
        /// when it is null those checks return false. RestoreUserSelectionForSaveFile fills it from
        /// the loaded template id.
        /// </summary>
        public TemplateCategoryData SelectedCategoryData {get; set;}

        /// <summary>
        /// 商品選択ページからのテンプレート読み込みモード
        /// </summary>
        private LoadTemplateMode _loadMode = LoadTemplateMode.FromSelectLayoutPage;

        /// <summary>
        /// Set only at the end of a successful LoadUserTemplateCore; GetJobName uses its file name
        /// for saved templates.
        /// </summary>
        private string _templateFilePath;

        /// <summary>
        /// A non-null value means the project can be overwritten in place (CanOverwriteSave). It is
        /// set by LoadUserTemplateCore, LoadCustomTemplate and SaveUserTemplate, and cleared by
        /// LoadMivolixTemplateCore so a template chosen from the layout list is never overwritten
        /// by a plain save.
        /// </summary>
        private string _saveFilePath;

        public LoadTemplateMode LoadMode
        {
            get { return _loadMode; }
            set { _loadMode = value; }
        }
        /// <summary>
        /// Tool mode makes IsSelectPhotoSupported return false.
        /// </summary>
        public enum EditMode
        {
            Normal = 1,
            Tool
        }
        private EditMode _projectEditMode = EditMode.Normal;
        public EditMode ProjectEditMode
        {
            get { return _projectEditMode; }
            set { _projectEditMode = value; }
        }

        /// <summary>
        /// JSON array of page folder names captured at load, save and layout time; IsDataUpdated
        /// compares it with a fresh GetPagesJsonString to notice pages added, removed or reordered.
        /// Initialize sets it to null, so any project with pages counts as changed until a snapshot
        /// is taken.
        /// </summary>
        public string LoadedPagesJsonForUpdateCheck
        {
            get { return _loadedPagesJsonForUpdateCheck; }
            set { _loadedPagesJsonForUpdateCheck = value; }
        }

        public string TemplateFilePath
        {
            get { return _templateFilePath; }
        }

        public string SaveFilePath
        {
            get { return _saveFilePath; }
        }

        /// <summary>
        /// SaveTemplateData switches to the save-as dialog when this is false.
        /// </summary>
        public bool CanOverwriteSave
        {
            get { return this.SaveFilePath != null; }
        }
        /// <summary>
        /// The numeric values 1 and 2 match the integers stored in
        /// TemplateDataManager.EnableWorkSpaces, which is why the getter can cast a list element
        /// straight to this enum.
        /// </summary>
        public enum EnableWorkSpaceName
        {
            All = 0,
            No1Card = 1,
            No2Card = 2
        }
        /// <summary>
        /// Only a list with exactly one element maps to a specific card; a null, empty or
        /// two-element list reports All. Example: [2] gives No2Card, [1, 2] gives All.
        /// </summary>
        public EnableWorkSpaceName EnableWorkSpacesName
        {
            get
            {
                var cundition = TemplateDataManager?.EnableWorkSpaces;
                if ((cundition != null) && (cundition.Count == 1)) {
                    return (EnableWorkSpaceName)cundition[0];
                }
                else
                {
                    return EnableWorkSpaceName.All;
                }
            }
            // Writes through the current page's TemplateDataManager, so a page must exist; a cast
            // value outside the three named members leaves the list as it was.
            set
            {
                if (value == EnableWorkSpaceName.All)
                {
                    this.TemplateDataManager.EnableWorkSpaces = new List<int> { 1, 2 };
                }
                else if (value == EnableWorkSpaceName.No1Card)
                {
                    this.TemplateDataManager.EnableWorkSpaces = new List<int> { 1 };
                }
                else if (value == EnableWorkSpaceName.No2Card)
                {
                    this.TemplateDataManager.EnableWorkSpaces = new List<int> { 2 };
                }
            }
        }

        /// <summary>
        /// ページ一覧のサムネイル全体更新
        /// </summary>
        public bool AllPageThumbnailLoadFlag { get; set; }

        /// <summary>
        /// Replaced from projectInfo.json when a multi-page project loads; CreateSaveData
        /// overwrites appVersion, editInfo.pageEditInfo and formatInfo before writing it into the
        /// save folder.
        /// </summary>
        public ProjectInfo ProjectInfo { get; set; } = new ProjectInfo();

        /// <summary>
        /// page.json lists the page folder names in page order and projectInfo.json holds
        /// ProjectInfo; both live at the top of the save folder and of the archive.
        /// </summary>
        private static readonly string PAGE_JSON_FILENAME = "page.json";
        private static readonly string PROJECTINFO_JSON_FILENAME = "projectInfo.json";

        /// <summary>
        /// Null assignments are ignored, so the previous path survives. CreateSaveData copies this
        /// folder into the save under MASTER_TEMPLATE_DIR_NAME; for a single-page load it is the
        /// extracted master folder itself, for a page.json project the master folder nested inside
        /// it.
        /// </summary>
        private string _baseTemplateDirPath;
        public string BaseTemplateDirPath
        {
            get { return _baseTemplateDirPath; }
            set { if (value != null) _baseTemplateDirPath = value; }
        }


        /// <summary>
        /// Cache folder the template archive was extracted into; null assignments are ignored.
        /// </summary>
        private string _masterTemplateDirPath;
        public string MasterTemplateDirPath
        {
            get { return _masterTemplateDirPath; }
            set { if (value != null) _masterTemplateDirPath = value; }
        }

        /// <summary>
        /// 保存ファイルパスの最大文字数
        /// </summary>
        private static readonly int MAX_PATH = 260;



        /// <summary>
        /// Holds no setup; a usable state comes from Initialize followed by one of the load
        /// methods.
        /// </summary>
        public ProjectManager()
        {
        }

        /// <summary>
        /// ProjectManagerの作業ファイル、インスタンスを初期化します。
        /// 初期化後、新規テンプレートをロードすだけの状態になります。
        /// </summary>
        public void Initialize(int maxPage)
        {
            // PreLoadSavedTemplateData calls this before loading and again when the loaded
            // function is not supported by the printer, so it must leave the project with no
            // pages, no loaded flag, the default load mode and no update snapshot.
            _logUtil.I("S");

            // 最大ページ数設定
            _maxPage = maxPage;

            // Cache削除、再作成
            DeleteCacheDir();

            // ProjectDataを初期化
            Clear();

            // 現在のページ番号を初期化
            CurrentPage = 0;

            // テンプレートの読み込みフラグを初期化
            IsTemplateLoaded = false;

            // テンプレートの読み込みモードを初期化
            this.LoadMode = LoadTemplateMode.FromSelectLayoutPage;

            // テンプレートファイルの監視用データを初期化
            LoadedPagesJsonForUpdateCheck = null;
            // Cleared here, set by PreLoadSavedTemplateData for a normal start, and cleared again
            // by CreateAllPageThumbnail once every page has a thumbnail.
            AllPageThumbnailLoadFlag = false;
            _logUtil.I("E");
        }

        /// <summary>
        /// Cache内の作業ディレクトリを削除
        /// </summary>
        public void DeleteCacheDir()
        {
            // Goes through the shared CacheManager instance, whereas GetTemplateVersion and
            // IsSupportedPaperSize create their own CacheManager for their temporary extraction.
            _logUtil.I("S");

            EPPlus.Util.CacheManager.GetInstance().DeleteCacheDir();

            _logUtil.I("E");
        }

        /// <summary>
        /// UndoManagerを生成し、初期化メソッドを呼び出す
        /// </summary>
        public void InitUndoManager()
        {
            // Works on the lazily created manager, so it never meets a null reference.
            _logUtil.I("S");
            this.UndoManager.Initialize();
            _logUtil.I("E");
        }

        public void InitRedoManager()
        {
            _logUtil.I("S");
            this.RedoManager.Initialize();
            _logUtil.I("E");
        }

        /// <summary>
        /// Resets both histories together so neither refers to pages or photo placements that the
        /// calling operation has just replaced.
        /// </summary>
        public void InitUndoRedoManager()
        {
            InitUndoManager();
            InitRedoManager();
        }

        /// <summary>
        /// ページを変更する。
        /// ページ可変数を越えている場合、最大ページへ移動する。
        /// </summary>
        /// <param name="movePage">移動するページ</param>
        /// <returns>現在のページ</returns>
        public int SetCurrentPage(int movePage)
        {
            // The result comes from the CurrentPage setter: a request out of 1..Count + 1 is
            // ignored and the old page is returned, while Count + 1 appends a new page. Example: 2
            // pages, current 1, movePage 5 returns 1.
            _logUtil.I("S");

            this.CurrentPage = movePage;

            _logUtil.I("E");

            return this.CurrentPage;
        }

        /// <summary>
        /// 指定したページを削除する。（現在のページと一致したページを削除しても良い。）
        /// 削除できなかった場合、現在のページが返却される。
        /// 現在のページが範囲外であった場合、範囲内に現在のページを修正し返却する。
        /// （ページ削除成功の場合、削除後の現在のページ）
        /// （ページ削除失敗の場合、削除前の現在のページ）
        /// </summary>
        /// <param name="removePage">削除したいページ</param>
        /// <returns>現在のページ</returns>
        public int RemovePage(int removePage)
        {
            // At least one page is kept: a single-page project or a page number outside 1..Count
            // returns the current page untouched.
            _logUtil.I("S");

            //１ページしかない場合削除できない、1〜ページ数。
            if (Count <= 1 || removePage < 1 || Count < removePage)
            {
                _logUtil.I("return");
                return CurrentPage;
            }

            // Undo and redo are reset before the removal so no recorded step points at the page
            // about to disappear.
            GetInstance().InitUndoRedoManager();

            int removeIndex = removePage - 1;

            // 削除対象のページのワークディレクトリ情報の削除は、明示的にここで行う
            this.ElementAt(removeIndex).TemplateDataManager.Initialize();

            RemoveAt(removeIndex);

            // Keeps the same page number if it is still in range, otherwise moves to the new last
            // page. Example: with 3 pages, removing page 1 or 2 leaves pages 1 or 2 current, and
            // removing page 3 makes page 2 current.
            CurrentPage = removePage < Count ? removePage : Count;

            _logUtil.I("E");
            return CurrentPage;
        }

        /// <summary>
        /// ページを追加する。
        /// ページ数を超えて挿入しようとした場合何もせず、現在のページが返却される。
        /// </summary>
        /// <param name="insertPage">挿入するページ</param>
        /// <returns>現在のページ</returns>
        public int InsertPage(int insertPage)
        {
            // Only the page limit is checked; List.Insert throws ArgumentOutOfRangeException when
            // insertPage - 1 falls outside 0..Count. The new ProjectData is built from the current
            // page's manager with the same true flag CopyPage uses, and then becomes the current
            // page.
            _logUtil.I("S");
            if (Count >= _maxPage)
            {
                _logUtil.I("return");
                return CurrentPage;
            }
            int index = insertPage - 1;
            Insert(index, new ProjectData(this.TemplateDataManager, true));
            CurrentPage = insertPage;
            _logUtil.I("E");
            return CurrentPage;
        }

        /// <summary>
        /// ページを追加が追加したページを表示
        /// </summary>
        /// <param name="workingBaseDirPath">ワーキングディレクトリ</param>
        /// <returns></returns>
        public int AddPage(string workingBaseDirPath = null)
        {
            // Without a path the new page is built from the current page's manager with a false
            // flag (CopyPage passes true); with a path it is built from an existing working
            // folder, as LoadUserTemplateCore does for each page.json entry. Both go through
            // AddPage(ProjectData), which applies the page limit.
            _logUtil.I("S");
            ProjectData projectData = null;
            if (string.IsNullOrEmpty(workingBaseDirPath))
            {
                projectData = new ProjectData(TemplateDataManager, false);
            }
            else
            {
                projectData = new ProjectData(workingBaseDirPath);
            }
            _logUtil.I("E");
            return AddPage(projectData);
        }

        /// <summary>
        /// ページコピー追加が追加したページを表示
        /// </summary>
        /// <returns></returns>
        public int CopyPage()
        {
            // Same construction as InsertPage, but appended after the last page instead of
            // inserted.
            _logUtil.I("S");
            ProjectData projectData = new ProjectData(TemplateDataManager, true);
            _logUtil.I("E");
            return AddPage(projectData);
        }

        /// <summary>
        /// ページを追加する。
        /// ページ数を超えて追加しようとした場合何もせず、現在のページが返却される。
        /// </summary>
        /// <param name="projectData">移動するページ</param>
        /// <returns>現在のページ</returns>
        public int AddPage(ProjectData projectData)
        {
            // A null page, or a project already at _maxPage pages, returns the current page and
            // the passed ProjectData is dropped. Otherwise the page is appended and made current;
            // Count is always within the setter's accepted range after Add. Example: max 2 with 2
            // pages returns the old current page.
            _logUtil.I("S");

            if (projectData == null || Count >= _maxPage)
            {
                _logUtil.I("return");
                return CurrentPage;
            }

            Add(projectData);

            CurrentPage = Count;

            _logUtil.I("E");

            return CurrentPage;
        }

        /// <summary>
        /// 引数で指定されたページのTemplateDataManagerを取得する。
        /// </summary>
        /// <param name="pageIndex">取得するページ（０スタート）</param>
        /// <returns>指定ページのTemplateDataManager、引数不正の場合null</returns>
        public TemplateDataManager GetTemplateDataManager(int pageIndex)
        {
            // Takes a 0-based index, unlike CurrentPage and SaveDataForUpdateCheck(int), which are
            // 1-based; index 0 is page 1.
            _logUtil.I("S");

            // 範囲チェック
            if (pageIndex < 0 || Count <= pageIndex)
            {
                _logUtil.I("return");
                return null;
            }

            _logUtil.I("E");

            return this[pageIndex].TemplateDataManager;
        }

        /// <summary>
        /// テンプレートデータ読み込み年版データのプリロード
        /// </summary>
        public bool PreLoadSavedTemplateData(string templateFilePath, bool isMultStart = false)
        {
            // Order is reset, load, check the loaded function against the printer, restore printer
            // and category selection, then snapshot for change detection; any failure leaves the
            // project in its freshly initialized state and returns false.
            _logUtil.I("S");

            this.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);

            if (!LoadSavedTemplateData(templateFilePath))
            {
                _logUtil.I("return");
                return false;
            }
            // Reads the function of the page that is current after loading; when unsupported the
            // project is reset before the alert so nothing half-loaded remains.
            if (!PrintManager.GetInstance().IsPrinterSupportFunction(GetInstance().TemplateDataManager.DataRoot.function))
            {
                // 読み込んだファイルの機能がプリンタ非対応の場合、プロジェクトの状態を戻す
                this.Initialize(EditContentPage.MAX_EDITCONTENTPAGE); // 不必要な読み込み作業を避けるため明示的に初期化呼び出し
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A22);
                _logUtil.I("Is not support function");
                return false;
            }

            // 未保存のデータでなく、保存したファイルデータの場合、保存時の設定にする
            RestoreUserSelectionForSaveFile();
            // A multi-start caller skips the flag, so CreateAllPageThumbnail is not requested for
            // this load.
            if (!isMultStart)
            {
                AllPageThumbnailLoadFlag = true;
            }

            // 保存時のデータでUndo、Redoを初期化
            SaveDataForUpdateCheck();

            _logUtil.I("E");

            return true;
        }

        /// <summary>
        /// ファイル保存したときのユーザ選択状態を復元する。
        /// </summary>
        private void RestoreUserSelectionForSaveFile()
        {
            // Nothing is restored when no template root was loaded.
            if (this.TemplateDataManager.DataRoot == null)
            {
                return;
            }

            var dataRoot = this.TemplateDataManager.DataRoot;

            // 保存時の用紙と用紙種類をプリンタの設定に戻す
            PrintManager.GetInstance().InitPrinterSettings(this.TemplateDataManager.CurrentPaperSizeID);
            // The media types saved with the project become the printer defaults, after the paper
            // size has been set from the current page.
            PrintManager.GetInstance().UpdateDefaultMediaType(dataRoot.mediaTypeIdList);

            // Looks up the root category by template id; a null result makes every function-ID
            // check in this class return false.
            this.SelectedCategoryData = TemplateCategoryManager.GetInstance().GetBelongRootCategoryWhichTemplateId(dataRoot.id);

            // For the "PB" function the shared TemplateFileInfo is also rebuilt from the current
            // page's paper size and orientation.
            if (dataRoot.function.Equals("PB"))
            {
                var data1 = this.TemplateDataManager.Data;
                TemplateFileInfo.GetInstance().TemplateFile = new TemplateFile(null, data1.PaperSizeID, data1.orientation, null, null, null, true, false);
            }
        }
        /// <summary>
        /// 残りのページのサムネイルイメージを生成する
        /// </summary>
        public async Task CreateAllPageThumbnail()
        {
            // Runs only when the page list is available ("PB" category); otherwise it returns
            // without clearing AllPageThumbnailLoadFlag. Pages are processed one at a time in list
            // order.
            if (!this.CanUsePageList())
            {
                return;
            }
            foreach (ProjectData projectData in this)
            {
                await projectData.TemplateDataManager.CreateCurrentPageThumbnail();
            }
            this.AllPageThumbnailLoadFlag = false;
        }

        /// <summary>
        /// 読み込んだscnファイルのバージョン取得
        /// </summary>
        public static int GetTemplateVersion(string templateFilePath)
        {
            // Extracts the whole archive into TEMPLATES_SAVE_DIR_NAME under this CacheManager's
            // cache folder, reads INFO_JSON_FILENAME from the first subfolder and deletes the
            // cache folder on every exit path. Returns -1 when there is no subfolder, the file is
            // missing or unreadable, or extraction fails, and each failing catch also shows an
            // alert.
            var cacheManager = new CacheManager();
            string templateDataDirPath = cacheManager.CacheDirPath;
            templateDataDirPath = Path.Combine(templateDataDirPath, TemplateDataManager.TEMPLATES_SAVE_DIR_NAME);
            if (!Directory.Exists(templateDataDirPath))
            {
                Directory.CreateDirectory(templateDataDirPath);
            }
            try
            {
                using (var zip = ZipFile.Read(templateFilePath))
                {
                    // Overwriting keeps leftovers from an earlier extraction from making
                    // ExtractAll throw.
                    zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                    zip.ExtractAll(templateDataDirPath);
                }

                // Returns during the first iteration, so only the first subfolder the enumeration
                // yields is consulted; with no subfolder the loop ends and the method falls
                // through to -1.
                foreach (var directory in Directory.EnumerateDirectories(templateDataDirPath))
                {
                    var version = TemplateVersionCore(Path.Combine(directory, INFO_JSON_FILENAME));
                    cacheManager.DeleteCacheDir();
                    return version;
                }
            }
            catch (TemplateDataManager.UnknownJsonVersionException)
            {
                cacheManager.DeleteCacheDir();
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A01);
                return -1;
            }
            catch (UnauthorizedAccessException e)
            {
                cacheManager.DeleteCacheDir();
                MessageBoxUtil.ShowAlert(e.Message);
                return -1;
            }
            catch
            {
                cacheManager.DeleteCacheDir();
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A22);
                return -1;
            }
            cacheManager.DeleteCacheDir();
            return -1;

        }

        /// <summary>
        /// Any failure to read or parse the file, or to convert its version to int, gives -1
        /// instead of an exception.
        /// </summary>
        private static int TemplateVersionCore(string infoJsonPath)
        {
            if (!File.Exists(infoJsonPath))
            {
                return -1;
            }

            try
            {
                StreamReader sr = new System.IO.StreamReader(infoJsonPath, Encoding.UTF8);
                string jsonString = sr.ReadToEnd();
                sr.Close();
                dynamic jsonObj = JsonConvert.DeserializeObject(jsonString);
                return (int)jsonObj.version;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// 読み込んだscnファイルの用紙サイズがサポートされているか確認
        /// </summary>
        public static bool IsSupportedPaperSize(string templateFilePath)
        {
            // Uses the same temporary extraction as GetTemplateVersion, then requires every
            // subfolder's info file to report a supported paper size; a failing check throws a
            // plain Exception so the last catch shows the paper-size message. The cache folder is
            // deleted on every exit path.
            var cacheManager = new CacheManager();
            string templateDataDirPath = cacheManager.CacheDirPath;
            templateDataDirPath = Path.Combine(templateDataDirPath, TemplateDataManager.TEMPLATES_SAVE_DIR_NAME);
            if (!Directory.Exists(templateDataDirPath))
            {
                Directory.CreateDirectory(templateDataDirPath);
            }
            try
            {
                using (var zip = ZipFile.Read(templateFilePath))
                {
                    zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                    zip.ExtractAll(templateDataDirPath);
                }

                var directories = Directory.EnumerateDirectories(templateDataDirPath);
                foreach (var directory in directories)
                {
                    if (!IsSupportedPaperSizeCore(Path.Combine(directory, INFO_JSON_FILENAME)))
                    {
                        throw new Exception();
                    }
                }

                // An archive without subfolders is checked through an info file at the top of the
                // extraction folder instead.
                if (directories.Count() == 0)
                {
                    if (!IsSupportedPaperSizeCore(Path.Combine(templateDataDirPath, INFO_JSON_FILENAME)))
                    {
                        throw new Exception();
                    }
                }
            }
            catch (TemplateDataManager.UnknownJsonVersionException)
            {
                cacheManager.DeleteCacheDir();
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A01);
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                cacheManager.DeleteCacheDir();
                MessageBoxUtil.ShowAlert(e.Message);
                return false;
            }
            catch
            {
                cacheManager.DeleteCacheDir();
                MessageBoxUtil.ShowAlert(Properties.Resources.ERROR_MESSAGE_CANNOT_PAPERSIZE);
                return false;
            }
            cacheManager.DeleteCacheDir();
            return true; ;

        }

        /// <summary>
        /// When the file's version differs from TemplateCategoryRoot.CurrentVersion in either
        /// direction, only the version and the paper id from the "media" property are copied into a
        /// minimal root instead of deserializing the whole structure; a matching version is
        /// deserialized in full. A missing file or any read or parse error returns false.
        /// </summary>
        private static bool IsSupportedPaperSizeCore(string infoJsonPath)
        {
            TemplateDataRoot dataRoot;
            if (!File.Exists(infoJsonPath))
            {
                return false;
            }

            bool isSupported;
            try
            {
                StreamReader sr = new System.IO.StreamReader(infoJsonPath, Encoding.UTF8);
                string dataRootJsonString = sr.ReadToEnd();
                sr.Close();
                dynamic dataRootObj = JsonConvert.DeserializeObject(dataRootJsonString);
                int vasion = dataRootObj.version;
                if (vasion < TemplateCategoryRoot.CurrentVersion ||
                    TemplateCategoryRoot.CurrentVersion < vasion)
                {
                    // バージョンアップ情報を設定する
                    dataRoot = new TemplateDataRoot
                    {
                        version = dataRootObj.version,
                        editedPaperSize = new TemplateData
                        {
                            paperSizeId = dataRootObj?.media
                        }
                    };
                }
                else
                {
                    dataRoot = JsonConvert.DeserializeObject<TemplateDataRoot>(dataRootJsonString);
                }
            }
            catch
            {
                return false;
            }

            // A version newer than CurrentVersion throws UnknownJsonVersionException, which
            // IsSupportedPaperSize turns into the IDS_A01 alert instead of the paper-size message.
            if (TemplateCategoryRoot.CurrentVersion < dataRoot.version)
            {
                throw new TemplateDataManager.UnknownJsonVersionException();
            }
            isSupported = false;
            // With an edited paper size, an "IC" function is judged only by printer ID card
            // support and any other function by that one paper size and border type; without it, a
            // supported entry in paperSizeList decides.
            if (dataRoot.editedPaperSize != null)
            {
                if (dataRoot.function.Equals("IC")) // IDCARD
                {
                    isSupported = PrintManager.GetInstance().IsSupportedIdcard();
                }
                else if (PrintManager.GetInstance().IsSupportedPaperSize(dataRoot.editedPaperSize.paperSizeId, dataRoot.borderType))
                {
                    isSupported = true;
                }
            }
            else // レイアウト選択ページからの本データの場合、_info.jsonのoriginalで使用可能な用紙であるか調べる
            {
                if (dataRoot?.paperSizeList?.First(
                       o => PrintManager.GetInstance().IsSupportedPaperSize(o.paperSizeId, dataRoot.borderType)) != null)
                {
                    isSupported = true;
                }
            }
            if (isSupported == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 指定したテンプレート情報でテンプレートを読み込む。
        /// 引数が不正の場合や、読み込みに失敗した場合、エラーメッセージを出力する。
        /// レイアウト選択ページからの読み込みに成功した場合、作業フォルダを再作成する。
        /// </summary>
        /// <param name="templateFilePath">読み込むテンプレートファイルパス</param>
        /// <returns>成功、失敗</returns>
        public bool LoadSelectedTemplateData(string templateFilePath, string paperSizeID = "")
        {
            // Any exception from the load or snapshot returns false; this method shows no alert
            // itself, though methods it calls, such as GetTemplateVersion, show their own.
            _logUtil.I("S");

            try
            {
                this.LoadMivolixTemplate(templateFilePath, paperSizeID);
                this.SaveDataForUpdateCheck();
            }
            catch
            {
                return false;
            }

            _logUtil.I("E");

            return true;
        }

        /// <summary>
        /// テンプレートをロードする（保存せずにTemplateDataManagerだけ返す）
        /// </summary>
        /// <param name="templateFilePath">読み込むテンプレートファイルパス</param>
        /// <returns>成功、失敗</returns>
        public Tuple<bool, TemplateDataManager> LoadTemplateData(string templateFilePath, string paperSizeID = "")
        {
            // Loads into a separate TemplateDataManager that is not added to the page list and
            // does not touch the save path; the caller owns it. Returns (false, null) for an older
            // template version, a failed load or any exception.
            var result = new Tuple<bool, TemplateDataManager>(false, null);
            TemplateDataManager tempDataManager = null;

            _logUtil.I("S");

            try
            {
                var loadResult = this.LoadTemplateCore(templateFilePath, TemplateDataManager.MivolixTemplateEncoding, paperSizeID);
                if (!loadResult.Item1)
                {
                    return result;
                }
                else
                {
                    tempDataManager = loadResult.Item2;
                }

                tempDataManager.SaveDataForUpdateCheck();
            }
            catch
            {
                return result;
            }

            _logUtil.I("E");

            return new Tuple<bool, TemplateDataManager>(true, tempDataManager);
        }

        /// <summary>
        /// 指定した自動フォトレイアウト用テンプレートで自動フォトレイアウトを行う。
        /// </summary>
        /// <param name="templateFilePath">読み込むテンプレートファイルパス</param>
        /// <returns>成功、失敗</returns>
        public bool LoadSelectedTemplateForAutoPhotoLayout(string templateFilePath, string paperSizeID = "")
        {
            // LoadMode is switched to OnlyPhoto before loading and restored only on failure; after
            // success it stays OnlyPhoto, so later image placement sets the page orientation from
            // each image.
            _logUtil.I("S");

            var loadMode = LoadMode;
            this.LoadMode = LoadTemplateMode.OnlyPhoto;
            if (!this.LoadSelectedTemplateData(templateFilePath, paperSizeID))
            {
                LoadMode = loadMode;
                _logUtil.I("return");
                return false;
            }
            this.IsTemplateLoaded = true;

            _logUtil.I("E");

            return true;
        }

        /// <summary>
        /// 指定したユーザテンプレートファイルを読み込む。
        /// </summary>
        public bool LoadCustomTemplate(string templateFilePath, string paperSizeID = "")
        {
            // Uses the same loader as layout templates, but keeps _saveFilePath on the loaded
            // file, which SaveCustomTemplate in Edit mode uses to reuse the file name.
            _logUtil.I("S");

            try
            {
                this.LoadUserTemplate(templateFilePath, TemplateDataManager.MivolixTemplateEncoding, paperSizeID);
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());
                return false;
            }

            this._saveFilePath = templateFilePath;

            IsTemplateLoaded = true;

            _logUtil.I("E");

            return true;
        }

        /// <summary>
        /// カスタムテンプレートからサイズ変更したカスタムテンプレートを保存する。
        ///
        /// </summary>
        public string SaveCustomTemplate(System.Windows.Controls.Canvas canvas, PaperSizeData paperSizeData, CustomTemplateDialog.EditMode editMode)
        {
            // Steps: ensure the custom template cache folder, rewrite the current root so
            // paperSizeList holds only the edited paper and media is limited to "photo", write the
            // template, pick a file name, zip the working folder to a temp file, copy it to the
            // category folder, register it for Add, and write a thumbnail. Returns the file name
            // with extension, an empty string when a folder cannot be made or the category has no
            // folder, and throws SaveTemplateFileException if zipping or copying fails.
            _logUtil.I("S");

            string userTemplateDir = CacheManager.GetInstance().GetCustomTemplateCachePath();

            // テンプレートファイルにページサイズを書き足す。
            if (!Directory.Exists(userTemplateDir))
            {
                try
                {
                    Directory.CreateDirectory(userTemplateDir);
                }
                catch (Exception e)
                {
                    _logUtil.E(e.ToString());
                    return string.Empty;
                }
            }

            // テンプレートファイルをのPaperSizeListに編集カスタム用紙を設定する。
            // jsonテンプレートファイルを更新する。
            this.TemplateDataManager.DataRoot.paperSizeList.Clear();
            this.TemplateDataManager.DataRoot.paperSizeList.Add(this.TemplateDataManager.DataRoot.editedPaperSize);
            this.TemplateDataManager.DataRoot.editedPaperSize = null;
            this.TemplateDataManager.DataRoot.mediaTypeIdList = new string[] { "photo" }; // ユーザー写真_写真用紙限定用紙
            this.TemplateDataManager.UpdateUserTemplate(TemplateDataManager.MivolixTemplateEncoding, false);

            // 保存ファイル名取得。
            string savedFileName = null;
            // Edit reuses the loaded file's name so the copy below replaces it; Add generates a
            // new unique name.
            if (editMode.Equals(CustomTemplateDialog.EditMode.Edit))
            {
                savedFileName = Path.GetFileNameWithoutExtension(this.SaveFilePath);
            }
            else
            {
                savedFileName = PathUtil.GetUniqueString();
            }
            string userCustomFile = savedFileName + "." + AppConfig.TemplateFileNameExtension;

            // 保存ディレクトリ特定。
            string editTemplateSaveDir = null;
            // Only the "IP" category has a destination folder; every other category returns an
            // empty string.
            if (SelectedCategoryData.CategoryId.Equals("IP"))
            {
                editTemplateSaveDir = AppConfig.GetCustomTemplatesDirPath("IP_Custom");
            }
            if (editTemplateSaveDir == null)
            {
                return string.Empty;
            }
            if (!Directory.Exists(editTemplateSaveDir))
            {
                try
                {
                    Directory.CreateDirectory(editTemplateSaveDir);
                }
                catch (Exception e)
                {
                    _logUtil.E(e.ToString());
                    return string.Empty;
                }
            }
            // 保存ファイルパス特定。
            string savedCustomFilePath = Path.Combine(editTemplateSaveDir, userCustomFile);

            // ファイルを保存する。

            // テンプレート格納ディレクトリから削除ディレクトリ
            // cacheフォルダに削除ファイル、ディレクトリを除いたジップファイル（テンプレートファイル）を作成する。
            string zipFileFullPath = Path.Combine(userTemplateDir, TEMP_FILE_PREFIX + Guid.NewGuid().ToString() + TEMP_FILE_SUFFIX);
            try
            {
                // The temp name combines a prefix, a new GUID and a suffix, so separate saves
                // never share a temp file.
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddDirectory(this.TemplateDataManager.TemplateDataDirPath);
                    zip.Save(zipFileFullPath);
                }
            }
            catch (Exception ex1)
            {
                _logUtil.E("!圧縮除外ファイルリスト作成1");
                throw new SaveTemplateFileException("archive failed. " + ex1.Message);
            }

            // zipファイルを指定の場所ににコピーし、作業ファイルを削除する。
            try
            {
                // Overwrite is allowed, which is what lets Edit mode replace the existing template
                // file.
                File.Copy(zipFileFullPath, savedCustomFilePath, true);
            }
            catch (Exception ex)
            {
                _logUtil.E("!圧縮除外ファイルリスト作成2");
                throw new SaveTemplateFileException("copy file failed. " + ex.Message);
            }
            try
            {
                // A failed cleanup is only logged because the template has already been copied to
                // its destination.
                File.Delete(zipFileFullPath);
            }
            catch
            {
                _logUtil.E("!圧縮除外ファイルリスト作成3");
            }

            // CustomTemplatesInfo.jsonファイルにレコードを追加する。既に存在するときは、上書きする。
            if (editMode.Equals(CustomTemplateDialog.EditMode.Add))
            {
                // Only a new template gets a catalogue record; Edit keeps the existing record.
                TemplateCategoryManager.GetInstance().AddCustomTemplateCategoryRoot(this.SelectedCategoryData, paperSizeData, savedFileName);
            }

            // サムネイルを保存する
            string editTemplateThumbnailSaveDir = AppConfig.GetCustomIPTemplateThumbnailsDirPath();
            if (!Directory.Exists(editTemplateThumbnailSaveDir))
            {
                try
                {
                    Directory.CreateDirectory(editTemplateThumbnailSaveDir);
                }
                catch (Exception e)
                {
                    _logUtil.E(e.ToString());
                    return string.Empty;
                }
            }

            // The thumbnail is named after savedFileName so it pairs with the template file; the
            // 10 is passed through unchanged.
            CanvasExtensions.OutputCanvasPNGImage(canvas, 10, editTemplateThumbnailSaveDir, savedFileName);

            _logUtil.I("E");

            return userCustomFile;
        }

        /// <summary>
        /// カスタムテンプレートを削除する。
        /// </summary>
        public bool DeleteCustomTemplate(string categoryId, string deleteTemplateFileName, string deleteTemplateThumbnailPath)
        {
            // 書き足す前にひな形のみを取得する。
            CustomTemplateCategoryRoot customTemplatePages = TemplateCategoryManager.LoadCustomTemplateCategoryRoot();
            // Removes the catalogue entry for the file in the given category, drops the category
            // when it becomes empty, writes the catalogue, then deletes the template file and
            // thumbnail while ignoring delete errors. The return value reflects only the catalogue
            // write.
            if (customTemplatePages?.categories == null)
            {
                return false;
            }

            var page = customTemplatePages.categories.FirstOrDefault(c => c.id == categoryId);
            if (page?.objects == null)
            {
                return false;
            }
            var content = page.objects.FirstOrDefault(ci => ci.fileName == deleteTemplateFileName);
            // When no entry matches, content is null and List.Remove(null) just returns false, so
            // the catalogue is still rewritten unchanged.
            page.objects.Remove(content);

            // An emptied category is removed so the catalogue does not list a category with no
            // templates.
            if (page.objects.Count == 0)
            {
                customTemplatePages.categories.Remove(page);
            }
            string templateInfoFilePath = Path.Combine(AppConfig.GetCustomTemplatesDirPath(), "_info.json");
            bool isUpdate = JsonUtil.WriteData<CustomTemplateCategoryRoot>(customTemplatePages, templateInfoFilePath, Formatting.Indented);

            // ファイルを削除する。
            string fileFullPath = Path.Combine(AppConfig.GetCustomTemplatesDirPath(categoryId), deleteTemplateFileName);
            // Delete errors are swallowed; a file that is missing or locked is simply left behind.
            if (File.Exists(fileFullPath))
            {
                try
                {
                    File.Delete(fileFullPath);
                }
                catch
                {
                }
            }
            if (File.Exists(deleteTemplateThumbnailPath))
            {
                try
                {
                    File.Delete(deleteTemplateThumbnailPath);
                }
                catch
                {
                }
            }

            return isUpdate;
        }

        /// <summary>
        /// テンプレートを保存したファイルからテンプレートを読み込む。
        /// 引数が不正の場合や、読み込みに失敗した場合、エラーメッセージを出力する。
        /// </summary>
        /// <param name="savedFilePath">読み込む保存テンプレートファイルパス</param>
        /// <returns>成功、失敗</returns>
        public bool LoadSavedTemplateData(string savedFilePath)
        {
            // An empty path loads nothing, yet the method returns true with IsTemplateLoaded
            // false. A paper-size exception shows IDS_A22 and any other failure shows IDS_A01;
            // LoadMode becomes SavedTemplate only after a successful load.
            _logUtil.I("S");

            try
            {
                if (!string.IsNullOrEmpty(savedFilePath))
                {
                    LoadUserTemplate(savedFilePath);
                }

                if (!string.IsNullOrEmpty(savedFilePath))
                {
                    LoadMode = LoadTemplateMode.SavedTemplate;
                }
            }
            catch (TemplatePaparSizeException)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A22);
                _logUtil.W(Properties.Resources.IDS_A22);
                return false;
            }
            catch
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A01);
                _logUtil.W("Properties.Resources.IDS_A01");
                return false;
            }

            IsTemplateLoaded = !string.IsNullOrEmpty(savedFilePath);

            _logUtil.I("E");

            return true;
        }

        /// <summary>
        /// EPSON連携モードでのテンプレート検索から指定したのテンプレートを読み込む。
        /// </summary>
        /// <param name="templateFilePath">読み込むテンプレートファイルパス</param>
        private void LoadMivolixTemplate(string templateFilePath, string paperSizeID)
        {
            // Thin wrapper that runs the shared loader in non-thumbnail mode with the caller's
            // paper size.
            _logUtil.I("S");
            this.LoadMivolixTemplateCore(templateFilePath, false, paperSizeID);
            _logUtil.I("E");
        }

        /// <summary>
        /// サムネイル用読み込み
        /// 基本的にLoadMivolixTemplateと同じだが、サムネイル作成時にsaveFilePathがnullとならないための生成差分
        /// </summary>
        /// <param name="templateFilePath"></param>
        private void LoadMivolixTemplateForThumbnail(string templateFilePath)
        {
            // Differs from LoadMivolixTemplate only by passing the thumbnail flag and an empty
            // paper size.
            _logUtil.I("S");
            this.LoadMivolixTemplateCore(templateFilePath, true, "");
            _logUtil.I("E");
        }

        /// <summary>
        /// EPSON連携モードでのテンプレート検索から指定したのテンプレートを読み込む。
        /// </summary>
        /// <param name="templateFilePath">読み込むテンプレートファイルパス</param>
        private void LoadMivolixTemplateCore(string templateFilePath, bool isThumbnail, string paperSizeID)
        {
            // The file is loaded into pages first, which also records _saveFilePath; the path is
            // then cleared so a selected layout template can only be saved under a new name, and
            // finally the current page's manager runs its own layout-template step.
            _logUtil.I("S");

            if(isThumbnail)
            {
                this.LoadUserTemplateForThumbnail(templateFilePath, TemplateDataManager.MivolixTemplateEncoding);
            }
            else
            {
                this.LoadUserTemplate(templateFilePath, TemplateDataManager.MivolixTemplateEncoding, paperSizeID);
            }

            this._saveFilePath = null;
            TemplateDataManager.LoadMivolixTemplateCore(templateFilePath, isThumbnail);

            _logUtil.I("E");
        }

        /// <summary>
        /// Uses UserTemplateEncoding; the next overload takes the encoding from the caller. Both
        /// run the shared loader in non-thumbnail mode.
        /// </summary>
        private void LoadUserTemplate(string templateFilePath)
        {
            _logUtil.I("S");

            LoadUserTemplateCore(templateFilePath, TemplateDataManager.UserTemplateEncoding, false, "");

            _logUtil.I("E");
        }

        private void LoadUserTemplate(string templateFilePath, Encoding encoding, string paperSizeID)
        {
            _logUtil.I("S");

            LoadUserTemplateCore(templateFilePath, encoding, false, paperSizeID);

            _logUtil.I("E");
        }

        private void LoadUserTemplateForThumbnail(string templateFilePath, Encoding encoding)
        {
            _logUtil.I("S");

            LoadUserTemplateCore(templateFilePath, encoding, true, "");

            _logUtil.I("E");
        }

        /// <summary>
        /// ユーザ用のテンプレートファイルを読み込む。
        /// </summary>
        /// <param name="templateFilePath">テンプレートファイルパス</param>
        /// <param name="encoding">テンプレートファイルエンコーディング</param>
        private void LoadUserTemplateCore(string templateFilePath, Encoding encoding, bool isThumbnail, string paperSizeID = "")
        {
            // Extracts the archive into the master folder, copies it into the save folder, then
            // branches on page.json: without it the loose files become page 1, with it each listed
            // folder becomes a page in order. Errors are rethrown as the template exceptions
            // below, except paper-size errors, which keep their own type.
            _logUtil.I("S");

            // scnファイルのバージョンチェック
            var scnFileVersion = GetTemplateVersion(templateFilePath);
            // Only an older, positive version warns and loading continues; -1 from a failed check
            // and equal or newer versions pass silently. Example: version 0 or -1 gives no alert.
            if (0 < scnFileVersion && scnFileVersion < TemplateCategoryRoot.CurrentVersion)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A32);
            }

            // cacheからワーキングディレクトリを特定する。
            var cacheDir = CacheManager.GetInstance().CacheDirPath;
            if (cacheDir == null)
            {
                _logUtil.E(" 作業フォルダ異常1");
                throw new WorkingDirectoryException();
            }

            // masterディレクトリを作成する
            string masterTemplateDirPath = Path.Combine(cacheDir, MASTER_TEMPLATE_DIR_NAME);
            if (!Directory.Exists(masterTemplateDirPath))
            {
                Directory.CreateDirectory(masterTemplateDirPath);
            }
            try
            {
                // Any extraction failure becomes OpenTemplateFileException, whatever the
                // underlying cause.
                UnzipETDX(templateFilePath, masterTemplateDirPath);
            }
            catch (Exception)
            {
                throw new OpenTemplateFileException();
            }

            // マスタが展開できない場合ファイル読み込みエラー
            if (!Directory.Exists(masterTemplateDirPath))
            {
                _logUtil.E("!Directory.Exists(templdateDataDirPath)");
                throw new TemplateFileStructureException();
            }

            // _TemplateSAve-1
            string templateSaveDirPath = Path.Combine(cacheDir, TEMPLATES_SAVE_DIR_NAME);
            if (!Directory.Exists(templateSaveDirPath))
            {
                Directory.CreateDirectory(templateSaveDirPath);
            }
            try
            {
                // Pages edit this copy, so the extracted master stays as it came out of the
                // archive and can later be copied into the save.
                PathUtil.CopyDirectory(masterTemplateDirPath, templateSaveDirPath);
            }
            catch
            {
                _logUtil.E("作業ディレクトリにコピー失敗");
                throw new OpenTemplateFileException();
            }

            // page.json ファイルを見て、構成ファイルが足りないかチェックをする
            var pageJsonPath = Path.Combine(templateSaveDirPath, PAGE_JSON_FILENAME);
            if (!File.Exists(pageJsonPath))
            {
                // After Initialize the list is empty, so page 1 equals Count + 1 and the setter
                // appends the page whose manager receives the files below.
                SetCurrentPage(1);

                // Epsonから渡されたテンプレートがバージョン3に満たないか（ディレクトリがバージョン2のもの）

                TemplateDataManager templateDataManager = this.TemplateDataManager;

                // ディレクトリ内のファイルを_Template_DataのTemplateDataManagerが使用するディレクトリに移動させる
                try
                {
                    Directory.CreateDirectory(templateDataManager.WorkingBaseDirPath);
                    DirectoryInfo d = new DirectoryInfo(templateSaveDirPath);
                    // Only top-level files are moved into page 1's working folder; subfolders stay
                    // in the save folder.
                    foreach (FileInfo file in d.EnumerateFiles("*", SearchOption.TopDirectoryOnly))
                    {
                        string sourcePath = Path.Combine(templateSaveDirPath, file.Name);
                        string destPath = Path.Combine(templateDataManager.WorkingBaseDirPath, file.Name);
                        File.Move(sourcePath, destPath);
                    }
                }
                catch (Exception)
                {
                    _logUtil.E("作業フォルダ異常2");
                    throw new WorkingDirectoryException();
                }


                try
                {
                    var selectedPaperSizeID = paperSizeID;
                    templateDataManager.LoadUserTemplateCore(templateDataManager.WorkingBaseDirPath, TemplateDataManager.MivolixTemplateEncoding, isThumbnail, selectedPaperSizeID, "", true);
                    // The snapshot is taken right after the page loads, so a fresh single-page
                    // project does not count as changed.
                    LoadedPagesJsonForUpdateCheck = this.GetPagesJsonString();
                }
                catch (Exception)
                {
                    _logUtil.E(" jsonファイル読み込み例外1");
                    throw new ReadInfoJsonException();
                }

                BaseTemplateDirPath = masterTemplateDirPath;
            }
            else
            {
                try
                {
                    StreamReader sr = new System.IO.StreamReader(pageJsonPath, encoding);
                    string jsonString = sr.ReadToEnd();
                    sr.Close();
                    // page.json is a plain JSON string array of page folder names, one per page,
                    // in page order.
                    var pageArray = JsonConvert.DeserializeObject<string[]>(jsonString);

                    var projectInfo = JsonUtil.ParseJsonContents<ProjectInfo>(Path.Combine(templateSaveDirPath, PROJECTINFO_JSON_FILENAME));
                    // A missing or unreadable projectInfo.json leaves a fresh ProjectInfo, which
                    // later makes GetTemplateAppVersion treat the project as version 1.0.0.0.
                    this.ProjectInfo = projectInfo ?? new ProjectInfo();
                    for (int i = 0; i < pageArray.Length; i++)
                    {
                        var workingBaseDirPath = Path.Combine(templateSaveDirPath, pageArray.ElementAt(i));
                        // Entries that resolve outside the save folder, such as "..\x" or an
                        // absolute path, stop the load with TemplateFileStructureException.
                        if (!IsPathUnderDirectory(workingBaseDirPath, templateSaveDirPath))
                        {
                            _logUtil.E("page directory out of range");
                            throw new TemplateFileStructureException();
                        }

                        // AddPage makes the new page current, so the TemplateDataManager used on
                        // the next line is that page's manager.
                        AddPage(workingBaseDirPath);
                        TemplateDataManager.LoadUserTemplateCore(workingBaseDirPath, encoding, isThumbnail, null, templateFilePath, true);

                        // Only an empty appVersion string counts as corruption; a null appVersion
                        // does not.
                        if (IsAppVersionCorrupted())
                        {
                            this.TemplateCorruption = TemplateCorruptionType.EmptyVersion;
                        }

                        var appVersion = GetTemplateAppVersion();
                        var cpnvertVersion = new Version("3.7.1.0");
                        // テンプレートの切り抜きを検査して元に戻す
                        TemplateDataManager.RestorePhotoCrop();

                        // 3.7.1にはクリッパートに使われているファイルがワークディレクトリに残っているため修正を行う
                        if (appVersion.CompareTo(cpnvertVersion) < 0)
                        {
                            TemplateDataManager.ChangeAdditiomalPhoto();
                        }
                    }
                    LoadedPagesJsonForUpdateCheck = this.GetPagesJsonString();
                }
                catch (TemplatePaparSizeException)
                {
                    // ひな型読み込みでの読み込みチェック等で用紙サイズのエラーを受けた時、読み込みエラーへのジャンルに移行
                    throw new TemplatePaparSizeException();
                }
                catch (Exception)
                {
                    _logUtil.E(" jsonファイル読み込み例外2");
                    throw new ReadInfoJsonException();
                }

                // In page.json projects the reusable master template sits one folder deeper than
                // in the loose-file layout.
                BaseTemplateDirPath = Path.Combine(masterTemplateDirPath, TemplateDataManager.MASTER_TEMPLATE_DIR_NAME);
            }

            MasterTemplateDirPath = masterTemplateDirPath;

            _templateFilePath = templateFilePath;
            // Pointing the save path at the loaded file lets a plain save overwrite it;
            // LoadMivolixTemplateCore clears it afterwards for layout templates.
            _saveFilePath = templateFilePath;

            _logUtil.I("E");
        }

        /// <summary>
        /// Unlike LoadUserTemplateCore, an older template version stops the load with an alert and
        /// (false, null). The archive goes straight into a new manager's working folder, and any
        /// failure in that block, including extraction and structure errors, surfaces as
        /// WorkingDirectoryException.
        /// </summary>
        private Tuple<bool, TemplateDataManager> LoadTemplateCore(string templateFilePath, Encoding encoding, string paperSizeID = "")
        {
            _logUtil.I("S");

            var result = new Tuple<bool, TemplateDataManager>(false, null);

            // scnファイルのバージョンチェック
            var scnFileVersion = GetTemplateVersion(templateFilePath);
            if (0 < scnFileVersion && scnFileVersion < TemplateCategoryRoot.CurrentVersion)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A32);
                return result;
            }

            // cacheからワーキングディレクトリを特定する。
            this.createWorkDirectory();
            TemplateDataManager tempDataManager = new TemplateDataManager(null);
            try
            {
                Directory.CreateDirectory(tempDataManager.WorkingBaseDirPath);
                if (!this.UnzipETDX(templateFilePath, tempDataManager.WorkingBaseDirPath))
                {
                    return result;
                }

                // 作業ディレクトリが存在するか
                if (!Directory.Exists(tempDataManager.WorkingBaseDirPath))
                {
                    _logUtil.E("!Directory.Exists(templdateDataDirPath)");
                    throw new TemplateFileStructureException();
                }
            }
            catch (Exception)
            {
                _logUtil.E("作業フォルダ異常2");
                throw new WorkingDirectoryException();
            }

            try
            {
                tempDataManager.LoadUserTemplateCore(tempDataManager.WorkingBaseDirPath, TemplateDataManager.MivolixTemplateEncoding, false, paperSizeID, null, false);
            }
            catch (Exception)
            {
                _logUtil.E(" jsonファイル読み込み例外1");
                throw new ReadInfoJsonException();
            }
            _logUtil.I("E");
            return new Tuple<bool, TemplateDataManager>(true, tempDataManager);
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath and the base gets a trailing separator, so a
        /// sibling such as "C:\save2" is not taken as inside "C:\save". Example: base
        /// "C:\cache\save" and path "C:\cache\save\..\x" resolve to "C:\cache\x" and return false.
        /// The comparison ignores case.
        /// </summary>
        private static bool IsPathUnderDirectory(string path, string baseDir)
        {
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null appVersion is taken as an older project that never stored one; only an empty
        /// string is reported as corrupted.
        /// </summary>
        private bool IsAppVersionCorrupted()
        {
            string appVersion = ProjectInfo.appVersion;

            if (appVersion is null)
            {
                return false;
            }
            else if (appVersion.Equals(string.Empty))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the alert at most once per flagged load, because the flag is reset to None after
        /// any non-None value.
        /// </summary>
        public void ShowMessageTemplateCorrupted()
        {
            if (TemplateCorruption != TemplateCorruptionType.None)
            {
                if (TemplateCorruption == TemplateCorruptionType.EmptyVersion)
                {
                    MessageBoxUtil.ShowAlert(Resources.IDS_A43);
                }
                TemplateCorruption = TemplateCorruptionType.None;
            }
        }

        private Version GetTemplateAppVersion()
        {
            string appVersion = ProjectInfo.appVersion;

            if (appVersion is null)
            {
                //  3.7.!以前のプロジェクトにはgetEditAppVersionで分かる
                appVersion = "1.0.0.0";
            }
            else if (appVersion.Equals(string.Empty))
            {
                // appVersionが取り出せなかった（appVersionを... というタグが見つからなかった
                appVersion = AppRegistry.Default_AppVersion_ForProjectInfo;
            }
            Version v = null;
            try
            {
                v = new Version(appVersion);
            }
            catch
            {
                v = new Version(AppRegistry.Default_AppVersion_ForProjectInfo);
            }
            if (v is null)
            {
                v = new Version(AppRegistry.Default_AppVersion_ForProjectInfo);
            }
            return v;
        }

        /// <summary>
        /// 作業フォルダを準備
        /// 作業フォルダが取得できなければ、作業フォルダが作成できないとみなし、Exceptionをスロー
        /// </summary>
        private void createWorkDirectory()
        {
            // A null cache path means no working folder can exist, so WorkingDirectoryException is
            // thrown before anything is created.
            var cacheDir = CacheManager.GetInstance().CacheDirPath;
            if (cacheDir == null)
            {
                _logUtil.E(" 作業フォルダ異常1");
                throw new WorkingDirectoryException();
            }
            // cache+/_Template_Save-1
            cacheDir = Path.Combine(cacheDir, TemplateDataManager.TEMPLATES_SAVE_DIR_NAME);
            if (!Directory.Exists(cacheDir))
            {
                Directory.CreateDirectory(cacheDir);
            }
        }

        /// <summary>
        /// Extracts every entry into destPath and overwrites existing files; any failure becomes
        /// OpenTemplateFileException, so a normal return is always true.
        /// </summary>
        private bool UnzipETDX(string inputPath, string destPath)
        {
            try
            {
                // ZipFileを使用して解凍する。解凍先ファイルがすでに存在したとき、解凍先ファイルを上書きする。
                using (var zip = ZipFile.Read(inputPath))
                {
                    zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                    zip.ExtractAll(destPath);
                }
            }
            catch (Exception)
            {
                _logUtil.E("  etdxファイル展開(ZIP解凍)失敗");
                throw new Data.TemplateDataManager.OpenTemplateFileException();
            }
            return true;
        }

        /// <summary>
        /// 読み込んだデータを保存する。
        /// /// </summary>
        /// <param name="saveas">名前を付けて保存する場合、true</param>
        /// <returns>成功、失敗</returns>
        public bool SaveTemplateData(bool saveas)
        {
            // A save needs every page loaded; without a save path it is forced into save-as. The
            // dialog starts in the saved file's folder, or the default folder if that is gone, and
            // proposes the first free default name. After a successful write both the per-page
            // snapshots and the page-name snapshot are refreshed, so IsDataUpdated becomes false.
            _logUtil.I("S");

            if (!this.IsLoaded)
            {
                _logUtil.I("!this.IsLoaded return");
                return false;
            }

            if (!this.CanOverwriteSave)
            {
                _logUtil.I("!this.CanOverwriteSave return");
                saveas = true;
            }

            String savedFilePath;
            if (saveas)
            {
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = Properties.Resources.IDS_SAVEFILE_DLG_TITLE,
                    Filter = Resources.IDS_OPENFILE_DLG_FILTER +
                             "(*." + AppConfig.TemplateFileNameExtension + ")|*." + AppConfig.TemplateFileNameExtension,
                    OverwritePrompt = true,
                    CheckPathExists = true
                };

                if (this.CanOverwriteSave)
                {
                    dialog.FileName = Path.GetFileName(this.SaveFilePath);
                    string savePath = Path.GetDirectoryName(this.SaveFilePath);
                    if (!Directory.Exists(savePath))
                    {
                        savePath = AppConfig.GetDefaultSaveDir();
                    }
                    dialog.InitialDirectory = savePath;
                }
                else
                {
                    dialog.FileName = GetDefaultSaveFileName(AppConfig.GetDefaultSaveDir());
                    dialog.InitialDirectory = AppConfig.GetDefaultSaveDir();
                }

                // ファイル名を入力して、シリアライズ
                if (dialog.ShowDialog() != true)
                {
                    _logUtil.I("dialog.ShowDialog() != true return");
                    return false;
                }
                // Paths longer than MAX_PATH characters are refused with an alert. Example: a
                // 261-character path returns false, 260 is accepted.
                if (MAX_PATH < dialog.FileName.Length)
                {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A13);
                    return false;
                }
                // The folder is remembered only after the dialog was accepted and the length check
                // passed.
                AppConfig.SetDefaultSaveDir(Path.GetDirectoryName(dialog.FileName));
                savedFilePath = dialog.FileName;
            }
            else
            {
                savedFilePath = this.SaveFilePath;
            }

            try
            {
                SaveUserTemplate(savedFilePath);
            }
            catch
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A13);
                _logUtil.W(Properties.Resources.IDS_A13);
                return false;
            }

            this.SaveDataForUpdateCheck();
            this.LoadedPagesJsonForUpdateCheck = this.GetPagesJsonString();

            _logUtil.I("E");

            return true;
        }

        /// <summary>
        /// ユーザ用のテンプレートファイルに保存する。
        /// </summary>
        /// <param name="templateFilePath">テンプレートファイルパス</param>
        public void SaveUserTemplate(string templateFilePath)
        {
            // Public entry point that fixes the encoding to UserTemplateEncoding.
            _logUtil.I("S");
            this.SaveUserTemplate(templateFilePath, TemplateDataManager.UserTemplateEncoding);
            _logUtil.I("E");
        }

        /// <summary>
        /// ユーザ用のテンプレートファイルに保存する。
        /// </summary>
        /// <param name="templateFilePath">テンプレートファイルパス</param>
        /// <param name="encoding">テンプレートファイルエンコーディング</param>
        private void SaveUserTemplate(string templateFilePath, Encoding encoding)
        {
            // Throws TemplateNotLoadedException if any page is not loaded. Each page is
            // snapshotted into TempDataRoot and TempData, with editedPaperSize pointing at
            // TempData; page templates and page.json are rewritten; CreateSaveData builds the save
            // folder, which is zipped into the system temp folder and copied over the target. Zip
            // or copy failures throw SaveTemplateFileException, and _saveFilePath changes only on
            // success.
            _logUtil.I("S");

            if (!this.IsLoaded)
            {
                _logUtil.E("!IsLoaded");
                throw new TemplateNotLoadedException();
            }

            foreach (ProjectData pd in this)
            {
                TemplateDataManager templateDataManager = pd.TemplateDataManager;
                // The save works on TempDataRoot and TempData, which CreateSaveData and its
                // helpers read and adjust, rather than on DataRoot and Data.
                templateDataManager.TempDataRoot = new TemplateDataRoot();
                templateDataManager.DataRoot.CopyTo(templateDataManager.TempDataRoot);
                templateDataManager.TempData = new TemplateData();
                templateDataManager.Data.CopyTo(templateDataManager.TempData);
                templateDataManager.TempDataRoot.editedPaperSize = templateDataManager.TempData;
            }

            var pageArray = new string[Count];
            for (int i = 0; i < Count; i++)
            {
                TemplateDataManager templateDataManager = this.ElementAt(i).TemplateDataManager;
                // Each page template is rewritten before its folder name is recorded, and the
                // names keep page order for page.json.
                templateDataManager.UpdateUserTemplate(encoding, true);
                pageArray.SetValue(Path.GetFileName(templateDataManager.TemplateDataDirPath), i);
            }

            // PageJsonファイルの更新
            UpdateJsonFile(
                Path.Combine(
                    Path.Combine(CacheManager.GetInstance().CacheDirPath, TemplateDataManager.TEMPLATES_SAVE_DIR_NAME),
                    PAGE_JSON_FILENAME), encoding, pageArray);

            // 作業ディレクトリ->temp->save
            var tempSaveDir = Path.Combine(new string[] { CacheManager.GetInstance().GetSaveCachePath() });
            if (!CreateSaveData(tempSaveDir, encoding))
            {
                _logUtil.E("!CreateSaveData");
                throw new SaveTemplateFileException("create save data failed.");
            }

            // The archive is built in the system temp folder with a GUID name, then copied, so the
            // target is written in a single copy after the zip is complete.
            string tempZipPath = Path.Combine(Path.GetTempPath(), TemplateDataManager.TEMP_FILE_PREFIX + Guid.NewGuid().ToString() + TemplateDataManager.TEMP_FILE_SUFFIX);
            try
            {
                // UTF-8 is used for entry names so non-ASCII file and folder names survive in the
                // archive.
                using (ZipFile zip = new ZipFile(Encoding.UTF8))
                {
                    zip.AddDirectory(tempSaveDir);
                    zip.Save(tempZipPath);
                }
            }
            catch (Exception ex1)
            {
                _logUtil.E("!圧縮除外ファイルリスト作成1");
                throw new SaveTemplateFileException("archive failed. " + ex1.Message);
            }
            try
            {
                File.Copy(tempZipPath, templateFilePath, true);
            }
            catch (Exception ex)
            {
                _logUtil.E("!圧縮除外ファイルリスト作成2");
                throw new SaveTemplateFileException("copy file failed. " + ex.Message);
            }

            try
            {
                File.Delete(tempZipPath);
            }
            catch
            {
                _logUtil.E("!圧縮除外ファイルリスト作成3");
            }

            // The temporary save folder is deleted only after a successful copy; the exceptions
            // above leave it in place.
            PathUtil.DeleteDirectory(tempSaveDir);

            this._saveFilePath = templateFilePath;

            _logUtil.I("E");
        }
        /// <summary>
        /// 保存用ファイルを生成
        /// </summary>
        /// <param name="tempSaveDir">出力先</param>
        /// <param name="encoding">エンコード</param>
        /// <returns>成功、失敗</returns>
        private bool CreateSaveData(string tempSaveDir, Encoding encoding)
        {
            // Builds the save folder from scratch: page.json, projectInfo.json, a copy of the
            // master template and one folder per page. A folder that survives deletion, a failed
            // create or a failed page.json copy returns false.
            if (string.IsNullOrEmpty(tempSaveDir))
            {
                return false;
            }
            if (Directory.Exists(tempSaveDir))
            {
                PathUtil.DeleteDirectory(tempSaveDir);
                if (Directory.Exists(tempSaveDir))
                {
                    return false;
                }
            }
            try
            {
                Directory.CreateDirectory(tempSaveDir);
            }
            catch
            {
                return false;
            }
            // 5G_Template_Save/pageJson < - Template_save/pageJson(templateSaveDirパス)
            string templateSaveDirPageJsonFilePath = Path.Combine(Path.Combine(CacheManager.GetInstance().CacheDirPath, TemplateDataManager.TEMPLATES_SAVE_DIR_NAME), PAGE_JSON_FILENAME);
            string savePageJsonFilePath = Path.Combine(tempSaveDir, PAGE_JSON_FILENAME);
            if (string.IsNullOrEmpty(savePageJsonFilePath) && string.IsNullOrEmpty(templateSaveDirPageJsonFilePath))
            {
                return false;
            }
            try
            {
                // No overwrite is needed because the folder was just recreated empty.
                File.Copy(templateSaveDirPageJsonFilePath, savePageJsonFilePath);
            }
            catch
            {
                return false;
            }

            // projectInfo.json
            string savePprojectInfoFilePath = Path.Combine(tempSaveDir, PROJECTINFO_JSON_FILENAME);
            // projectInfo UpDate
            ProjectInfo.appVersion = GetProjectInfoAppVersion();
            PageEditInfo pageEditInfo = new PageEditInfo();
            ProjectInfo.editInfo.pageEditInfo = pageEditInfo;
            FormatInfo formatInfo = new FormatInfo();
            // The format records whether photo files are packed: (SaveFormat)0 when
            // IncludePhotoFiles is true, (SaveFormat)1 otherwise.
            formatInfo.saveFormat = (SaveFormat)(IncludePhotoFiles() ? 0 : 1);
            ProjectInfo.formatInfo = formatInfo;

            JsonUtil.WriteData(ProjectInfo, savePprojectInfoFilePath, Formatting.Indented);

            // masterデータをコピー

            string baseTempPath = null;
            // The master copy is skipped when no base template folder exists on disk.
            if (!string.IsNullOrEmpty(BaseTemplateDirPath) && Directory.Exists(BaseTemplateDirPath))
            {
                baseTempPath = Path.Combine(tempSaveDir, MASTER_TEMPLATE_DIR_NAME);
                Directory.CreateDirectory(baseTempPath);
                PathUtil.CopyDirectory(BaseTemplateDirPath, baseTempPath);
            }

            // 5G_Template_Save/1 <-Template_save/1(作業ファイル)
            for (int i = 0; i < Count; i++)
            {
                TemplateDataManager templateDataManager = this.ElementAt(i).TemplateDataManager;
                // Pages without TempData are skipped; when called from SaveUserTemplate every page
                // has just been given one.
                if (templateDataManager.TempData != null)
                {
                    string templateSaveDirName = Path.GetFileName(templateDataManager.TemplateDataDirPath);
                    string thisWorkingBaseDirPath = Path.Combine(tempSaveDir, templateSaveDirName);
                    if (string.IsNullOrEmpty(thisWorkingBaseDirPath))
                    {
                        return false;
                    }
                    Directory.CreateDirectory(thisWorkingBaseDirPath);

                    // Photo files are copied only in photo-include mode; otherwise photo paths
                    // stay as they are in the page data.
                    if (IncludePhotoFiles())
                    {
                        CopySavePhotoFiles(templateDataManager, thisWorkingBaseDirPath);
                    }
                    // ClipartのWorkingBaseDirPathから移すが、WorkingBaseDirPathが初期からないのと、Tempから移動させるので、保存前と保存後のCliapartのPATHが違う
                    CopyStump(templateDataManager, thisWorkingBaseDirPath);
                    CopyBackground(templateDataManager, thisWorkingBaseDirPath);

                    // scnInfoの保存
                    TemplateDataRoot saveRoot = templateDataManager.TempDataRoot;
                    // The root is adjusted just before writing, and the info file is written
                    // without indentation.
                    saveRoot.AdjustSaveData();
                    string infoJsonFilePath = Path.Combine(thisWorkingBaseDirPath, INFO_JSON_FILENAME);
                    JsonUtil.WriteData(saveRoot, infoJsonFilePath, encoding, Formatting.None);
                }
            }

            return true;
        }

        /// <summary>
        /// クリップアートのファイルを保存先へコピーする
        /// </summary>
        /// <param name="tdm">コピー元ページ</param>
        /// <param name="savePath">保存先</param>
        /// <returns>成功、失敗</returns>
        private bool CopyStump(TemplateDataManager tdm, string savePath)
        {
            // Copies each distinct clipart file name once from the page's working folder; missing
            // source files are skipped, and copies lose the ReadOnly attribute. Example: cliparts
            // "a/star.png" and "b/star.png" share "star.png" and produce one copy.
            if (tdm.TempData.cliparts == null || tdm.TempData.cliparts.Count == 0)
            {
                return true;
            }
            List<string> copiedFileNames = new List<string>();
            foreach (TemplateClipart clipart in tdm.TempData.cliparts)
            {
                string fileName = Path.GetFileName(clipart.clipartName);
                if (copiedFileNames.Contains(fileName))
                {
                    continue;
                }
                string sourcePath = Path.Combine(tdm.WorkingBaseDirPath, fileName);
                string destPath = Path.Combine(savePath, fileName);
                if (File.Exists(sourcePath))
                {
                    File.Copy(sourcePath, destPath);
                    File.SetAttributes(destPath, File.GetAttributes(destPath) & ~FileAttributes.ReadOnly);
                    copiedFileNames.Add(fileName);
                }
            }
            return true;
        }

        /// <summary>
        /// 写真ファイルを保存先へコピーし、写真のパスを保存先からの相対パスにする
        /// </summary>
        /// <param name="tdm">コピー元ページ</param>
        /// <param name="savePath">保存先</param>
        /// <returns>成功、失敗</returns>
        private bool CopySavePhotoFiles(TemplateDataManager tdm, string savePath)
        {
            // Each distinct source photo goes into its own randomly named subfolder, unique within
            // the page, so equal file names from different folders never collide, and every
            // photo's path becomes the relative "folder\file". A repeated source path reuses the
            // first copy; a missing source leaves an empty folder and the photo's path unchanged.
            if (tdm.TempData.photos == null || tdm.TempData.photos.Count == 0)
            {
                return true;
            }
            Dictionary<string, string> copiedPaths = new Dictionary<string, string>();
            List<string> usedDirNames = new List<string>();
            foreach (TemplatePhoto photo in tdm.TempData.photos)
            {
                string savedPath = null;
                // A photo is new when its path is null or has not been copied yet; a known path
                // reuses savedPath from the dictionary.
                bool isNewPhoto = !(photo.imagepath != null && copiedPaths.TryGetValue(photo.imagepath, out savedPath));
                if (isNewPhoto)
                {
                    string fileName = Path.GetFileName(photo.imagepath);
                    string dirName = RandomUtil.GenerateRandomString(RandomUtil.DefaultRandomStringLength, usedDirNames);
                    usedDirNames.Add(dirName);
                    string dirPath = Path.Combine(savePath, dirName);
                    Directory.CreateDirectory(dirPath);
                    string destPath = Path.Combine(dirPath, fileName);
                    if (!File.Exists(photo.imagepath))
                    {
                        continue;
                    }
                    File.Copy(photo.imagepath, destPath);
                    File.SetAttributes(destPath, File.GetAttributes(destPath) & ~FileAttributes.ReadOnly);
                    savedPath = Path.Combine(dirName, fileName);
                    copiedPaths.Add(photo.imagepath, savedPath);
                }
                photo.imagepath = savedPath;
            }
            return true;
        }

        /// <summary>
        /// 背景画像を保存先へコピーする
        /// </summary>
        /// <param name="tdm">コピー元ページ</param>
        /// <param name="savePath">保存先</param>
        /// <returns>成功、失敗</returns>
        private bool CopyBackground(TemplateDataManager tdm, string savePath)
        {
            // The background image is copied by file name from the page's working folder; a
            // pattern image is copied from its own full path for type "D", and for type "O" only
            // when a custom image exists. Other pattern types copy nothing.
            var backgroundData = tdm.TempData.backgroundData;
            if (backgroundData == null)
            {
                return true;
            }
            string imageFileName = Path.GetFileName(backgroundData.backgroundImage);
            if (!string.IsNullOrEmpty(imageFileName))
            {
                string sourcePath = Path.Combine(tdm.WorkingBaseDirPath, imageFileName);
                string destPath = Path.Combine(savePath, imageFileName);
                if (File.Exists(sourcePath))
                {
                    File.Copy(sourcePath, destPath);
                }
            }
            var pattern = backgroundData.backgroundPattern;
            if (pattern != null)
            {
                string patternImagePath = null;
                if (pattern.type == "D")
                {
                    patternImagePath = pattern.originalImagePath;
                }
                else if (pattern.type == "O")
                {
                    if (pattern.customImage == null)
                    {
                        return true;
                    }
                    patternImagePath = pattern.originalImagePath;
                }
                if (!string.IsNullOrEmpty(patternImagePath))
                {
                    string destPath = Path.Combine(savePath, Path.GetFileName(patternImagePath));
                    if (File.Exists(patternImagePath))
                    {
                        File.Copy(patternImagePath, destPath);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Photos are packed when the app setting asks for it or when the project was last saved in
        /// photo-include format, so such a project stays photo-including.
        /// </summary>
        private bool IncludePhotoFiles()
        {
            if (AppConfig.GetInstance().SavePhotoFormat == SaveFormat.PhotoInclude)
            {
                return true;
            }
            else
            {
                return isIncludePhotoProject();
            }
        }

        /// <summary>
        /// 写真フォルダ格納フラグ
        /// </summary>
        /// <returns></returns>
        public bool isIncludePhotoProject()
        {
            // Any missing link in the chain counts as not including photos.
            if (ProjectInfo != null && ProjectInfo.formatInfo != null && ProjectInfo.formatInfo.saveFormat == SaveFormat.PhotoInclude)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// Falls back to the registry default when the installed version cannot be read, so
        /// projectInfo.json always gets a non-empty appVersion.
        /// </summary>
        private string GetProjectInfoAppVersion()
        {
            string appVersion = AppRegistry.GetAppVersion();
            if (string.IsNullOrEmpty(appVersion))
            {
                appVersion = AppRegistry.Default_AppVersion_ForProjectInfo ;
            }
            return appVersion;
        }

        /// <summary>
        /// ページ毎情報を取得する。
        /// </summary>
        /// <returns>保存するページ毎情報（ページ毎のフォルダ名称を配列に格納。）</returns>
        private string GetPagesJsonString()
        {
            // Serializes the page folder names in page order. Example: pages in folders "p1" and
            // "p2" give ["p1","p2"], and swapping the pages gives a different string, which
            // IsDataUpdated reports as a change.
            _logUtil.I("S");

            var pageArray = new string[Count];
            for (int i = 0; i < Count; i++)
            {
                TemplateDataManager templateDataManager = this.ElementAt(i).TemplateDataManager;
                pageArray.SetValue(Path.GetFileName(templateDataManager.TemplateDataDirPath), i);
            }
            var result = JsonConvert.SerializeObject(pageArray);

            _logUtil.I("E");

            return result;
        }

        /// <summary>
        /// Returns 0 when there is no current page, no data, no paper size id or no frame list.
        /// </summary>
        public int GetFrameCount()
        {
            if (this.TemplateDataManager?.Data?.paperSizeId == null || this.TemplateDataManager?.Data?.imageFrames == null)
            {
                return 0;
            }
            return this.TemplateDataManager.Data.imageFrames.Count;
        }

        /// <summary>
        /// True when the current page has at least one image frame.
        /// </summary>
        public bool HasFrame()
        {
            return this.GetFrameCount() > 0;
        }

        /// <summary>
        /// 自動フォトレイアウトを行う。
        /// </summary>
        /// <param name="outputCanvasSize">アウトプットツールキャンバスサイズ</param>
        /// <param name="isMultiPage">複数ページフォトレイアウト</param>
        public void DoAutoPhotoLayout(Size outputCanvasSize, SelectedImageItems imageItems, bool isMultiPage, bool updatesCheck)
        {
            // Works from page 1: framed photos' cached files are removed on every page, then
            // images fill frames page by page, extra pages are added up to MaxPage, trailing
            // unused pages are removed, and undo and redo are reset. An empty selection instead
            // clears page 1's photos, keeping additional photos.
            _logUtil.I("S");

            List<ErrorUtil.ErrorTag> errorList = new List<ErrorUtil.ErrorTag>();

            var templateDataManager = this.TemplateDataManager;

            if (imageItems == null || imageItems.Count == 0)
            {
                // 自動フォト配置の取り消し
                this.CurrentPage = 1;
                ClearTemplatePhotoFrame();
            }

            if (this.TemplateDataManager.Data == null
            || this.TemplateDataManager.Data.imageFrames == null)
            {
                _logUtil.I("this.TemplateDataManager.Data == null || " +
                            "this.TemplateDataManager.Data.imageFrames == null return");
                return;
            }

            // ページのresouceファイルを事前に削除
            foreach (ProjectData pd in this)
            {
                if (pd.TemplateDataManager.Data.FramePhotos != null)
                {
                    foreach (var fp in pd.TemplateDataManager.Data.FramePhotos)
                    {
                        pd.TemplateDataManager.RemoveResouceFile(fp.CachePath);
                    }
                }
            }

            // The starting page is remembered so it can be shown again after the layout if it
            // still exists.
            var currentPage = CurrentPage;
            CurrentPage = 1;
            int frameCount = this.GetFrameCount();
            // Multi-page layout uses every image; single-page layout is capped at page 1's frame
            // count. Example: 5 images and 3 frames give 5 or 3.
            int imageItemsCount = imageItems == null ? 0 : isMultiPage ? imageItems.Count :
                         imageItems.Count <= frameCount ? imageItems.Count : frameCount;

            if (frameCount > 0 && imageItemsCount > 0)
            {
                int imageItemIndex = 0;
                var thumbnailPathList = new List<string>();
                foreach (var item in imageItems)
                {
                    thumbnailPathList.Add(item.ThumbnailPath);
                }

                // Two-sided ID cards spread images across both existing pages instead of adding
                // pages.
                if (this.IsIdCardTwoSideMode())
                {   // 二つの画像選択の場合、1,2ページを一致させる
                    AddImageToCardTwoSizePage(imageItemsCount, frameCount, thumbnailPathList, errorList);
                    templateDataManager.SaveDataForUpdateCheck();
                    // まだ保存していない初回レイアウト時のみ保存前の状態をResetDataWhenInitialLayoutで取得するためのフラグ
                    templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = true;
                }
                else
                {
                    // AddImageToCurrentTemplateData returns the next unused image index, so each
                    // pass continues where the previous page stopped. Example: 5 images and 3
                    // frames per page fill indexes 0-2 on page 1 and 3-4 on page 2.
                    while (imageItemIndex < imageItemsCount)
                    {
                        imageItemIndex = AddImageToCurrentTemplateData(imageItemsCount, frameCount, thumbnailPathList, errorList, imageItemIndex);
                        templateDataManager.SaveDataForUpdateCheck();
                        // まだ保存していない初回レイアウト時のみ保存前の状態をResetDataWhenInitialLayoutで取得するためのフラグ
                        templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = true;
                        if (imageItemIndex < imageItemsCount)
                        {
                            // Reaching MaxPage stops the loop and leaves the remaining images
                            // unplaced.
                            if (CurrentPage >= this.MaxPage)
                            {
                                break;
                            }
                            else if (this.PageCount > this.CurrentPage)
                            {
                                this.CurrentPage++;
                            }
                            else
                            {
                                // The added page becomes current, so the next pass fills it.
                                this.AddPage();
                            }
                        }
                    }
                }
            }

            if (!IsIdCardTwoSideMode() && CurrentPage < PageCount)
            {   // 自動フォトの多ページレイアウト中にフリーページへ移動した場合は対象以外のページを残さない
                // Working folders are deleted from the last page back to the one after the current
                // page, then those pages are removed. Example: 4 pages with layout ending on page
                // 2 deletes pages 4 and 3 and calls RemoveRange(2, 2).
                for (int i = this.PageCount - 1; i > this.CurrentPage - 1; i--)
                {
                    this[i].TemplateDataManager.DeleteWorkingBaseDir();
                }
                this.RemoveRange(this.CurrentPage, this.PageCount - this.CurrentPage);
            }

            // Only a remembered page strictly below the new page count is restored; otherwise the
            // layout's final page stays current.
            if (currentPage < this.PageCount)
            {
                CurrentPage = currentPage;
            }

            if (updatesCheck)
            {
                LoadedPagesJsonForUpdateCheck = GetPagesJsonString();
            }

            InitUndoRedoManager();

            DoPhotoLayoutErrorMessage(errorList);

            _logUtil.I("E");
        }

        /// <summary>
        /// Fills only the current page, taking at most as many files as it has frames, and never
        /// adds pages; the page-name snapshot is refreshed on every call. An empty or null array
        /// clears the page's framed photos.
        /// </summary>
        public void DoAutoPhotoLayoutToCurrentPage(String[] fileNames)
        {
            _logUtil.I("S");

            List<ErrorUtil.ErrorTag> errorList = new List<ErrorUtil.ErrorTag>();

            TemplateDataManager templateDataManager = this.TemplateDataManager;

            var addtionalPhotos = templateDataManager.Data.AdditionalPhotos;

            if (fileNames == null || fileNames.Count() == 0)
            {
                // 自動フォト配置の取り消し
                templateDataManager.Data.photos = new List<TemplatePhoto>();
                ClearTemplatePhotoFrame();
            }

            if (this.TemplateDataManager.Data == null
            || this.TemplateDataManager.Data.imageFrames == null)
            {
                _logUtil.I("this.TemplateDataManager.Data == null || " +
                            "this.TemplateDataManager.Data.imageFrames == null return");
                return;
            }

            int frameCount = this.GetFrameCount();
            int imageItemsCount = fileNames == null ? 0 : fileNames.Count();
            if (imageItemsCount > frameCount)
            {
                imageItemsCount = frameCount;
            }

            if (frameCount > 0 && imageItemsCount > 0)
            {
                // Files beyond the frame count are ignored. Example: 5 files and 3 frames place
                // the first 3.
                AddImageToCurrentTemplateData(imageItemsCount, frameCount, fileNames.ToList(), errorList, 0);

                templateDataManager.SaveDataForUpdateCheck();
                // まだ保存していない初回レイアウト時のみ保存前の状態をResetDataWhenInitialLayoutで取得するためのフラグ
                templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = true;
            }

            LoadedPagesJsonForUpdateCheck = GetPagesJsonString();

            InitUndoRedoManager();

            DoPhotoLayoutErrorMessage(errorList);

            _logUtil.I("E");
        }

        /// <summary>
        /// Places the one file into every frame of the current page; a null or empty name clears
        /// the page's framed photos instead.
        /// </summary>
        public void DoAutoPhotoLayoutToCurrentPage(String fileName)
        {
            _logUtil.I("S");

            List<ErrorUtil.ErrorTag> errorList = new List<ErrorUtil.ErrorTag>();

            TemplateDataManager templateDataManager = this.TemplateDataManager;

            var addtionalPhotos = templateDataManager.Data.AdditionalPhotos;

            if (fileName == null || fileName.Count() == 0)
            {
                // 自動フォト配置の取り消し
                templateDataManager.Data.photos = new List<TemplatePhoto>();
                ClearTemplatePhotoFrame();
            }

            if (this.TemplateDataManager.Data == null
            || this.TemplateDataManager.Data.imageFrames == null)
            {
                _logUtil.I("this.TemplateDataManager.Data == null || " +
                            "this.TemplateDataManager.Data.imageFrames == null return");
                return;
            }
            AddImageToCurrentAllTemplateData(fileName, errorList);

            templateDataManager.SaveDataForUpdateCheck();
            // まだ保存していない初回レイアウト時のみ保存前の状態をResetDataWhenInitialLayoutで取得するためのフラグ
            templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = true;

            LoadedPagesJsonForUpdateCheck = GetPagesJsonString();

            InitUndoRedoManager();

            DoPhotoLayoutErrorMessage(errorList);

            _logUtil.I("E");
        }

        /// <summary>
        /// Copies the APF and effect settings, the scale relative to each view's default scale and
        /// the photo's offset from the source frame onto the target. Frame width is taken along the
        /// image's own orientation: width at 0 or 180 degrees, height otherwise. Example: target
        /// 200 and source 100 give ratio 2; source scale 1.5 over default 0.5 is 3, so a target
        /// default of 0.4 becomes 1.2.
        /// </summary>
        public void ApplyOtherFrame(ImageEditView targetEditView, ImageEditView sourceEditView)
        {
            targetEditView.SetApf(sourceEditView.TemplatePhoto.apfInfo);
            targetEditView.SetEffect(sourceEditView.TemplatePhoto.effectInfo);
            var targetImageSize = targetEditView.TemplateImage.angle % 180 == 0 ? targetEditView.TemplateImage.Width : targetEditView.TemplateImage.Height;
            var sourceImageSize = sourceEditView.TemplateImage.angle % 180 == 0 ? sourceEditView.TemplateImage.Width : sourceEditView.TemplateImage.Height;

            double ratio = (double)targetImageSize / (double)sourceImageSize;
            double sourceEffectiveScale = sourceEditView.TemplatePhoto.scale / sourceEditView.ItemDefaultScale;
            double defaultScale = targetEditView.ItemDefaultScale * sourceEffectiveScale;
            targetEditView.SetScaleEditViewItem((float)defaultScale);

            ApplyFramePosition(targetEditView, sourceEditView, ratio);
        }

        /// <summary>
        /// Measures the source photo centre relative to the source frame centre, rotates that
        /// offset back to an unrotated frame, and passes it to GetApplyPosition to scale and rotate
        /// it into the target frame.
        /// </summary>
        private void ApplyFramePosition(ImageEditView targetEditView, ImageEditView sourceEditView, double ratio)
        {

            // Turns an unrotated offset into the target view's top-left corner: the offset is
            // scaled by frameRatio, rotated to frameAngle, added to the frame centre, and half the
            // view size is subtracted. Angles other than 0, 90, 180 and 270 are treated as 0.
            Point GetApplyPosition(Rect frameRect, Point sourcePhotoPos, Size imageViewSize, double frameRatio,float frameAngle)
            {
                Point answer;
                Point frameCenter = new Point(frameRect.X + frameRect.Width / 2, frameRect.Y + frameRect.Height / 2);
                double x = sourcePhotoPos.X * frameRatio;
                double y = sourcePhotoPos.Y * frameRatio;
                var mode = frameAngle;
                if (mode.Equals(0f))
                {
                    // Example: frame (0,0,100,100), offset (10,0), ratio 2 and a 50x50 view give
                    // centre (50,50), x 20, and answer (45,25); at 90 degrees the same input gives
                    // (25,45).
                    answer = new Point(frameCenter.X + x - imageViewSize.Width / 2, frameCenter.Y + y - imageViewSize.Height / 2);
                }
                else if (mode.Equals(90f))
                {
                    answer = new Point(frameCenter.X - y - imageViewSize.Width / 2, frameCenter.Y + x - imageViewSize.Height / 2);
                }
                else if (mode.Equals(180f))
                {
                    answer = new Point(frameCenter.X - x - imageViewSize.Width / 2, frameCenter.Y - y - imageViewSize.Height / 2);
                }
                else if (mode.Equals(270f))
                {
                    answer = new Point(frameCenter.X + y - imageViewSize.Width / 2, frameCenter.Y - x - imageViewSize.Height / 2);
                }
                else
                {
                    answer = new Point(frameCenter.X + x - imageViewSize.Width / 2, frameCenter.Y + y - imageViewSize.Height / 2);
                }
                return answer;
            }

            // 基準位置(左上)を求め、srcViewの左上を基準とした距離を求める
            var baseFramePos = new Point(
                                    (double)sourceEditView.TemplateImage.Left + sourceEditView.TemplateImage.Width / 2,
                                   (double)sourceEditView.TemplateImage.Top + sourceEditView.TemplateImage.Height / 2
                                   );
            // Offset of the source photo's centre from the source frame's centre, in view
            // coordinates.
            var relativeSrcPhotoPos = new Point(
                                    sourceEditView.GetCenterPoint().X - baseFramePos.X,
                                    sourceEditView.GetCenterPoint().Y - baseFramePos.Y
                                    );
            Point relativeSrcPhotoPosAdjusted;

            // Undoes the source rotation: at 90 degrees (x,y) becomes (y,-x), so an offset of
            // (0,10) becomes (10,0), which GetApplyPosition at 90 degrees maps back to (0,10).
            var sourceMode = sourceEditView.TemplateImage.angle;
            if (sourceMode.Equals(0f))
            {
                relativeSrcPhotoPosAdjusted = new Point(relativeSrcPhotoPos.X, relativeSrcPhotoPos.Y);
            }
            else if (sourceMode.Equals(90f))
            {
                relativeSrcPhotoPosAdjusted = new Point(relativeSrcPhotoPos.Y, -relativeSrcPhotoPos.X);
            }
            else if (sourceMode.Equals(180f))
            {
                relativeSrcPhotoPosAdjusted = new Point(-relativeSrcPhotoPos.X, -relativeSrcPhotoPos.Y);
            }
            else if (sourceMode.Equals(270f))
            {
                relativeSrcPhotoPosAdjusted = new Point(-relativeSrcPhotoPos.Y, relativeSrcPhotoPos.X);
            }
            else
            {
                relativeSrcPhotoPosAdjusted = new Point(relativeSrcPhotoPos.X, relativeSrcPhotoPos.Y);
            }


            var photoPos = GetApplyPosition(new Rect(new Point(targetEditView.TemplateImage.Left, targetEditView.TemplateImage.Top),
                                                         new Size(targetEditView.TemplateImage.Width, targetEditView.TemplateImage.Height)),
                                           relativeSrcPhotoPosAdjusted, new Size(targetEditView.Width, targetEditView.Height), ratio, targetEditView.TemplateImage.angle);

            targetEditView.UpdateLayout();
            targetEditView.SetPosition(photoPos.X, photoPos.Y, false, false);
        }

        /// <summary>
        /// 自動フォトレイアウト実行の準備で、写真配置情報を取り除く
        /// </summary>
        private void ClearTemplatePhotoFrame()
        {
            // Additional photos are collected before photos is replaced and added back to the new
            // list, so only frame-placed photos are cleared.
            var templateDataManager = this.TemplateDataManager;
            var addtionalPhotos = templateDataManager.Data.AdditionalPhotos;
            templateDataManager.Data.photos = new List<TemplatePhoto>();

            SetAddtionalPhotos(addtionalPhotos);
        }

        /// <summary>
        /// A null list adds nothing, leaving photos empty.
        /// </summary>
        private void SetAddtionalPhotos(List<TemplatePhoto> additionalPhotos)
        {
            var templateDataManager = this.TemplateDataManager;
            if (additionalPhotos != null)
            {
                foreach (TemplatePhoto addtionalPhoto in additionalPhotos)
                {
                    templateDataManager.Data.photos.Add(addtionalPhoto);
                }
            }

        }

        /// <summary>
        /// imageItemsCount、flameCountから必要な数画像を現在提示を現在のページに読み込む
        /// </summary>
        /// <param name="imageItemsCount"></param>
        /// <param name="flameCount"></param>
        /// <param name="thumbnailPathList"></param>
        /// <param name="errorList"></param>
        /// <param name="imageItemIndex"></param>
        /// <returns></returns>
        private int AddImageToCurrentTemplateData(int imageItemsCount, int flameCount, List<String> thumbnailPathList, List<ErrorUtil.ErrorTag> errorList, int imageItemIndex = 0)
        {
            // Clears the current page, then walks its frames in ascending index order, giving each
            // the image at imageItemIndex. An image that fails still uses up its index and records
            // an error. Returns the next unused index. Example: 5 images, 3 frames, starting at 3,
            // fills two frames and returns 5.
            var templateDataManager = TemplateDataManager;

            this.ClearTemplatePhotoFrame();

            foreach (var data in templateDataManager.Data.imageFrames.OrderBy(data => data.index))
            {
                if (imageItemIndex >= imageItemsCount)
                {
                    break;
                }
                var thumbnailPath = thumbnailPathList[imageItemIndex];
                // In OnlyPhoto mode the orientation follows each image's size, so the last image
                // placed on the page decides it.
                if (this.LoadMode == LoadTemplateMode.OnlyPhoto)
                {
                    var size = ImageUtil.GetImageOrgSize(thumbnailPath);
                    templateDataManager.IsVertical = (size.Height >= size.Width);
                }
                var templatePhoto = this.CreateTemplatePhoto(thumbnailPath, data, errorList);
                if (templatePhoto == null)
                {
                    imageItemIndex++;
                    continue;
                }
                templateDataManager.Data.photos.Add(templatePhoto);
                imageItemIndex++;
            }
            return imageItemIndex;
        }

        /// <summary>
        /// Visits every page, making each one current, and picks an image by page and frame index
        /// so front and back line up. Example: 2 frames on 2 pages map page 1 frames to images 0
        /// and 2 and page 2 frames to images 1 and 3. Missing indexes are skipped, and the last
        /// page is left current.
        /// </summary>
        private void AddImageToCardTwoSizePage(int imageItemsCount, int frameCount, List<string> thumbnailPathList, List<ErrorUtil.ErrorTag> errorList)
        {
            for (int currentPage = 1; currentPage <= this.Count(); currentPage++)
            {
                this.CurrentPage = currentPage;
                TemplateDataManager templateDataManager = this.TemplateDataManager;
                this.ClearTemplatePhotoFrame();

                foreach (var data in templateDataManager.Data.imageFrames.OrderBy(data => data.index))
                {
                    var index = currentPage - 1 + (data.index - 1) * frameCount;
                    if (index >= thumbnailPathList.Count())
                    {
                        continue;
                    }
                    var thumbnailPath = thumbnailPathList[index];
                    var templatePhoto = this.CreateTemplatePhoto(thumbnailPath, data, errorList);
                    if (templatePhoto != null)
                    {
                        templateDataManager.Data.photos.Add(templatePhoto);
                    }
                }
            }
        }

        /// <summary>
        /// Places the same file in every frame in list order; frames whose photo cannot be created
        /// are skipped.
        /// </summary>
        private void AddImageToCurrentAllTemplateData(string fileName, List<ErrorUtil.ErrorTag> errorList)
        {
            var templateDataManager = TemplateDataManager;

            this.ClearTemplatePhotoFrame();

            foreach (var data in templateDataManager.Data.imageFrames)
            {
                if (this.LoadMode == LoadTemplateMode.OnlyPhoto)
                {
                    var size = ImageUtil.GetImageOrgSize(fileName);
                    templateDataManager.IsVertical = (size.Height >= size.Width);
                }
                var templatePhoto = this.CreateTemplatePhoto(fileName, data, errorList);
                if (templatePhoto == null)
                {
                    continue;
                }
                templateDataManager.Data.photos.Add(templatePhoto);
            }

        }


        /// <summary>
        /// Builds a photo for the frame and copies the file into the page's working folder. Returns
        /// null and records ErrorFileNotExit when the file is missing, or ErrorFileIO when the copy
        /// or frame fitting fails. CachePath holds only the copy's file name, which
        /// CheckAndRemoveTemplatePhoto resolves against the working folder.
        /// </summary>
        private TemplatePhoto CreateTemplatePhoto(string thumbnailPath, TemplateImageFrame templateImage, List<ErrorUtil.ErrorTag> errorList)
        {
            // Lets callers pass a null list when they do not collect errors.
            void AddErrorList(ErrorUtil.ErrorTag errorTag)
            {
                if (errorList != null)
                {
                    errorList.Add(errorTag);
                }
            }

            var templateDataManager = TemplateDataManager;
            TemplatePhoto templatePhoto = TemplateDataManager.CreateFramePhoto(templateImage.index);
            templatePhoto.imagepath = Util.StringUtil.ConvertSlashPathString(thumbnailPath);
            _logUtil.I("templatePhoto.imagepath = " + thumbnailPath);
            templatePhoto.frameIndex = templateImage.index;

            if (!File.Exists(thumbnailPath))
            {
                AddErrorList(ErrorUtil.ErrorTag.ErrorFileNotExit);
                _logUtil.I("!File.Exists(imageItems[imageItemIndex].ThumbnailPath) = " + thumbnailPath);
                return null;
            }

            var workFile = templateDataManager.FileCopyToLocal(thumbnailPath, true);
            if (string.IsNullOrWhiteSpace(workFile))
            {
                AddErrorList(ErrorUtil.ErrorTag.ErrorFileIO);
                _logUtil.I("(string.IsNullOrWhiteSpace(workFile) = " + thumbnailPath);
                return null;
            }
            templatePhoto.CachePath = Path.GetFileName(workFile);

            if (!templateDataManager.InitializePhotoToFitImageFrame(templatePhoto, templateImage))
            {
                AddErrorList(ErrorUtil.ErrorTag.ErrorFileIO);
                _logUtil.I("!ImageUtil.GetImageSize(" + thumbnailPath + ")");
                return null;
            }

            if (templatePhoto.crop == null)
            {
                templatePhoto.crop = new TemplatePhotoCrop();
            }
            if (templatePhoto.apfInfo == null)
            {
                templatePhoto.apfInfo = new TemplateApfInfo();
            }

            // Invariant culture keeps decimal separators in the log the same on every locale.
            _logUtil.I(string.Format(CultureInfo.InvariantCulture, "templatePhoto.CenterX ={0},templatePhoto.CenterY = {1}, templatePhoto.scale = {2},templatePhoto.OriginalWidth = {3}, templatePhoto.OriginalHeight = {4}",
                                                                    templatePhoto.CenterX,
                                                                      templatePhoto.CenterY,
                                                                       templatePhoto.scale,
                                                                     templatePhoto.OriginalWidth,
                                                       templatePhoto.OriginalHeight));
            return templatePhoto;
        }

        /// <summary>
        /// Shows at most two alerts, one for missing files and one for read errors, the latter only
        /// while a WPF Application exists. Any non-empty list returns true, and an exception while
        /// showing an alert returns early.
        /// </summary>
        private bool DoPhotoLayoutErrorMessage(List<ErrorUtil.ErrorTag> errorList)
        {
            bool ret = false;
            if (0 < errorList.Count)
            {
                try
                {
                    if (errorList.Contains(ErrorUtil.ErrorTag.ErrorFileNotExit))
                    {
                        MessageBoxUtil.ShowAlert(Resources.IDS_A16);
                    }
                    ret = true;
                }
                catch
                {
                    _logUtil.E("画像ファイルが見つからないエラー");
                    return true;
                }

                try
                {
                    if (errorList.Contains(ErrorUtil.ErrorTag.ErrorFileIO) && Application.Current is not null)
                    {
                        MessageBoxUtil.ShowAlert(Resources.IDS_A14);
                    }
                    ret = true;
                }
                catch
                {
                    _logUtil.E("画像読み込みエラー");
                    return true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Assigns one address per page starting at the current page, adding a page after every
        /// address but the last; at the page limit it stops and the rest of the addresses are not
        /// laid out. Each added page is built from the current page and becomes current.
        /// </summary>
        public void DoSendeeLayout(IEnumerable<DatabaseAddress3> addresses)
        {
            foreach (DatabaseAddress3 address in addresses)
            {
                var templateDataManager = this.TemplateDataManager;
                templateDataManager.Data.address.SetDatabaseAddress(address);
                templateDataManager.SaveDataForUpdateCheck();

                // まだ保存していない初回レイアウト時のみ保存前の状態をResetDataWhenInitialLayoutで取得するためのフラグ
                templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = true;

                if (address != addresses.Last())
                {
                    if (Count >= _maxPage)
                    {
                        _logUtil.W("max page reached");
                        break;
                    }
                    AddPage();
                }
            }
            LoadedPagesJsonForUpdateCheck = this.GetPagesJsonString();
        }

        /// <summary>
        /// Orientation is set on every page, but the first-layout flag only on the current page.
        /// </summary>
        public void DoSetDefaultOrientation(bool isVertical)
        {
            foreach (ProjectData project in this)
            {
                project.TemplateDataManager.IsVertical = isVertical;
            }

            // まだ保存していない初回レイアウト時のみ保存前の状態をResetDataWhenInitialLayoutで取得するためのフラグ
            this.TemplateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = true;

            LoadedPagesJsonForUpdateCheck = this.GetPagesJsonString();
        }

        /// <summary>
        /// Pages are matched to addresses by addressId; pages with no matching address are left
        /// unchanged.
        /// </summary>
        public void UpdateSendeeLayout(IEnumerable<DatabaseAddress3> addresses)
        {
            foreach (ProjectData project in this)
            {
                var templateDataManager = project.TemplateDataManager;
                var address = addresses.FirstOrDefault(address => address.DatabaseAddress3Id == templateDataManager.Data.address.addressId);
                if (address != null)
                {
                    templateDataManager.Data.address.SetDatabaseAddress(address);
                }
            }
        }

        /// <summary>
        /// The two getters read the current page's address font.
        /// </summary>
        public string GetSendeeFontName()
        {
            return this.TemplateDataManager.Data.address.GetNameSetFontName();
        }
        public System.Windows.Media.Color GetSendeeFontColor()
        {
            return this.TemplateDataManager.Data.address.GetNameSetFontColor();
        }
        /// <summary>
        /// The query is deferred, so ids are read from the pages when the result is enumerated, one
        /// per page in order.
        /// </summary>
        public IEnumerable<int> GetSelectedAddressIds()
        {
            return this.Select(page => page.TemplateDataManager.Data.address.addressId);
        }

        /// <summary>
        /// Applies the font to every page, not only the current one.
        /// </summary>
        public void SetSendeeFontInfo(string fontName, System.Windows.Media.Color fontColor)
        {
            foreach (var page in this)
            {
                page.TemplateDataManager.Data.address.SetFontInfo(fontName, fontColor);
            }
        }


        /// <summary>
        /// IDカードフロントモードペーの場合、バックページを追加する
        /// </summary>
        public void DoIDCardLayout()
        {
            // Adds the back page only for templates not loaded from a saved file, in two-sided ID
            // card mode; the new page becomes current.
            if ((LoadMode != LoadTemplateMode.SavedTemplate) && this.IsIdCardTwoSideMode())
            {
                AddPage(); // バックモードにページ増やす
                // まだ保存していない初回レイアウト時のみ保存前の状態をResetDataWhenInitialLayoutで取得するためのフラグ
                this.TemplateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = true;
                LoadedPagesJsonForUpdateCheck = this.GetPagesJsonString();
            }
        }

        /// <summary>
        /// プリンタ設定ダイアログで選択された用紙を編集テンプレートへ反映する
        /// </summary>
        /// <param name="paperSizeID"></param>
        public void UpdateTemplatePaperSizeID(string paperSizeID)
        {
            // Each page stores the new paper id and rewrites its template with
            // UserTemplateEncoding; pages with no manager are skipped.
            _logUtil.I("S");
            foreach (ProjectData project in this)
            {
                var templateDataManager = project.TemplateDataManager;
                if (templateDataManager != null)
                {
                    templateDataManager.CurrentPaperSizeID = paperSizeID;
                    templateDataManager.UpdateUserTemplate(TemplateDataManager.UserTemplateEncoding, false);
                }
            }
            _logUtil.I("E");
        }

        public void UpdateTemplateSenderData(TemplateSender templateSender)
        {
            // Copies the sender to every page other than the current one, skipping pages without a
            // sender. A page with no senderInfo takes the whole sender; otherwise senderInfo and
            // show are copied and the edit list is replaced by new copies, unless the source list
            // is null.
            _logUtil.I("S");
            foreach (ProjectData dm in this)
            {
                TemplateDataManager selectedDM = dm.TemplateDataManager;
                if (!selectedDM.Equals(this.TemplateDataManager) && selectedDM.Data.sender != null)
                {
                    if (selectedDM.Data.sender.senderInfo == null)
                    {
                        templateSender.CopyTo(selectedDM.Data.sender);
                    }
                    else
                    {
                        templateSender.senderInfo.CopyTo(selectedDM.Data.sender.senderInfo);
                        selectedDM.Data.sender.show = templateSender.show;

                        if (templateSender.senderEditInfoList != null)
                        {
                            selectedDM.Data.sender.senderEditInfoList = new List<TemplateSenderEditInfo>();
                            foreach (var senderEditInfo in templateSender.senderEditInfoList)
                            {
                                selectedDM.Data.sender.senderEditInfoList.Add(new TemplateSenderEditInfo(senderEditInfo));
                            }

                        }
                    }
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Two-sided only when the current page has the ID card function and
        /// ProjectInfo.editInfo.cardEditInfo.editMode is TwoSide; any missing piece means
        /// one-sided.
        /// </summary>
        public bool IsIdCardTwoSideMode()
        {
            if (TemplateDataManager == null)
            {
                return false;
            }

            if (TemplateDataManager.IsIDCardFunction() == true)
            {
                // ProjectInfoが存在しない場合、カードモードで判別できないため、片面モードとして判断する。
                if (ProjectInfo.editInfo == null)
                {
                    return false;
                }
                else if (ProjectInfo.editInfo.cardEditInfo == null)
                {
                    return false;
                }
                else if (ProjectInfo.editInfo.cardEditInfo.editMode == CardEditInfo.CardSide.TwoSide)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Print numbering is unavailable in two-sided ID card mode.
        /// </summary>
        public bool IsPrintNumberSupport()
        {
            if (IsIdCardTwoSideMode())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True only when the selected category's function is "PB".
        /// </summary>
        public bool IsFunctionSelectPhotoByFileDialog()
        {
            if (IsSelectedCategoryOfFunctionID("PB"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 写真差し込み可能かどうかを判断する
        /// 写真差し込み用FrameがなければFalse
        /// </summary>
        public bool IsSelectPhotoSupported()
        {
            // Requires a frame on the current page, a category other than "PB" and Normal edit
            // mode.
            if (!this.HasFrame())
            {
                return false;
            }

            if (IsFunctionSelectPhotoByFileDialog())
            {
                return false;
            }

            if (this.ProjectEditMode == EditMode.Tool)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Judged from the selected category ("IC"), unlike IsIdCardTwoSideMode, which asks the
        /// current page's manager.
        /// </summary>
        public bool isIDCardFunction()
        {
            // カテゴリーＩＤがＩＤカードの場合コンタクトシート機能を使わない。
            if (IsSelectedCategoryOfFunctionID("IC"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 固定コンテンツカテゴリ選択時への特殊処理
        /// </summary>
        /// <returns></returns>
        public bool IsSelectedFixedContentsCategory()
        {
            // Asks the category manager about the selected category's Function.
            return TemplateCategoryManager.GetInstance().IsFixedContentsCategory(this.SelectedCategoryData.Function);
        }
        /// <summary>
        /// 現在のページが名刺のアリオモテページかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsIdCardFrontEdit()
        {
            // The front is page 1 of a two-sided ID card project.
            if (this.IsIdCardTwoSideMode() && this.CurrentPage == 1)
            {
                return true;
            }
            return false;
        }
        public bool CheckUnsavedData()
        {
            // Returns true when the caller may go on, false when it must stop. Address layouts are
            // written first in every case. Unchanged data, or data that cannot be archived,
            // returns true without asking; Yes saves (save-as when there is no path) and returns
            // false if that fails or is cancelled; No returns true; any other answer returns
            // false.
            _logUtil.I("S");
            SaveSendeeLayout();
            if (IsDataUpdated)
            {
                if (!CanArchiveFile)
                {
                    return true;
                }
                var ret = MessageBoxUtil.ShowConfirmation(Resources.IDS_C01,
                                                          Resources.IDS_TOOLBAR_SAVE_MENU,
                                                          Resources.IDS_MSGBOX_BUTTON_NOT_SAVE,
                                                          Resources.IDS_CANCEL);
                if (ret == MessageBoxResult.Yes)
                {
                    if (!SaveTemplateData(false))
                    {
                        _logUtil.I("!SaveTemplateData(false) return");
                        return false;
                    }
                }
                else if (ret != MessageBoxResult.No)
                {
                    _logUtil.I("else return");
                    return false;
                }
            }
            _logUtil.I("E");
            return true;
        }

        public void SaveSendeeLayout()
        {
            // Runs only when the current page has the PA function. For each page with an address,
            // current messages are compared pairwise with the auto-layout reference when both
            // lists have the same count; pairs of sendee messages with equal layout and scale are
            // recorded with flags saying which properties still match. The address row stores
            // these messages only when something differs, and is cleared otherwise.
            _logUtil.I("S");
            if (TemplateDataManager is not null && TemplateDataManager.IsPAFunction())
            {
                using (AddressContext3 addressContext = AddressContext3.Create())
                {
                    List<DatabaseAddress3> addresses = addressContext.GetAddresses();
                    List<DatabaseAddress3> editedAddresses = new();
                    for (int i = 0; i < PageCount; i++)
                    {
                        TemplateDataManager tdm = GetTemplateDataManager(i);
                        if (tdm.Data is not null && tdm.Data.address is not null)
                        {
                            bool layoutEquality = true;
                            List<TemplateMessage> messages = new();
                            if (tdm.Data.messages is not null && tdm.Data.sendeeAutoLayoutMessages is not null && tdm.Data.messages.Count == tdm.Data.sendeeAutoLayoutMessages.Count)
                            {
                                foreach (var zippedMessage in tdm.Data.messages.Zip(tdm.Data.sendeeAutoLayoutMessages, (currentMessage, referenceMessage) => new { currentMessage, referenceMessage }))
                                {
                                    TemplateMessage currentMessage = new(zippedMessage.currentMessage);
                                    // 現在の住所のlayoutと初期化時の住所のlayoutが一致しない場合はDatabaseへ保存を行わず次へ
                                    if (zippedMessage.currentMessage.type == TemplateMessage.Type.sendee
                                        && zippedMessage.referenceMessage.type == TemplateMessage.Type.sendee
                                        && zippedMessage.currentMessage.layout == zippedMessage.referenceMessage.layout
                                        && zippedMessage.currentMessage.scale == zippedMessage.referenceMessage.scale)
                                    {
                                        // 現在の住所のcontentと初期化時の住所のcontentが一致しない場合はDatabaseへ保存を行わず次へ
                                        if (zippedMessage.currentMessage.content != zippedMessage.referenceMessage.content)
                                        {
                                            if (zippedMessage.currentMessage.layout != TemplateMessage.Layout.vertical)
                                            {
                                                continue;
                                            }
                                            // 横縦のフォント差異を吸収するため、「-」→「・」、「－」→「―」の置換
                                            string vconvertContent = zippedMessage.referenceMessage.content;
                                            // Vertical text is compared after mapping the
                                            // reference's hyphens, so "1-2" in the reference
                                            // matches "1・2" in the current message.
                                            vconvertContent = vconvertContent.Replace("-", "・");
                                            vconvertContent = vconvertContent.Replace("－", "―");
                                            if (zippedMessage.currentMessage.content != vconvertContent)
                                            {
                                                continue;
                                            }
                                        }
                                        // The reference size is raised to ItemMinSize in place
                                        // before comparison, so a size the editor clamped to the
                                        // minimum still compares equal.
                                        if (zippedMessage.referenceMessage.size[0] < TextEditView.ItemMinSize)
                                        {
                                            zippedMessage.referenceMessage.size[0] = TextEditView.ItemMinSize;
                                        }
                                        if (zippedMessage.referenceMessage.size[1] < TextEditView.ItemMinSize)
                                        {
                                            zippedMessage.referenceMessage.size[1] = TextEditView.ItemMinSize;
                                        }

                                        currentMessage.sizeIsDefault = zippedMessage.currentMessage.size.SequenceEqual(zippedMessage.referenceMessage.size);
                                        currentMessage.centerIsDefault = zippedMessage.currentMessage.center.SequenceEqual(zippedMessage.referenceMessage.center);
                                        if (currentMessage.fontInfo is not null && zippedMessage.referenceMessage.fontInfo is not null)
                                        {
                                            currentMessage.fontSizeIsDefault = zippedMessage.currentMessage.fontInfo.size == zippedMessage.referenceMessage.fontInfo.size;
                                            currentMessage.fontNameIsDefault = zippedMessage.currentMessage.fontInfo.fontName == zippedMessage.referenceMessage.fontInfo.fontName;
                                            currentMessage.fontColorIsDefault = zippedMessage.currentMessage.fontInfo.color.SequenceEqual(zippedMessage.referenceMessage.fontInfo.color);
                                        }
                                        else
                                        {
                                            currentMessage.fontSizeIsDefault = true;
                                            currentMessage.fontNameIsDefault = true;
                                            currentMessage.fontColorIsDefault = true;
                                        }

                                        messages.Add(new TemplateMessage(currentMessage));

                                        // Once any flag is false layoutEquality stays false, so
                                        // one changed property is enough to store the page's
                                        // messages.
                                        if (layoutEquality && !currentMessage.sizeIsDefault)
                                        {
                                            layoutEquality = false;
                                        }
                                        if (layoutEquality && !currentMessage.centerIsDefault)
                                        {
                                            layoutEquality = false;
                                        }
                                        if (layoutEquality && !currentMessage.fontSizeIsDefault)
                                        {
                                            layoutEquality = false;
                                        }
                                        if (layoutEquality && !currentMessage.fontNameIsDefault)
                                        {
                                            layoutEquality = false;
                                        }
                                        if (layoutEquality && !currentMessage.fontColorIsDefault)
                                        {
                                            layoutEquality = false;
                                        }
                                    }
                                }
                            }
                            DatabaseAddress3 address = addresses.Where(address => address.DatabaseAddress3Id == tdm.Data.address.addressId).FirstOrDefault();
                            if (address is not null)
                            {
                                // The name set's layout decides which column is written; any value
                                // other than "vertical" goes to the horizontal column.
                                if (tdm.Data.address.addressGroup.nameSet.layout == "vertical")
                                {
                                    if (!layoutEquality && messages.Count() > 0)
                                    {
                                        address.SavedVerticalTemplateMessagesJson = JsonConvert.SerializeObject(messages);
                                    }
                                    else
                                    {
                                        address.SavedVerticalTemplateMessagesJson = null;
                                    }
                                }
                                else
                                {
                                    if (!layoutEquality && messages.Count() > 0)
                                    {
                                        address.SavedHorizontalTemplateMessagesJson = JsonConvert.SerializeObject(messages);
                                    }
                                    else
                                    {
                                        address.SavedHorizontalTemplateMessagesJson = null;
                                    }
                                }
                                editedAddresses.Add(address);
                            }
                        }
                    }
                    // Every matched address is updated, including cleared ones, and all are
                    // written in one SaveChanges.
                    addressContext.UpdateAddresses(editedAddresses);
                    addressContext.SaveChanges();
                }
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// An empty project has nothing to check and counts as loaded.
        /// </summary>
        private bool IsLoaded
        {
            get
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (!this.ElementAt(i).TemplateDataManager.IsLoaded)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// テンプレートファイルの監視用データを保持する。
        /// </summary>
        public void SaveDataForUpdateCheck()
        {
            // Snapshots every page; the overload below takes a 1-based page number, and ElementAt
            // throws ArgumentOutOfRangeException outside 1..Count.
            _logUtil.I("S");
            for (int i = 0; i < this.Count; i++)
            {
                this.ElementAt(i).TemplateDataManager.SaveDataForUpdateCheck();
            }
            _logUtil.I("E");
        }
        public void SaveDataForUpdateCheck(int pageNum)
        {
            _logUtil.I("S");
            this.ElementAt(pageNum - 1).TemplateDataManager.SaveDataForUpdateCheck();
            _logUtil.I("E");
        }

        /// <summary>
        /// テンプレートファイルが更新されているかチェックする
        /// </summary>
        private bool IsDataUpdated
        {
            // Empty projects are never changed. Otherwise a page list differing from the snapshot
            // counts as a change before any page's own data is checked.
            get
            {
                // ページのないプロジェクト（トップ画面、ツールの文書印刷）には保存するものがない
                if (this.Count == 0)
                {
                    return false;
                }

                string dataJsonString = GetPagesJsonString();

                if (LoadedPagesJsonForUpdateCheck != dataJsonString)
                {
                    return true;
                }

                for (int i = 0; i < this.Count; i++)
                {
                    if (this.ElementAt(i).TemplateDataManager.IsDataUpdated)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Picks the lowest number from 1 whose file name is not yet in the folder. Example: with
        /// names 1 and 2 present it returns name 3. A null or empty folder gives number 1.
        /// </summary>
        private string GetDefaultSaveFileName(string savePath)
        {
            int tempNumber = 1;

            string fileNameFormat = Properties.Resources.IDS_DEFAULT_SAVE_FILE_NAME + "{0}." + AppConfig.TemplateFileNameExtension;

            if (string.IsNullOrEmpty(savePath))
            {
                return string.Format(fileNameFormat, tempNumber);
            }

            List<String> fileNameList = PathUtil.GetFileNames(savePath);

            for (int index = 1; index < Int32.MaxValue; index++)
            {
                string fileName = string.Format(fileNameFormat, index);

                if (!fileNameList.Contains(fileName))
                {
                    tempNumber = index;
                    break;
                };
            }

            return string.Format(fileNameFormat, tempNumber);
        }

        /// <summary>
        /// 写真の着彩などで、写真のレイアウトがおかしくならないように、
        /// テンプレートに絡む写真はフォトフレームにキャストする
        /// 写真レイアウトでページ移動し、一旦使わなかった等の状況は、このCheckAndRemoveTemplatePhotoで除去すると予期できる
        /// </summary>
        /// <returns>写真除去の必要性があるかどうか</returns>
        internal bool CheckAndRemoveTemplatePhoto()
        {
            // Removes photos whose CachePath is null or whose cached file is missing from the
            // page's working folder, on every page. Returns false if anything was removed.
            _logUtil.I("S");
            bool isCorrect = true;
            foreach(ProjectData pd in this)
            {
                TemplateDataManager templateDataManager = pd.TemplateDataManager;
                var workingBaseDirPath = templateDataManager.WorkingBaseDirPath;
                if (templateDataManager != null && templateDataManager.Data != null && templateDataManager.Data.photos != null)
                {
                    // 消すと添え字がおかしくなるため、後で消す
                    List<TemplatePhoto> removes = new List<TemplatePhoto>();
                    // Removing from a List while enumerating it with foreach throws
                    // InvalidOperationException, which is why matches are gathered first.
                    foreach (var photo in templateDataManager.Data.photos)
                    {
                        if (photo.CachePath is null || !File.Exists(Path.Combine(workingBaseDirPath, photo.CachePath)))
                        {
                            removes.Add(photo);
                        }
                    }

                    if(0 < removes.Count)
                    {
                        foreach (var photo in removes)
                        {
                            // foto photoでない写真情報だった場合は消しておく
                            templateDataManager.Data.photos.Remove(photo);
                        }
                        isCorrect = false;
                    }

                }
            }
            _logUtil.I("E");
            return isCorrect;
        }

        /// <summary>
        /// レイアウト選択からスキップ可能な機能かどうか
        /// トレーディングカード機能であればスキップ可能
        /// </summary>
        /// <returns></returns>
        public bool IsSelectedLayoutSelectSkipFunction()
        {
            // Same "PB" check as CanUsePageList and IsFunctionSelectPhotoByFileDialog.
            if (IsSelectedCategoryOfFunctionID("PB"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// レイアウト内でページをAddしたときにテンプレートを選ぶかどうか
        /// トレーディングカード機能であれば選ばないようにする
        /// </summary>
        /// <returns></returns>
        public bool IsAddPageChooseDesign()
        {
            // Also the "PB" check.
            if (IsSelectedCategoryOfFunctionID("PB"))
            {
                return true;
            }

            return false;
        }

        public string[] availablePaperSizeIds()
        {

            // Intersects the paper size ids of all pages, keeping the first page's order. Example:
            // page 1 [A, B, C] and page 2 [C, A] give [A, C].
            List<string> result = new List<string>();

            for (int i = 0; i < this.Count; i++)
            {
                var dm = this.ElementAt(i).TemplateDataManager;
                var list = new List<string>(dm.DataRoot.paperSizeList.Select(o => o.PaperSizeID).ToArray());

                if (result.Count == 0)
                {
                    result = list;
                }
                else
                {
                    result = result.FindAll(list.Contains);
                }
            }
            return result.ToArray();
        }

        public int ProjectBorderType()
        {
            // Border type 1 on any page wins at once; otherwise 2 if any page has it, else 0.
            // Example: pages with 0, 2, 0 give 2; 2, 1 give 1.
            int borderType = 0;
            for (int i = 0; i < this.Count; i++)
            {
                var dm = this.ElementAt(i).TemplateDataManager;

                if (dm.DataRoot.borderType == 1)
                {
                    return 1;
                }
                else if (dm.DataRoot.borderType == 2)
                {
                    borderType = 2;
                }
            }
            return borderType;
        }


        /// <summary>
        /// The page list is used only by the "PB" category.
        /// </summary>
        public bool CanUsePageList()
        {
            if (IsSelectedCategoryOfFunctionID("PB"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file; Encoding.GetBytes writes no byte order mark,
        /// so the file holds only the encoded JSON.
        /// </summary>
        public static void UpdateJsonFile<T>(string jsonFileName, Encoding encoding, T data)
        {
            string jsonString = JsonConvert.SerializeObject(data);
            FileStream fsWrite = new FileStream(jsonFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            Byte[] info = encoding.GetBytes(jsonString);
            fsWrite.Write(info, 0, info.Length);
            fsWrite.Close();
        }

        /// <summary>
        /// The converted paths are a deferred query, re-run for each Contains check; photos whose
        /// stored path matches are removed from every page.
        /// </summary>
        public void DeletePhotos(IEnumerable<string> photoPaths)
        {
            var convertedPhotoPaths = photoPaths.Select(path => StringUtil.ConvertSlashPathString(path));

            foreach (var pd in this)
            {
                pd.TemplateDataManager.Data.photos.RemoveAll(photo => convertedPhotoPaths.Contains(photo.imagepath));
            }
        }

        /// <summary>
        /// Saving is refused when the template restricts saving, the app is in no-archive mode, or
        /// the current page has the PA function; the restriction and function come from the current
        /// page only.
        /// </summary>
        public bool CanArchiveFile
        {
            get
            {
                var restrictionInfo = this.TemplateDataManager?.DataRoot?.restrictionInfo;
                if (restrictionInfo != null && restrictionInfo.canSave == false)
                {
                    return false;
                }
                if (AppConfig.GetInstance().IsUnableArchiveMode || this.TemplateDataManager?.IsPAFunction() == true)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Saved templates use their file name without extension after the app title; anything else
        /// uses the default file name resource.
        /// </summary>
        public string GetJobName()
        {
            string jobName = Resources.IDS_APP_TITLE + "_";
            if (this.LoadMode == LoadTemplateMode.SavedTemplate)
            {
                jobName += Path.GetFileNameWithoutExtension(this.TemplateFilePath);
            }
            else
            {
                jobName += Resources.IDS_DEFAULT_SAVE_FILE_NAME;
            }
            return jobName;
        }

        /// <summary>
        /// A null category never matches, and the comparison is case-sensitive.
        /// </summary>
        private bool IsSelectedCategoryOfFunctionID(string functionID)
        {
            if (this.SelectedCategoryData != null && this.SelectedCategoryData.Function.Equals(functionID))
            {
                return true;
            }
            return false;
        }
    }
}
