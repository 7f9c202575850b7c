/*
 * Shows one image frame of a template, either empty as a dashed gray rectangle or holding a photo
 * placed by its center, scale and angle and clipped to the frame. The bitmap is decoded at frame
 * size for previews and thumbnails and at full size for print, optionally after color correction
 * through a temporary file. Scale is stored relative to the photo's DPI-aware size and is limited
 * to 0.2 to 8 times the scale that fills the frame. Each edit updates TemplatePhoto, registers
 * undo with the parent control and pushes the photo through UpdateTemplateItem; the WithoutUndo
 * methods skip undo.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// テンプレートの画像枠と、枠に入れた写真 Viewクラス。
    /// 写真があるときは写真の位置・大きさで置き、枠の外は切り取る。無いときは枠そのものを表示する
    /// </summary>
    internal class ImageEditView : PhotoEditViewBase
    {
        /// <summary>
        /// The limits are multiples of ItemDefaultScale, not absolute scales. For example, with a
        /// default of 1.5 the photo may range from 0.3 to 12.
        /// </summary>
        private const float PHOTO_SCALE_MIN = 0.2f;
        private const float PHOTO_SCALE_MAX = 8f;

        /// <summary>
        /// 写真を入れた・外したときの通知
        /// </summary>
        public event RoutedEventHandler ImageAdded;
        public event RoutedEventHandler ImageRemoved;

        /// <summary>
        /// 画像枠
        /// </summary>
        public TemplateImageFrame TemplateImage { get; set; }

        /// <summary>
        /// 写真の撮影日時ビュー
        /// </summary>
        public DateTimeEditView DateTimeEditView { get; set; }

        /// <summary>
        /// 写真が枠を埋める倍率
        /// </summary>
        public float ItemDefaultScale { get; private set; } = 1;

        /// <summary>
        /// 倍率1の写真の大きさ(DPIを考えた大きさ。倍率はこれに対して持つ)
        /// </summary>
        private Size _itemSize;

        public override bool IsEmpty
        {
            get { return TemplatePhoto == null; }
        }

        /// <summary>
        /// 空の画像枠
        /// </summary>
        public static ImageEditView CreateEditView(TemplateDataManager templateDataManager, Canvas parentCanvas, TemplateImageFrame imageFrame, bool isUIPreview)
        {
            // Always returns a view, built with no photo so it shows the empty frame.
            return new ImageEditView(templateDataManager, null, parentCanvas, imageFrame, isUIPreview);
        }

        /// <summary>
        /// 写真の入った画像枠。写真を表示できないときはnull
        /// </summary>
        public static ImageEditView CreateEditView(TemplateDataManager templateDataManager, TemplatePhoto photo, Canvas parentCanvas, TemplateImageFrame imageFrame, bool isUIPreview)
        {
            var view = new ImageEditView(templateDataManager, photo, parentCanvas, imageFrame, isUIPreview);
            // Unlike the constructor, which falls back to an empty frame, this returns null when
            // the photo cannot be displayed.
            return view.IsEmpty ? null : view;
        }

        public ImageEditView(TemplateDataManager templateDataManager, TemplatePhoto photo, Canvas parentCanvas, TemplateImageFrame imageFrame, bool isUIPreview)
            : base(templateDataManager, photo, parentCanvas)
        {
            InitializeComponent();

            TemplateImage = imageFrame;
            IsUIPreview = isUIPreview;
            IsThumbnail = templateDataManager.IsCreateThumbnailFlag;
            ItemId = imageFrame.itemId;
            WorkSpaceNumber = imageFrame.workSpaceNumber;
            IsMaintainAspectRatio = true;
            // The clip depends on the final position and size, so it is recomputed after every
            // layout pass; SetClipRect returns early when nothing changed.
            LayoutUpdated += (sender, e) => SetClipRect();

            // ShowPhoto receives a new TemplatePhoto built from the argument and fills in
            // placement on that object; on failure the item is cleared and the frame is shown
            // empty.
            if (photo == null || !ShowPhoto(new TemplatePhoto(photo)))
            {
                UpdateTemplateItem(null);
                ShowEmptyFrame();
            }
        }

        #region 表示
        /// <summary>
        /// 写真を表示する。表示できなければfalse
        /// </summary>
        private bool ShowPhoto(TemplatePhoto photo)
        {
            // CreateImage also sets _itemSize, which the scale arithmetic below depends on.
            var image = CreateImage(photo);
            if (image == null)
            {
                return false;
            }

            TemplatePhoto = photo;
            IconDockPanel.Children.Clear();
            ImageDockPanel.Children.Clear();
            ImageDockPanel.Children.Add(image);

            // 枠を埋める(fitなら収める)倍率を既定とする
            bool isSideways = Math.Abs(photo.angle - TemplateImage.angle) % 180 == 90;
            // A 90 or 270 degree difference between photo and frame angles swaps the frame's
            // sides, since abs(-270) % 180 is also 90. Other angles, such as 45, are treated as
            // upright.
            double frameWidth = isSideways ? TemplateImage.Height : TemplateImage.Width;
            double frameHeight = isSideways ? TemplateImage.Width : TemplateImage.Height;
            double widthScale = frameWidth / _itemSize.Width;
            double heightScale = frameHeight / _itemSize.Height;
            // For a 400x300 item in a 200x200 frame, the width and height scales are 0.5 and
            // 0.667. Fill takes 0.667 (267x200, covering the frame) and fit takes 0.5 (200x150,
            // inside it).
            ItemDefaultScale = (float)(TemplateImage.fitting == TemplateImageFrame.Fitting.fit ? Math.Min(widthScale, heightScale) : Math.Max(widthScale, heightScale));

            // A scale of zero or less marks a photo that has never been placed in a frame.
            if (photo.scale <= 0)
            {
                // 初めて枠に入れた写真は枠の中央に枠を埋める大きさで置く
                photo.scale = ItemDefaultScale;
                // Center coordinates are converted from the frame's canvas center to the
                // center-based system in which the photo stores them.
                photo.angle = TemplateImage.angle;
                photo.CenterX = (float)ConvertToCenterCordinateX(TemplateImage.Left + TemplateImage.Width / 2.0);
                photo.CenterY = (float)ConvertToCenterCordinateY(TemplateImage.Top + TemplateImage.Height / 2.0);
            }

            // Displayed size is always the DIP size times the stored scale.
            SetPositionByCenter(this, photo.CenterX, photo.CenterY, _itemSize.Width * photo.scale, _itemSize.Height * photo.scale);
            RotateAngle = photo.angle;
            ZOrderIndex = photo.zindex;
            // Pixel bounds for interactive resizing, matching the relative limits set just below.
            MinItemSize = new Size(_itemSize.Width * ItemDefaultScale * PHOTO_SCALE_MIN, _itemSize.Height * ItemDefaultScale * PHOTO_SCALE_MIN);
            MaxItemSize = new Size(_itemSize.Width * ItemDefaultScale * PHOTO_SCALE_MAX, _itemSize.Height * ItemDefaultScale * PHOTO_SCALE_MAX);
            ScaleMin = PHOTO_SCALE_MIN;
            ScaleMax = PHOTO_SCALE_MAX;
            // A photo without effect info shows with zero transparency and blur.
            Transparency = WorkTransparency = photo.effectInfo != null ? photo.effectInfo.Transparency : 0;
            Blur = WorkBlur = photo.effectInfo != null ? photo.effectInfo.blur : 0;

            SetDependencyProperty();
            return true;
        }

        /// <summary>
        /// 写真の無い画像枠を表示する
        /// </summary>
        private void ShowEmptyFrame()
        {
            // Clearing TemplatePhoto makes IsEmpty true, which SetDependencyProperty uses to
            // disable photo-only actions.
            TemplatePhoto = null;
            ImageDockPanel.Children.Clear();
            IconDockPanel.Children.Clear();
            IconDockPanel.Children.Add(new System.Windows.Shapes.Rectangle
            {
                Fill = new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80)),
                Stroke = Brushes.Gray,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection(new double[] { 4, 4 }),
            });
            // An empty frame occupies exactly the frame's rectangle and angle, so no clip is
            // needed.
            Width = TemplateImage.Width;
            Height = TemplateImage.Height;
            Canvas.SetLeft(this, TemplateImage.Left);
            Canvas.SetTop(this, TemplateImage.Top);
            RotateAngle = TemplateImage.angle;
            Clip = null;
            Transparency = WorkTransparency = 0;
            Blur = WorkBlur = 0;
            SetDependencyProperty();
        }

        /// <summary>
        /// 写真の画像を作る(画像補正があれば補正した画像)
        /// </summary>
        private Image CreateImage(TemplatePhoto photo)
        {
            string apfFilePath = null;
            try
            {
                // CachePath holds only a file name, resolved against TemplateDataDirPath.
                string filePath = Path.Combine(TemplateDataManager.TemplateDataDirPath, photo.CachePath);
                ushort orientation = ImageUtil.GetImageOrientation(filePath);
                // 倍率は印刷や自動レイアウトと同じくDPIを考えた大きさ(DIP)に対して持ち、元の大きさ(ピクセル)はデコードに使う
                if (!ImageUtil.GetImageSize(filePath, orientation, out Size imageSize, out Size dpiSize))
                {
                    return null;
                }
                // The original pixel size is stored on the photo, while _itemSize keeps the DIP
                // size used for scaling.
                photo.OriginalWidth = (int)imageSize.Width;
                photo.OriginalHeight = (int)imageSize.Height;
                _itemSize = dpiSize;

                // プレビュー・サムネイルは枠の大きさまで、印刷は元の大きさでデコードする
                Size maxDecodeSize = (IsUIPreview || IsThumbnail) ? new Size(TemplateImage.Width, TemplateImage.Height) : imageSize;
                // A decode scale of 0 gives a width of 0, which is passed on unchanged. Otherwise
                // the width is floored and kept at least 1; for example, 4000 px at 0.05 gives
                // 200.
                double decodeScale = ImageUtil.CalculateReducedDecodeScale(imageSize, maxDecodeSize, true);
                int wh = (decodeScale != 0) ? Math.Max(1, (int)Math.Floor(imageSize.Width * decodeScale)) : 0;
                photo.DecodeScale = decodeScale;

                if (photo.apfInfo != null)
                {
                    var apfManager = new ApfManager(filePath, photo.apfInfo);
                    if (apfManager.IsValid)
                    {
                        // A GUID gives each corrected image its own temporary name, and the
                        // finally block deletes it on every exit path.
                        apfFilePath = Path.Combine(CacheManager.GetInstance().CacheDirPath, "APF_TMP_" + Guid.NewGuid().ToString());
                        bool created = IsUIPreview ? apfManager.CreateApfImageFileForUI(apfFilePath, wh) : apfManager.CreateApfImageFileForPrint(apfFilePath, wh);
                        if (created)
                        {
                            filePath = apfFilePath;
                            // When the manager reports IsApplyReducedImageFile, the corrected file
                            // is loaded with decode width and orientation both 0.
                            if (apfManager.IsApplyReducedImageFile)
                            {
                                wh = 0;
                                orientation = 0;
                            }
                        }
                    }
                    // Disposed whether or not it was valid or produced a file.
                    apfManager.Dispose();
                }

                // The flag is reset before each decode and set only by the out-of-memory handler
                // below.
                IsOutOfMemory = false;
                BitmapImage bitmap = ImageUtil.GetBitmapImage(filePath, orientation, wh);
                if (bitmap == null)
                {
                    return null;
                }
                return new Image { Source = bitmap, Stretch = Stretch.Fill };
            }
            catch (OutOfMemoryException)
            {
                IsOutOfMemory = true;
                return null;
            }
            catch
            {
                // Every other failure also yields null, which callers treat as "show the empty
                // frame".
                return null;
            }
            finally
            {
                if (apfFilePath != null && File.Exists(apfFilePath))
                {
                    File.Delete(apfFilePath);
                }
            }
        }

        /// <summary>
        /// 写真を画像枠の形に切り取る
        /// </summary>
        public void SetClipRect()
        {
            // Nothing is clipped without a photo, a frame or a positive size, which also covers
            // layout passes before sizing.
            if (TemplatePhoto == null || TemplateImage == null || Width <= 0 || Height <= 0)
            {
                return;
            }

            // 枠の矩形(キャンバス座標、枠の回転込み)を、このアイテムの座標に変換する
            var frame = new Rect(TemplateImage.Left, TemplateImage.Top, TemplateImage.Width, TemplateImage.Height);
            // The frame is rotated about its own center in canvas coordinates, shifted by this
            // item's top-left, then rotated back by the item's angle about its center. This gives
            // the frame in the item's local coordinates.
            var matrix = new Matrix();
            matrix.RotateAt(TemplateImage.angle, frame.X + frame.Width / 2, frame.Y + frame.Height / 2);
            Point leftTop = GetTopLeftPoint();
            matrix.Translate(-leftTop.X, -leftTop.Y);
            matrix.RotateAt(-RotateAngle, Width / 2, Height / 2);

            var clip = Clip as RectangleGeometry;
            // Skips reassigning Clip when the rectangle and transform are unchanged, since
            // LayoutUpdated calls this repeatedly.
            if (clip != null && clip.Rect == frame && clip.Transform is MatrixTransform current && current.Matrix == matrix)
            {
                return;
            }
            Clip = new RectangleGeometry(frame, 0, 0, new MatrixTransform(matrix));
        }

        public void SetDependencyProperty()
        {
            // An empty frame can be selected but not removed, rotated, replaced, corrected or
            // scaled; moving, aligning and z-order changes are off even with a photo.
            bool hasPhoto = !IsEmpty;
            IsSelectable = true;
            IsRemovable = false;
            CanUniqueRemove = hasPhoto;
            CanMove = false;
            CanChangeMovableState = hasPhoto;
            CanDetileSetting = hasPhoto;
            CanAlign = false;
            CanRotate = hasPhoto;
            CanZIndexUp = false;
            CanZIndexDown = false;
            CanMultiSelect = false;
            CanMoveWorkSpace = false;
            CanMoveCenter = false;
            CanCropping = false;
            CanPhotoReplace = hasPhoto;
            // Color correction is checked against the copy under WorkingBaseDirPath.
            CanColorCorrection = hasPhoto && ApfManager.IsApfApplicable(Path.Combine(TemplateDataManager.WorkingBaseDirPath, TemplatePhoto.CachePath));
            if (hasPhoto)
            {
                // The ratio to the fill scale is what SetCanScale compares with the 0.2 and 8
                // limits.
                SetCanScale(TemplatePhoto.scale / ItemDefaultScale, PHOTO_SCALE_MIN, PHOTO_SCALE_MAX);
            }
            else
            {
                CanScaleUp = false;
                CanScaleDown = false;
            }
        }
        #endregion

        #region 写真の出し入れ
        /// <summary>
        /// 写真を入れる(元に戻すには登録しない)。photoはテンプレートデータに登録済みのもの
        /// </summary>
        public void SetPhotoWithoutUndo(TemplatePhoto photo)
        {
            // The item is cleared and then assigned before display. If display fails it is cleared
            // again, and ImageAdded is not raised.
            UpdateTemplateItem(null);
            UpdateTemplateItem(photo);
            if (!ShowPhoto(new TemplatePhoto(photo)))
            {
                UpdateTemplateItem(null);
                ShowEmptyFrame();
                return;
            }
            // TemplatePhoto is now the displayed copy with its placement filled in, so that copy
            // is what gets stored.
            UpdateTemplateItem(TemplatePhoto);
            ImageAdded?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>
        /// 写真を外す(元に戻すには登録しない)
        /// </summary>
        public void DeleteTemplateWithoutUndo()
        {
            // An empty frame makes this a no-op, and ImageRemoved is not raised.
            if (TemplatePhoto == null)
            {
                return;
            }
            UpdateTemplateItem(null);
            ShowEmptyFrame();
            ImageRemoved?.Invoke(this, new RoutedEventArgs());
        }

        public override void RemoveItem()
        {
            // Removing the item only empties the frame; the view stays and no undo is registered.
            DeleteTemplateWithoutUndo();
        }

        public override bool CanCutStatus()
        {
            return !IsEmpty;
        }

        public override void DeleteTemplate(CacheDataOption option = CacheDataOption.Remove)
        {
            var current = TemplateItem as TemplatePhoto;
            if (current == null)
            {
                return;
            }
            // The undo snapshot and cache path are captured before the photo is deleted from the
            // template data.
            RegisterUndo(ParentEditViewControl?.UndoRemoveDelegateCommand, new TemplatePhoto(current), null, new string[] { current.CachePath });
            TemplateDataManager.DeletePhoto(current);
        }

        public override bool ReplacePhoto()
        {
            // Null means the dialog was cancelled; only the first file is used because
            // multi-select is off.
            var files = FileDialogUtil.FileOpenDialog(FileDialogUtil.ReadObject.Photo, false);
            if (files == null)
            {
                return false;
            }
            if (!ImageUtil.CanReadImage(files[0]))
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                return false;
            }
            // The folder is remembered only after the file proves readable.
            AppConfig.SetDefaultPhotoDialogDir(Path.GetDirectoryName(files[0]));
            return ReplacePhoto(files[0]);
        }

        /// <summary>
        /// 枠の写真を指定したファイルに入れ替える
        /// </summary>
        public void UpdateEditView(Window ownerWindow, string imagePath)
        {
            ReplacePhoto(imagePath);
        }

        private bool ReplacePhoto(string filePath)
        {
            var before = TemplateItem as TemplatePhoto;
            // The file is copied into local storage. CachePath keeps just the copy's file name,
            // and imagepath keeps the original path with its slashes converted.
            var cacheFile = TemplateDataManager.FileCopyToLocal(filePath, true);
            var photo = new TemplatePhoto
            {
                imagepath = StringUtil.ConvertSlashPathString(filePath),
                CachePath = Path.GetFileName(cacheFile),
                frameIndex = TemplateImage.index,
                workSpaceNumber = TemplateImage.workSpaceNumber,
                zindex = before != null ? before.zindex : 0,
            };

            var parent = ParentEditViewControl;
            // Replacing a photo registers before and after copies, while filling an empty frame
            // registers an add. With no parent control and an existing photo, nothing is
            // registered.
            if (parent != null && before != null)
            {
                ProjectManager.GetInstance().UndoManager.UndoRegistration(parent.UndoReplaceImageDelegateCommand,
                    new EditViewControl.UndoRedoReplaceImageDelegateCommandArgs(ItemId, new TemplatePhoto(before), new TemplatePhoto(photo)),
                    new string[] { photo.CachePath });
            }
            else if (before == null)
            {
                // 空の枠に入れたときは追加として登録する(元に戻すと枠が空に戻る)
                RegisterUndo(parent?.UndoAddDelegateCommand, null);
            }

            // The old photo leaves the template data before the new one is added for this frame.
            if (before != null)
            {
                TemplateDataManager.DeletePhoto(before);
            }
            TemplateDataManager.AddPhoto(photo, TemplateImage);
            // Returns false when the new photo was registered but could not be displayed, leaving
            // the frame empty.
            SetPhotoWithoutUndo(photo);
            SettingPropertyChanged?.Invoke(this, new EventArgs());
            return !IsEmpty;
        }

        /// <summary>
        /// 写真の撮影日時
        /// </summary>
        public DateTime GetPhotoDateTime()
        {
            // Reads the date from the cached copy, so a photo must be present.
            return ImageUtil.GetDateTime(Path.Combine(TemplateDataManager.TemplateDataDirPath, TemplatePhoto.CachePath));
        }
        #endregion

        #region テンプレート
        protected override void UpdateTemplate(bool isUndo = true)
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            // The center is always saved; undo is registered only when isUndo is true.
            UpdateTemplateDataCenter();
            if (isUndo)
            {
                RegisterUndoChange();
            }
            UpdateTemplateItem(TemplatePhoto);
        }

        protected override void UpdateTemplateDataCenter()
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            // Stored in the same center-based coordinates that ShowPhoto reads back through
            // SetPositionByCenter.
            Point center = GetCenterPointInCenterCordinate();
            TemplatePhoto.CenterX = (float)center.X;
            TemplatePhoto.CenterY = (float)center.Y;
        }

        protected override void UpdateTemplateDataAngle()
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            // Undo is registered before the updated photo is pushed back through
            // UpdateTemplateItem.
            TemplatePhoto.angle = (float)RotateAngle;
            RegisterUndoChange();
            UpdateTemplateItem(TemplatePhoto);
        }

        protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            // Scale is derived from the current width. For example, 600 wide over a 400 DIP item
            // gives 1.5; the center is refreshed too because resizing moves it.
            TemplatePhoto.scale = (float)(Width / _itemSize.Width);
            UpdateTemplateDataCenter();
            RegisterUndoChange();
            UpdateTemplateItem(TemplatePhoto);
            SetCanScale(TemplatePhoto.scale / ItemDefaultScale, PHOTO_SCALE_MIN, PHOTO_SCALE_MAX);
        }

        protected override void UpdateTemplateDataTransparency()
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            if (TemplatePhoto.effectInfo == null)
            {
                // Effect info is created on first use, so photos without it stay null until the
                // user edits an effect.
                TemplatePhoto.effectInfo = new TemplateEffectInfo();
            }
            TemplatePhoto.effectInfo.Transparency = Transparency;
            RegisterUndoChange();
            UpdateTemplateItem(TemplatePhoto);
        }

        protected override void UpdateTemplateDataBlur()
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            if (TemplatePhoto.effectInfo == null)
            {
                TemplatePhoto.effectInfo = new TemplateEffectInfo();
            }
            TemplatePhoto.effectInfo.blur = Blur;
            RegisterUndoChange();
            UpdateTemplateItem(TemplatePhoto);
        }

        protected override void UpdateWorkTemplateZIndex()
        {
            if (TemplatePhoto != null)
            {
                // Z-order is owned by the template item; this copies it into the working photo.
                TemplatePhoto.zindex = TemplateItem.zindex;
            }
        }

        public override void RegisterUndoChange()
        {
            // The snapshot is a new TemplatePhoto built from TemplateItem; nothing is registered
            // when the item is not a photo.
            if (TemplateItem is TemplatePhoto current)
            {
                RegisterUndo(ParentEditViewControl?.UndoChangeDelegateCommand, new TemplatePhoto(current));
            }
        }

        public override void SetVisualPropertyWithoutUndo(TemplateItemBase templateItem)
        {
            // Applies another photo's placement and effects without undo, then rebuilds size,
            // angle and scale limits from them.
            var photo = templateItem as TemplatePhoto;
            if (photo == null || TemplatePhoto == null)
            {
                return;
            }
            TemplatePhoto.CenterX = photo.CenterX;
            TemplatePhoto.CenterY = photo.CenterY;
            TemplatePhoto.scale = photo.scale;
            TemplatePhoto.angle = photo.angle;
            // Effect info is copied, not shared.
            TemplatePhoto.effectInfo = photo.effectInfo != null ? new TemplateEffectInfo(photo.effectInfo) : null;
            Transparency = WorkTransparency = photo.effectInfo != null ? photo.effectInfo.Transparency : 0;
            Blur = WorkBlur = photo.effectInfo != null ? photo.effectInfo.blur : 0;

            SetPositionByCenter(this, TemplatePhoto.CenterX, TemplatePhoto.CenterY, _itemSize.Width * TemplatePhoto.scale, _itemSize.Height * TemplatePhoto.scale);
            RotateAngle = TemplatePhoto.angle;
            SetCanScale(TemplatePhoto.scale / ItemDefaultScale, PHOTO_SCALE_MIN, PHOTO_SCALE_MAX);
            UpdateTemplateItem(TemplatePhoto);
        }

        public override void SetApf(TemplateApfInfo apfInfo)
        {
            if (apfInfo == null || TemplatePhoto == null)
            {
                return;
            }
            // Settings are copied into the photo's own apfInfo, created if missing, and the image
            // is then decoded again with them.
            if (TemplatePhoto.apfInfo == null)
            {
                TemplatePhoto.apfInfo = new TemplateApfInfo();
            }
            apfInfo.CopyTo(TemplatePhoto.apfInfo);
            ApplyApf();

            if (TemplateItem is TemplatePhoto current)
            {
                RegisterUndo(ParentEditViewControl?.UndoApfDelegateCommand, new TemplatePhoto(current));
            }
            UpdateTemplateItem(TemplatePhoto);
        }

        public override void SetApfWithoutUndo(TemplatePhoto templateItem)
        {
            // The working photo is replaced by a new object built from the argument before the
            // image is rebuilt.
            TemplatePhoto = new TemplatePhoto(templateItem);
            UpdateTemplateItem(TemplatePhoto);
            ApplyApf();
        }

        private void ApplyApf()
        {
            // If decoding fails, the previous image stays on screen.
            var image = CreateImage(TemplatePhoto);
            if (image != null)
            {
                ImageDockPanel.Children.Clear();
                ImageDockPanel.Children.Add(image);
            }
        }

        /// <summary>
        /// 透過・ぼかしを別の写真から写す
        /// </summary>
        public void SetEffect(TemplateEffectInfo effectInfo)
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            // The effect info is copied. A null argument clears the effects, resetting
            // transparency and blur to 0.
            TemplatePhoto.effectInfo = effectInfo != null ? new TemplateEffectInfo(effectInfo) : null;
            Transparency = WorkTransparency = effectInfo != null ? effectInfo.Transparency : 0;
            Blur = WorkBlur = effectInfo != null ? effectInfo.blur : 0;
            RegisterUndoChange();
            UpdateTemplateItem(TemplatePhoto);
        }

        /// <summary>
        /// 写真の倍率を設定する(中心は動かさない)
        /// </summary>
        public void SetScaleEditViewItem(float scale)
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            // Resizes around the stored center, then UpdateTemplateDataScale derives the stored
            // scale from the new width and registers undo.
            SetPositionByCenter(this, TemplatePhoto.CenterX, TemplatePhoto.CenterY, _itemSize.Width * scale, _itemSize.Height * scale);
            UpdateTemplateDataScale(ScaleCheckTypes.UpDown);
        }

        /// <summary>
        /// 回転で余白が出ないよう、写真を枠の中央に枠を埋める大きさで置き直す
        /// </summary>
        public override void AutoFit()
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            // This always uses the fill (max) scale, whatever the frame's fitting mode, and
            // centers on the frame's unrotated rectangle.
            bool isSideways = Math.Abs(RotateAngle - TemplateImage.angle) % 180 == 90;
            double frameWidth = isSideways ? TemplateImage.Height : TemplateImage.Width;
            double frameHeight = isSideways ? TemplateImage.Width : TemplateImage.Height;
            double scale = Math.Max(frameWidth / _itemSize.Width, frameHeight / _itemSize.Height);
            Width = _itemSize.Width * scale;
            Height = _itemSize.Height * scale;
            Canvas.SetLeft(this, TemplateImage.Left + (TemplateImage.Width - Width) / 2);
            Canvas.SetTop(this, TemplateImage.Top + (TemplateImage.Height - Height) / 2);
            UpdateTemplateDataScale(ScaleCheckTypes.UpDown);
        }

        public override void ScaleUpEditViewItem()
        {
            // Steps are computed from the width at the default scale, so each step is a multiple
            // of ItemDefaultScale.
            ScaleEditViewItem(GetUpScale((float)(_itemSize.Width * ItemDefaultScale)));
        }

        public override void ScaleDownEditViewItem()
        {
            ScaleEditViewItem(GetDownScale((float)(_itemSize.Width * ItemDefaultScale)));
        }

        private void ScaleEditViewItem(float step)
        {
            if (TemplatePhoto == null)
            {
                return;
            }
            // The resize is bracketed by start and finish notifications, so listeners see it as
            // one action.
            OnActionStarted(ActionEventArgs.ActionType.Resize);
            SetScaleEditViewItem(ItemDefaultScale * step);
            OnActionFinished(ActionEventArgs.ActionType.Resize);
        }
        #endregion
    }
}
