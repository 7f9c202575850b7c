/*
 * Shows an image file in a dialog and lets the user place a crop frame on it and choose one of ten
 * crop shapes, returning the crop in the original image's pixel coordinates through Result.
 * InitializeView waits for layout, then decodes the image down to the layout size. When backlight
 * settings are given, the image is first corrected into a temporary file. It then builds the
 * working crop and a CropInfo. CropInfo keeps the frame in view coordinates and mirrors it into
 * decoded-image pixels (ResultRect) by dividing by Scale, raising the change notifications the
 * XAML bindings follow. Mouse and thumb handlers move or resize the frame inside the view and
 * refresh the shaped-mask brush. OkButton_Click divides by the decode scale to return to original
 * pixels.
 */
using EPPlus.Data;
using EPPlus.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.IO;

namespace EPPlus.Dialog
{
    /// <summary>
    /// PhotoEditorDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PhotoEditorDialog : Window
    {
        /// <summary>
        /// 切抜き枠表示フラグ
        /// </summary>
        public static readonly DependencyProperty IsCropBorderVisibledProperty =
            DependencyProperty.Register("IsCropBorderVisibled", typeof(bool), typeof(PhotoEditorDialog),
                new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Bound flag that stays false while InitializeView is loading, so the frame is hidden
        /// until its coordinates have been computed.
        /// </summary>
        public bool IsCropBorderVisibled
        {
            get { return (bool)GetValue(IsCropBorderVisibledProperty); }
            set { SetValue(IsCropBorderVisibledProperty, value); }
        }

        /// <summary>
        /// 画像の幅[px]
        /// </summary>
        private double _imageWidth;

        /// <summary>
        /// 画像の高さ[px]
        /// </summary>
        private double _imageHeight;

        /// <summary>
        /// 画像ファイルパス
        /// </summary>
        private string _imageFilePath;

        /// <summary>
        /// 切抜設定(入力)
        /// </summary>
        private TemplatePhotoCrop _templatePhotoCrop;

        /// <summary>
        /// 逆光補正設定
        /// </summary>
        private TemplateApfInfo _templateApfInfo;

        /// <summary>
        /// 切抜設定情報
        /// </summary>
        private CropInfo _cropInfo;

        /// <summary>
        /// 写真画像
        /// </summary>
        private BitmapImage _bitmapImage;

        /// <summary>
        /// 元画像サイズ
        /// </summary>
        private Size _imageOrgSize;

        /// <summary>
        /// 画像デコードスケール
        /// </summary>
        private double _imageDecodeScale;

        /// <summary>
        /// 切抜設定(出力)
        /// </summary>
        private TemplatePhotoCrop _resultPhotoCrop;

        /// <summary>
        /// ドラッグ中フラグ
        /// </summary>
        private bool _isDragging;

        /// <summary>
        /// ドラッグ開始位置
        /// </summary>
        private Point _dragStartPoint;

        /// <summary>
        /// 枠最小サイズ[px]
        /// </summary>
        static readonly int _minCropWidth = 10;
        static readonly int _minCropHeight = 10;

        /// <summary>
        /// 枠最小サイズ[表示座標]
        /// </summary>
        private double MinCropWidth { get { return _minCropWidth * _cropInfo.Scale; } }
        /// <summary>
        /// Both minimums are decoded-image pixels multiplied by Scale, giving view units; with
        /// Scale 0.5 the frame cannot shrink below 5 view units in either direction.
        /// </summary>
        private double MinCropHeight { get { return _minCropHeight * _cropInfo.Scale; } }

        /// <summary>
        /// 編集情報
        /// </summary>
        public TemplatePhotoCrop Result
        {
            // Returns the working copy built in InitializeView, which type selection and OK
            // update; callers should check DialogResult, since it is non-null after a cancel too.
            get { return _resultPhotoCrop; }
        }

        /// <summary>
        /// メモリ不足エラーフラグ
        /// </summary>
        public bool IsOutOfMemory;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="imageFilePath">ファイルパス</param>
        /// <param name="templatePhotoCrop">切抜設定</param>
        /// <param name="templateApfInfo">逆光補正設定</param>
        public PhotoEditorDialog(string imageFilePath, TemplatePhotoCrop templatePhotoCrop, TemplateApfInfo templateApfInfo)
        {
            InitializeComponent();

            Loaded += PhotoEditorDialog_Loaded;
            Closed += PhotoEditorDialog_Closed;

            _imageFilePath = imageFilePath;
            _templatePhotoCrop = templatePhotoCrop;
            _templateApfInfo = templateApfInfo;

            // InitializeView is async void and is not awaited, so the constructor returns before
            // the image is loaded; the window stays disabled until that method finishes.
            InitializeView();
        }

        /// <summary>
        /// Holds the application-wide flag true for as long as this dialog is open; the Closed
        /// handler clears it again.
        /// </summary>
        private void PhotoEditorDialog_Loaded(object sender, RoutedEventArgs e)
        {
            AppConfig.GetInstance().IsMultipleExecutionProhibited = true;
        }

        private void PhotoEditorDialog_Closed(object sender, EventArgs e)
        {
            //複数の同時実行受付を解除する
            AppConfig.GetInstance().IsMultipleExecutionProhibited = false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window-chrome changes below run after the base call, once the window has been
            // initialized.
            base.OnSourceInitialized(e);
            //タイトルバーからアイコンを削除する
            WindowHelper.RemoveIcon(this);
            //最大化最小化ボタンを消す
            WindowHelper.HideMinimizeAndMaximizeButtons(this);
            //システムメニューの項目を削除する
            WindowHelper.DeleteSystemMenu(this, (uint)0xF120); //元に戻す
            WindowHelper.DeleteSystemMenu(this, (uint)0xF000); //サイズ変更
            WindowHelper.DeleteSystemMenu(this, (uint)0xF030); //最大化
            WindowHelper.DeleteSystemMenu(this, (uint)0xF020); //最小化
        }

        /// <summary>
        /// ビューの初期化
        /// </summary>
        async void InitializeView()
        {
            // Input stays disabled and the progress panel shows until loading ends; every handler
            // below relies on _cropInfo and _resultPhotoCrop having been set.
            IsEnabled = false;
            ProgressPenel.Visibility = Visibility.Visible;
            IsCropBorderVisibled = false;

            CropBorderPath.MouseLeftButtonDown += CropBorderPath_MouseLeftButtonDown;
            CropBorderPath.MouseLeftButtonUp += CropBorderPath_MouseLeftButtonUp;
            CropBorderPath.MouseMove += CropBorderPath_MouseMove;
            CropBorderPath.LostMouseCapture += CropBorderPath_LostMouseCapture;

            //ダイアログ変更後の初回レイアウト完了までWait（とりあえずループで）
            Size reqSize = new Size(0, 0);
            // Polls every 10 ms until ParentGrid has a layout size, reading the UI-owned
            // ActualWidth and ActualHeight through Dispatcher.Invoke; the loop ends once either
            // dimension is positive, and that size becomes the decode target.
            await TaskUtil.Run(() =>
            {
                while (reqSize.Width <= 0 && reqSize.Height <= 0)
                {
                    System.Threading.Thread.Sleep(10);
                    reqSize.Width = Dispatcher.Invoke(() => ParentGrid.ActualWidth);
                    reqSize.Height = Dispatcher.Invoke(() => ParentGrid.ActualHeight);
                }
            });

            //画像ファイルを読込む
            Size orgSize = new Size();
            double decodeScale = 1;
            // Decoding runs through TaskUtil.Run; orgSize and decodeScale come back as out values
            // and are copied into fields only after the null check.
            await TaskUtil.Run(() =>
            {
                _bitmapImage = CreateBitmapImage(_imageFilePath, _templateApfInfo, reqSize, out orgSize, out decodeScale);
            });
            // A failed load closes the dialog with a false result before any field derived from
            // the bitmap is set.
            if (_bitmapImage == null)
            {
                DialogResult = false;
                Close();
                return;
            }
            _imageWidth = _bitmapImage.PixelWidth;
            _imageHeight = _bitmapImage.PixelHeight;
            _imageOrgSize = orgSize;
            _imageDecodeScale = decodeScale;
            // An image smaller than the minimum frame in decoded pixels cannot hold a crop, so the
            // dialog closes with false.
            if (_imageWidth < _minCropWidth || _imageHeight < _minCropHeight)
            {
                DialogResult = false;
                Close();
                return;
            }

            OriginalImage.Width = _imageWidth;
            OriginalImage.Height = _imageHeight;
            OriginalImage.Source = _bitmapImage;

            //編集情報
            if (_templatePhotoCrop != null && _templatePhotoCrop.IsValid)
            {
                // Copies the caller's crop so that editing never changes the template object; an
                // unknown type, one with no path data, falls back to type 1.
                _resultPhotoCrop = new TemplatePhotoCrop(_templatePhotoCrop);
                if (TemplatePhotoCrop.GetCropTypePathData(_resultPhotoCrop.type) == null)
                {
                    _resultPhotoCrop.type = 1;
                }
            }
            else
            {
                // With no valid input crop, the frame covers the whole image in original-pixel
                // coordinates with type 1.
                _resultPhotoCrop = new TemplatePhotoCrop { type = 1, Rect = new Int32Rect(0, 0, (int)(_imageOrgSize.Width), (int)(_imageOrgSize.Height)) };
            }

            // Starts at the minimum size until the real scale is known; ImageSize is set next so
            // the setters can clamp pixel values to the decoded image.
            _cropInfo = new CropInfo()
            {
                Left = 0,
                Top = 0,
                Width = _minCropWidth,
                Height = _minCropHeight
            };
            _cropInfo.ImageSize = new Size(_imageWidth, _imageHeight);
            ParentGrid.DataContext = _cropInfo;

            //タイプ毎のパスを作成
            RadioButton[] radioButtons = new RadioButton[] { CropType01Button, CropType02Button, CropType03Button, CropType04Button, CropType05Button, CropType06Button, CropType07Button, CropType08Button, CropType09Button, CropType10Button };
            // Each button stores its type 1 to 10 in DataContext, which CropTypeButton_Checked
            // reads back. The Checked handler is attached before IsChecked is set, so the matching
            // button runs it and applies that shape.
            for (int i = 0; i < radioButtons.Length; i++)
            {
                int type = i + 1;
                radioButtons[i].Checked += CropTypeButton_Checked;
                radioButtons[i].DataContext = type;
                ((System.Windows.Shapes.Path)radioButtons[i].Content).Data = TemplatePhotoCrop.GetCropTypePathData(type);
                if (type == _resultPhotoCrop.type)
                {
                    radioButtons[i].IsChecked = true;
                }
            }

            //表示領域の初期化
            double overlayWidth = OriginalImage.ActualWidth;
            double overlayHeight = OriginalImage.ActualHeight;
            // Waits in 100 ms steps until the Image control has been laid out, because the view
            // scale depends on its rendered size.
            while (overlayWidth <= 0 && overlayHeight <= 0)
            {
                await TaskUtil.Delay(100);
                overlayWidth = OriginalImage.ActualWidth;
                overlayHeight = OriginalImage.ActualHeight;
            }
            // Scale maps decoded pixels to view units, and imageDecodeScale maps original pixels
            // to view units. Example: original 4000 px wide, decode scale 0.25 (1000 px decoded),
            // shown 500 wide, so scale 0.5 and original X 800 becomes view Left 100.
            double scale = overlayWidth / _imageWidth;
            double imageDecodeScale = scale * _imageDecodeScale;

            double left = _resultPhotoCrop.Rect.X * imageDecodeScale;
            double top = _resultPhotoCrop.Rect.Y * imageDecodeScale;
            double width = _resultPhotoCrop.Rect.Width * imageDecodeScale;
            double height = _resultPhotoCrop.Rect.Height * imageDecodeScale;

            // Scale is assigned before the frame values because each setter divides by Scale to
            // compute ResultRect.
            _cropInfo.Scale = scale;
            _cropInfo.Left = left;
            _cropInfo.Top = top;
            _cropInfo.Width = width;
            _cropInfo.Height = height;
            // Setting the view size makes CropInfo reassign Width and Height, which recomputes
            // their pixel values and notifies the bindings.
            _cropInfo.ImageViewWidth = overlayWidth;
            _cropInfo.ImageViewHeight = overlayHeight;

            if (_resultPhotoCrop.type != 0)
            {
                CropMaskPath.Fill = GetMaskImageBrush();
            }

            ProgressPenel.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            // Frame and controls are enabled only after every coordinate is in place.
            IsCropBorderVisibled = true;
        }

        /// <summary>
        /// 画像ファイルデータから画像情報を生成する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="apfInfo">逆光補正情報</param>
        /// <param name="reqSize">要求サイズ</param>
        /// <param name="orgSize">画像本来のサイズ</param>
        /// <param name="decodeScale">デコード後補正倍率(s)</param>
        /// <returns>画像情報</returns>
        private BitmapImage CreateBitmapImage(string filePath, TemplateApfInfo apfInfo, Size reqSize, out Size orgSize, out double decodeScale)
        {
            //<★簡易画像倍率補正> 大量印刷時間短縮
            Size imageOrgSize = new Size();
            // On any failure the method returns null and decodeScale stays 1; orgSize holds
            // whatever size had been read by then.
            decodeScale = 1;
            string apfTmpFilePath = null;
            BitmapImage image = null;
            try
            {
                //画像の向きを取得する（逆光補正併用時に必要）
                ushort orientation = ImageUtil.GetImageOrientation(filePath);

                // The original size is read together with the orientation; Size.Empty means the
                // size could not be read, and the throw sends control to the catch.
                imageOrgSize = ImageUtil.GetImageOrgSize(filePath, orientation);
                if (imageOrgSize == Size.Empty)
                {
                    throw new Exception();
                }

                //画像倍率取得（幅/高さで大きい方の比率になる為、縦続けの場合、横幅が要求サイズ以下になる場合がある）
                //（この関数により、要求サイズ以上になることはない）
                double tmpDecode = ImageUtil.CalculateReducedDecodeScale(new Size(imageOrgSize.Width, imageOrgSize.Height), reqSize, false);
                // Decode width is the original width times the reduction scale, floored and at
                // least 1; 4000 px at 0.2 gives 800. A scale of 0 is passed through as width 0.
                int decodePixelWidth = tmpDecode == 0 ? 0 : Math.Max(1, (int)Math.Floor(imageOrgSize.Width * tmpDecode));

                //逆光補正を適用した画像ファイルを作る
                if (apfInfo != null)
                {
                    int decodeApfPixelWidth = decodePixelWidth;
                    //逆光補正マネージャを作る
                    ApfManager apfManager = new ApfManager(filePath, apfInfo);
                    if (apfManager.IsValid)
                    {
                        // The GUID gives each corrected image its own temporary name inside the
                        // cache directory; the finally block deletes it.
                        apfTmpFilePath = System.IO.Path.Combine(CacheManager.GetInstance().CacheDirPath, "APF_TMP_" + Guid.NewGuid().ToString());

                        //逆光補正時、補正前画像がデコード倍率%だと補正できないことがあるので要求サイズ以上になるまで調整する
                        if (apfInfo.mode == TemplateApfInfo.ModeEnum.hdr && imageOrgSize.Width > 240 && imageOrgSize.Height > 240)
                        {
                            // In hdr mode, when a landscape image would decode under 240 px high,
                            // the width is raised so the height becomes about 250. Example:
                            // 4000x3000 at width 200 gives height 150, so the width becomes
                            // 250/3000*4000, truncated to 333.
                            if (imageOrgSize.Width > imageOrgSize.Height && (decodeApfPixelWidth * imageOrgSize.Height / imageOrgSize.Width) < 240)
                            {
                                //画像の縦横在比で短い磁気を要求サイズに合わせ、必要な幅を算出する
                                decodeApfPixelWidth = (int)(250.0d / imageOrgSize.Height * imageOrgSize.Width);
                            }
                            // Any width still under 240 is raised to 250.
                            if (decodeApfPixelWidth < 240)
                            {
                                decodeApfPixelWidth = 250;
                            }
                        }

                        //逆光補正を適用し、テンポラリファイルに出力する
                        if (apfManager.CreateApfImageFileForUI(apfTmpFilePath, decodeApfPixelWidth))
                        {
                            // The corrected temporary file replaces the source only when it was
                            // created; otherwise the original file is decoded.
                            filePath = apfTmpFilePath;
                        }

                        //逆光補正適用後の縮小画像の場合は、画像の向きの補正は行わない
                        if (filePath == apfTmpFilePath && apfManager.IsApplyReducedImageFile)
                        {
                            // Orientation 0 skips rotation for the reduced corrected file, as the
                            // comment above describes.
                            orientation = 0;
                        }
                    }
                    apfManager.Dispose();
                }

                //画像の向きを考慮して画像を読込む
                image = ImageUtil.GetBitmapImage(filePath, orientation, decodePixelWidth);
                if (imageOrgSize == Size.Empty)
                {
                    throw new Exception();
                }
                // decodeScale is set only after a successful load; it is the decoded-to-original
                // ratio that OkButton_Click divides by.
                decodeScale = tmpDecode;
            }
            catch
            {
                image = null;
            }
            finally
            {
                //一時ファイルを削除する
                if (apfTmpFilePath != null && File.Exists(apfTmpFilePath))
                {
                    // The temporary file is removed whether loading succeeded or threw.
                    File.Delete(apfTmpFilePath);
                }
            }
            //</★簡易画像倍率補正>

            orgSize = imageOrgSize;

            return image;
        }

        /// <summary>
        /// ラジオボタンのチェック時イベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">引数</param>
        private void CropTypeButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton.IsChecked == true)
            {
                // DataContext holds the type number assigned in InitializeView.
                int newType = (int)radioButton.DataContext;
                _resultPhotoCrop.type = newType;
                if (_cropInfo != null)
                {
                    // Checked can be raised before _cropInfo exists, so the shape is stored only
                    // when it does.
                    _cropInfo.CropGeometry = TemplatePhotoCrop.GetCropTypePathData(newType);
                }

                if (_resultPhotoCrop.type != 0)
                {
                    // Type 1 uses the plain rectangle path bound to CropMaskRect. Every other type
                    // shows the canvas, filled with an image copy of the frame area clipped to the
                    // shape.
                    if (_resultPhotoCrop.type == 1)
                    {
                        CropMaskCanvas.Visibility = Visibility.Hidden;
                        CropMaskRectPath.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CropMaskCanvas.Visibility = Visibility.Visible;
                        CropMaskRectPath.Visibility = Visibility.Hidden;
                        CropMaskPath.Fill = GetMaskImageBrush();
                    }
                }
            }
        }

        /// <summary>
        /// マスク画像のブラシを取得してくる
        /// </summary>
        /// <returns>
        /// マスク画像ブラシ
        /// 取得に失敗した場合は空
        /// </returns>
        private ImageBrush GetMaskImageBrush()
        {
            // The flag is reset on every call, so it reflects only the latest attempt. A null
            // result is returned before layout, when the frame area cannot yet be measured.
            IsOutOfMemory = false;
            if (OriginalImage.ActualWidth <= 0 || OriginalImage.ActualHeight <= 0)
            {
                return null;
            }
            try
            {
                // ResultRect is in decoded-bitmap pixels, matching the coordinate space of
                // _bitmapImage.
                var targetRect = _cropInfo.ResultRect;

                // Stride is the row length in bytes, rounded up to a whole byte: 200 px at 32 bits
                // per pixel gives (6400+7)/8 = 800.
                var stride = (targetRect.Width * _bitmapImage.Format.BitsPerPixel + 7) / 8;

                var bitmapImageData = new byte[stride * targetRect.Height];
                _bitmapImage.CopyPixels(targetRect, bitmapImageData, stride, 0);

                // The new bitmap copies the source's DPI, pixel format and palette so the copied
                // bytes are read the same way.
                var cropImage = new WriteableBitmap(
                    targetRect.Width,
                    targetRect.Height,
                    _bitmapImage.DpiX,
                    _bitmapImage.DpiY,
                    _bitmapImage.Format,
                    _bitmapImage.Palette);
                cropImage.Lock();
                cropImage.WritePixels(new Int32Rect(0, 0, targetRect.Width, targetRect.Height), bitmapImageData, stride, 0);
                cropImage.Unlock();

                return new ImageBrush(cropImage);
            }
            catch (Exception)
            {
                // Any exception from allocating or copying is reported through IsOutOfMemory, and
                // the caller receives null.
                IsOutOfMemory = true;
            }
            return null;
        }

        #region 切取枠用マウスイベント

        private void CropBorderPath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element != null)
            {
                _isDragging = true;
                // The start point is taken on CropBorderCanvas, the same element MouseMove
                // measures against, so the deltas share one coordinate space.
                _dragStartPoint = e.GetPosition(CropBorderCanvas);
                element.CaptureMouse();
            }
        }

        private void CropBorderPath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                UIElement element = sender as UIElement;
                element.ReleaseMouseCapture();
                _isDragging = false;
            }
        }

        /// <summary>
        /// Ends the drag when capture is lost without a button-up, so later moves no longer shift
        /// the frame.
        /// </summary>
        private void CropBorderPath_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                UIElement element = sender as UIElement;
                element.ReleaseMouseCapture();
                _isDragging = false;
            }
        }

        private void CropBorderPath_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                Point location = e.GetPosition(CropBorderCanvas);
                // Moves by the change since the last event and clamps the frame inside the view.
                // Example: Left 400, Width 200, view 500 and a +50 move give 650 > 500, so Left
                // becomes 300.
                var left = _cropInfo.Left + location.X - _dragStartPoint.X;
                var top = _cropInfo.Top + location.Y - _dragStartPoint.Y;
                if (left < 0)
                {
                    left = 0;
                }
                if (left + _cropInfo.Width > _cropInfo.ImageViewWidth)
                {
                    left = _cropInfo.ImageViewWidth - _cropInfo.Width;
                }
                if (top < 0)
                {
                    top = 0;
                }
                if (top + _cropInfo.Height > _cropInfo.ImageViewHeight)
                {
                    top = _cropInfo.ImageViewHeight - _cropInfo.Height;
                }
                _cropInfo.Left = left;
                _cropInfo.Top = top;

                // Resetting the reference point makes each move incremental rather than measured
                // from the press.
                _dragStartPoint = location;
                CropBorderPath.InvalidateVisual();

                // Only shaped types use the image-brush mask; type 1 follows CropMaskRect through
                // its binding.
                if (_resultPhotoCrop.type > 1)
                {
                    CropMaskPath.Fill = GetMaskImageBrush();
                }
            }
        }

        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb thumb = sender as Thumb;
            if (thumb == null)
            {
                return;
            }

            double dx = e.HorizontalChange;
            double dy = e.VerticalChange;

            //LeftとWidthを変更する(LT,LB)
            if (thumb.Name == "ResizeThumb_LT" || thumb.Name == "ResizeThumb_LB")
            {
                // For left-edge thumbs a move past 0 is cut back, and dx is reduced by the same
                // amount so the width grows only as far as the left edge moved. Example: Left 100,
                // Width 50, dx -120 gives newLeft -20, dx -100, Left 0 and Width 150.
                var newLeft = _cropInfo.Left + dx;
                if (newLeft < 0)
                {
                    dx -= newLeft;
                    newLeft = 0;
                }
                // oldleft is the right edge. When the width hits the minimum, Left is set so that
                // the right edge stays fixed instead of the frame sliding.
                var oldleft = _cropInfo.Left + _cropInfo.Width;
                _cropInfo.Width = Math.Max(MinCropWidth, _cropInfo.Width - dx);
                if (_cropInfo.Width > MinCropWidth)
                {
                    _cropInfo.Left = newLeft;
                }
                else if (_cropInfo.Width == MinCropWidth)
                {
                    _cropInfo.Left = oldleft - _cropInfo.Width;
                }
            }
            else
            {
                //Widthを変更する
                var widthTmp = Math.Max(MinCropWidth, _cropInfo.Width + dx);
                var left = _cropInfo.Left;
                _cropInfo.Width = left + widthTmp < _cropInfo.ImageViewWidth ? widthTmp : _cropInfo.ImageViewWidth - left;
            }

            //TopとHeightを変更する(LT,RT)
            if (thumb.Name == "ResizeThumb_LT" || thumb.Name == "ResizeThumb_RT")
            {
                // Same rule as the left edge, applied to Top, Height and the bottom edge.
                var newTop = _cropInfo.Top + dy;
                if (newTop < 0)
                {
                    dy -= newTop;
                    newTop = 0;
                }
                var oldTop = _cropInfo.Top + _cropInfo.Height;
                _cropInfo.Height = Math.Max(MinCropHeight, _cropInfo.Height - dy);
                if (_cropInfo.Height > MinCropHeight)
                {
                    _cropInfo.Top = newTop;
                }
                else if (_cropInfo.Height == MinCropHeight)
                {
                    _cropInfo.Top = oldTop - _cropInfo.Height;
                }
            }
            else
            {
                //Heightを変更する
                var heightTmp = Math.Max(MinCropHeight, _cropInfo.Height + dy);
                var top = _cropInfo.Top;
                _cropInfo.Height = top + heightTmp < _cropInfo.ImageViewHeight ? heightTmp : _cropInfo.ImageViewHeight - top;
            }

            //マスク画像を更新する
            if (_resultPhotoCrop.type > 1)
            {
                CropMaskPath.Fill = GetMaskImageBrush();
            }
            // Marking the event handled keeps the drag delta from reaching other handlers.
            e.Handled = true;
        }

        #endregion
        #region 確定／破棄ボタンイベント

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Converts the frame from decoded pixels to original pixels by dividing by the decode
            // scale and rounding. Example: X 200 at scale 0.25 gives 800.
            Int32Rect absoluteRect = new Int32Rect(_cropInfo.ResultRect.X, _cropInfo.ResultRect.Y, _cropInfo.ResultRect.Width, _cropInfo.ResultRect.Height);

            absoluteRect.X = (int)Math.Round(absoluteRect.X / _imageDecodeScale);
            absoluteRect.Y = (int)Math.Round(absoluteRect.Y / _imageDecodeScale);
            absoluteRect.Width = (int)Math.Round(absoluteRect.Width / _imageDecodeScale);
            absoluteRect.Height = (int)Math.Round(absoluteRect.Height / _imageDecodeScale);

            // Rounding can push the far edge past the original image, so width and height are
            // trimmed to end at its border.
            if (absoluteRect.X + absoluteRect.Width > _imageOrgSize.Width) { absoluteRect.Width = (int)_imageOrgSize.Width - absoluteRect.X; }
            if (absoluteRect.Y + absoluteRect.Height > _imageOrgSize.Height) { absoluteRect.Height = (int)_imageOrgSize.Height - absoluteRect.Y; }

            _resultPhotoCrop.Rect = absoluteRect;

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion
    }

    /// <summary>
    /// 切取情報
    /// </summary>
    public class CropInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// 切抜き枠情報
        /// </summary>
        private Rect _rect;

        /// <summary>
        /// 切抜き結果画像座標
        /// </summary>
        private Int32Rect _resultRect;

        /// <summary>
        /// 画像サイズ
        /// </summary>
        private Size _imageSize;

        /// <summary>
        /// 表示画像座標
        /// </summary>
        private Rect _imageViewRect;

        /// <summary>
        /// 切抜きシェイプ
        /// </summary>
        private Geometry _cropGeometry;

        /// <summary>
        /// プロパティ変更通知処理
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// ImageSize
        /// </summary>
        public Size ImageSize { get { return _imageSize; } set { _imageSize = value; } }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public CropInfo()
        {
            // Scale stays 0 until the owner assigns it; the setters divide by Scale, so it has to
            // be set before the frame values mean anything.
            _rect = new Rect();
            _resultRect = new Int32Rect();
            _imageSize = new Size();
            _imageViewRect = new Rect();
        }

        /// <summary>
        /// 切取枠左座標[px(View座標)]
        /// </summary>
        public double Left
        {
            get
            {
                return _rect.X;
            }
            set
            {
                _rect.X = value;
                // Pixel X is view Left divided by Scale, rounded and at least 0. Width is trimmed
                // when the frame would pass the image: with an image 1000 px wide, X 750 and width
                // 300, the width becomes 250.
                _resultRect.X = Math.Max(0, (int)Math.Round(value / Scale));
                if (_resultRect.X + _resultRect.Width > _imageSize.Width)
                {
                    //画像幅を越えてしまう場合があるため、Widthを編集する
                    _resultRect.Width = (int)(_imageSize.Width - _resultRect.X);
                    NotifyPropertyChanged("Width");
                }

                NotifyPropertyChanged("Left");
                NotifyPropertyChanged("CropMaskRect");
            }
        }

        /// <summary>
        /// 切取枠上座標[px(View座標)]
        /// </summary>
        public double Top
        {
            get
            {
                return _rect.Y;
            }
            set
            {
                _rect.Y = value;
                // Same conversion and trimming as Left, applied to the vertical axis.
                _resultRect.Y = Math.Max(0, (int)Math.Round(value / Scale));
                if (_resultRect.Y + _resultRect.Height > _imageSize.Height)
                {
                    //画像高さを越えてしまう場合があるため、Heightを編集する
                    _resultRect.Height = (int)(_imageSize.Height - _resultRect.Y);
                    NotifyPropertyChanged("Height");
                }
                NotifyPropertyChanged("Top");
                NotifyPropertyChanged("CropMaskRect");
            }
        }

        /// <summary>
        /// 切取枠幅[px(View座標)]
        /// </summary>
        public double Width
        {
            get
            {
                return _rect.Width;
            }
            set
            {
                _rect.Width = value;
                // Pixel width is view width divided by Scale, rounded and capped at the image
                // width; Left and Top are not checked here.
                _resultRect.Width = (int)Math.Min(_imageSize.Width, Math.Round(value / Scale));
                NotifyPropertyChanged("Width");
                NotifyPropertyChanged("CropMaskRect");
            }
        }

        /// <summary>
        /// 切取枠高さ[px(View座標)]
        /// </summary>
        public double Height
        {
            get
            {
                return _rect.Height;
            }
            set
            {
                _rect.Height = value;
                // Pixel height follows the same rule as Width.
                _resultRect.Height = (int)Math.Min(_imageSize.Height, Math.Round(value / Scale));
                NotifyPropertyChanged("Height");
                NotifyPropertyChanged("CropMaskRect");
            }
        }

        /// <summary>
        /// 切取枠情報
        /// </summary>
        public Rect CropMaskRect
        {
            // The view-coordinate rectangle that each setter notifies, so that the bound mask
            // redraws on every move or resize.
            get { return _rect; }
        }

        /// <summary>
        /// 切取枠図形情報
        /// </summary>
        public Geometry CropGeometry
        {
            get { return _cropGeometry; }
            set { _cropGeometry = value; NotifyPropertyChanged("CropGeometry"); }
        }

        /// <summary>
        /// ビューズームからの倍率
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// 座標[画像座標系]
        /// </summary>
        public Int32Rect ResultRect { get { return _resultRect; } }

        /// <summary>
        /// Cropパネル画像幅(部品ではなく座標系)
        /// </summary>
        public double ImageViewWidth
        {
            get { return _imageViewRect.Width; }
            // Reassigning Width to its own value recomputes the pixel width with the current Scale
            // and raises its notifications.
            set { _imageViewRect.Width = value; Width = _rect.Width; NotifyPropertyChanged("ImageViewWidth"); NotifyPropertyChanged("ImageViewRect"); }
        }

        /// <summary>
        /// Cropパネル画像高さ(部品ではなく座標系)
        /// </summary>
        public double ImageViewHeight
        {
            get { return _imageViewRect.Height; }
            set { _imageViewRect.Height = value; Height = _rect.Height; NotifyPropertyChanged("ImageViewHeight"); NotifyPropertyChanged("ImageViewRect"); }
        }

        /// <summary>
        /// Cropパネル画像座標系
        /// </summary>
        public Rect ImageViewRect { get { return _imageViewRect; } }

        /// <summary>
        /// toString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Reports view coordinates only; the pixel values are in ResultRect.
            return "Left=" + Left + ",Top=" + Top + ",Width=" + Width + ",Height=" + Height;
        }
    }
}
