/*
 * Manages one page's template data and the working folder that holds its _info.json and resource
 * files. The constructor fixes a folder path, a fresh random one under the cache when none is
 * given. LoadUserTemplateCore then reads _info.json into DataRoot, picks the edited paper as Data,
 * and can copy photos into the folder. Edits go through Data: item adds give each item a z-order
 * within its workspace and raise ZIndexChanged, and resource methods copy or delete files in the
 * folder. UpdateUserTemplate writes the JSON back, and SaveDataForUpdateCheck snapshots Data so
 * that IsDataUpdated can compare serialized JSON.
 */
using EPPlus.UI;
using EPPlus.Util;
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EPPlus.Data
{
    /// <summary>
    /// 1ページ分のテンプレートデータと、その作業フォルダを管理する
    /// </summary>
    public partial class TemplateDataManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Stored in Data.orientation as its integer value by the IsVertical setter: Vertical is 0
        /// and Horizontal is 1.
        /// </summary>
        public enum PaperOrientation
        {
            Vertical = 0,
            Horizontal = 1
        }

        #region 例外
        [Serializable]
        internal class OpenTemplateFileException : Exception { }

        /// <summary>
        /// Thrown by LoadUserTemplateCore when _info.json has a version above
        /// TemplateDataRoot.CurrentVersion.
        /// </summary>
        [Serializable]
        internal class UnknownJsonVersionException : Exception { }

        [Serializable]
        internal class ReadInfoJsonException : Exception { }

        [Serializable]
        internal class SaveTemplateFileException : Exception
        {
            /// <summary>
            /// Unlike the other exceptions declared here, this one carries a message.
            /// </summary>
            public SaveTemplateFileException(string message) : base(message) { }
        }

        [Serializable]
        internal class TemplateNotLoadedException : Exception { }

        /// <summary>
        /// Thrown by LoadUserTemplateCore when no paper size can be chosen from paperSizeList.
        /// </summary>
        [Serializable]
        internal class TemplatePaparSizeException : Exception { }

        [Serializable]
        internal class TemplateFileStructureException : Exception { }

        [Serializable]
        internal class WorkingDirectoryException : Exception { }
        #endregion

        /// <summary>
        /// Both encodings are UTF-8. GetTemplateDataRoot reads the zipped _info.json with
        /// MivolixTemplateEncoding, while LoadUserTemplateCore and UpdateUserTemplate take the
        /// encoding as a parameter.
        /// </summary>
        public static readonly Encoding MivolixTemplateEncoding = Encoding.UTF8;
        public static readonly Encoding UserTemplateEncoding = Encoding.UTF8;

        /// <summary>
        /// 保存ファイル内のひな型フォルダ名（キャッシュ内の展開先フォルダ名も兼ねる）
        /// </summary>
        public static readonly string MASTER_TEMPLATE_DIR_NAME = "_Template_Master";
        public static readonly string TEMPLATES_SAVE_DIR_NAME = "_Template_Save";
        public static readonly string TEMP_FILE_PREFIX = "EPPlus_";
        public static readonly string TEMP_FILE_SUFFIX = ".tmp";
        /// <summary>
        /// Holds the serialized TemplateDataRoot. It is found in a working folder, and in a zip by
        /// entry file name in GetTemplateDataRoot.
        /// </summary>
        public static readonly string INFO_JSON_FILENAME = "_info.json";
        /// <summary>
        /// Cache sub-folder under which the constructor picks random working folders.
        /// </summary>
        private static readonly string TEMPLATE_DATA_DIR_NAME = "_Template_Data";

        /// <summary>
        /// ユーザーが追加したアイテムのZIndexはこの値より上になる
        /// </summary>
        public static readonly int ItemZIndexBase = 100;

        /// <summary>
        /// 1ページに追加できるアイテムの種類ごとの上限
        /// </summary>
        private static readonly int ADD_ITEM_MAX_COUNT = 100;

        /// <summary>
        /// Scale passed to ConvertCanvasToBitmapImage when making PageThumbnail.
        /// </summary>
        private static readonly int THUMBNAIL_SCALE = 4;

        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// 更新チェック用に保持したデータ
        /// </summary>
        private string _dataJsonForUpdateCheck;

        private BitmapSource _pageThumbnail;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ZIndexChanged;

        /// <param name="workingBaseDirPath">作業フォルダ、null か空ならキャッシュ内に新しく決める</param>
        public TemplateDataManager(string workingBaseDirPath)
        {
            // Keeps drawing random names until one doesn't exist yet. Only the path is fixed here;
            // the folder is created later by Clone or FileCopyToLocal.
            if (string.IsNullOrEmpty(workingBaseDirPath))
            {
                string baseDirPath = Path.Combine(CacheManager.GetInstance().CacheDirPath, TEMPLATE_DATA_DIR_NAME);
                do
                {
                    workingBaseDirPath = Path.Combine(baseDirPath, RandomUtil.GenerateRandomString(RandomUtil.DefaultRandomStringLength));
                } while (Directory.Exists(workingBaseDirPath));
            }
            WorkingBaseDirPath = workingBaseDirPath;
        }

        #region プロパティ
        /// <summary>
        /// The whole deserialized _info.json. LoadUserTemplateCore and Clone keep its
        /// editedPaperSize pointing at the same object as Data.
        /// </summary>
        public TemplateDataRoot DataRoot { get; private set; }

        /// <summary>
        /// 編集中の用紙のデータ（DataRoot.editedPaperSize と同じもの）
        /// </summary>
        public TemplateData Data { get; private set; }

        /// <summary>
        /// 保存用のコピー
        /// </summary>
        public TemplateDataRoot TempDataRoot { get; set; }
        /// <summary>
        /// Cleared by Initialize. UpdateUserTemplate writes TempDataRoot instead of DataRoot when
        /// isTempData is true.
        /// </summary>
        public TemplateData TempData { get; set; }

        /// <summary>
        /// _info.json とリソースファイル（写真、クリップアート、背景画像）を置くフォルダ
        /// </summary>
        public string WorkingBaseDirPath { get; private set; }
        /// <summary>
        /// Template data lives directly in the working folder, so _info.json is always at
        /// WorkingBaseDirPath/_info.json.
        /// </summary>
        public string TemplateDataDirPath => WorkingBaseDirPath;

        /// <summary>
        /// Workspace numbers in use, defaulting to 1 and 2. Clone copies the list so the two pages
        /// don't share it.
        /// </summary>
        public List<int> EnableWorkSpaces { get; set; } = new List<int> { 1, 2 };

        /// <summary>
        /// Yields null rather than throwing when no data is loaded.
        /// </summary>
        public List<TemplateImageFrame> ImageFrames => Data?.imageFrames;

        /// <summary>
        /// Needs loaded Data, since neither accessor checks for null. The setter stores Vertical as
        /// 0 and Horizontal as 1.
        /// </summary>
        public bool IsVertical
        {
            get { return Data.IsVerticalLayout; }
            set { Data.orientation = (int)(value ? PaperOrientation.Vertical : PaperOrientation.Horizontal); }
        }

        /// <summary>
        /// The getter tolerates null Data; the setter needs it loaded.
        /// </summary>
        public string CurrentPaperSizeID
        {
            get { return Data?.paperSizeId; }
            set { Data.paperSizeId = value; }
        }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Compares the current serialized Data with the snapshot from SaveDataForUpdateCheck.
        /// Before the first snapshot the field is null, so this reports true.
        /// </summary>
        public bool IsDataUpdated => JsonConvert.SerializeObject(Data) != _dataJsonForUpdateCheck;

        /// <summary>
        /// LoadMivolixTemplateCore sets this to true unless loading for a thumbnail. It marks that
        /// the update-check snapshot should be taken after the first layout.
        /// </summary>
        public bool IsNeedSaveDataForUpdateCheckWhenFirstLayout { get; set; }

        /// <summary>
        /// サムネイル作成中は写真を小さくデコードさせる
        /// </summary>
        public bool IsCreateThumbnailFlag { get; private set; }

        public BitmapSource PageThumbnail
        {
            get { return _pageThumbnail; }
            // Raises PropertyChanged so that bound views refresh when CreateCurrentPageThumbnail
            // replaces the image.
            private set
            {
                _pageThumbnail = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageThumbnail)));
            }
        }

        /// <summary>
        /// Each item kind is capped separately at ADD_ITEM_MAX_COUNT (100), and a null list counts
        /// as 0. With 99 messages CanAddMessage is true; with 100 it is false. Photos count only
        /// AdditionalPhotos.
        /// </summary>
        public bool CanAddPhoto => (Data.AdditionalPhotos?.Count ?? 0) < ADD_ITEM_MAX_COUNT;
        public bool CanAddClipart => (Data.cliparts?.Count ?? 0) < ADD_ITEM_MAX_COUNT;
        public bool CanAddShape => (Data.shapes?.Count ?? 0) < ADD_ITEM_MAX_COUNT;
        public bool CanAddMessage => (Data.messages?.Count ?? 0) < ADD_ITEM_MAX_COUNT;
        #endregion

        #region 初期化、読み込み、保存
        /// <summary>
        /// 作業フォルダを削除し、読み込んだデータを破棄する
        /// </summary>
        public void Initialize()
        {
            // Deletes the folder before dropping the data. WorkingBaseDirPath is not reset.
            DeleteWorkingBaseDir();
            DataRoot = null;
            Data = null;
            TempDataRoot = null;
            TempData = null;
            IsLoaded = false;
        }

        /// <summary>
        /// 新しい作業フォルダを持つページを作る
        /// </summary>
        /// <param name="isCopy">true ならアイテムごとコピー、false なら同じテンプレートの未編集のレイアウト</param>
        public TemplateDataManager Clone(bool isCopy)
        {
            // The clone gets its own random folder in the cache.
            var clone = new TemplateDataManager(null);
            // When not copying, takes the template's own layout with the same paperSizeId. If none
            // matches, layout stays null and the page is copied as it is.
            var layout = isCopy ? null : DataRoot.paperSizeList?.FirstOrDefault(o => o.paperSizeId == Data.paperSizeId);
            // 未編集のレイアウトには、このページの写真ファイルは要らない
            var photoFileNames = layout == null ? new List<string>() : (Data.photos ?? new List<TemplatePhoto>()).Select(o => o.CachePath).ToList();
            // Creates the clone's folder, which its constructor only named.
            Directory.CreateDirectory(clone.WorkingBaseDirPath);
            // Only the top-level files of the folder are copied, not subfolders.
            foreach (var filePath in Directory.GetFiles(WorkingBaseDirPath).Where(o => !photoFileNames.Contains(Path.GetFileName(o))))
            {
                File.Copy(filePath, Path.Combine(clone.WorkingBaseDirPath, Path.GetFileName(filePath)));
            }
            // Both are duplicated with copy constructors. editedPaperSize is then pointed at the
            // new Data, as LoadUserTemplateCore does.
            clone.DataRoot = new TemplateDataRoot(DataRoot);
            clone.Data = new TemplateData(layout ?? Data);
            // Orientation comes from the current page even when starting from the unedited layout.
            clone.Data.orientation = Data.orientation;
            clone.DataRoot.editedPaperSize = clone.Data;
            if (layout != null)
            {
                // Photos of the fresh layout whose files exist in the clone's folder get new
                // GUID-named copies and CachePath values.
                clone.RestorePhotos();
            }
            clone.EnableWorkSpaces = new List<int>(EnableWorkSpaces);
            clone.IsLoaded = IsLoaded;
            return clone;
        }

        /// <summary>
        /// 作業フォルダの _info.json を読み込む。
        /// 保存したページは editedPaperSize を、テンプレートは paperSizeList から用紙を選んで編集する。
        /// </summary>
        /// <param name="paperSizeID">用紙ID、null か空ならプリンタで選んだ用紙（なければ先頭）</param>
        /// <param name="savedFilePath">ページを読み込んだ保存ファイル（テンプレートなら null か空）</param>
        /// <param name="isThumbnail">サムネイル用の読み込み</param>
        /// <param name="isRestorePhotos">写真を作業フォルダに取り込む（テンプレートだけを読む時は false）</param>
        public void LoadUserTemplateCore(string workingBaseDirPath, Encoding encoding, bool isThumbnail, string paperSizeID, string savedFilePath, bool isRestorePhotos)
        {
            _logUtil.I("S savedFilePath=" + savedFilePath);

            // The path is replaced before reading and stays replaced even if a later step throws.
            WorkingBaseDirPath = workingBaseDirPath;

            string jsonString;
            // StreamReader throws if _info.json is missing.
            using (var sr = new StreamReader(Path.Combine(workingBaseDirPath, INFO_JSON_FILENAME), encoding))
            {
                jsonString = sr.ReadToEnd();
            }
            var dataRoot = JsonConvert.DeserializeObject<TemplateDataRoot>(jsonString);
            // Data newer than TemplateDataRoot.CurrentVersion is rejected; older or equal versions
            // load.
            if (TemplateDataRoot.CurrentVersion < dataRoot.version)
            {
                throw new UnknownJsonVersionException();
            }

            // A saved page already has editedPaperSize and is used as it is. Only templates go
            // through paper selection.
            var data = dataRoot.editedPaperSize;
            if (data == null)
            {
                // With no ID given, the printer's MediaId is tried, then the first paper size. An
                // explicit ID that matches nothing throws instead of falling back. For example,
                // with paperSizeID null and MediaId not in the list, the first entry is used; an
                // unknown paperSizeID leads to TemplatePaparSizeException.
                string id = string.IsNullOrEmpty(paperSizeID) ? PrintManager.GetInstance().MediaId : paperSizeID;
                data = dataRoot.paperSizeList?.FirstOrDefault(o => o.paperSizeId == id);
                if (data == null && string.IsNullOrEmpty(paperSizeID))
                {
                    data = dataRoot.paperSizeList?.FirstOrDefault();
                }
                if (data == null)
                {
                    throw new TemplatePaparSizeException();
                }
                // Copied with the copy constructor rather than used straight from paperSizeList,
                // which Clone reads again as the unedited layout.
                data = new TemplateData(data);
            }

            DataRoot = dataRoot;
            Data = data;
            // Keeps editedPaperSize the same object as Data, so writing DataRoot saves the edits.
            DataRoot.editedPaperSize = Data;

            if (isRestorePhotos)
            {
                RestorePhotos();
            }

            // Set only after a successful load; an exception above leaves IsLoaded unchanged.
            IsCreateThumbnailFlag = isThumbnail;
            IsLoaded = true;

            _logUtil.I("E");
        }

        /// <summary>
        /// 写真を作業フォルダにコピーする。写真のパスは保存先からの相対パス（写真を含めて保存）か元ファイルのパス。
        /// ファイルがなければ CachePath は null のまま。
        /// </summary>
        private void RestorePhotos()
        {
            // Photos with an empty imagepath are skipped. A relative imagepath is resolved against
            // the working folder, and Path.Combine returns an absolute one unchanged.
            foreach (var photo in (Data.photos ?? new List<TemplatePhoto>()).Where(o => !string.IsNullOrEmpty(o.imagepath)))
            {
                string filePath = Path.Combine(WorkingBaseDirPath, photo.imagepath);
                if (File.Exists(filePath))
                {
                    photo.imagepath = filePath;
                    // The file is copied under a GUID name and only that name is kept. If the copy
                    // fails, FileCopyToLocal returns null and CachePath becomes null.
                    photo.CachePath = Path.GetFileName(FileCopyToLocal(filePath, true));
                }
            }
        }

        /// <summary>
        /// テンプレート選択から読み込んだ場合、最初のレイアウト後の状態を更新チェックの基準にする
        /// </summary>
        public void LoadMivolixTemplateCore(string templateFilePath, bool isThumbnail)
        {
            // A thumbnail load never needs an update-check baseline.
            IsNeedSaveDataForUpdateCheckWhenFirstLayout = !isThumbnail;
        }

        /// <summary>
        /// テンプレートファイル(etdx)の _info.json を読み込む
        /// </summary>
        public static TemplateDataRoot GetTemplateDataRoot(string templateFilePath)
        {
            // Opens the .etdx as a zip and uses the first entry named _info.json in any folder.
            // Returns null when there is none.
            using (var zip = ZipFile.Read(templateFilePath))
            {
                var entry = zip.Entries.FirstOrDefault(o => Path.GetFileName(o.FileName) == INFO_JSON_FILENAME);
                if (entry == null)
                {
                    return null;
                }
                using (var sr = new StreamReader(entry.OpenReader(), MivolixTemplateEncoding))
                {
                    return JsonConvert.DeserializeObject<TemplateDataRoot>(sr.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// 作業フォルダの _info.json を書き出す
        /// </summary>
        /// <param name="isTempData">true なら保存用のコピー(TempDataRoot)を書き出す</param>
        public void UpdateUserTemplate(Encoding encoding, bool isTempData)
        {
            // Writes compact JSON. With isTempData true, TempDataRoot replaces the page's
            // _info.json on disk.
            JsonUtil.WriteData(isTempData ? TempDataRoot : DataRoot, Path.Combine(TemplateDataDirPath, INFO_JSON_FILENAME), encoding, Formatting.None);
        }

        /// <summary>
        /// テンプレートファイルの監視用データを保持する
        /// </summary>
        public void SaveDataForUpdateCheck()
        {
            // Gives IsDataUpdated its baseline; call it after loading or after the first layout.
            _dataJsonForUpdateCheck = JsonConvert.SerializeObject(Data);
        }

        /// <summary>
        /// ページ一覧用のサムネイル画像を作る
        /// </summary>
        public async Task CreateCurrentPageThumbnail()
        {
            // The flag stays set while the canvas is built so photos decode small. finally resets
            // it even if loading throws.
            IsCreateThumbnailFlag = true;
            try
            {
                var canvas = new Canvas();
                // A separate EditViewControl lays this page out onto a canvas that isn't shown.
                await new EditViewControl().LoadTemplateDataForThumbnail(this, canvas);
                // If loading throws, this line is skipped and the old thumbnail stays.
                PageThumbnail = CanvasExtensions.ConvertCanvasToBitmapImage(canvas, THUMBNAIL_SCALE);
            }
            finally
            {
                IsCreateThumbnailFlag = false;
            }
        }

        public void DeleteWorkingBaseDir()
        {
            PathUtil.DeleteDirectory(WorkingBaseDirPath);
        }
        #endregion

        #region リソースファイル
        /// <summary>
        /// ファイルを作業フォルダにコピーする
        /// </summary>
        /// <param name="isNewFileName">true なら重ならない名前を付ける、false なら元の名前のまま</param>
        /// <returns>コピー先のパス、失敗したら null</returns>
        public string FileCopyToLocal(string filePath, bool isNewFileName)
        {
            try
            {
                // A new page's folder may not exist yet.
                Directory.CreateDirectory(WorkingBaseDirPath);
                // A GUID name keeps the extension and avoids clashes. Keeping the original name
                // overwrites any file of that name, since Copy is called with overwrite set to
                // true.
                string fileName = isNewFileName ? Guid.NewGuid().ToString() + Path.GetExtension(filePath) : Path.GetFileName(filePath);
                string destPath = Path.Combine(WorkingBaseDirPath, fileName);
                File.Copy(filePath, destPath, true);
                // Clears a read-only flag copied from the source, so the copy can later be deleted
                // or overwritten.
                File.SetAttributes(destPath, File.GetAttributes(destPath) & ~FileAttributes.ReadOnly);
                return destPath;
            }
            catch (Exception e)
            {
                // Any failure is logged and returned as null, so callers must check the result.
                _logUtil.E(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Does the same as FileCopyToLocal.
        /// </summary>
        public string AddResourceFile(string filePath, bool isNewFileName)
        {
            return FileCopyToLocal(filePath, isNewFileName);
        }

        public void RemoveResouceFile(string fileName)
        {
            // Only the file-name part is used, so a full path and a plain name both delete from
            // the working folder.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            try
            {
                File.Delete(Path.Combine(WorkingBaseDirPath, Path.GetFileName(fileName)));
            }
            catch
            {
                // これより上位に例外を上げない
            }
        }

        /// <summary>
        /// ページのアイテムがまだそのファイルを使っているか
        /// </summary>
        public bool IsOtherHaveResourceFile(string fileName)
        {
            string name = Path.GetFileName(fileName);
            // Matches photo CachePath, clipart name and background image by file name; shapes and
            // messages are not checked. backgroundImage is compared as stored, not reduced to a
            // file name.
            return (Data.photos?.Any(o => o.CachePath == name) ?? false)
                || (Data.cliparts?.Any(o => Path.GetFileName(o.clipartName) == name) ?? false)
                || Data.backgroundData?.backgroundImage == name;
        }

        /// <summary>
        /// 背景パターン(絵柄"D"、元画像"O")の画像パスを作業フォルダのファイルにする
        /// </summary>
        /// <param name="isOverwrite">false ならパスが決まっていない時だけ</param>
        public void SetBackgroundOriginalPath(bool isOverwrite)
        {
            // Does nothing without a background pattern. Unless isOverwrite is set, an existing
            // path is kept.
            var pattern = Data.backgroundData?.backgroundPattern;
            if (pattern == null || (!isOverwrite && !string.IsNullOrEmpty(pattern.originalImagePath)))
            {
                return;
            }
            // Type "D" uses patternName and "O" uses the custom image name. Any other type gives
            // no name and leaves the path unchanged.
            string fileName = pattern.type == "D" ? pattern.patternName : (pattern.type == "O" ? pattern.customImage?.imageName : null);
            if (!string.IsNullOrEmpty(fileName))
            {
                pattern.originalImagePath = Path.Combine(WorkingBaseDirPath, fileName);
            }
        }
        #endregion

        #region アイテム
        public void AddPhoto(TemplatePhoto photo)
        {
            // AddItem may create the list, so its result is stored back.
            Data.photos = AddItem(Data.photos, photo, photo.workSpaceNumber);
        }

        /// <summary>
        /// 画像枠に写真を入れる
        /// </summary>
        public void AddPhoto(TemplatePhoto photo, TemplateImageFrame imageFrame)
        {
            // The photo takes the frame's index and workspace. It is appended without AddItem's
            // z-index and without raising ZIndexChanged.
            photo.frameIndex = imageFrame.index;
            photo.workSpaceNumber = imageFrame.workSpaceNumber;
            if (Data.photos == null)
            {
                Data.photos = new List<TemplatePhoto>();
            }
            Data.photos.Add(photo);
        }

        public void AddClipart(TemplateClipart clipart)
        {
            Data.cliparts = AddItem(Data.cliparts, clipart, clipart.workSpaceNumber);
        }

        public void AddShape(TemplateShape shape)
        {
            Data.shapes = AddItem(Data.shapes, shape, shape.workSpaceNumber);
        }

        public void AddMessage(TemplateMessage message)
        {
            Data.messages = AddItem(Data.messages, message, message.workSpaceNumber);
        }

        /// <summary>
        /// ワークスペースの一番上に追加する
        /// </summary>
        private List<T> AddItem<T>(List<T> items, T item, int workSpaceNumber) where T : TemplateItemBase
        {
            // Places the item one above the top movable item of its workspace, and never below
            // ItemZIndexBase + 1. An empty workspace gives 101; a top of 150 gives 151.
            item.zindex = Math.Max(GetTopZIndex(workSpaceNumber), ItemZIndexBase) + 1;
            items = items ?? new List<T>();
            items.Add(item);
            ZIndexChanged?.Invoke(this, EventArgs.Empty);
            return items;
        }

        // コピーを渡されても消せるよう、itemId で探す
        public void DeletePhoto(TemplatePhoto photo) => Data.photos?.RemoveAll(o => o.itemId == photo.itemId);
        public void DeleteClipart(TemplateClipart clipart) => Data.cliparts?.RemoveAll(o => o.itemId == clipart.itemId);
        public void DeleteShape(TemplateShape shape) => Data.shapes?.RemoveAll(o => o.itemId == shape.itemId);
        public void DeleteMessage(TemplateMessage message) => Data.messages?.RemoveAll(o => o.itemId == message.itemId);

        public void DeleteAllSendeeMessage()
        {
            // Removes every sendee-type message at once and, like the other deletes, raises no
            // ZIndexChanged.
            Data.messages?.RemoveAll(o => o.type == TemplateMessage.Type.sendee);
        }

        /// <summary>
        /// 画像枠に入れる写真を作る
        /// </summary>
        public TemplatePhoto CreateFramePhoto(int frameIndex)
        {
            // The workspace comes from the frame returned by GetPhotoFrame; the photo has no file
            // yet.
            return new TemplatePhoto
            {
                frameIndex = frameIndex,
                workSpaceNumber = Data.GetPhotoFrame(frameIndex).workSpaceNumber
            };
        }

        /// <summary>
        /// 作業フォルダの写真の大きさから、写真を画像枠の中央に枠の指定(fit/fill)で合わせる
        /// </summary>
        /// <returns>写真の大きさが取れなければ false</returns>
        public bool InitializePhotoToFitImageFrame(TemplatePhoto photo, TemplateImageFrame imageFrame)
        {
            // CachePath must be set. The size is read with the image's orientation taken into
            // account.
            string filePath = Path.Combine(WorkingBaseDirPath, photo.CachePath);
            if (!ImageUtil.GetImageSize(filePath, ImageUtil.GetImageOrientation(filePath), out Size orgSize, out Size dpiSize))
            {
                return false;
            }
            // The original pixel size, truncated to int, is what RestorePhotoCrop checks crops
            // against.
            photo.OriginalWidth = (int)orgSize.Width;
            photo.OriginalHeight = (int)orgSize.Height;
            // The centre is the frame centre in paper-centred coordinates.
            photo.CenterX = (float)ConvertCordinateX(imageFrame.Left + imageFrame.Width / 2.0);
            photo.CenterY = (float)ConvertCordinateY(imageFrame.Top + imageFrame.Height / 2.0);

            // At 90 or 270 degrees the photo's width and height are swapped against the frame.
            bool isRotated = photo.angle == 90 || photo.angle == 270;
            double wScale = imageFrame.Width / (isRotated ? dpiSize.Height : dpiSize.Width);
            double hScale = imageFrame.Height / (isRotated ? dpiSize.Width : dpiSize.Height);
            // fit takes the smaller scale, and any other fitting the larger. For example, a
            // 200x100 frame and a 400x400 photo give 0.5 and 0.25: fit uses 0.25, fill uses 0.5.
            photo.scale = (float)(imageFrame.fitting == TemplateImageFrame.Fitting.fit ? Math.Min(wScale, hScale) : Math.Max(wScale, hScale));
            return true;
        }

        /// <summary>
        /// 写真の大きさからはみ出した切り抜きを、切り抜きなしに戻す
        /// </summary>
        public void RestorePhotoCrop()
        {
            foreach (var photo in Data.photos ?? new List<TemplatePhoto>())
            {
                int[] rect = photo.crop?.rect;
                if (rect == null)
                {
                    continue;
                }
                // rect is read as x, y, width, height. With an original size of 1000x800, rect
                // {900,0,200,100} gives 900+200 > 1000, so the crop is reset. With an unknown (0)
                // size, only IsValid decides.
                bool isOutside = photo.OriginalWidth > 0 && photo.OriginalHeight > 0 && rect.Length >= 4
                    && (rect[0] < 0 || rect[1] < 0 || photo.OriginalWidth < rect[0] + rect[2] || photo.OriginalHeight < rect[1] + rect[3]);
                if (!photo.crop.IsValid || isOutside)
                {
                    photo.crop = new TemplatePhotoCrop();
                }
            }
        }

        /// <summary>
        /// 3.7.1より前のプロジェクトでは追加写真のファイルが作業フォルダに残っているので、元ファイルがなければそれを使う
        /// </summary>
        public void ChangeAdditiomalPhoto()
        {
            // Only photos with no CachePath whose imagepath file name exists in the working folder
            // switch to that file.
            foreach (var photo in Data.AdditionalPhotos ?? new List<TemplatePhoto>())
            {
                string fileName = Path.GetFileName(photo.imagepath);
                if (photo.CachePath == null && !string.IsNullOrEmpty(fileName) && File.Exists(Path.Combine(WorkingBaseDirPath, fileName)))
                {
                    photo.CachePath = fileName;
                }
            }
        }

        /// <summary>
        /// 補正(APF)をかけた写真があるか
        /// </summary>
        public bool ContainsApfAppliedItem()
        {
            // Photos with no APF info or with the standard mode don't count.
            return Data.photos?.Any(o => o.apfInfo != null && o.apfInfo.mode != TemplateApfInfo.ModeEnum.standard) ?? false;
        }
        #endregion

        #region 重なり順
        /// <summary>
        /// 重なり順を変えられるアイテムか（画像枠の写真やテンプレート固有のアイテムは不可）
        /// </summary>
        public static bool CanUpDownMoveItem(TemplateItemBase item)
        {
            // A photo qualifies only outside image frames (frameIndex 0 or below); every clipart,
            // shape and message qualifies.
            return (item is TemplatePhoto photo && photo.frameIndex <= 0)
                || item is TemplateClipart || item is TemplateShape || item is TemplateMessage;
        }

        private static int GetWorkSpaceNumber(TemplateItemBase item)
        {
            switch (item)
            {
                case TemplatePhoto photo: return photo.workSpaceNumber;
                case TemplateClipart clipart: return clipart.workSpaceNumber;
                case TemplateShape shape: return shape.workSpaceNumber;
                case TemplateMessage message: return message.workSpaceNumber;
                // Any other item type falls back to workspace 1.
                default: return 1;
            }
        }

        /// <summary>
        /// ワークスペースの重なり順を変えられるアイテム
        /// </summary>
        private IEnumerable<TemplateItemBase> GetWorkSpaceItems(int workSpaceNumber)
        {
            // Joins the four lists, skipping null ones, and keeps the movable items of the
            // workspace. The query is evaluated again on each enumeration.
            return new IEnumerable<TemplateItemBase>[] { Data.photos, Data.cliparts, Data.shapes, Data.messages }
                .Where(o => o != null)
                .SelectMany(o => o)
                .Where(o => CanUpDownMoveItem(o) && GetWorkSpaceNumber(o) == workSpaceNumber);
        }

        public int GetTopZIndex(int workSpaceNumber)
        {
            // Returns 0 for an empty workspace, so AddItem then uses ItemZIndexBase + 1.
            return GetWorkSpaceItems(workSpaceNumber).Select(o => o.zindex).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// アイテムを指定のZIndexへ動かし、間のアイテムを1つずつずらす（使っている値の組は変わらない）
        /// </summary>
        public void MoveZOrder(TemplateItemBase item, int zindex)
        {
            // Sorts by z-index and keeps the current values, so reordering only reassigns numbers
            // that are already in use.
            var items = GetWorkSpaceItems(GetWorkSpaceNumber(item)).OrderBy(o => o.zindex).ToList();
            var zindexes = items.Select(o => o.zindex).ToList();
            int from = items.FindIndex(o => o.itemId == item.itemId);
            // If no item holds the target value, only the moved item's z-index changes.
            int to = zindexes.IndexOf(zindex);
            if (from >= 0)
            {
                var target = items[from];
                target.zindex = zindex;
                if (to >= 0)
                {
                    items.RemoveAt(from);
                    items.Insert(to, target);
                    // For example, A, B and C at 101, 102 and 103: moving A to 103 gives the order
                    // B, C, A, with B=101, C=102 and A=103.
                    for (int i = 0; i < items.Count; i++)
                    {
                        items[i].zindex = zindexes[i];
                    }
                }
            }
            // Also set on the passed object, which may be a copy of the list element found by
            // itemId.
            item.zindex = zindex;
            ZIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 削除前に取っておいたワークスペースの重なり順に戻す
        /// </summary>
        public void RestorationZOrder(TemplateItemBase item, List<ItemZindex> itemsZindex)
        {
            // A null saved list leaves the order unchanged and raises no event.
            if (itemsZindex == null)
            {
                return;
            }
            foreach (var target in GetWorkSpaceItems(GetWorkSpaceNumber(item)))
            {
                // Items not in the saved list keep their current z-index.
                var saved = itemsZindex.FirstOrDefault(o => o.ItemId == target.itemId);
                if (saved != null)
                {
                    target.zindex = saved.ZIndex;
                }
            }
            ZIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanMoveToUpper(TemplateItemBase item)
        {
            // True only if a movable item of the same workspace is strictly higher; equal
            // z-indexes don't count.
            return CanUpDownMoveItem(item) && GetWorkSpaceItems(GetWorkSpaceNumber(item)).Any(o => o.zindex > item.zindex);
        }

        public bool CanMoveToLower(TemplateItemBase item)
        {
            return CanUpDownMoveItem(item) && GetWorkSpaceItems(GetWorkSpaceNumber(item)).Any(o => o.zindex < item.zindex);
        }

        /// <summary>
        /// 1つ上のアイテムと入れ替える
        /// </summary>
        public void MoveToUpper(TemplateItemBase item)
        {
            // Takes the nearest higher z-index. Because the values are adjacent, MoveZOrder's
            // shift amounts to swapping the two items.
            var upper = GetWorkSpaceItems(GetWorkSpaceNumber(item)).Where(o => o.zindex > item.zindex).OrderBy(o => o.zindex).FirstOrDefault();
            if (upper != null)
            {
                MoveZOrder(item, upper.zindex);
            }
        }

        /// <summary>
        /// 1つ下のアイテムと入れ替える
        /// </summary>
        public void MoveToLower(TemplateItemBase item)
        {
            // Mirror of MoveToUpper, taking the nearest lower z-index.
            var lower = GetWorkSpaceItems(GetWorkSpaceNumber(item)).Where(o => o.zindex < item.zindex).OrderByDescending(o => o.zindex).FirstOrDefault();
            if (lower != null)
            {
                MoveZOrder(item, lower.zindex);
            }
        }
        #endregion

        #region 座標
        /// <summary>
        /// キャンバス座標と、用紙の中心を原点とするテンプレート座標を変換する
        /// </summary>
        /// <param name="toLeftTop">true ならテンプレート座標からキャンバス座標へ</param>
        /// <param name="templateData">用紙、null なら編集中の用紙</param>
        public double ConvertCordinateX(double src, bool toLeftTop = false, TemplateData templateData = null)
        {
            // The paper centre is Left + Width / 2. With Left 0 and Width 200, canvas x 150
            // becomes 50, and toLeftTop turns 50 back into 150.
            var td = templateData ?? Data;
            double center = td.Left + td.Width / 2.0;
            return toLeftTop ? src + center : src - center;
        }

        public double ConvertCordinateY(double src, bool toLeftTop = false, TemplateData templateData = null)
        {
            // Same conversion on the vertical axis, using Top and Height.
            var td = templateData ?? Data;
            double center = td.Top + td.Height / 2.0;
            return toLeftTop ? src + center : src - center;
        }
        #endregion

        #region テンプレートの機能
        /// <summary>
        /// Before loading, DataRoot is null, so checks against the literal IDs below are false.
        /// </summary>
        private bool IsFunction(string functionId) => DataRoot?.function == functionId;

        public bool IsIDCardFunction() => IsFunction(PrintManager.MEDIAID_IDCARD);
        public bool IsDiskLabelFunction() => IsFunction(PrintManager.MEDIAID_DISKLABEL);
        public bool IsPAFunction() => IsFunction("PA");
        public bool IsIPFunction() => IsFunction("IP");
        public bool IsPhotoBookFunction() => IsFunction("PB");

        /// <summary>
        /// 複数のワークスペース（IDカードの1枚目と2枚目）を編集するか
        /// </summary>
        public bool IsMultiWorkspaseEdit() => IsIDCardFunction();
        #endregion
    }
}
