/*
 * Adds new editor items (QR-code clipart, text, shapes and date/time labels) to the edit view, and
 * rebuilds a canvas from a TemplateDataManager for the editor, for printing or for thumbnails.
 * LoadTemplateDataCore is the shared load path. It clears the target, sizes it through
 * GetOutputCanvasSize and sets up workspace canvases. It then adds frame photos, the background
 * image and pattern, additional photos, photo details, cliparts, shapes, messages, sender and
 * address, in that order, collecting failures in a list that decides the alerts shown at the end.
 * The item-adding methods read the _templateDataManager field, which LoadTemplateData and
 * LoadTemplateDataForThumbnail replace, so a template must be loaded before items are added.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Properties;
using EPPlus.Util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace EPPlus.UI
{
    /// <summary>
    /// EditViewControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EditViewControl
    {
        #region Method

        /// <summary>
        /// QRコード用のイラストビューを追加する。
        /// </summary>
        /// <param name="owner">親Windwow</param>
        /// <param name="qrText">QRコード用データ</param>
        public void AddIllustrationViewForQrCode(Window owner, string qrText)
        {
            // An empty or null qrText makes the user enter the data in a modal dialog, and the
            // clipart limit is checked only on that path. A non-empty qrText skips both the dialog
            // and the limit check.
            if (string.IsNullOrEmpty(qrText))
            {
                var qrCodeDialog = new QrCodeDialog { Owner = owner };
                var result = qrCodeDialog.ShowDialog();
                // ShowDialog returns a nullable bool, and only an explicit true continues.
                // Cancelling or closing the dialog returns without creating a file or an item.
                if (result == true)
                {
                    //クリップアートアイテム数チェック
                    if (!CheckCanAddItem(EditViewItemBase.ItemType.Clipart))
                    {
                        // The limit is checked only after the dialog is accepted, so the alert
                        // appears after the user has typed the data, and nothing is generated.
                        ItemExceededMaxMessage(EditViewItemBase.ItemType.Clipart);
                        return;
                    }
                    qrText = qrCodeDialog.QrText;
                }
                else
                {
                    return;
                }
            }

            //QR画像生成
            var imageGuid = Guid.NewGuid();
            // A new GUID names the PNG in the cache directory, so each call writes under a
            // distinct file name.
            var tempQrImagePath = Path.Combine(CacheManager.GetInstance().CacheDirPath,
                string.Format("{0}.png", imageGuid));
            // QRCoder builds the code with error-correction level M. The generator, the code data
            // and the renderer are disposed when the block ends, which is after the bitmap has
            // been saved.
            using (var qrGenerator = new QRCoder.QRCodeGenerator())
            using (var qrCodeData = qrGenerator.CreateQrCode(
                qrText,
                QRCoder.QRCodeGenerator.ECCLevel.M))
            using (var qrCode = new QRCoder.QRCode(qrCodeData))
            {
                // GetGraphic draws 20 pixels per module using the given dark and light ARGB
                // colours, with the quiet zone included because the last argument is true. The
                // returned bitmap is saved straight to the cache path.
                qrCode.GetGraphic(
                    20, "#FF505050", "#FFFFFFFF", true).Save(tempQrImagePath);
            }

            //リソースフォルダにコピー
            var copyResourceFileName = _templateDataManager.AddResourceFile(tempQrImagePath, false);

            //クリップアート(QR)を追加
            var clipartQrEditView = new ClipartEditView(
                _templateDataManager, GetSelectedCanvas(GetDefaultWorkSpaceNumber()), copyResourceFileName);
            // The TemplateClipart that the helper ClipartEditView built is placed on OutputCanvas
            // with TemplateType.Load. The helper was given the canvas that GetSelectedCanvas found
            // for the default workspace number.
            var editViewItem = this.AddEditViewItem<TemplateClipart>(OutputCanvas,
                clipartQrEditView.TemplateItem as TemplateClipart,
                ClipartEditView.TemplateType.Load) as ClipartEditView;

            // A null or empty view means the image could not be shown. In that case no clipart
            // record is added to the template data manager.
            if (editViewItem == null || editViewItem.IsEmpty)
            {
                return;
            }

            //クリップアートデータを追加
            _templateDataManager.AddClipart(editViewItem.TemplateItem as TemplateClipart);
            // The clipart is registered with the manager before the new view is selected.
            editViewItem.SelectItem(false);
        }

        /// <summary>
        /// テキストビューが追加可能か
        /// </summary>
        /// <returns>真、追加可能</returns>
        internal bool CanAddTextView()
        {
            // Reads CanAddMessage from the current template data manager through CheckCanAddItem.
            return CheckCanAddItem(EditViewItemBase.ItemType.Messages);
        }

        /// <summary>
        /// テキストビューを追加する
        /// </summary>
        internal TextEditView AddTextView()
        {
            // "S" and "E" bracket the method in the log. Early returns log their own reason
            // instead of "E".
            _logUtil.I("S");

            //テンプレートデータがnullの場合は子ビューを追加しない。
            if (_templateDataManager.Data == null)
            {
                // With no template loaded there is nothing to attach a message to, so the caller
                // gets null and no view is created.
                _logUtil.I(@"(_templateDataManager.Data == null) 【 return 】");
                return null;
            }

            // 追加可能かの確認
            if (!CanAddTextView())
            {
                // When the limit is reached the messages alert is shown and the caller gets null,
                // the same result as the no-data case.
                ItemExceededMaxMessage(EditViewItemBase.ItemType.Messages);
                return null;
            }

            // テキストビューを追加
            var editViewItem = this.AddEditViewItem<TemplateMessage>(OutputCanvas, null) as TextEditView;

            // TemplateManagerにメッセージを追加
            if (editViewItem != null && !editViewItem.IsEmpty)
            {
                // Only a real, non-empty view is registered with AddMessage. Its message is then
                // copied into the inner custom text view so that both hold the same values.
                _templateDataManager.AddMessage(editViewItem.TemplateItem as TemplateMessage);
                //メッセージ情報を内部テキストビューにコピー
                editViewItem.TemplateMessage.CopyTo(editViewItem.InnerCustomTextView.TemplateMessage);
            }

            _logUtil.I("E");

            // The result may be null, or an empty view that was never registered, so callers need
            // to check IsEmpty as well as null.
            return editViewItem;
        }

        /// <summary>
        /// 図形を描画可能かを返します。
        /// </summary>
        /// <returns>真：図形を追加可能</returns>
        internal bool CanAddShapeView()
        {
            // Reads CanAddShape from the current template data manager through CheckCanAddItem.
            return CheckCanAddItem(EditViewItemBase.ItemType.Shapes);
        }

        /// <summary>
        /// 図形を描画ビューを追加する
        /// </summary>
        /// <param name="type">図形のタイプ</param>
        internal ShapeEditView AddShapeView(SelectShapesPopupControl.ShapeType type)
        {
            // Follows the same order as AddTextView: data check, limit check, view creation, then
            // registration.
            _logUtil.I("S");

            //テンプレートデータがnullの場合は子ビューを追加しない。
            if (_templateDataManager.Data == null)
            {
                _logUtil.I(@"(_templateDataManager.Data == null) 【 return 】");
                return null;
            }

            // 追加可能かの確認
            if (!CanAddShapeView())
            {
                // When the limit is reached the shapes alert is shown and the caller gets null.
                ItemExceededMaxMessage(EditViewItemBase.ItemType.Shapes);
                return null;
            }

            // 図形ビューを追加
            var editViewItem =
                this.AddEditViewItem<TemplateShape>(OutputCanvas, null, type) as ShapeEditView;

            // The shape type from the popup is passed to AddEditViewItem as an extra argument.
            // Unlike a new text view, a shape that loads successfully is also selected straight
            // away.
            if (editViewItem != null && !editViewItem.IsEmpty)
            {
                _templateDataManager.AddShape(editViewItem.TemplateItem as TemplateShape);
                editViewItem.SelectItem(false);
            }

            _logUtil.I("E");

            return editViewItem;
        }

        /// <summary>
        /// 出力キャンバスのサイズを取得する
        /// </summary>
        /// <param name="templateDataManager">テンプレートデータ管理</param>
        /// <returns>出力キャンバスのサイズ</returns>
        public static Size GetOutputCanvasSize(TemplateDataManager templateDataManager)
        {
            // 固定レイアウトの場合はそれぞれのサイズを設定
            if (templateDataManager.Data.IsDiskLabel)
            {
                // The disk label, 1P jacket and 2P jacket layouts use fixed rectangles and are
                // tested first, so they take precedence over the ID-card and orientation rules.
                return new Size(
                    EditViewCanvasRectInfo.DiskLabelRect.Width,
                    EditViewCanvasRectInfo.DiskLabelRect.Height);
            }

            if (templateDataManager.Data.IsDiskJacket1P)
            {
                return new Size(
                    EditViewCanvasRectInfo.DiskJacketRect.Width,
                    EditViewCanvasRectInfo.DiskJacketRect.Height);
            }

            if (templateDataManager.Data.IsDiskJacket2P)
            {
                return new Size(
                    EditViewCanvasRectInfo.DiskJacket2PRect.Width,
                    EditViewCanvasRectInfo.DiskJacket2PRect.Height);
            }

            // カードの場合は1枚分のサイズを設定
            if (IsIdCardFunction())
            {
                // IsIdCardFunction asks the ProjectManager's current manager, not the
                // templateDataManager argument. Card layouts get the one-card page size from
                // AppConfig whatever their orientation.
                return AppConfig.CardPageSize;
            }

            // 単表示の場合は、編集ビューと印刷用ビューを同じサイズにして、印刷を行なった際に、ズレが無いようにする。
            var printManager = PrintManager.GetInstance();
            // Other layouts take the print manager's base rectangle, and a vertical layout keeps
            // its width and height unchanged.
            if (templateDataManager.Data.IsVerticalLayout)
            {
                return new Size(
                    printManager.BaseRectWidth,
                    printManager.BaseRectHeight);
            }

            // A horizontal layout swaps the two values. For example, a base of 100 wide by 148
            // high gives a canvas 148 wide by 100 high.
            return new Size(
                printManager.BaseRectHeight,
                printManager.BaseRectWidth);
        }

        /// <summary>
        /// テンプレートデータを読み込む
        /// </summary>
        /// <param name="templateDataManager">テンプレートデータ管理</param>
        public void LoadTemplateData(TemplateDataManager templateDataManager)
        {
            // The field is replaced first because the item-adding methods and CheckCanAddItem all
            // read _templateDataManager.
            _templateDataManager = templateDataManager;

            // スケールを元に戻す。
            _canvasRectInfo.ResetScale();

            // The returned task is not awaited. With OutputCanvas as the target, every awaited
            // cancel check in the core is bypassed, so the whole load runs synchronously before
            // RootGrid is shown.
            LoadTemplateDataCore(_templateDataManager, OutputCanvas);
            this.RootGrid.Visibility = Visibility.Visible;

            // ZIndexの変更通知を受け取れるようにする。
            _templateDataManager.ZIndexChanged += TemplateDataManager_ZIndexChanged;
        }

        /// <summary>
        /// テンプレートデータを読み込む(編集用)
        /// </summary>
        /// <param name="templateDataManager">テンプレートデータ管理</param>
        /// <param name="canvas">読み込み先キャンバス</param>
        public async Task<bool> LoadTemplateDataForEdit(TemplateDataManager templateDataManager, Canvas canvas)
        {
            // Edit loads use the default flags: not a thumbnail, not a print, and the shared
            // PrintManager instance.
            return await LoadTemplateDataCore(templateDataManager, canvas);
        }

        /// <summary>
        /// テンプレートデータを読み込む(印刷用)
        /// </summary>
        /// <param name="templateDataManager">テンプレートデータ管理</param>
        /// <param name="canvas">読み込み先キャンバス</param>
        /// <param name="printManager">印刷管理</param>
        public async Task<bool> LoadTemplateDataForPrint(TemplateDataManager templateDataManager, Canvas canvas, PrintManager printManager = null)
        {
            // Print loads set isPrint, so the ID-card guide overlays are skipped and the print
            // offset may be applied. A PrintManager passed in replaces the shared instance for the
            // borderless, test-print and cancel settings.
            return await LoadTemplateDataCore(templateDataManager, canvas, false, true, printManager);
        }

        /// <summary>
        /// テンプレートデータを読み込む(サムネイル用)
        /// </summary>
        /// <param name="templateDataManager">テンプレートデータ管理</param>
        /// <param name="canvas">読み込み先キャンバス</param>
        public async Task<bool> LoadTemplateDataForThumbnail(TemplateDataManager templateDataManager, Canvas canvas)
        {
            // サムネイルじゃないと範囲判定が狭いので、サムネイルビューに限定している。
            _templateDataManager = templateDataManager;

            // Thumbnail loads also store the manager in the field. isThumbnail makes the core read
            // frames from the manager, skip cancel polling, and show the sender and address blocks
            // even when they are empty.
            return await LoadTemplateDataCore(templateDataManager, canvas, true);
        }

        /// <summary>
        /// テンプレートデータを読み込む
        /// </summary>
        /// <param name="templateDataManager">テンプレートデータ管理</param>
        /// <param name="canvas">読み込み先キャンバス</param>
        /// <param name="isThumbnail">サムネイル表示用ならtrue</param>
        /// <param name="isPrint">印刷用読み込みかどうか。</param>
        /// <param name="printManager">印刷管理</param>
        private async Task<bool> LoadTemplateDataCore(
            TemplateDataManager templateDataManager,
            Canvas canvas,
            bool isThumbnail = false,
            bool isPrint = false,
            PrintManager printManager = null)
        {
            // Logs "E" only on the full path, so a cancelled load leaves just "S" in the log.
            _logUtil.I("S");

            // A private sentinel object. Adding it to errorList marks an out-of-memory failure,
            // which is later found by reference, so it cannot be confused with a failed template
            // item.
            var errOutOfMemory = new object();
            // A null argument falls back to the shared instance, so the later reads of
            // IsBorderless, IsTestPrinting and IsCanceled have a manager to use.
            if (printManager == null)
            {
                printManager = PrintManager.GetInstance();
            }

            //アイテムの削除
            RemoveAllEditViewItem(canvas);

            // Loading into OutputCanvas means the interactive editor. Any other canvas is an
            // offscreen target, which changes sizing, empty-frame handling, exceptions and which
            // items are skipped.
            var isViewCanvas = canvas == OutputCanvas;
            // In the editor, failed items are collected here instead of stopping the load, and at
            // the end the list decides which alerts appear.
            var errorList = new List<object>();

            // Cancel checks run only when the target is neither OutputCanvas nor a thumbnail, and
            // the same guard appears before each later check.
            if (!isViewCanvas && !isThumbnail)
            {
                //印刷中止フラグが立っている場合は処理を抜ける。
                if (await IsPrintCanceled(printManager)) return false;
            }

            // ディスクレーベルならフチナシ設定にする。
            if (templateDataManager.Data.IsDiskLabel)
            {
                // Disk labels are always edgeless. Other layouts copy the borderless setting of
                // the print manager in use.
                CanvasRectInfo.IsDiskLabel = true;
                _canvasRectInfo.IsEdgeless = true;
            }
            else
            {
                CanvasRectInfo.IsDiskLabel = false;
                _canvasRectInfo.IsEdgeless = printManager.IsBorderless;
            }

            var canvasSize = GetOutputCanvasSize(templateDataManager);
            // For the editor the size is stored in _canvasRectInfo rather than set on the canvas.
            // Other targets get Width and Height set directly.
            if (isViewCanvas)
            {
                _canvasRectInfo.Width = canvasSize.Width;
                _canvasRectInfo.Height = canvasSize.Height;
            }
            else
            {
                canvas.Width = canvasSize.Width;
                canvas.Height = canvasSize.Height;
            }

            // EditCanvasList is rebuilt on every load, and GetSelectedCanvas and SetPrintOffset
            // walk it afterwards.
            EditCanvasList.Clear();
            // Under multi-workspace editing the workspace canvases come from MultiWorkSpaceSetting
            // and AddIdCardCanvas. Otherwise the target canvas becomes the single entry.
            if (IsMultiWorkspaseEdit())
            {
                //マルチワークスペの場合はOutputCanvas=>全ワークスペ画像描画用のCanvasにする。
                MultiWorkSpaceSetting();

                if (IsIdCardFunction())
                {
                    //IDカードの場合は下地ガイド
                    if (!isPrint)
                    {
                        // The guide image and the two not-printed overlays go on OutputCanvas, not
                        // on the target canvas, and print loads skip them.
                        SetIdCardGuideImage(OutputCanvas, templateDataManager);
                        SetIdCardNotPrintImage(OutputCanvas, TemplateFile.IdCardName.CardNo1, templateDataManager);
                        SetIdCardNotPrintImage(OutputCanvas, TemplateFile.IdCardName.CardNo2, templateDataManager);
                    }

                    // The card canvases receive the print and test-print flags so that print and
                    // test-print loads can lay out the cards differently from editing.
                    AddIdCardCanvas(canvas, templateDataManager, isPrint, printManager.IsTestPrinting);
                }
            }
            else
            {
                EditCanvasList.Add(canvas);
            }

            // 表示位置の更新
            canvas.UpdateLayout();

            // 写真
            var enableWorkSpace = templateDataManager.EnableWorkSpaces;
            var tempData = templateDataManager.Data;
            List<TemplateImageFrame> tempImageFrames = null;
            // Print and thumbnail loads take the frames from the manager's ImageFrames. Edit and
            // editor loads use the data's own imageFrames list.
            if (isPrint || isThumbnail)
            {
                tempImageFrames = templateDataManager.ImageFrames;
            }
            else
            {
                tempImageFrames = tempData.imageFrames;
            }
            if (tempImageFrames != null)
            {
                foreach (var imageFrame in tempImageFrames)
                {
                    // Items whose workspace is not in EnableWorkSpaces are skipped here and in the
                    // later loops for additional photos, cliparts, shapes and messages. Photo
                    // details, sender and address are not filtered by workspace.
                    if (!enableWorkSpace.Contains(imageFrame.workSpaceNumber)) continue;
                    TemplatePhoto photo = null;
                    if (tempData.FramePhotos != null)
                    {
                        // The frame's photo is looked up by frame index, and only when FramePhotos
                        // exists, so a missing collection leaves photo null.
                        photo = tempData.GetFramePhoto(imageFrame.index);
                    }

                    // 写真があるもしくは編集画面ならビューを表示
                    if (!isViewCanvas && photo == null) continue;

                    // Reaching this point means the frame has a photo or the target is the editor,
                    // where empty frames also get a view.
                    var imageView =
                        this.AddEditViewItem<TemplatePhoto, TemplateImageFrame>(
                            canvas,
                            photo,
                            imageFrame);
                    // An empty view for a real photo means the image failed to load. The photo is
                    // recorded and removed from tempData.photos; the editor carries on, while
                    // other targets stop with LoadImageException.
                    if (imageView != null && photo != null && imageView.IsEmpty)
                    {
                        errorList.Add(photo);
                        tempData.photos.Remove(photo);

                        //編集画面以外の場合は、例外を発行
                        if (!isViewCanvas)
                        {
                            throw new LoadImageException(Properties.Resources.IDS_A14);
                        }
                    }

                    // Checked once per frame, so a print load can stop between photos.
                    if (!isViewCanvas && !isThumbnail)
                    {
                        //中断フラグが立っている場合は処理を抜ける。
                        if (await IsPrintCanceled(printManager)) return false;
                    }
                }
            }

            // 背景画像
            if (!string.IsNullOrEmpty(tempData.backgroundData?.backgroundImage))
            {
                var templateFileDir = templateDataManager.TemplateDataDirPath;
                // The editor always draws the background image, and other targets draw it only
                // when IsPAFunction is false. A missing file is skipped without recording an
                // error.
                if (isViewCanvas || !templateDataManager.IsPAFunction())
                {
                    if (File.Exists(Path.Combine(templateFileDir,
                        tempData.backgroundData.backgroundImage)))
                    {
                        var image = new Image();
                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        //最初に読み込んだ画像ファイルを削除・移動などしても良いように、いったんキャッシュ
                        bitmapImage.UriSource =
                            new Uri(Path.Combine(templateFileDir, tempData.backgroundData.backgroundImage));
                        bitmapImage.EndInit();
                        image.Source = bitmapImage;
                        // The image takes the template's Left, Top, Width and Height and the
                        // background zindex, so it stacks with the items by ZIndex.
                        image.SetValue(Canvas.LeftProperty, (double)tempData.Left);
                        image.SetValue(Canvas.TopProperty, (double)tempData.Top);
                        image.Width = tempData.Width;
                        image.Height = tempData.Height;
                        image.SetValue(Panel.ZIndexProperty, tempData.backgroundData.zindex);
                        // ビューを受け取らずに中の画像にビューが届くようにする。
                        image.IsHitTestVisible = false;
                        // The image is added as a plain child, not as an EditViewItemBase, so
                        // SetPrintOffset never moves it.
                        canvas.Children.Add(image);

                        if (!isViewCanvas && !isThumbnail)
                        {
                            //中断フラグが立っている場合は処理を抜ける。
                            if (await IsPrintCanceled(printManager)) return false;
                        }
                    }
                }
            }

            // 背景パターン
            if (tempData.CanSpecifyBackgroundColor)
            {
                // The manager prepares the background path first; UpdateBackgroundPattern then
                // applies a colour, a pattern or the original image to each canvas.
                templateDataManager.SetBackgroundOriginalPath(false);
                UpdateBackgroundPattern(canvas, templateDataManager);
            }

            // 写真お知らせ(追加写真)
            if (tempData.AdditionalPhotos != null)
            {
                var photos = tempData.AdditionalPhotos;
                foreach (var photo in photos)
                {
                    if (!enableWorkSpace.Contains(photo.workSpaceNumber)) continue;
                    var item = this.AddEditViewItem<TemplatePhoto>(canvas,
                        photo, PhotoEditView.TemplateType.Load);
                    // A null item is treated as a failed photo, removed and recorded. An item
                    // flagged IsOutOfMemory is recorded with the sentinel instead and stays in the
                    // data.
                    if (item == null)
                    {
                        errorList.Add(photo);
                        tempData.photos.Remove(photo);

                        //編集画面以外の場合は、例外を発行
                        if (!isViewCanvas)
                        {
                            throw new LoadImageException(Properties.Resources.IDS_A14);
                        }
                    }
                    else if (item.IsOutOfMemory)
                    {
                        // In the editor an out-of-memory item only adds the sentinel, and the
                        // alert and forced collection happen once at the end.
                        errorList.Add(errOutOfMemory);

                        //編集画面以外の場合は、例外を発行
                        if (!isViewCanvas)
                        {
                            throw new OutOfMemoryException(Properties.Resources.IDS_A09);
                        }
                    }

                    // Checked once per additional photo, so a print load can stop between them.
                    if (!isViewCanvas && !isThumbnail)
                    {
                        //中断フラグが立っている場合は処理を抜ける。
                        if (await IsPrintCanceled(printManager)) return false;
                    }
                }
            }

            // 写真お知らせ(追加写真の文字)
            if (tempData.photoDetails != null)
            {
                foreach (var detail in tempData.photoDetails)
                {
                    // Failures of photo details, cliparts, shapes, messages, sender and address
                    // are only recorded. None of them throws, even for print targets.
                    if (this.AddEditViewItem<TemplatePhotoDetails>(canvas, detail,
                            PhotoDetailEditView.TemplateType.Load) == null)
                    {
                        errorList.Add(detail);
                    }
                }
            }

            // クリップアート
            if (tempData.cliparts != null)
            {
                foreach (var clipart in tempData.cliparts)
                {
                    if (!enableWorkSpace.Contains(clipart.workSpaceNumber)) continue;
                    // Clipart without a name is skipped without being counted as an error.
                    if (clipart.clipartName == null) continue;
                    if (this.AddEditViewItem<TemplateClipart>(canvas, clipart,
                            ClipartEditView.TemplateType.Load) == null)
                    {
                        errorList.Add(clipart);
                    }
                }
            }

            // 図形
            if (tempData.shapes != null)
            {
                foreach (var clipart in tempData.shapes)
                {
                    if (!enableWorkSpace.Contains(clipart.workSpaceNumber)) continue;

                    if (this.AddEditViewItem<TemplateShape>(canvas, clipart,
                            ShapeEditView.TemplateType.Load) == null)
                    {
                        errorList.Add(clipart);
                    }
                }
            }

            // One cancel check covers the photo details, cliparts and shapes together before the
            // messages are loaded.
            if (!isViewCanvas && !isThumbnail)
            {
                //中断フラグが立っている場合は処理を抜ける。
                if (await IsPrintCanceled(printManager)) return false;
            }

            // メッセージ
            if (tempData.messages != null)
            {
                foreach (var message in tempData.messages)
                {
                    if (!enableWorkSpace.Contains(message.workSpaceNumber)) continue;
                    // Offscreen targets skip messages with empty content, while the editor still
                    // adds them.
                    if (!isViewCanvas && string.IsNullOrEmpty(message.content)) continue;

                    if (this.AddEditViewItem<TemplateMessage>(canvas, message,
                            TextEditView.TemplateType.Load) == null)
                    {
                        errorList.Add(message);
                    }
                }
            }

            if (!isViewCanvas && !isThumbnail)
            {
                //中断フラグが立っている場合は処理を抜ける。
                if (await IsPrintCanceled(printManager)) return false;
            }

            // 差出人情報
            if (tempData.sender != null && tempData.sender.addressGroup != null)
            {
                var sender = tempData.sender;
                // The editor and thumbnails show the sender whenever an addressGroup exists. Other
                // targets also need a non-empty senderInfo and the show flag set.
                if ((isThumbnail | isViewCanvas) ||
                    (sender.senderInfo != null && !sender.senderInfo.IsEmpty && tempData.sender.show))
                {
                    if (this.AddEditViewItem<TemplateSender>(canvas, sender) == null)
                    {
                        errorList.Add(sender);
                    }
                }
            }

            // 宛先情報
            if (tempData.address != null)
            {
                var destination = tempData.address;
                // The editor and thumbnails always add the address. Other targets need the PA
                // function and a non-empty destination.
                if ((isThumbnail | isViewCanvas) ||
                    (templateDataManager.IsPAFunction() && !destination.IsEmpty))
                {
                    if (this.AddEditViewItem<TemplateSendee>(canvas,
                        destination) == null)
                    {
                        errorList.Add(destination);
                    }
                }
            }

            //IDカードのプリント範囲を変更
            if (ProjectManager.GetInstance().TemplateDataManager.IsIDCardFunction())
            {
                // This check uses the ProjectManager's manager rather than the templateDataManager
                // argument, while orientation comes from the argument.
                ChangePrintingCanvasSize(isPrint, printManager.IsTestPrinting,templateDataManager.IsVertical);
            }

            //プリント範囲外の画像を案内画面に表示しない為、パディング分を除くように策定位置を変更
            //ここでリサイズが上手く動作しなかった為、先にリサイズしてから案内画面の位置を変更
            if(isPrint && !printManager.IsTestPrinting)
            {
                // Only real prints, not test prints, shift the items. SetPrintOffset also returns
                // early unless multi-workspace, ID card and borderless are all set.
                SetPrintOffset(templateDataManager.IsVertical);
            }

            // 描画中に例外発生
            if (errorList.Count > 0)
            {
                // Only TemplatePhoto failures raise the image alert, matched by exact runtime
                // type, and one alert covers any number of them. Any exception from the alert is
                // swallowed.
                try
                {
                    if (errorList.FindAll(x => typeof(TemplatePhoto).Equals(x?.GetType())).Count > 0)
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                    }
                }
                catch
                {
                }

                try
                {
                    // The sentinel is found by reference. A garbage collection is forced before
                    // the out-of-memory alert, and any exception is logged instead of rethrown.
                    if (errorList.FindAll(x => x == errOutOfMemory).Count > 0)
                    {
                        GC.Collect();
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A09);
                    }
                }
                catch (Exception e)
                {
                    _logUtil.I(e.ToString());
                }
            }

            // プロジェクトを開いたときは更新チェック用のデータを保存
            if (templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout)
                ((TemplateDataManager)templateDataManager).SaveDataForUpdateCheck();
            // The flag is cleared on every load, so the update-check data is saved only by the
            // first load after the flag is set.
            templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = false;

            _logUtil.I("E");
            // True means the load ran to the end, including an editor load that collected errors.
            // False comes only from a cancel check.
            return true;
        }

        /// <summary>
        /// 印刷範囲外の画像を印刷プレビューに表示しない為、印刷プレビューのレイアウトを変更
        /// </summary>
        private void SetPrintOffset(bool isVertical)
        {
            // All three conditions must hold, otherwise the item positions are left as loaded.
            if (!IsMultiWorkspaseEdit())
            {
                return;
            }
            if (!IsIdCardFunction())
            {
                return;
            }
            if (!PrintManager.GetInstance().IsBorderless)
            {
                return;
            }
            // Each EditViewItemBase directly inside a workspace canvas is moved by the card's
            // borderless margin, while other children stay put. For example, an item at Left 10
            // with a margin X of 3 moves to Left 13.
            var point = GetCardBorderlessMargins(isVertical);
            foreach (var workSpaceCanvas in EditCanvasList)
            {
                foreach (var children in workSpaceCanvas.Children)
                {
                    if (children is EditViewItemBase)
                    {
                        var editView = children as EditViewItemBase;

                        var left = Canvas.GetLeft(editView) + point.X;
                        var top = Canvas.GetTop(editView) + point.Y;
                        Canvas.SetLeft(editView, left);
                        Canvas.SetTop(editView, top);
                    }
                }
            }
        }

        /// <summary>
        /// アイテムを追加したキャンバスを返す
        /// </summary>
        /// <param name="workSpaceNumber">ワークスペース場</param>
        /// <returns>アイテムを追加したキャンバス</returns>
        private Canvas GetSelectedCanvas(int workSpaceNumber)
        {
            // Workspace numbers of 0 or below give null.
            if (workSpaceNumber <= 0)
            {
                return null;
            }

            if (EditCanvasList == null)
            {
                return null;

            }

            // The first WorkCanvas with a matching WorkSpaceNumber is returned. If none matches,
            // the first list entry is returned, or null when the list is empty.
            foreach (var canvas in EditCanvasList)
            {
                if (canvas is WorkCanvas && (canvas as WorkCanvas).WorkSpaceNumber == workSpaceNumber)
                {
                    return canvas;
                }
            }

            //機能がIDカード以外でマルチワークスペース無効の場合はワークスペースなしが渡される。OutpuCanvas(単表示時)を渡す。
            return EditCanvasList.Count == 0 ? null : EditCanvasList[0];

        }

        #endregion Method

        /// <summary>
        /// Both static helpers ask the ProjectManager's current manager, so their answer can differ
        /// from a templateDataManager passed into a load.
        /// </summary>
        private static bool IsIdCardFunction()
        {
            return ProjectManager.GetInstance().TemplateDataManager.IsIDCardFunction();
        }

        private static bool IsMultiWorkspaseEdit()
        {
            return ProjectManager.GetInstance().TemplateDataManager.IsMultiWorkspaseEdit();
        }

        /// <summary>
        /// True only when multi-workspace editing is on, this control has focus, and the selection
        /// manager reports that the selected items can move to another workspace.
        /// </summary>
        private bool IsMoveWorkSpace()
        {
            // 複数ワークスペースが機能として有効か
            if (!IsMultiWorkspaseEdit())
            {
                return false;
            }

            //フォーカスがあたっているか
            if (!FocusFlag)
            {
                return false;
            }

            // 移動可能か
            if (!ItemSelectManager.GetInstance().CanSelectedItemsMoveWorkSpace())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// テンプレートアイテムから、アイテムのタイプを取得します。
        /// </summary>
        /// <param name="item">テンプレートアイテム</param>
        /// <returns>アイテムのタイプ</returns>
        private EditViewItemBase.ItemType GetItemType(object item)
        {
            // Maps template data to item types by pattern matching. Null and any unlisted type,
            // for example sender or address data, give Unknown.
            if (item == null)
            {
                return EditViewItemBase.ItemType.Unknown;
            }

            switch (item)
            {
                case TemplatePhoto _:
                    return EditViewItemBase.ItemType.Photo;
                case TemplateClipart _:
                    return EditViewItemBase.ItemType.Clipart;
                case TemplateShape _:
                    return EditViewItemBase.ItemType.Shapes;
                case TemplateMessage _:
                    return EditViewItemBase.ItemType.Messages;
            }

            return EditViewItemBase.ItemType.Unknown;
        }

        /// <summary>
        /// テンプレートデータにエラーログを出力する
        /// </summary>
        /// <param name="itemType">アイテムのタイプ</param>
        private void TemplateDataErrorLog(EditViewItemBase.ItemType itemType)
        {
            // Writes one fixed log line per item type, and Unknown writes nothing.
            if (itemType == EditViewItemBase.ItemType.Photo)
            {
                _logUtil.I(@"(_copyTemplateItem as TemplatePhoto != null) 【 return 】");
            }
            else if (itemType == EditViewItemBase.ItemType.Clipart)
            {
                _logUtil.I(@"(_copyTemplateItem as TemplateClipart != null) 【 return 】");
            }
            else if (itemType == EditViewItemBase.ItemType.Shapes)
            {
                _logUtil.I(@"(_copyTemplateItem as TemplateShape != null) 【 return 】");
            }
            else if (itemType == EditViewItemBase.ItemType.Messages)
            {
                _logUtil.I(@"(_copyTemplateItem as TemplateMessage != null) 【 return 】");
            }
        }

        /// <summary>
        /// テンプレートアイテムが追加上限を超えていた際のメッセージを表示する
        /// </summary>
        /// <param name="itemType">アイテムのタイプ</param>
        public void ItemExceededMaxMessage(EditViewItemBase.ItemType itemType)
        {
            // Each of the four types shows its own resource alert and logs the same text. Unknown
            // shows and logs nothing.
            if (itemType == EditViewItemBase.ItemType.Photo)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A05);
                _logUtil.I(Properties.Resources.IDS_A05 + "【 return 】");
            }
            else if (itemType == EditViewItemBase.ItemType.Clipart)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A06);
                _logUtil.I(Properties.Resources.IDS_A06 + "【 return 】");
            }
            else if (itemType == EditViewItemBase.ItemType.Shapes)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A35);
                _logUtil.I(Properties.Resources.IDS_A35 + "【 return 】");
            }
            else if (itemType == EditViewItemBase.ItemType.Messages)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A07);
                _logUtil.I(Properties.Resources.IDS_A07 + "【 return 】");
            }
        }

        /// <summary>
        /// Each listed type reads its own Can* flag from the current manager.
        /// </summary>
        private bool CheckCanAddItem(EditViewItemBase.ItemType itemType)
        {
            if (itemType == EditViewItemBase.ItemType.Photo)
            {
                return _templateDataManager.CanAddPhoto;
            }
            else if (itemType == EditViewItemBase.ItemType.Clipart)
            {
                return _templateDataManager.CanAddClipart;
            }
            else if (itemType == EditViewItemBase.ItemType.Shapes)
            {
                return _templateDataManager.CanAddShape;
            }
            else if (itemType == EditViewItemBase.ItemType.Messages)
            {
                return _templateDataManager.CanAddMessage;
            }

            // Unknown and any other unlisted type report true, so only the four listed types are
            // ever limited.
            return true;
        }

        /// <summary>
        /// 背景パターンを更新する。
        /// </summary>
        /// <param name="canvas">編集するCanvas</param>
        /// <param name="templateDataManager">テンプレートデータ管理者</param>
        private static void UpdateBackgroundPattern(Canvas canvas, TemplateDataManager templateDataManager)
        {
            // Under multi-workspace editing the background goes on every direct Canvas child of
            // the given canvas, and not on the canvas itself.
            var canvasList = new List<Canvas>();
            if (IsMultiWorkspaseEdit())
            {
                foreach (var workSpaceCanvas in canvas.Children)
                {
                    if (workSpaceCanvas is Canvas)
                    {
                        canvasList.Add(workSpaceCanvas as Canvas);
                    }
                }
            }
            else
            {
                canvasList.Add(canvas);
            }
            // The pattern type picks colour ("C"), tiled design ("D") or tiled original ("O"). A
            // null backgroundData, or any other type, leaves the backgrounds unchanged.
            switch (templateDataManager.Data.backgroundData?.backgroundPattern.type)
            {
                // 背景色
                case "C":
                    {
                        SetBackgroundColor(canvasList, templateDataManager);
                        break;
                    }
                // 絵柄
                case "D":
                    {
                        SetBackgroundPattern(canvasList, templateDataManager);
                        break;
                    }
                // 元画像を敷き詰め
                case "O":
                    {
                        SetBackgroundOriginal(canvasList, templateDataManager);
                        break;
                    }
            }
        }

        /// <summary>
        /// 背景色を設定する
        /// </summary>
        /// <param name="canvasList">背景色を設定するキャンバス</param>
        /// <param name="templateDataManager">テンプレートデータ管理</param>
        private static void SetBackgroundColor(List<Canvas> canvasList, TemplateDataManager templateDataManager)
        {
            if (canvasList == null)
            {
                return;
            }
            // One brush instance is shared by every canvas in the list.
            var brushColor = new System.Windows.Media.SolidColorBrush(templateDataManager.Data.BackgroundColor);
            foreach (var canvas in canvasList)
            {
                SetBackgroundToCanvas(canvas, brushColor);
            }
        }

        /// <summary>
        /// 絵柄を敷き詰める
        /// </summary>
        /// <param name="canvasList">絵柄を敷き詰めるList</param>
        /// <param name="templateDataManager">テンプレートデータ管理</param>
        private static void SetBackgroundPattern(List<Canvas> canvasList, TemplateDataManager templateDataManager)
        {
            if (canvasList == null)
            {
                return;
            }
            try
            {
                // 描画する絵柄画像作成
                var designImage = new BitmapImage();
                designImage.BeginInit();
                designImage.CacheOption = BitmapCacheOption.OnLoad;
                // The design is read from originalImagePath with OnLoad caching. Any failure while
                // loading or building the brush is caught and shown as the IDS_A14 alert, and the
                // backgrounds are left as they were.
                designImage.UriSource = new Uri(templateDataManager.Data.backgroundData.backgroundPattern.originalImagePath);
                designImage.EndInit();
                // Size "L" gives an 850-unit tile and any other value gives 567. ViewportUnits
                // Absolute keeps that tile size whatever the canvas size, and UniformToFill fills
                // each tile while keeping the aspect ratio.
                var viewportSize = templateDataManager.Data.backgroundData.backgroundPattern.size == "L"
                    ? 850
                    : 567;
                var imageBrush = new ImageBrush(designImage)
                {
                    TileMode = TileMode.Tile,
                    Stretch = Stretch.UniformToFill,
                    Viewport = new RectangleGeometry(new Rect(0, 0, viewportSize, viewportSize)).Bounds,
                    ViewportUnits = BrushMappingMode.Absolute
                };

                foreach (var canvas in canvasList)
                {
                    SetBackgroundToCanvas(canvas, imageBrush);
                }
            }
            catch
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
            }
        }

        /// <summary>
        /// 元画像を敷き詰める
        /// </summary>
        /// <param name="canvasList">元画像を敷き詰めるCanvas</param>
        /// <param name="templateDataManager">テンプレートデータ管理</param>
        private static void SetBackgroundOriginal(List<Canvas> canvasList, TemplateDataManager templateDataManager)
        {
            if (canvasList == null)
            {
                return;
            }
            try
            {
                // 描画する画像作成
                var image = new BitmapImage();
                var originalImagePath = templateDataManager.Data.backgroundData.backgroundPattern.originalImagePath;
                // A missing original file shows the alert and returns before BeginInit, leaving
                // the backgrounds unchanged.
                if (!File.Exists(originalImagePath))
                {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                    return;
                }

                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(originalImagePath);
                // 画像の向きがExifにより格納されている場合は考慮が必要
                var orientation = ImageUtil.GetImageOrientation(originalImagePath);
                // Rotation has to be set between BeginInit and EndInit. Exif orientations 3, 6 and
                // 8 rotate by 180, 90 and 270 degrees; any other value leaves the image as stored.
                switch (orientation)
                {
                    // 180度回転
                    case 3:
                        image.Rotation = Rotation.Rotate180;
                        break;
                    // 90度時計回り
                    case 6:
                        image.Rotation = Rotation.Rotate90;
                        break;
                    // 90度反時計回り
                    case 8:
                        image.Rotation = Rotation.Rotate270;
                        break;
                }
                image.EndInit();
                // Uses the same tile sizes and brush settings as SetBackgroundPattern, so both
                // tiled modes line up the same way.
                var viewportSize = templateDataManager.Data.backgroundData.backgroundPattern.size == "L" ? 850 : 567;
                var imageBrush = new ImageBrush(image)
                {
                    TileMode = TileMode.Tile,
                    Stretch = Stretch.UniformToFill,
                    Viewport = new RectangleGeometry(new Rect(0, 0, viewportSize, viewportSize)).Bounds,
                    ViewportUnits = BrushMappingMode.Absolute
                };
                foreach (var canvas in canvasList)
                {
                    SetBackgroundToCanvas(canvas, imageBrush);
                }
            }
            catch
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
            }
        }

        /// <summary>
        /// Canvasに画像ブラシを設定する
        /// </summary>
        /// <param name="canvas">背景を設定するキャンバス</param>
        /// <param name="brush">設定するブラシ。</param>
        private static void SetBackgroundToCanvas(Canvas canvas, System.Windows.Media.Brush brush)
        {
            // A null canvas or brush does nothing.
            if (canvas == null || brush == null)
            {
                return;
            }
            // WorkCanvas applies the brush through its own SetBackground, while plain canvases get
            // Background set directly.
            if (canvas is WorkCanvas)
            {
                (canvas as WorkCanvas).SetBackground(brush);
            }
            else
            {
                canvas.Background = brush;
            }
        }

        /// <summary>
        /// 印刷中断フラグが立ったかどうかを返す
        /// </summary>
        private async Task<bool> IsPrintCanceled(PrintManager printManager)
        {
            // Each check waits 50 ms through TaskUtil.Delay before reading IsCanceled, so every
            // check in a print load adds that wait.
            await TaskUtil.Delay(50);
            return printManager.IsCanceled;
        }

        /// <summary>
        /// 日時ビューを追加する
        /// </summary>
        internal void AddDateTimeView(System.Windows.Controls.Canvas canvas, ImageEditView imageEditView)
        {
            // Early returns below skip the "E" log, so a missing date or a failed view leaves only
            // "S".
            _logUtil.I("S");

            if (_templateDataManager.Data == null)
            {
                return;
            }

            if (imageEditView == null)
            {
                return;
            }

            var imageFrameData = imageEditView.TemplateImage;
            var dateTime = imageFrameData.DateInfo;

            // 日時がなければ何もしない
            if (dateTime == null)
            {
                return;
            }

            var dateTimeEditView = this.AddEditViewItem<TemplateImageDateTime>(
                    canvas, dateTime)
                as DateTimeEditView;
            if (dateTimeEditView == null)
            {
                return;
            }

            // The TwoWay binding keeps the view's IsViewVisible and this control's
            // ShowDateTimeView in step in both directions.
            dateTimeEditView.SetBinding(
                DateTimeEditView.IsViewVisibleProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath(nameof(ShowDateTimeView)),
                    Mode = BindingMode.TwoWay,
                });

            // The photo's date and time come from the image view itself, not from the template's
            // DateInfo.
            dateTimeEditView.PhotoDateTime = imageEditView.GetPhotoDateTime();

            // Scale is reset to 1 before the text block is created, so the measured size used for
            // placement is the unscaled size.
            dateTime.scale = 1;
            var textBlockRect = dateTimeEditView.CreateTextBlock(dateTime);

            // 編集基準の矩形
            var baseRect = _canvasRectInfo.IsEdgeless ? _canvasRectInfo.BaseRect : _canvasRectInfo.ClipRect;
            // 画像枠の矩形
            var imageFrameRect = new Rect(
                imageFrameData.Left,
                imageFrameData.Top,
                imageFrameData.Width,
                imageFrameData.Height);
            // 編集基準矩形と画像枠矩形の重なり部分
            var resultRect = Rect.Intersect(baseRect, imageFrameRect);
            // The insets are 40 by 30 when edgeless and 5 otherwise. A frame lying completely
            // outside the base rect gives Rect.Empty, whose infinite fields make x and y NaN.
            const double inTheFrameWidth = 40;
            const double inTheFrameHeight = 30;
            const double padding = 5;
            // The result is the label's centre: the overlap's bottom-right corner, moved in by the
            // inset and by half the text size. For example, an overlap at (0,0) sized 400 by 300
            // with an 80 by 20 text, edgeless, gives x = 400 - 40 - 40 = 320 and y = 300 - 30 - 10
            // = 260. With a border it gives x = 355 and y = 285.
            var x = resultRect.Left + resultRect.Width
                     // 日時ビューは枠、文言と編集用のクロージボタンの分画像枠の少し内側にあるとする
                     - (_canvasRectInfo.IsEdgeless ? inTheFrameWidth : padding)
                     // ビューの矩形を中央に合わせる
                     - textBlockRect.Width / 2;
            var y = resultRect.Top + resultRect.Height
                     // 日時ビューは枠、文言と編集用のクロージボタンの分画像枠の少し内側にあるとする
                     - (_canvasRectInfo.IsEdgeless ? inTheFrameHeight : padding)
                     // ビューの矩形を中央に合わせる
                     - textBlockRect.Height / 2;
            // The centre is converted from canvas coordinates back to template coordinates, then
            // stored as floats. The size is stored truncated to whole numbers.
            var pointX = _templateDataManager.ConvertCordinateX(x, false);
            var pointY = _templateDataManager.ConvertCordinateY(y, false);
            dateTime.center = new[] { (float)pointX, (float)pointY };
            // サイズ
            dateTime.size = new[] { (int)textBlockRect.Width, (int)textBlockRect.Height };
            // 入力文字を除く情報を更新。
            dateTimeEditView.InitializeEditView(dateTime);
            // 画像ビューと紐づけ
            imageEditView.DateTimeEditView = dateTimeEditView;

            // InitializeEditView runs only after the centre and size are written, and the image
            // view is linked last, so it only ever refers to a fully set up date view.
            _logUtil.I("E");
        }
    }
}
