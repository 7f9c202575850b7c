/*
 * Places an image stamp on the template canvas as an item that can be moved, scaled and rotated.
 * The view edits a working TemplateClipart (_templateClipart) and pushes it to the stored
 * TemplateItem through UpdateTemplateItem. Undo snapshots are copies of TemplateItem taken before
 * that push, so they hold the state before the edit. Views come from the static CreateEditView
 * overloads: a picked file, a saved item (Load) or a copied item (Copy). In each case the image
 * file sits under the template data directory, named by clipartName, and GetCopyTemplateItem and
 * the Copy path pass image files through the copy-paste cache folder.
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
    /// スタンプ(イラスト、QRコード) Viewクラス
    /// </summary>
    internal class ClipartEditView : EditViewItemBase
    {
        /// <summary>
        /// Load rebuilds a saved stamp without undo; Copy duplicates the image out of the paste
        /// cache, registers an add undo and alerts when the image can't be shown.
        /// </summary>
        public enum TemplateType
        {
            Load = 1,
            Copy = 2,
        }

        /// <summary>
        /// Scale bounds are factors of the clipart's base Width and Height; the maximum is also the
        /// fallback when a stored maxScale is zero or less.
        /// </summary>
        private const float CLIPART_SCALE_MIN = 0.2f;
        private const float CLIPART_SCALE_MAX = 8f;

        private TemplateClipart _templateClipart;

        /// <summary>
        /// 編集中のスタンプ(保存済みのものはTemplateItem)
        /// </summary>
        public TemplateClipart TemplateClipart { get { return _templateClipart; } }

        /// <summary>
        /// ファイルを選んで新しいスタンプを作る。キャンセルか読めない画像ならnull
        /// </summary>
        public static ClipartEditView CreateEditView(TemplateDataManager templateDataManager, Canvas parentCanvas)
        {
            // Null means the dialog was cancelled; only the first chosen file is used.
            var files = FileDialogUtil.FileOpenDialog(FileDialogUtil.ReadObject.Photo, false);
            if (files == null)
            {
                return null;
            }
            // The file is added to the template's resources, and the returned name identifies the
            // image the view loads.
            string resourceFileName = templateDataManager.AddResourceFile(files[0], false);
            var view = new ClipartEditView(templateDataManager, parentCanvas, resourceFileName);
            // IsEmpty is checked because the constructor returns early when the image can't be
            // built; such a view is discarded after an alert, so callers get null both on cancel
            // and on an unreadable image.
            if (view.IsEmpty)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                return null;
            }
            return view;
        }

        public static ClipartEditView CreateEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas, TemplateType templateType)
        {
            var clipart = templateItem as TemplateClipart;
            if (templateType == TemplateType.Copy)
            {
                // コピーはコピー・貼り付け用キャッシュから自分のリソースを作る
                var copyFromPath = Path.Combine(CopyPasteCachePath, clipart.clipartName);
                // The passed item itself is renamed to the new resource, so the copy doesn't share
                // the original's image file.
                clipart.clipartName = Path.GetFileName(templateDataManager.AddResourceFile(copyFromPath, false));
            }
            var view = new ClipartEditView(templateDataManager, clipart, parentCanvas, templateType);
            // Only a copy raises an alert; a saved stamp whose image can't be read is dropped
            // silently with null.
            if (view.IsEmpty && templateType == TemplateType.Copy)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
            }
            return view.IsEmpty ? null : view;
        }

        /// <summary>
        /// 追加用コンストラクタ(キャンバス中央に置く)
        /// </summary>
        public ClipartEditView(TemplateDataManager templateDataManager, Canvas parentCanvas, string resourceFileName)
            : base(templateDataManager, parentCanvas)
        {
            InitializeComponent();

            _templateClipart = new TemplateClipart();
            // Only the file name is kept; CreateImage joins it to TemplateDataDirPath.
            _templateClipart.clipartName = Path.GetFileName(resourceFileName);
            _templateClipart.scale = 1f;
            _templateClipart.maxScale = CLIPART_SCALE_MAX;

            var image = CreateImage();
            if (image == null)
            {
                return;
            }

            // 既定の大きさはキャンバスの短辺の1/4に収まる大きさ
            var source = image.Source as BitmapSource;
            Size canvasSize = OutputCanvasSize;
            // Example: an 800×600 canvas gives fit 150; a 3000×2000 image then gets rate 0.05 and
            // size 150×100, and a 3000×10 image gets 150×0.5, raised to 1 by Math.Max before
            // truncation.
            double fit = Math.Min(canvasSize.Width, canvasSize.Height) / 4;
            double rate = fit / Math.Max(source.PixelWidth, source.PixelHeight);
            _templateClipart.size = new int[] { (int)Math.Max(1, source.PixelWidth * rate), (int)Math.Max(1, source.PixelHeight * rate) };
            // defaultCenter is in canvas coordinates and is converted to the center-based
            // coordinates the template stores.
            _templateClipart.CenterX = (float)ConvertToCenterCordinateX(defaultCenter().X);
            _templateClipart.CenterY = (float)ConvertToCenterCordinateY(defaultCenter().Y);
            _templateClipart.workSpaceNumber = WorkSpaceNumber;

            InitializeEditView(image);
            // A new TemplateClipart built from the working copy becomes the stored item, then the
            // add is registered with a null snapshot, since there was no prior state.
            UpdateTemplateItem(new TemplateClipart(_templateClipart));
            RegisterUndo(ParentEditViewControl?.UndoAddDelegateCommand, null);
        }

        /// <summary>
        /// テンプレート情報から生成
        /// </summary>
        public ClipartEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas, TemplateType templateType)
            : base(templateDataManager, templateItem, parentCanvas)
        {
            InitializeComponent();

            // Copied so that edits to the working clipart don't touch the caller's item until
            // UpdateTemplateItem.
            _templateClipart = new TemplateClipart(templateItem as TemplateClipart);
            var image = CreateImage();
            if (image == null)
            {
                return;
            }
            InitializeEditView(image);

            // 読み込みは追加の取り消し対象にしない
            if (templateType == TemplateType.Copy)
            {
                RegisterUndo(ParentEditViewControl?.UndoAddDelegateCommand, null);
            }
        }

        /// <summary>
        /// Returns null both when ImageUtil gives no bitmap and when reading throws, and the
        /// constructors then stop before setting up the view.
        /// </summary>
        private Image CreateImage()
        {
            try
            {
                string path = Path.Combine(TemplateDataManager.TemplateDataDirPath, _templateClipart.clipartName);
                var bitmap = ImageUtil.GetBitmapImage(path, 0, 0);
                if (bitmap == null)
                {
                    return null;
                }
                // Stretch.Fill makes the image follow the view's size; the aspect ratio is held by
                // IsMaintainAspectRatio instead.
                return new Image { Source = bitmap, Stretch = Stretch.Fill };
            }
            catch
            {
                return null;
            }
        }

        private void InitializeEditView(Image image)
        {
            ImageDockPanel.Children.Clear();
            ImageDockPanel.Children.Add(image);

            // A scale of zero or less is drawn at 1.
            double scale = _templateClipart.scale > 0 ? _templateClipart.scale : 1;
            SetPositionByCenter(this, _templateClipart.CenterX, _templateClipart.CenterY, _templateClipart.Width * scale, _templateClipart.Height * scale);
            float maxScale = _templateClipart.maxScale > 0 ? _templateClipart.maxScale : CLIPART_SCALE_MAX;
            // Example: base Width 200 with maxScale 8 allows widths from 40 to 1600.
            MinItemSize = new Size(_templateClipart.Width * CLIPART_SCALE_MIN, _templateClipart.Height * CLIPART_SCALE_MIN);
            MaxItemSize = new Size(_templateClipart.Width * maxScale, _templateClipart.Height * maxScale);
            ScaleMin = CLIPART_SCALE_MIN;
            ScaleMax = maxScale;
            IsMaintainAspectRatio = true;
            RotateAngle = _templateClipart.angle;
            ZOrderIndex = _templateClipart.zindex;
            ItemId = _templateClipart.itemId;
            WorkSpaceNumber = _templateClipart.workSpaceNumber;

            SetDependencyProperty();
        }

        public void SetDependencyProperty()
        {
            IsSelectable = true;
            IsRemovable = true;
            CanMove = false;
            CanChangeMovableState = true;
            CanDetileSetting = true;
            CanAlign = true;
            // The current scale is the shown width over the base width, e.g. 300 / 150 = 2.
            SetCanScale((float)(Width / _templateClipart.Width), ScaleMin, ScaleMax);
            CanRotate = true;
            // Z-order availability is asked about the stored item, whose zindex the data manager
            // keeps.
            CanZIndexUp = TemplateDataManager.CanMoveToUpper(TemplateItem);
            CanZIndexDown = TemplateDataManager.CanMoveToLower(TemplateItem);
        }

        #region テンプレート
        public override void DeleteTemplate(CacheDataOption option = CacheDataOption.Remove)
        {
            // Prefers the stored item and falls back to the working copy.
            var current = TemplateItem as TemplateClipart ?? _templateClipart;
            if (current == null)
            {
                return;
            }
            var zIndexList = ItemSelectManager.GetInstance().GetItemZindexInSameWorkSpace(current.workSpaceNumber);
            // The snapshot and the Z-index list of the same workspace are taken before deleting,
            // so undo can restore the item and its stacking.
            RegisterUndo(ParentEditViewControl?.UndoRemoveDelegateCommand, new TemplateClipart(current), zIndexList);
            TemplateDataManager.DeleteClipart(current);
        }

        protected override void UpdateTemplate(bool isUndo = true)
        {
            // The center is refreshed first so the working copy matches the view.
            UpdateTemplateDataCenter();
            // RegisterUndoChange copies TemplateItem, so it must run before UpdateTemplateItem to
            // capture the state before the edit.
            if (isUndo)
            {
                RegisterUndoChange();
            }
            UpdateTemplateItem(_templateClipart);
        }

        protected override void UpdateTemplateDataCenter()
        {
            Point center = GetCenterPointInCenterCordinate();
            _templateClipart.CenterX = (float)center.X;
            _templateClipart.CenterY = (float)center.Y;
        }

        protected override void UpdateTemplateDataAngle()
        {
            _templateClipart.angle = (float)RotateAngle;
            RegisterUndoChange();
            UpdateTemplateItem(_templateClipart);
        }

        protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
            // Scale is recomputed from the displayed width, e.g. Width 300 over base 150 gives 2;
            // the center is taken again because a resize can move it.
            _templateClipart.scale = (float)(Width / _templateClipart.Width);
            UpdateTemplateDataCenter();
            RegisterUndoChange();
            UpdateTemplateItem(_templateClipart);
            SetCanScale(_templateClipart.scale, ScaleMin, ScaleMax);
        }

        protected override void UpdateWorkTemplateZIndex()
        {
            // The data manager changes the stored zindex, so the working copy takes it from there.
            _templateClipart.zindex = TemplateItem.zindex;
        }

        public override TemplateItemBase GetCopyTemplateItem()
        {
            var clipart = new TemplateClipart(_templateClipart);

            // リソースをコピー・貼り付け用キャッシュに写す
            Directory.CreateDirectory(CopyPasteCachePath);
            // true overwrites a cached file of the same name; the Copy path of CreateEditView
            // reads this file back.
            File.Copy(Path.Combine(TemplateDataManager.TemplateDataDirPath, clipart.clipartName), Path.Combine(CopyPasteCachePath, clipart.clipartName), true);

            // The copy is given the canvas default center, so a paste lands there.
            clipart.CenterX = (float)ConvertToCenterCordinateX(defaultCenter().X);
            clipart.CenterY = (float)ConvertToCenterCordinateY(defaultCenter().Y);
            return clipart;
        }

        /// <summary>
        /// Applies an undo or redo state directly and registers no undo itself.
        /// </summary>
        public override void SetVisualPropertyWithoutUndo(TemplateItemBase templateItem)
        {
            var clipart = templateItem as TemplateClipart;
            if (clipart == null)
            {
                return;
            }
            _templateClipart.CenterX = clipart.CenterX;
            _templateClipart.CenterY = clipart.CenterY;
            _templateClipart.scale = clipart.scale;
            _templateClipart.angle = clipart.angle;

            SetPositionByCenter(this, _templateClipart.CenterX, _templateClipart.CenterY, _templateClipart.Width * _templateClipart.scale, _templateClipart.Height * _templateClipart.scale);
            RotateAngle = _templateClipart.angle;
            // The stacking order is moved through the data manager only when it differs, and the
            // working zindex is then taken from the stored item.
            if (ZOrderIndex != clipart.zindex)
            {
                TemplateDataManager.MoveZOrder(TemplateItem, clipart.zindex);
                _templateClipart.zindex = TemplateItem.zindex;
            }
            SetCanScale(_templateClipart.scale, ScaleMin, ScaleMax);
            UpdateTemplateItem(_templateClipart);
        }

        public override void RegisterUndoChange()
        {
            RegisterUndo(ParentEditViewControl?.UndoChangeDelegateCommand, new TemplateClipart(TemplateItem as TemplateClipart));
        }

        public override void MoveToLower()
        {
            if (!CanZIndexDown)
            {
                return;
            }
            var before = new TemplateClipart(TemplateItem as TemplateClipart);
            TemplateDataManager.MoveToLower(TemplateItem);
            // Undo is recorded only when the order really changed, so a move at the top or bottom
            // adds nothing.
            if (before.zindex != TemplateItem.zindex)
            {
                RegisterUndo(ParentEditViewControl?.UndoChangeDelegateCommand, before);
            }
        }

        public override void MoveToUpper()
        {
            if (!CanZIndexUp)
            {
                return;
            }
            var before = new TemplateClipart(TemplateItem as TemplateClipart);
            TemplateDataManager.MoveToUpper(TemplateItem);
            if (before.zindex != TemplateItem.zindex)
            {
                RegisterUndo(ParentEditViewControl?.UndoChangeDelegateCommand, before);
            }
        }
        #endregion

        #region 拡大・縮小
        public override void ScaleUpEditViewItem()
        {
            // GetUpScale is given the base width and yields the new scale factor, which
            // ScaleEditViewItem applies.
            ScaleEditViewItem(GetUpScale(_templateClipart.Width));
        }

        public override void ScaleDownEditViewItem()
        {
            ScaleEditViewItem(GetDownScale(_templateClipart.Width));
        }

        private void ScaleEditViewItem(float scale)
        {
            OnActionStarted(ActionEventArgs.ActionType.Resize);
            // Size is the base size times the factor, and the view is re-centered on the stored
            // center, so it grows or shrinks around that point.
            Width = _templateClipart.Width * scale;
            Height = _templateClipart.Height * scale;
            SetPositionByCenter(this, _templateClipart.CenterX, _templateClipart.CenterY, Width, Height);
            // Records scale, center and undo in the same way as a drag resize, between the start
            // and finish notifications.
            UpdateTemplateDataScale(ScaleCheckTypes.UpDown);
            OnActionFinished(ActionEventArgs.ActionType.Resize);
        }
        #endregion
    }
}
