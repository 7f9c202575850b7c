/*
 * Places a photo as an editable item on a WPF canvas. The file is copied into a working cache and
 * decoded to a reduced bitmap, and the crop rectangle is cut out of it and shown as a Path filled
 * with an ImageBrush. The Path's size is bound two-way to the view. A TemplatePhoto record holds
 * the item's persisted state: cache file name, original pixel size, centre, scale, angle, crop,
 * image-correction settings and effects. Each edit writes into that record, passes it on with
 * UpdateTemplateItem, and pushes or reserves an undo command on the shared UndoManager.
 * CreateImagePath sets ItemSize and ItemDefaultScale, so it must run before the view is sized from
 * ItemSize × scale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Util;
using Forms = System.Windows.Forms;
using ShapePath = System.Windows.Shapes.Path;

namespace EPPlus.UI {

    /// <summary>
    /// 写真 Viewクラス
    /// </summary>
    internal class PhotoEditView : PhotoEditViewBase {

        /// <summary>
        /// How a view is rebuilt from an existing item. Load restores stored data and records no
        /// undo. Copy first registers the file from the copy/paste cache as a new resource. Move
        /// reuses the cache file already in the working directory. Copy and Move record an undo add
        /// once the image is shown.
        /// </summary>
        public enum TemplateType {
            Load = 1,
            Copy,
            Move,
        }

        /// <summary>
        /// Lower scale bound. It is used as ScaleMin, as the lower clamp in adjustScale, in
        /// GetMinAddItemSize, and as the minimum passed to SetCanScale.
        /// </summary>
        public float PHOTO_SCALE_MIN {
            get { return 0.2f; }
        }

        /// <summary>
        /// Upper clamp for the scale chosen after a replace, and a factor in GetMaxAddItemSize.
        /// </summary>
        public float PHOTO_SCALE_MAX {
            get { return 8; }
        }

        /// <summary>
        /// Unscaled size of the displayed Path, written at the end of each successful
        /// CreateImagePath. The width is the original pixel width and the height follows the crop's
        /// aspect ratio. The view size is derived from it multiplied by TemplatePhoto.scale.
        /// </summary>
        public Size _itemSize;
        /// <summary>
        /// Scale that fits the original image into half the output canvas, never above 1 (see
        /// GetDefaultScale). It is recomputed on every decode, and scale capability and the step
        /// zoom are measured relative to it.
        /// </summary>
        public float _itemDefaultScale;

        public Size ItemSize { get => _itemSize; set => _itemSize = value; }

        public float ItemDefaultScale {
            get {
                return _itemDefaultScale;
            }

            set {
                _itemDefaultScale = value;
            }
        }

        /// <summary>
        /// Asks for one photo file, remembers its folder and builds a view from it. Returns null
        /// when the dialog is cancelled or the built view reports IsEmpty. Before returning, it
        /// shows one alert: the out-of-memory message when IsOutOfMemory is set, otherwise the
        /// unreadable-image message when IsEmpty.
        /// </summary>
        public static PhotoEditView CreateEditView(
            TemplateDataManager templateDataManager,
            Canvas parentCanvas, bool isUIPreview) {
            var files = FileDialogUtil.FileOpenDialog(FileDialogUtil.ReadObject.Photo, false);
            if (files != null) {
                // Only the first returned path is used.
                var filepath = files[0];
                // The folder is stored before construction, so it is remembered even when the
                // image then proves unusable.
                AppConfig.SetDefaultPhotoDialogDir(Path.GetDirectoryName(filepath));

                var photo = new PhotoEditView(templateDataManager, parentCanvas, filepath, isUIPreview);
                if (photo.IsOutOfMemory) {
                    //CATCH-OUT OF MEMORY
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A09);
                }
                else if (photo.IsEmpty) {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                }
                return photo.IsEmpty ? null : photo;
            }

            return null;
        }

        /// <summary>
        /// Rebuilds a view from an existing template item. Load shows no alerts and returns the
        /// view even when IsOutOfMemory is set, but returns null for an otherwise empty view. Copy
        /// and Move first point the passed item's CachePath, overwritten in place, at a file in the
        /// working data; they then build the view and alert like the file-dialog overload. Any
        /// other type returns null.
        /// </summary>
        public static PhotoEditView CreateEditView(TemplateDataManager templateDataManager,
            TemplateItemBase templateItem, Canvas parentCanvas, TemplateType templateType, bool isUIPreview) {
            if (templateType == TemplateType.Load) {
                var photo = new PhotoEditView(templateDataManager, templateItem, parentCanvas, templateType, isUIPreview);
                if (photo.IsOutOfMemory) {
                    //CATCH-OUT OF MEMORY
                    return photo;
                }
                return photo.IsEmpty ? null : photo;
            }
            else if (templateType == TemplateType.Copy || templateType == TemplateType.Move) {
                var templatePhoto = templateItem as TemplatePhoto;
                var cachePath = "";
                if (templateType == TemplateType.Copy) {
                    // The copied item's image sits in the copy/paste cache under its stored name.
                    // AddResourceFile registers it as a new resource file and returns that file's
                    // path.
                    var copyFromPath = Path.Combine(CopyPasteCachePath, templatePhoto.CachePath);
                    cachePath = templateDataManager.AddResourceFile(copyFromPath, true);
                }
                else {
                    // For a move the file is already in the working directory, so only its full
                    // path is formed here.
                    cachePath = Path.Combine(templateDataManager.WorkingBaseDirPath, templatePhoto.CachePath);
                }
                // CachePath keeps only the bare file name; every reader combines it with a data
                // directory.
                templatePhoto.CachePath = Path.GetFileName(cachePath);

                var photo = new PhotoEditView(templateDataManager, templatePhoto, parentCanvas, templateType, isUIPreview);
                if (photo.IsOutOfMemory) {
                    //CATCH-OUT OF MEMORY
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A09);
                }
                else if (photo.IsEmpty) {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                }
                return photo.IsEmpty ? null : photo;
            }
            return null;
        }

        // ファイルを選択して生成
        public PhotoEditView(TemplateDataManager templateDataManager, Canvas parentCanvas, string file, bool isUIPreview)
            : base(templateDataManager, parentCanvas) {
            // The image is cached and decoded before any sizing, because CreateImagePath fills
            // ItemSize, ItemDefaultScale and the record's centre and scale, which
            // InitializeEditView then reads.
            InitializeComponent();

            TemplatePhoto = new TemplatePhoto();
            this.IsUIPreview = isUIPreview;
            // Thumbnail or UI-preview mode makes CreateImagePath decode at half the output canvas
            // instead of the print-size budget.
            this.IsThumbnail = templateDataManager.IsCreateThumbnailFlag;

            var image = CreateImagePath(file);
            // In multi-workspace editing the new photo goes into the first enabled workspace.
            if(ProjectManager.GetInstance().TemplateDataManager.IsMultiWorkspaseEdit() == true) {
                TemplatePhoto.workSpaceNumber = templateDataManager.EnableWorkSpaces[0];
            }
            // Does nothing when the image could not be built, which leaves the dock panel without
            // a Path.
            InitializeEditView(image);

            // Undo登録(新規)
            UpdateTemplateItem(new TemplatePhoto(TemplatePhoto));
            // The item state is handed over first, then an undo "add" entry keyed by ItemId is
            // recorded.
            this.RegisterUndoAdd();
        }

        // テンプレート情報から生成
        public PhotoEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas, TemplateType templateType, bool isUIPreview)
            : base(templateDataManager, templateItem, parentCanvas) {
            // The item is copied into TemplatePhoto and decoded. If the record already stores an
            // original size that differs from the file's, CreateImagePath returns null and no
            // image is added.
            InitializeComponent();

            TemplatePhoto = new TemplatePhoto(templateItem as TemplatePhoto);
            this.IsUIPreview = isUIPreview;
            this.IsThumbnail = templateDataManager.IsCreateThumbnailFlag;

            InitializeEditView(CreateImagePath(TemplatePhoto));

            // Loading stored data is not an edit, so only Copy or Move with a shown image records
            // an undo add.
            if (templateType != TemplateType.Load && !this.IsEmpty) {
                // Undo登録(新規)
                this.RegisterUndoAdd();
            }
        }

        /// <summary>
        /// A double-click opens the trim dialog with undo recording enabled.
        /// </summary>
        public override void DoubleClickEditView(Window ownerWindow) {
            base.DoubleClickEditView(ownerWindow);

            this.TrimPhoto();
        }

        /// <summary>
        /// Entry point used by shared UI; undo is recorded when the dialog is accepted.
        /// </summary>
        public override bool TrimPhoto() {
            return this.TrimPhoto(false);
        }

        public override bool ReplacePhoto() {
            return this.PhotoReplace();
        }

        /// <summary>
        /// Opens the crop editor on the cached file with the current crop and correction settings.
        /// On OK it stores the crop, records undo unless withoutUndo is set, and pushes the record.
        /// It then rebuilds the Path and resizes and recentres the view. The return value tells
        /// whether the dialog was accepted.
        /// </summary>
        public bool TrimPhoto(bool withoutUndo) {
            var dlg = new PhotoEditorDialog(
                Path.Combine(TemplateDataManager.TemplateDataDirPath, TemplatePhoto.CachePath), TemplatePhoto.crop, TemplatePhoto.apfInfo);
            dlg.Owner = GetOwnerWindow();
            dlg.ShowDialog();
            if (dlg.DialogResult == true) {
                var crop = dlg.Result;
                // An existing crop object is overwritten in place rather than replaced by the
                // dialog's object.
                if (TemplatePhoto.crop == null) {
                    TemplatePhoto.crop = crop;
                }
                else {
                    crop.CopyTo(TemplatePhoto.crop);
                }

                if (!withoutUndo) {
                    // Runs before UpdateTemplateItem, so the entry is built from TemplateItem as
                    // it stood before this trim.
                    this.RegisterUndoChange(TemplateItem as TemplatePhoto);
                }

                // 編集情報を更新
                this.UpdateTemplateItem(TemplatePhoto);

                // CreateImagePath recomputes ItemSize from the new crop. For example, a 4000×3000
                // original trimmed to a 2000×2000 square gives ItemSize 4000×4000, so the size
                // below is taken after that change.
                var crppedImagePath = CreateImagePath(TemplatePhoto);
                if (crppedImagePath != null) {

                    ImageDockPanel.Children.Clear();

                    var width = ItemSize.Width * TemplatePhoto.scale;
                    var height = ItemSize.Height * TemplatePhoto.scale;
                    Width = width;
                    Height = height;
                    SetPositionByCenter(this, TemplatePhoto.CenterX, TemplatePhoto.CenterY, width, height);
                    // Both limits are derived from ItemSize and must be recomputed after it
                    // changes.
                    MinItemSize = GetMinAddItemSize();
                    MaxItemSize = GetMaxAddItemSize();

                    ImageDockPanel.Children.Add(crppedImagePath);

                }

                //スライドショー設定変更情報を通知する
                if (SettingPropertyChanged != null) {
                    SettingPropertyChanged(this, new EventArgs());
                }
            }
            return dlg.DialogResult == true;
        }

        /// <summary>
        /// Returns false on cancel, or after an alert when the file cannot be read as an image.
        /// Otherwise it stores the folder and hands the file to ReplacePhoto.
        /// </summary>
        private bool PhotoReplace() {
            var files = FileDialogUtil.FileOpenDialog(FileDialogUtil.ReadObject.Photo, false);
            if (files == null) {
                return false;
            }
            var filepath = files[0];
            if (!ImageUtil.CanReadImage(filepath)) {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                return false;
            }
            AppConfig.SetDefaultPhotoDialogDir(Path.GetDirectoryName(filepath));
            return ReplacePhoto(filepath);
        }

        /// <summary>
        /// 写真を置き換え
        /// </summary>
        /// <param name="filePath">写真ファイルパス</param>
        public bool ReplacePhoto(string filePath, bool isUndo = false) {
            //置き換え前のキャッシュファイルの情報を取得
            string previousFilePath = Path.Combine(TemplateDataManager.WorkingBaseDirPath, TemplatePhoto.CachePath);
            // The replace keeps the on-canvas width. The old displayed size (ItemSize × scale) is
            // captured, the crop is rescaled to the new image, and the file is cached and decoded.
            // adjustScale then matches the new ItemSize to the old width. GetImageSize throws when
            // a size cannot be read, and nothing here catches it.
            Size previousImageSize = GetImageSize(previousFilePath);

            // 置き換え後の情報
            var imageSize = GetImageSize(filePath);

            //置き換え前のmm換算
            Size previousActualBeforeSize = new Size(
                ItemSize.Width * TemplatePhoto.scale,
                ItemSize.Height * TemplatePhoto.scale);

            //TrimNGとしない為にCropデータを調整して反映する
            AdjustCropData(imageSize, previousImageSize);

            //置き換え先の情報をセット
            TemplatePhoto.imagepath = StringUtil.ConvertSlashPathString(filePath);
            // The original size is set to the new image before CreateImagePath, so its size check
            // compares against the new file rather than the old one.
            TemplatePhoto.OriginalWidth = (int)imageSize.Width;
            TemplatePhoto.OriginalHeight = (int)imageSize.Height;
            // The new file is copied into the local cache and decoded with the adjusted crop and
            // current correction settings.
            var cachefile = ProjectManager.GetInstance().TemplateDataManager.FileCopyToLocal(filePath, true);
            var image = CreateImagePath(cachefile, TemplatePhoto.crop, TemplatePhoto.apfInfo);
            // On failure the displayed Path stays untouched.
            if (image == null) {
                return false;
            }
            TemplatePhoto.CachePath = Path.GetFileName(cachefile);

            // 画像補正処理の可否
            CanColorCorrection = ApfManager.IsApfApplicable(Path.Combine(TemplateDataManager.WorkingBaseDirPath, TemplatePhoto.CachePath));

            Selected(this, new EventArgs());

            //ScaleDown
            adjustScale(previousActualBeforeSize);

            //Viewerに反映
            image.Width *= TemplatePhoto.scale;
            // The Path comes back at unscaled ItemSize; multiplying by the chosen scale gives the
            // on-canvas size used to recentre the view.
            image.Height *= TemplatePhoto.scale;
            SetPositionByCenter(this, TemplatePhoto.CenterX, TemplatePhoto.CenterY, image.Width, image.Height);

            ImageDockPanel.Children.Clear();
            ImageDockPanel.Children.Add(image);

            if (SettingPropertyChanged != null) {
                SettingPropertyChanged(this, new EventArgs());
            }

            //調整後画像について再トリミング実施させる
            if (!TrimPhoto(false)) {
                //Trimしない場合
                this.RegisterUndoChange(TemplateItem as TemplatePhoto);
                // 編集情報を更新
                this.UpdateTemplateItem(TemplatePhoto);
            }

            // The trim dialog is opened for the replaced image. Accepting it records undo and
            // updates the item inside TrimPhoto; cancelling records both in the block above.
            // Either way the replace is recorded once.
            return true;
        }

        /// <summary>
        /// Max判定
        /// </summary>
        /// <param name="actualBeforeSize"></param>
        private void adjustScale(Size actualBeforeSize) {
            //置き換え後の規定倍率が最大倍率を超えている場合は、最大倍率で設定する)
            float afterScale = (float)(actualBeforeSize.Width / ItemSize.Width);
            // afterScale keeps the previous displayed width against the new ItemSize width. For
            // example, a previous width of 400 with a new ItemSize width of 2000 gives 0.2.
            // Results outside 0.2..8 are clamped, so 8000/500 = 16 becomes 8. Only the width is
            // matched; the height follows the new aspect ratio.
            if (afterScale > PHOTO_SCALE_MAX) {
                afterScale = PHOTO_SCALE_MAX;
            }
            if (afterScale < PHOTO_SCALE_MIN) {
                afterScale = PHOTO_SCALE_MIN;
            }

            TemplatePhoto.scale = afterScale;
        }

        /// <summary>
        /// Gets the pixel size for the image's orientation value through ImageUtil and throws when
        /// the size is Size.Empty.
        /// </summary>
        private Size GetImageSize(string imagePath) {
            ushort orientation = ImageUtil.GetImageOrientation(imagePath);
            Size orgSize = ImageUtil.GetImageOrgSize(imagePath, orientation);
            if (orgSize == Size.Empty) {
                throw new Exception();
            }
            return orgSize;
        }

        /// <summary>
        /// CropDataの調整
        /// </summary>
        /// <param name="imageSize"></param>
        /// <param name="previousImageSize"></param>
        private void AdjustCropData(Size imageSize, Size previousImageSize) {
            //置き換え前のTrimデータを取得
            var phptoTrim = TemplatePhoto.crop.Rect;
            // Maps the old crop onto the new image. The scale factor is the size ratio along
            // whichever axis changed more in absolute pixels. A crop that overflows the new image
            // is shrunk along the overflowing axis, keeping its aspect ratio. The offset keeps its
            // relative place within the free margin. TemplatePhoto.crop must be set.
            double x, y, w, h;

            double diffWidth = Math.Abs(imageSize.Width - previousImageSize.Width);
            double diffHeight = Math.Abs(imageSize.Height - previousImageSize.Height);

            double orgWidth = imageSize.Width / previousImageSize.Width;
            double orgHeight = imageSize.Height / previousImageSize.Height;

            // Example: previous 4000×3000 with crop (1000,500,2000,2000), new 2000×2000. diffW
            // 2000 > diffH 1000, so rate = 2000/4000 = 0.5, giving a crop size of 1000×1000.
            double rate = diffWidth > diffHeight ? orgWidth : orgHeight;

            //置き換え前のTirm値を拡大する
            w = phptoTrim.Width * rate;
            h = phptoTrim.Height * rate;

            double wOff = w - imageSize.Width;
            double hOff = h - imageSize.Height;

            //拡大後の数字のほうが大きい場合の調整処理を実施
            double rateOff = 1.0d;
            // Only the axis with the larger overflow is corrected. Example: previous 1000×1000
            // with a full crop, new 1500×1000. rate 1.5 gives 1500×1500, hOff = 500 > wOff = 0, so
            // h becomes 1000 and w = 1000 × (1500/1500) = 1000.
            if (wOff > hOff) {
                if (wOff > 0) {
                    rateOff = h / w;
                    w = w - wOff;
                    h = w * rateOff;
                }
            }
            else {
                if (hOff > 0) {
                    rateOff = w / h;
                    h = h - hOff;
                    w = h * rateOff;
                }
            }

            // Offsets start at 0 and stay there when the old crop touched the left or top edge, or
            // left no margin on that axis.
            x = 0; y = 0;
            double offsetWidth = previousImageSize.Width - phptoTrim.Width;
            double offsetHeight = previousImageSize.Height - phptoTrim.Height;

            // Continuing the first example: offsetWidth = 2000 and X = 1000, so x = (2000−1000) ×
            // 0.5 = 500; offsetHeight = 1000 and Y = 500, so y = 1000 × 0.5 = 500. The result is
            // (500,500,1000,1000).
            if (phptoTrim.X > 0 && offsetWidth > 0) {
                x = (imageSize.Width - w) * (phptoTrim.X / offsetWidth);
            }

            if (phptoTrim.Y > 0 && offsetHeight > 0) {
                y = (imageSize.Height - h) * (phptoTrim.Y / offsetHeight);
            }

            // All four values are truncated to integers.
            TemplatePhoto.crop.Rect = new Int32Rect((int)(x), (int)(y), (int)w, (int)h);
        }

        /// <summary>
        /// Sizes and centres the view from ItemSize × scale and copies the limits, rotation,
        /// z-order, id, effects and workspace from the record. It then adds the Path.
        /// CreateImagePath must already have run so that ItemSize and ItemDefaultScale are current.
        /// A null image leaves the view unsized and empty.
        /// </summary>
        private void InitializeEditView(FrameworkElement image) {
            if (image == null) {
                return;
            }

            var width = ItemSize.Width * TemplatePhoto.scale;
            var height = ItemSize.Height * TemplatePhoto.scale;
            Width = width;
            Height = height;
            SetPositionByCenter(this, TemplatePhoto.CenterX, TemplatePhoto.CenterY, width, height);
            MinItemSize = GetMinAddItemSize();
            MaxItemSize = GetMaxAddItemSize();
            ScaleMin = PHOTO_SCALE_MIN;
            // GetMaxScale reads MaxItemSize, so the limits above must be set first.
            ScaleMax = (float)GetMaxScale();
            IsMaintainAspectRatio = true;
            this.RotateAngle = TemplatePhoto.angle;
            this.ZOrderIndex = TemplatePhoto.zindex;
            this.ItemId = TemplatePhoto.itemId;
            // A missing effect record means 0 for both transparency and blur. The Work copies
            // start equal to the shown values.
            this.Transparency = this.WorkTransparency = (TemplatePhoto.effectInfo != null ? TemplatePhoto.effectInfo.Transparency : 0);
            this.Blur = this.WorkBlur = (TemplatePhoto.effectInfo != null ? TemplatePhoto.effectInfo.blur : 0);
            this.WorkSpaceNumber = TemplatePhoto.workSpaceNumber;

            SetDependencyProperty();

            ImageDockPanel.Children.Add(image);
        }

        /// <summary>
        /// 依存プロパティのセットを行う
        /// テンプレートファイルから起動した場合にも利用
        /// </summary>
        public void SetDependencyProperty() {
            //デペンデンシープロパティの設定値を一括でセットする
            IsSelectable = true;
            // Scale capability is the current scale divided by the default scale, checked against
            // PHOTO_SCALE_MIN and ScaleMax. For example, scale 0.1 with default 0.05 passes 2. The
            // Z-order buttons follow where the data manager places TemplateItem.
            IsRemovable = true;
            CanMove = false;                        //自由配置は不要
            CanDetileSetting = true;                //詳細設定は利用可能
            CanAlign = true;                        //整列可能
            CanChangeMovableState = true;           //自由配置状態の変更不要
            SetCanScale((float)(TemplatePhoto.scale) / _itemDefaultScale, PHOTO_SCALE_MIN, ScaleMax);             //スケール変更可能
            CanRotate = true;                       //回転可能
            CanZIndexUp = TemplateDataManager.CanMoveToUpper(this.TemplateItem); //Z-index移動の可否
            CanZIndexDown = TemplateDataManager.CanMoveToLower(this.TemplateItem);
            CanCropping = true;                     //クロップ有効
            CanPhotoReplace = true;                 //写真置き換え有効
            // Correction availability depends on the cached file under the working directory.
            CanColorCorrection = ApfManager.IsApfApplicable(Path.Combine(TemplateDataManager.WorkingBaseDirPath, TemplatePhoto.CachePath));   // 画像補正有効
        }

        /// <summary>
        /// Rebuilds the Path from the cached file under TemplateDataDirPath, using the record's
        /// crop and correction settings.
        /// </summary>
        private ShapePath CreateImagePath(TemplatePhoto templatePhoto) {
            var imagePath = Path.Combine(TemplateDataManager.TemplateDataDirPath, TemplatePhoto.CachePath);
            return CreateImagePath(imagePath, TemplatePhoto.crop, TemplatePhoto.apfInfo);
        }

        // ファイルを選択した場合
        private ShapePath CreateImagePath(string filePath) {
            // The picked file is copied to the local cache and decoded with no crop and no
            // correction. The record is then initialised with the default canvas centre, angle 0,
            // scale equal to the ItemDefaultScale just computed, frame 0, and a new
            // correction-settings object.
            var cachefile = ProjectManager.GetInstance().TemplateDataManager.FileCopyToLocal(filePath, true);
            var apfInfo = new TemplateApfInfo();
            var image = CreateImagePath(cachefile, null, null);
            if (image == null) {
                return null;
            }
            if (TemplatePhoto == null) {
                TemplatePhoto = new TemplatePhoto();
            }
            TemplatePhoto.imagepath = StringUtil.ConvertSlashPathString(filePath);
            TemplatePhoto.CachePath = Path.GetFileName(cachefile);
            TemplatePhoto.CenterX = (float)ConvertToCenterCordinateX(this.defaultCenter().X);
            TemplatePhoto.CenterY = (float)ConvertToCenterCordinateY(this.defaultCenter().Y);
            TemplatePhoto.angle = 0;
            // Must follow the decode, because ItemDefaultScale is set there.
            TemplatePhoto.scale = ItemDefaultScale;
            TemplatePhoto.frameIndex = 0;

            // The Path is brought to the default displayed size.
            image.Width *= TemplatePhoto.scale;
            image.Height *= TemplatePhoto.scale;
            TemplatePhoto.apfInfo = apfInfo;

            return image;
        }

        // テンプレート情報からPathを生成
        // 読み込み時・ウィンドウリサイズ・Trim・置き換え時
        private ShapePath CreateImagePath(string filePath, TemplatePhotoCrop templatePhotoCrop, TemplateApfInfo apfInfo) {

            // Decodes the file to a reduced bitmap, optionally through a temporary corrected copy,
            // clips it to the crop and returns a Path filled with it. Any exception yields null.
            // The temporary file is removed in finally. It sets OriginalWidth/Height, DecodeScale,
            // ItemDefaultScale and ItemSize as it goes.
            string apfFilePath = null;  // 画像補正済みファイルの保存先
            try {
                // 画像の Orientation 取得
                ushort imageOrientation = ImageUtil.GetImageOrientation(filePath);
                // 画像のオリジナルファイルのサイズを取得
                Size imageSize = ImageUtil.GetImageOrgSize(filePath, imageOrientation);
                // An unreadable size becomes an exception so that the catch returns null.
                if (imageSize == Size.Empty) {
                    throw new Exception();
                }
                // When the record already knows its original size, only a file with the same pixel
                // dimensions is accepted; any other file returns null.
                if (this.TemplatePhoto.OriginalWidth > 0 && this.TemplatePhoto.OriginalHeight > 0) {
                    if (this.TemplatePhoto.OriginalWidth != imageSize.Width || this.TemplatePhoto.OriginalHeight != imageSize.Height) {
                        return null;
                    }
                }
                this.TemplatePhoto.OriginalWidth = (int)imageSize.Width;
                this.TemplatePhoto.OriginalHeight = (int)imageSize.Height;

                // Preview and thumbnail rendering are capped at half the output canvas; otherwise
                // GetPrintingDecodeSize sets the cap.
                var maxDecodeSize = (IsUIPreview || IsThumbnail) ?
                    GetMaxDecodeSizeForUI() : GetPrintingDecodeSize(imageSize);

                // デコード後の縮小枚率
                double decodeScale = ImageUtil.CalculateReducedDecodeScale(new Size(imageSize.Width, imageSize.Height), maxDecodeSize, true);

                // 画像をデコードする際に利用する縮小指定サイズ
                int wh = (decodeScale != 0) ? Math.Max(1, (int)Math.Floor(imageSize.Width * decodeScale)) : 0;
                // wh is the decode width: the original width × decodeScale, floored and at least
                // 1. For example, 6000 × 0.25 gives 1500. A decodeScale of 0 passes 0 on.
                if (apfInfo != null) {
                    // The correction output targets the decode width unless the preview rule below
                    // raises it.
                    int apfTargetWh = wh;
                    ApfManager apfMgr = new ApfManager(filePath, apfInfo);
                    // Only valid settings create a temporary file with a unique name in the cache
                    // directory.
                    if (apfMgr.IsValid) {
                        // 一時ファイルを作成
                        apfFilePath = Path.Combine(CacheManager.GetInstance().CacheDirPath, "APF_TMP_" + Guid.NewGuid().ToString());
                        if (IsUIPreview) {
                            // 目標 ≦ 出力ファイルサイズ となる画像が補正プレビューに表示されることを保証する
                            if (apfInfo.mode == TemplateApfInfo.ModeEnum.hdr && imageSize.Width > 240 && imageSize.Height > 240) {
                                // In hdr preview with both sides above 240, the width target is
                                // raised. A landscape image whose scaled height would fall below
                                // 240 gets the width that yields a height of 250. For example,
                                // 4000×2000 with target 400 has a height of 200, so the target
                                // becomes 250/2000×4000 = 500. Any target still below 240 becomes
                                // 250.
                                if (imageSize.Width > imageSize.Height) {
                                    // 横方向の画像
                                    if ((apfTargetWh * imageSize.Height / imageSize.Width) < 240) {
                                        apfTargetWh = (int)(250.0 / imageSize.Height * imageSize.Width);
                                    }
                                }
                                if (apfTargetWh < 240) {
                                    apfTargetWh = 250;
                                }
                            }
                            // On success the corrected file is decoded instead of the source; on
                            // failure the source is used.
                            if (apfMgr.CreateApfImageFileForUI(apfFilePath, apfTargetWh)) {
                                filePath = apfFilePath;
                            }
                        }
                        else {
                            if (apfMgr.CreateApfImageFileForPrint(apfFilePath, apfTargetWh)) {
                                filePath = apfFilePath;
                            }
                        }
                        // When the corrected file is used with IsApplyReducedImageFile set, the
                        // decode orientation becomes 0. wh becomes 0 only when the target width
                        // was left unchanged.
                        if (filePath == apfFilePath && apfMgr.IsApplyReducedImageFile) {
                            // 目標サイズと元画像データでデコードした時のサイズが不一致の場合は回転が必要となるのでここで回転させる
                            if (apfTargetWh == wh) {
                                wh = 0;
                            }
                            imageOrientation = 0;
                        }
                    }
                    // Disposed after the temporary file has been written or skipped.
                    apfMgr.Dispose();
                }

                // 写真表示用の画像作成
                BitmapImage bmpImage = ImageUtil.GetBitmapImage(filePath, imageOrientation, wh);
                // A null bitmap also ends in the catch.
                if (bmpImage == null) {
                    throw new Exception();
                }

                LogUtil.GetInstance().I("OrgSize=" + imageSize + ", DPW=" + wh
                    + ", DecodeSize=" + bmpImage.PixelWidth + "," + bmpImage.PixelHeight + ", file=[" + filePath + "]");

                //処理用のwidh,heightは、デコード元の画像のwidhとheightをそのまま利用する
                int w = (int)imageSize.Width;
                // Crop and item sizes stay in original-image pixels, not decoded pixels;
                // DecodeScale converts between the two further down.
                int h = (int)imageSize.Height;

                //縮小率情報を保存（印刷・アップロード時の撮影サイズ補正に活用する）
                TemplatePhoto.DecodeScale = decodeScale;

                // Example: 4000×3000 on a 1000×1000 output canvas gives 0.125 and about 0.167, so
                // the default scale is 0.125.
                ItemDefaultScale = GetDefaultScale(new Size(w, h));

                //Clip
                //トリミング描画情報を調整（デコードされた画像のトリミング描画情報に座標値と縮小値を調整する）
                TemplatePhotoCrop crop;
                // No crop means the whole image with type 1. A given crop is copied, reset to full
                // when invalid, and each coordinate or size outside 0..image size is reset on its
                // own.
                if (templatePhotoCrop == null) {
                    crop = new TemplatePhotoCrop();
                    crop.type = 1;
                    crop.Rect = new Int32Rect(0, 0, (int)w, (int)h);
                }
                else {
                    crop = new TemplatePhotoCrop(templatePhotoCrop);
                    if (!crop.IsValid) {
                        crop.type = 1;
                        crop.Rect = new Int32Rect(0, 0, (int)w, (int)h);
                    }
                    Int32Rect rect = crop.Rect;
                    // Fields are checked one at a time, so X+Width can still exceed w; the clip
                    // bounds below correct that.
                    if (crop.Rect.X < 0 || crop.Rect.X > w) {
                        rect.X = 0;
                    }
                    if (crop.Rect.Y < 0 || crop.Rect.Y > h) {
                        rect.Y = 0;
                    }
                    if (crop.Rect.Width < 0 || crop.Rect.Width > w) {
                        rect.Width = (int)w;
                    }
                    if (crop.Rect.Height < 0 || crop.Rect.Height > h) {
                        rect.Height = (int)h;
                    }
                    crop.Rect = rect;
                }

                // The crop in original pixels is scaled by DecodeScale onto the bitmap and clamped
                // inside it. For example, (1000,500,2000,2000) at 0.25 on a 1000×750 bitmap gives
                // about (250,125,500,500).
                Int32Rect clipRect = crop.Rect;
                // An empty rectangle passes through unchanged, and CreateImageBrush then copies
                // the whole bitmap.
                if (!clipRect.IsEmpty) {
                    clipRect = ImageUtil.GetScaledInt32Rect(clipRect, TemplatePhoto.DecodeScale);
                    if (clipRect.X < 0 || clipRect.X > bmpImage.PixelWidth) {
                        clipRect.X = 0;
                    }
                    if (clipRect.Y < 0 || clipRect.Y > bmpImage.PixelHeight) {
                        clipRect.Y = 0;
                    }
                    if (clipRect.Width < 0 || clipRect.Width > bmpImage.PixelWidth) {
                        clipRect.Width = bmpImage.PixelWidth;
                    }
                    if (clipRect.Height < 0 || clipRect.Height > bmpImage.PixelHeight) {
                        clipRect.Height = bmpImage.PixelHeight;
                    }
                    // Width and height are shortened last so the rectangle ends inside the bitmap.
                    if (clipRect.X + clipRect.Width > bmpImage.PixelWidth) {
                        clipRect.Width = bmpImage.PixelWidth - clipRect.X;
                    }
                    if (clipRect.Y + clipRect.Height > bmpImage.PixelHeight) {
                        clipRect.Height = bmpImage.PixelHeight - clipRect.Y;
                    }
                }

                // Set the ImageBrush as the background of the Canvase
                ImageBrush brush = CreateImageBrush(bmpImage, clipRect);
                // A brush failure (IsOutOfMemory set) yields null.
                if (brush == null) {
                    return null;
                }

                // The geometry comes from the crop type and stretches to fill, so the clipped
                // bitmap spreads over the Path's full size.
                ShapePath path = new ShapePath();
                path.Data = TemplatePhotoCrop.GetCropTypePathData(crop.type);
                path.Fill = brush;
                path.Stretch = Stretch.Fill;
                path.SnapsToDevicePixels = true;
                //Widthの変更イベントを連携する
                path.SetBinding(FrameworkElement.WidthProperty, new Binding() {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath(FrameworkElement.WidthProperty),
                });
                //Heightの変更イベントを連携する
                path.SetBinding(FrameworkElement.HeightProperty, new Binding() {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath(FrameworkElement.HeightProperty),
                });

                // Trim後もTrim適用前のサイズを保つ
                double aspectRatio = (double)clipRect.Height / clipRect.Width;
                // Width and Height are bound two-way to the view, so sizes set here and scaled by
                // callers also size the view. The width is the original width and the height
                // follows the clip's aspect ratio. For example, w = 4000 with a 500×250 clip gives
                // 4000×2000, so trimming keeps the width.
                path.Width = w;
                path.Height = (int)(w * aspectRatio);
                ItemSize = new Size(path.Width, path.Height);

                return path;
            }
            catch {
                // Every failure, including the exceptions raised above for an unreadable size or
                // bitmap, ends as null.
                return null;
            }
            finally {
                // The corrected copy is only needed for the decode and is deleted whether or not
                // the decode succeeded.
                if (apfFilePath != null && File.Exists(apfFilePath)) {
                    File.Delete(apfFilePath);
                }
            }
        }

        /// <summary>
        /// イメージサイズを元に、デコード最大サイズを決める
        /// 印刷出力用（プレビュー・プリント用）
        /// </summary>
        /// <param name="imageSize"></param>
        /// <returns></returns>
        private Size GetPrintingDecodeSize(Size imageSize) {

            //100枚での利用を想定したデコード処理を適用
            int listCount = 1;                          //テンプレートにサブ写真登録数
            // A fixed budget of 25,000,000 is split evenly over the additional-photo count, or 1
            // when there are none. For example, 50 photos get 500,000 each. ImageUtil returns the
            // largest decode size within that budget.
            if (TemplateDataManager?.Data?.AdditionalPhotos != null && TemplateDataManager.Data.AdditionalPhotos.Count > 0) {
                listCount = TemplateDataManager.Data.AdditionalPhotos.Count;
            }
            int byteCount = (int)Math.Floor((double)(25000000 / listCount));
            return ImageUtil.GetMaxDecodeSize((int)imageSize.Width, (int)imageSize.Height, byteCount, 1);
        }

        /// <summary>
        /// UI Viewで利用するデコードサイズ
        /// </summary>
        /// <returns></returns>
        private Size GetMaxDecodeSizeForUI() {
            // Half the output canvas on each axis; for example, 2000×1400 gives 1000×700.
            return new Size(this.OutputCanvas.Width * 0.5, this.OutputCanvas.Height * 0.5);
        }

        // ImageBrush を生成
        private ImageBrush CreateImageBrush(BitmapImage bmpImage, Int32Rect rect) {
            // Copies the clip's pixels from the decoded bitmap into a WriteableBitmap of exactly
            // that size, so the brush shows only the cropped region. IsOutOfMemory is cleared on
            // entry and set when any step throws.
            IsOutOfMemory = false;
            if (bmpImage == null) {
                return null;
            }
            try {
                var clipRect = rect;
                if (clipRect == Int32Rect.Empty) {
                    clipRect = new Int32Rect(0, 0, bmpImage.PixelWidth, bmpImage.PixelHeight);
                }
                // Bytes per row, rounded up: 500 px at 32 bpp gives (16000+7)/8 = 2000.
                var stride = (clipRect.Width * bmpImage.Format.BitsPerPixel + 7) / 8;
                // The buffer holds stride × rows bytes; for example, 2000 × 500 rows is 1,000,000
                // bytes.
                byte[] pixels = new byte[stride * clipRect.Height];
                bmpImage.CopyPixels(clipRect, pixels, stride, 0);
                var writeBitmap = new WriteableBitmap(clipRect.Width, clipRect.Height, bmpImage.DpiX, bmpImage.DpiY, bmpImage.Format, bmpImage.Palette);
                writeBitmap.Lock();
                writeBitmap.WritePixels(new Int32Rect(0, 0, clipRect.Width, clipRect.Height), pixels, stride, 0);
                writeBitmap.Unlock();

                return new ImageBrush(writeBitmap);
            }
            catch {
                //CATCH-OUT OF MEMORY
                IsOutOfMemory = true;
                return null;
            }
        }

        /// <summary>
        /// Null settings are ignored. Otherwise the values are copied into the record's settings,
        /// which are created if missing, and the image is rebuilt. Undo is recorded from the
        /// previous TemplateItem before the record is pushed.
        /// </summary>
        public override void SetApf(TemplateApfInfo apfInfo) {
            if (apfInfo == null) {
                return;
            }

            if (TemplatePhoto.apfInfo == null) {
                TemplatePhoto.apfInfo = new TemplateApfInfo();
            }
            apfInfo.CopyTo(TemplatePhoto.apfInfo);

            ApplyApf();

            this.RegisterUndoApf(TemplateItem as TemplatePhoto);

            // 編集情報を更新
            this.UpdateTemplateItem(TemplatePhoto);
        }

        /// <summary>
        /// Replaces the record with a copy of the given item, pushes it and rebuilds the image,
        /// recording no undo.
        /// </summary>
        public override void SetApfWithoutUndo(TemplatePhoto templateItem) {
            TemplatePhoto = new TemplatePhoto(templateItem);
            this.UpdateTemplateItem(TemplatePhoto);

            ApplyApf();
        }

        /// <summary>
        /// Rebuilds only while a Path is shown, under a wait cursor. When the rebuild returns null,
        /// the old Path stays.
        /// </summary>
        private void ApplyApf() {
            // 補正データの反映
            ShapePath image = VisualUtil.FindVisualChild<ShapePath>(ImageDockPanel);
            if (image != null) {
                var dataManager = TemplateDataManager;
                Mouse.OverrideCursor = Cursors.Wait;
                var filePath = Path.Combine(dataManager.TemplateDataDirPath, TemplatePhoto.CachePath);
                ShapePath image2 = CreateImagePath(filePath, TemplatePhoto.crop, TemplatePhoto.apfInfo);
                if (image2 != null) {
                    // The rebuilt Path comes back at unscaled ItemSize; multiplying by scale
                    // restores the displayed size.
                    image2.Width *= TemplatePhoto.scale;
                    image2.Height *= TemplatePhoto.scale;
                    ImageDockPanel.Children.Clear();
                    ImageDockPanel.Children.Add(image2);
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Falls back to the working record when TemplateItem is not a photo. Items without a cache
        /// path are neither recorded for undo nor deleted. The undo entry is taken before the data
        /// manager removes the photo.
        /// </summary>
        public override void DeleteTemplate(CacheDataOption option) {
            var current = TemplateItem as TemplatePhoto;
            if (current == null) {
                current = TemplatePhoto;
            }

            if(current != null && current.CachePath != null) {
                this.RegisterUndoRemove(current, option);
                this.TemplateDataManager.DeletePhoto(current);
            }

        }

        /// <summary>
        /// The centre is refreshed from the view's position first, so both the undo snapshot path
        /// and the pushed record see the current location.
        /// </summary>
        protected override void UpdateTemplate(bool isUndo = true) {
            this.UpdateTemplateDataCenter();

            if (isUndo) {
                this.RegisterUndoChange(TemplateItem as TemplatePhoto);
            }

            // 編集情報を更新
            this.UpdateTemplateItem(TemplatePhoto);
        }

        protected override void UpdateTemplateDataCenter() {
            // カンバス内の中心座標を取得
            var editCenter = GetCenterPointInCenterCordinate();

            // Stored in centre-based canvas coordinates as float.
            TemplatePhoto.CenterX = (float)editCenter.X;
            TemplatePhoto.CenterY = (float)editCenter.Y;

        }

        /// <summary>
        /// Scale is read back from the first child of ImageDockPanel, which must be the Path, as
        /// its width over the ItemSize width. For example, 600/4000 gives 0.15. It then records
        /// undo, pushes the record and updates scale capability relative to the default scale.
        /// </summary>
        protected override void UpdateTemplateDataScale(EditViewItemBase.ScaleCheckTypes type) {
            FrameworkElement image = ImageDockPanel.Children[0] as FrameworkElement;
            TemplatePhoto.scale = (float)(image.Width / ItemSize.Width);

            var current = TemplateItem as TemplatePhoto;
            this.RegisterUndoChange(current);
            // 編集情報を更新
            this.UpdateTemplateItem(TemplatePhoto);

            // 拡大縮小可能判定
            float setValue = (float)(TemplatePhoto.scale / _itemDefaultScale);

            this.SetCanScale(setValue, PHOTO_SCALE_MIN, ScaleMax);
        }

        protected override void UpdateTemplateDataAngle() {
            // The angle is stored as a whole number, so 45.7 becomes 45.
            TemplatePhoto.angle = (int)RotateAngle;

            this.RegisterUndoChange(TemplateItem as TemplatePhoto);
            // 編集情報を更新
            this.UpdateTemplateItem(TemplatePhoto);
        }

        protected override void UpdateTemplateDataTransparency() {
            // The effect record is created on first use.
            if (TemplatePhoto.effectInfo == null) {
                TemplatePhoto.effectInfo = new TemplateEffectInfo();
            }
            TemplatePhoto.effectInfo.Transparency = Transparency;

            this.RegisterUndoChange(TemplateItem as TemplatePhoto);
            // 編集情報を更新
            this.UpdateTemplateItem(TemplatePhoto);
        }

        protected override void UpdateTemplateDataBlur() {
            // The effect record is created on first use, as for transparency.
            if (TemplatePhoto.effectInfo == null) {
                TemplatePhoto.effectInfo = new TemplateEffectInfo();
            }
            TemplatePhoto.effectInfo.blur = Blur;

            this.RegisterUndoChange(TemplateItem as TemplatePhoto);
            // 編集情報を更新
            this.UpdateTemplateItem(TemplatePhoto);
        }

        /// <summary>
        /// Copies the item, places its cached image in the copy/paste cache folder (created if
        /// needed), and moves the copy's centre to the default centre. File.Copy is called without
        /// overwrite, so an existing file of that name throws. CreateEditView with
        /// TemplateType.Copy reads the file back from this folder.
        /// </summary>
        public override TemplateItemBase GetCopyTemplateItem() {
            var templatePhoto = new TemplatePhoto(TemplatePhoto);

            //元写真情報をコピー
            string destFile = Path.Combine(TemplateDataManager.TemplateDataDirPath, templatePhoto.CachePath);
            string saveDir = CopyPasteCachePath;
            Directory.CreateDirectory(saveDir);
            saveDir = Path.Combine(saveDir, templatePhoto.CachePath);
            File.Copy(destFile, saveDir, false);

            //Item座標をセット
            templatePhoto.CenterX = (float)ConvertToCenterCordinateX(this.defaultCenter().X);
            templatePhoto.CenterY = (float)ConvertToCenterCordinateY(this.defaultCenter().Y);

            return templatePhoto;
        }

        public override void SetVisualPropertyWithoutUndo(TemplateItemBase templateItem) {
            if (templateItem == null)
                return;

            // Copies position, size, crop, file and z-order data from another photo record into
            // the working record. It then rebuilds the Path, syncs effects, size, angle and
            // z-order, and pushes the record without registering undo.
            var item_ = templateItem as TemplatePhoto;
            var templatePhoto = TemplatePhoto;
            templatePhoto.imagepath = item_.imagepath;
            templatePhoto.CachePath = item_.CachePath;
            templatePhoto.OriginalWidth = item_.OriginalWidth;
            templatePhoto.OriginalHeight = item_.OriginalHeight;
            templatePhoto.CenterX = item_.CenterX;
            templatePhoto.CenterY = item_.CenterY;
            templatePhoto.scale = item_.scale;
            templatePhoto.angle = item_.angle;
            templatePhoto.zindex = item_.zindex;
            templatePhoto.crop = item_.crop;

            // リサイズ後の再トリミングで refreshView -> SetVisualProperty -> SetVisualPropertyWithoutUndo の経路となる
            // 再生成しなければ表示されているトリミングが外部要因で変更される可能性がある
            var image = CreateImagePath(templatePhoto);
            if (image != null) {
                ImageDockPanel.Children.Clear();
                ImageDockPanel.Children.Add(image);
            }

            // Effect info follows the source: it is created when the source has one and dropped
            // when it does not, and the values are then copied.
            if (item_.effectInfo != null && templatePhoto.effectInfo == null) {
                // propetyPanel→visualView の系路には入らない（この呼出しまでに処理済みだから）
                templatePhoto.effectInfo = new TemplateEffectInfo();
            }
            if (item_.effectInfo == null && templatePhoto.effectInfo != null) {
                // これも propetyPanel→visualView の系路には入らない（この呼出しまでに処理済みだから）
                templatePhoto.effectInfo = null;
            }
            if (item_.effectInfo != null) {
                templatePhoto.effectInfo.transparency = item_.effectInfo.transparency;
                templatePhoto.effectInfo.blur = item_.effectInfo.blur;
            }
            this.Transparency = (templatePhoto.effectInfo != null ? templatePhoto.effectInfo.transparency : 0);
            this.Blur = (templatePhoto.effectInfo != null ? templatePhoto.effectInfo.blur : 0);

            // reflect to the current property
            this.Width = ItemSize.Width * templatePhoto.scale;
            this.Height = ItemSize.Height * templatePhoto.scale;
            SetPositionByCenter(this, templatePhoto.CenterX, templatePhoto.CenterY, this.Width, this.Height);
            this.RotateAngle = templatePhoto.angle;

            // reflect to front-end.
            if (this.ZOrderIndex != templatePhoto.zindex) {
                // The data manager performs the move, and the record takes the index the manager
                // settled on.
                this.TemplateDataManager.MoveZOrder(this.TemplateItem, templatePhoto.zindex);
                templatePhoto.zindex = this.TemplateItem.zindex;
            }

            // 拡大縮小可能判定
            templatePhoto.scale = (float)(this.Width / ItemSize.Width);

            // Scale is re-derived from the width just set, so it matches what is shown.
            this.SetCanScale((float)(templatePhoto.scale / _itemDefaultScale), PHOTO_SCALE_MIN, ScaleMax);

            this.UpdateTemplateItem(templatePhoto);
            InvalidateVisual();
        }

        protected override void UpdateWorkTemplateZIndex() {
            // Keeps the working record's z-index in line with TemplateItem after the data manager
            // reorders items.
            TemplatePhoto.zindex = this.TemplateItem.zindex;
        }

        public override void MoveToLower() {
            if (!CanZIndexDown) {
                return;
            }
            // A snapshot is taken before the move, and undo is recorded only when the index
            // actually changed.
            var current = new TemplatePhoto(TemplateItem as TemplatePhoto);
            if (current == null) {
                return;
            }
            this.TemplateDataManager.MoveToLower(TemplateItem);
            if (current.zindex != TemplateItem.zindex) {
                RegisterUndoChange(current);
            }
        }

        public override void MoveToUpper() {
            if (!CanZIndexUp) {
                return;
            }
            // Same pattern as MoveToLower, in the other direction.
            var current = new TemplatePhoto(TemplateItem as TemplatePhoto);
            if (current == null) {
                return;
            }
            this.TemplateDataManager.MoveToUpper(TemplateItem);
            if (current.zindex != TemplateItem.zindex) {
                RegisterUndoChange(current);
            }
        }

        public override void RegisterUndoChange() {
            // Records the current TemplateItem as the undo point.
            var before = new TemplatePhoto(TemplateItem as TemplatePhoto);
            if (before == null) {
                return;
            }
            this.RegisterUndoChange(before);
        }

        protected float GetDefaultScale(Size size) {
            // Fits the image into half the output canvas and never enlarges it. For example,
            // 400×300 on a 1000×1000 canvas gives 1.25 and about 1.67, so the result is 1.
            float defaultWidthScale = (float)((OutputCanvasSize.Width / size.Width) * 0.50);
            float defaultHeightScale = (float)((OutputCanvasSize.Height / size.Height) * 0.50);

            if (defaultWidthScale >= 1 && defaultHeightScale >= 1) {
                return 1;
            }

            return Math.Min(defaultWidthScale, defaultHeightScale);
        }

        public override void ScaleDownEditViewItem() {
            // Size steps are taken from the default size, not the current one: the view becomes
            // ItemSize × (default scale × step). The view is then recentred and
            // UpdateTemplateDataScale reads the new scale back, all between the resize start and
            // finish events.
            OnActionStarted(ActionEventArgs.ActionType.Resize);

            float currentItemWidth = (float)_itemSize.Width * this._itemDefaultScale;
            float step = GetDownScale(currentItemWidth);

            this.Width = ItemSize.Width * (_itemDefaultScale * step);
            this.Height  = ItemSize.Height * (_itemDefaultScale * step);

            SetPositionByCenter(this, TemplatePhoto.CenterX, TemplatePhoto.CenterY, this.Width, this.Height);

            UpdateTemplateDataScale(ScaleCheckTypes.Down);

            OnActionFinished(ActionEventArgs.ActionType.Resize);
        }

        public override void ScaleUpEditViewItem() {
            // Mirror of the scale-down path, using GetUpScale.
            OnActionStarted(ActionEventArgs.ActionType.Resize);

            float currentItemWidth = (float)_itemSize.Width * this._itemDefaultScale;
            float step = GetUpScale(currentItemWidth);

            this.Width = ItemSize.Width * (_itemDefaultScale * step);
            this.Height = ItemSize.Height * (_itemDefaultScale * step);

            SetPositionByCenter(this, TemplatePhoto.CenterX, TemplatePhoto.CenterY, this.Width, this.Height);

            UpdateTemplateDataScale(ScaleCheckTypes.Up);

            OnActionFinished(ActionEventArgs.ActionType.Resize);
        }

        /// <summary>
        /// 配置時の最少サイズを取得
        /// </summary>
        /// <returns></returns>
        private Size GetMinAddItemSize() {
            // Width,Heightで大きいほうのScaleが最少になるように設定する
            double width = this.ItemSize.Width * this.ItemDefaultScale * this.PHOTO_SCALE_MIN;
            // Each axis is PHOTO_SCALE_MIN × the default size. For example, ItemSize 4000×3000 at
            // default 0.125 gives 100×75.
            double height = this.ItemSize.Height * this.ItemDefaultScale * this.PHOTO_SCALE_MIN;

            return new System.Windows.Size(width, height);
        }
        /// <summary>
        /// 配置時の最大サイズを取得
        /// </summary>
        /// <returns></returns>
        private Size GetMaxAddItemSize() {
            // Width,Heightで大きほうのScaleが最大になるように設定する
            double width = this.ItemSize.Width * 10 * this.PHOTO_SCALE_MAX;
            // Each axis starts at ItemSize × 10 × PHOTO_SCALE_MAX (80×). The longer side is then
            // capped at 999.90 mm converted to pixels, and the other side follows the ratio. For
            // example, 4000×2000 is capped to (max, max/2).
            double height = this.ItemSize.Height * 10 * this.PHOTO_SCALE_MAX;

            //縦横比を計算する
            double ratio = (double)width / height;
            var maxMm = System.Math.Round(ScreenUtil.MM2PX(999.90));

            //最終of仕上りサイズが999.90より大きくならないように整理する
            //（縦横比率をキープしながら、仕上りサイズが999.90(mm)を超えないSizeを設定する）
            double finalWidth = width;
            double finalHeight = height;
            if (width > height) {
                if (width > maxMm) {
                    finalWidth = maxMm;
                    finalHeight = maxMm / ratio;
                }
            }
            else {
                if (height > maxMm) {
                    finalWidth = maxMm * ratio;
                    finalHeight = maxMm;
                }
            }

            return new Size(finalWidth, finalHeight);
        }

        /// <summary>
        /// Turns MaxItemSize into a factor over the default size along the longer side. For
        /// example, a maximum width of 4000 over a default width of 500 gives 8. MaxItemSize must
        /// already be current.
        /// </summary>
        private double GetMaxScale() {
            double maxScale;
            if (this.ItemSize.Width > this.ItemSize.Height) {
                maxScale = this.MaxItemSize.Width / (this.ItemSize.Width * this.ItemDefaultScale);
            }
            else {
                maxScale = this.MaxItemSize.Height / (this.ItemSize.Height * this.ItemDefaultScale);
            }

            return maxScale;
        }

        private void RegisterUndoAdd() {
            // Nothing is recorded without a parent control. While the UndoManager is reserving,
            // the command joins the reserved list instead of being pushed.
            if (ParentEditViewControl == null) {
                return;
            }
            if (ProjectManager.GetInstance().UndoManager.IsReserving) {
                ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(new Util.UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoAddDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(
                        ItemId)));
            }
            else {
                ProjectManager.GetInstance().UndoManager.Push(new Util.UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoAddDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(
                        ItemId)));
            }
        }

        /// <summary>
        /// Stores a copy of the given before-state with ItemId under the change command and lists
        /// its cache file under removePhotoFiles.
        /// </summary>
        private void RegisterUndoChange(TemplatePhoto before) {
            if (ParentEditViewControl == null) {
                return;
            }
            var current = new TemplatePhoto(before);

            if (ProjectManager.GetInstance().UndoManager.IsReserving) {
                ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(new Util.UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoChangeDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(
                        ItemId, new TemplatePhoto(current)), removePhotoFiles: new string[] { current.CachePath }));
            }
            else {
                ProjectManager.GetInstance().UndoManager.Push(new Util.UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoChangeDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(
                        ItemId, new TemplatePhoto(current)), removePhotoFiles: new string[] { current.CachePath }));
            }
        }

        /// <summary>
        /// Also captures the z-index list of the item's workspace at removal time, alongside a copy
        /// of the removed item.
        /// </summary>
        private void RegisterUndoRemove(TemplatePhoto current, CacheDataOption option) {
            if (ParentEditViewControl == null) {
                return;
            }

            var cloneItem = new TemplatePhoto(current);
            List<ItemZindex> myZIndexlst = ItemSelectManager.GetInstance().GetItemZindexInSameWorkSpace(cloneItem.workSpaceNumber);

            if (ProjectManager.GetInstance().UndoManager.IsReserving) {
                ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(new Util.UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoRemoveDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(
                        ItemId, new TemplatePhoto(cloneItem), zIndexlst: myZIndexlst), removePhotoFiles: new string[] { cloneItem.CachePath }));
            }
            else {
                ProjectManager.GetInstance().UndoManager.Push(new Util.UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoRemoveDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(
                        ItemId, new TemplatePhoto(cloneItem), zIndexlst: myZIndexlst), removePhotoFiles: new string[] { cloneItem.CachePath }));
            }
        }

        /// <summary>
        /// Same pattern as RegisterUndoChange, but with the correction-settings command and no file
        /// list.
        /// </summary>
        private void RegisterUndoApf(TemplatePhoto before) {
            if (ParentEditViewControl == null) {
                return;
            }
            var current = new TemplatePhoto(before);

            if (ProjectManager.GetInstance().UndoManager.IsReserving) {
                ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(new Util.UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoApfDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(
                        ItemId, new TemplatePhoto(current))));
            }
            else {
                ProjectManager.GetInstance().UndoManager.Push(new Util.UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoApfDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(
                        ItemId, new TemplatePhoto(current))));
            }
        }
    }
}
