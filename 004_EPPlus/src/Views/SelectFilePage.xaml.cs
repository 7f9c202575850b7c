/*
 * Shows the image thumbnails of one folder next to a separate list of selected images, and keeps
 * the two in step as the user navigates, clicks and files change on disk. Folder changes from
 * FolderView rebuild _imageItems in RefreshImageBrowser, which re-marks any thumbnail whose path
 * is already in the shared _selectedImageItems collection. Clicks, Shift-clicks, select-all and
 * delete all go through SelectPictures, which edits both lists and checks the count limit in
 * AllowAddImageItems first. File-watch notifications are applied through the dispatcher; if the
 * page is not active, folder changes are parked behind a flag and replayed as one full rebuild on
 * the next Loaded. The first load also runs the template and application update dialogs once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Properties;
using EPPlus.UI;
using EPPlus.Util;

namespace EPPlus.Views
{
    /// <summary>
    /// SelectFilePage.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectFilePage : PageBase
    {
        /// <summary>
        /// Thumbnail list bound to ImageBrowser. RefreshImageBrowser(true) replaces it as a whole,
        /// and the watcher handlers and ApplyImageItemUpdate edit it in place. Items are matched
        /// against the selection by ThumbnailPath, not by reference.
        /// </summary>
        private ImageItems _imageItems;
        /// <summary>
        /// Set true while RefreshImageBrowser marks items and swaps ItemsSource, so the selection
        /// changes this causes are not fed back into SelectPictures as user clicks.
        /// </summary>
        internal bool _ignoreImageBrowserSelectionChanged;
        /// <summary>
        /// Set by ImageBrowser_ShiftSelect when the Shift-clicked item was already selected. The
        /// next RemoveItem for that same object is turned into a re-select, and the field is
        /// cleared when it is used.
        /// </summary>
        private ImageItem _reSelectItem;
        /// <summary>
        /// Raised when a folder file change arrives while the page is inactive. Until
        /// SelectFilePage_Loaded clears it, every later change is dropped, because the full rebuild
        /// on Loaded picks them all up at once.
        /// </summary>
        private bool _isApplyWatcherChangeDelayed = false;

        /// <summary>
        /// The constructor binds this one way into ScaledListBoxBehavior.ScaleIndexProperty of the
        /// thumbnail list. Changing it changes the thumbnail zoom step, and it starts at the
        /// metadata default of 2.
        /// </summary>
        public int ZoomScaleImageIndex2
        {
            get { return (int)this.GetValue(ZoomScaleImageIndexProperty); }
            set { this.SetValue(ZoomScaleImageIndexProperty, value); }
        }
        public static readonly DependencyProperty ZoomScaleImageIndexProperty =
            DependencyProperty.Register("ZoomScaleImageIndex2", typeof(int), typeof(SelectLayoutPage), new UIPropertyMetadata(2));
        /// <summary>
        /// 印刷ボタン表示フラグ
        /// </summary>
        public bool IsShowSnapPrintButton
        {
            // The getter returns a constant, so anything bound to it always sees true.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Chooses the branch in SelectPictures and the type of its second argument. SelectItem and
        /// RemoveItem take one ImageItem, SelectItems takes a List&lt;ImageItem&gt;, and SelectAll
        /// and RemoveItems take null because they read their targets themselves.
        /// </summary>
        private enum SelectOperationType
        {
            SelectAll,
            SelectItems,
            SelectItem,
            RemoveItems,
            RemoveItem
        }

        public static RoutedCommand ViewModeTileCommand = new RoutedCommand();
        public static RoutedCommand ViewModeListCommand = new RoutedCommand();
        public static RoutedCommand ReloadCommand = new RoutedCommand();
        public static RoutedCommand SelectAllItemCommand = new RoutedCommand();
        public static RoutedCommand DeleteItemCommand = new RoutedCommand();

        /// <summary>
        /// Collection of chosen images that the side list shows. RefreshImageBrowser restores
        /// thumbnail marks from it after each folder change, so it, not IsSelected on the
        /// thumbnails, is the record of what is selected.
        /// </summary>
        private SelectedImageItems _selectedImageItems = SelectedImageItems.GetInstance();
        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelectFilePage()
        {
            // The "S" and "E" log entries mark the start and end of a method, here and in the
            // other handlers.
            _logUtil.I("S");

            InitializeComponent();

            // Loaded fires each time the page is shown again, not only the first time. That is
            // where deferred watcher changes are replayed and file watching is switched back on.
            this.Loaded += SelectFilePage_Loaded;
            
            // サムネイルリストのズーム率をバインド
            this.ImageBrowser.ThumbnailListBox.SetBinding(
                ScaledListBoxBehavior.ScaleIndexProperty,
                new Binding() { Source = this, Path = new PropertyPath(ZoomScaleImageIndexProperty), Mode = BindingMode.OneWay }
            );

            // Ctrl plus the wheel zooms the thumbnails, and the mouse back button goes up the
            // folder history.
            this.PreviewMouseWheel += SelectFilePage_PreviewMouseWheel;
            this.MouseUp += SelectFilePage_MouseUp;

            // PrepareFolderChange and CurrentFolderChanged form a pair: the first shows the wait
            // cursor and the second rebuilds the list and clears the cursor.
            this.FolderView.PrepareFolderChange += FolderView_PrepareFolderChange;
            this.FolderView.CurrentFolderChanged += FolderView_CurrentFolderChanged;
            this.FolderView.ImageFileChanged += FolderView_ImageFileChanged;

            this.ImageBrowser.SelectionChanged += ImageBrowser_SelectionChanged;
            // The side list is bound straight to the shared collection, so adding to or removing
            // from _selectedImageItems is all it takes to update it.
            this.SelectedImageBrowser.ItemsSource = _selectedImageItems;
            this.SelectedImageBrowser.RequestToDeselectItems += SelectedImageBrowser_RequestToDeselectItems;

            // Both events go to the same handler, which does not look at the key, so every
            // PreKeyDown from FolderView performs a select-all.
            this.ImageBrowser.SelectAll += SelelectFilePage_SelectAll;
            this.FolderView.PreKeyDown += SelelectFilePage_SelectAll;
            this.FolderView.RequestBulk += FolderView_RequestBulk;

            //Shift押下で連続選択
            this.ImageBrowser.ShiftSelect += ImageBrowser_ShiftSelect;

            // Watches the selected files themselves, which may be in other folders than the one
            // shown, so they can be dropped or refreshed when they change on disk.
            _selectedImageItems.FileChanged += SelectedImageItems_FileChanged;
            _selectedImageItems.RequestBulk += _selectedImageItems_RequestBulk;

            // 前回選択していた画像を読み込む
            var dnames = AppConfig.GetLastSelectImageDir();
            // Reopens the folder whose names were last saved by the FolderLayerView handlers
            // through SetLastSelectImageDirName.
            this.FolderView.SetFolder(dnames, 5000);

            // Breadcrumb clicks change the folder depth shown in FolderView, and a size change of
            // the breadcrumb rebuilds its buttons.
            this.FolderLayerView.FolderLayerChanged += FolderLayerView_FolderLayerChanged;
            this.FolderLayerView.TopFolderChanged += FolderLayerView_TopFolderChanged;
            this.FolderLayerView.FolderLayerViewSizeChanged += FolderLayerView_SizeChanged;

            _logUtil.I("E");
        }

        /// <summary>
        /// 初回ロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected async override void Page_FirstLoaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            base.Page_FirstLoaded(sender, e);

            // Awaiting returns control at once, so the update dialogs below open only after the
            // first-load event has finished.
            await TaskUtil.Delay(1);
            
            var updateInfo = UpdateInfoManager.GetInstance();

            // テンプレートアップデートのダウンロード
            if (updateInfo.NeedsDownload && AppConfig.GetInstance().ConfirmsTemplateUpdateOnLaunch)
            {
                // Shown only when templates need downloading and the user setting allows a prompt
                // at launch. On OK, ExecDownloadAsync runs inside a modal progress dialog.
                var confirmWindow = new TemplateDLConfirmationDialog
                {
                    Owner = GetOwnerWindow(),
                    Message1 = string.Format(Properties.Resources.IDS_CONFIRM_DOWNLOAD_LATEST_TEMPLATES, updateInfo.GetUpdateCategoriesTotalSize()),
                    Message2 = updateInfo.GetUpdateCategoriesMessage()
                };
                confirmWindow.ShowDialog();

                if (confirmWindow.DialogResult == true)
                {
                    var win = new CommonProgressDialog(ExecDownloadAsync)
                    {
                        Owner = GetOwnerWindow(),
                        Message = EPPlus.Properties.Resources.IDS_TEMPLATES_LIST_UPDATING
                    };
                    var dYamlDownloader = win.ShowDialog();
                }
            }

            // アップデート情報取得
            updateInfo.InitNeedDownloadCategoriesFlag();

            // The download-category flag is reset before this point whatever the user chose above.
            // The application update prompt appears only when the server's update info has an
            // unsupported version and an update URL is cached.
            if (updateInfo.IsServerUpdateInfoJsonVersionUnsupported && updateInfo.IsAppUpdateUrlCached)
            {
                // 本体更新ダイアログ表示
                var confirmWindow2 = new ApplicationDLConfirmationDialog
                {
                    Owner = GetOwnerWindow(),
                    Message1 = Properties.Resources.IDS_CONFIRM_UPDATE_APPLICATION
                };
                confirmWindow2.ShowDialog();

                if (confirmWindow2.DialogResult == true)
                {
                    // Starting a process with a URL opens it with the shell's default handler,
                    // usually the browser.
                    System.Diagnostics.Process.Start(updateInfo.AppUpdateUri.AbsoluteUri);
                }
            }

            // 更新情報ダイアログ表示フラグ初期化
            updateInfo.InitNeedUpdateAppFlag();

            // 更新情報ダイアログ一時DL用ファイル削除
            updateInfo.DeleteTempFile();

            _logUtil.I("E");
        }

        /// <summary>
        /// ロードイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectFilePage_Loaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            // Focus goes to the top bar button first, then the folder view's back button receives
            // focus below.
            this.GetFocus();

            //キネNavigate中に変更検知を防ぐため画像一覧を再読み込みする
            if (this._isApplyWatcherChangeDelayed == true)
            {
                // The whole folder is reloaded from disk instead of replaying the individual
                // changes that arrived while the page was away.
                this.RefreshImageBrowser(true);
                this._isApplyWatcherChangeDelayed = false;
            }

            // Turned off in Page_Navigating, so selected files are watched only while this page is
            // shown.
            _selectedImageItems.IsFileWatchStarted = true;

            this.FolderView.FocusGoBackButton();

            //共通情報の初期化
            TemplateFileInfo.GetInstance().Initialize();
            
            _logUtil.I("E");
        }

        /// <summary>
        /// Returns true only when the download and the JSON rebuild both finish. Cancellation
        /// through the token or DownloadCancelException returns false quietly, and any other
        /// exception shows alert IDS_A25 and returns false.
        /// </summary>
        private async Task<bool> ExecDownloadAsync(EPPlus.Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            var updateInfo = UpdateInfoManager.GetInstance();

            try
            {
                // Checked before starting, so a cancel issued before the dialog began skips the
                // download.
                cancellationToken.ThrowIfCancellationRequested();

                await updateInfo.DownloadUpdateContentAsync(progress, cancellationToken);

                // アップデート情報json再生成
                updateInfo.RefreshUpdateInfoJson();
            }
            catch (OperationCanceledException ex)
            {
                _logUtil.I(ex.ToString());

                return false;
            }
            catch (UpdateInfoManager.DownloadCancelException ex)
            {
                _logUtil.I(ex.ToString());

                return false;
            }
            catch (Exception ex)
            {
                _logUtil.I(ex.ToString());

                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A25);

                return false;
            }
            finally
            {
                // The finally block awaits this task on every outcome. The progress dialog
                // therefore stays about 3000 ms longer before the flags are re-read, including
                // after a cancel or an error.
                await TaskUtil.Run(async () =>
                {
                    // 少し待機
                    await TaskUtil.Delay(3000);

                    // アップデート情報取得
                    updateInfo.InitNeedDownloadCategoriesFlag();
                });
            }

            return true;
        }

        /// <summary>
        /// 操作フォーカス指定
        /// </summary>
        internal override void GetFocus()
        {
            _logUtil.I("S");

            base.GetFocus();

            //一番上のボタンにはフォーカスがつかないのでFocusedElementを設定してから付与してもらう
            FocusManager.SetFocusedElement(this.TopBarExpanderButton, null);
            // The existing comment explains why FocusedElement is set first; Keyboard.Focus then
            // moves keyboard focus to that button.
            Keyboard.Focus(this.TopBarExpanderButton);

            _logUtil.I("E");
        }

        /// <summary>
        /// 別ページへ遷移しようとしたときに呼ばれる。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void Page_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            _logUtil.I("S");

            base.Page_Navigating(sender, e);

            // Set after the base call, so leaving this page is never blocked here, whatever the
            // base set.
            e.Cancel = false;

            // Stops watching selected files while another page is shown; Loaded switches it back
            // on.
            _selectedImageItems.IsFileWatchStarted = false;

            _logUtil.I("E");
        }

        private void KeyboadCommand_Reload(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");
                        
            // The thumbnail list's ScrollViewer is looked up before the reload. It can be null
            // when the list has no visual tree, which is why the scroll call below is guarded.
            var sv = VisualUtil.FindVisualChild<ScrollViewer>(this.ImageBrowser.ThumbnailListBox);

            // フォルダー再読み込み
            this.FolderView.Refresh();

            // UI上でFileInfoがNullのものを削除
            this.SelectedImageBrowser.RemoveFileNotExists();

            if (sv != null)
            {
                sv.ScrollToVerticalOffset(sv.VerticalOffset);
            }

            _logUtil.I("E");
        }

        private void KeyboadCommand_SelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            // SelectAll takes its targets from _imageItems, so null is passed.
            SelectPictures(SelectOperationType.SelectAll, null);

            _logUtil.I("E");
        }

        private void SelelectFilePage_SelectAll(object sender, KeyboardEventArgs e)
        {
            _logUtil.I("S");

            SelectPictures(SelectOperationType.SelectAll, null);

            _logUtil.I("E");
        }

        /// <summary>
        /// Delete acts on the items highlighted in SelectedImageBrowser, not on the thumbnails.
        /// SelectPictures reads that highlight itself, so no argument is needed.
        /// </summary>
        private void KeyboadCommand_Delete(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            SelectPictures(SelectOperationType.RemoveItems, null);

            _logUtil.I("E");
        }

        private void SelectedImageBrowser_RequestToDeselectItems(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            // Same path as the Delete key: the side list's own highlighted items are removed from
            // the selection.
            SelectPictures(SelectOperationType.RemoveItems, null);

            _logUtil.I("E");
        }

        #region マウスダウン操作

        /// <summary>
        /// マウスUP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectFilePage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _logUtil.I("SelectFilePage_MouseUp = S");

            // XButton1 is the mouse's back side button. It navigates only when the command reports
            // it can run.
            if ((e.ChangedButton == MouseButton.XButton1) && FolderView.GoBackFolderCommand.CanExecute(null, null))
            {
                //戻るボタン
                FolderView.GoBackFolderCommand.Execute(null, null);
            }

            _logUtil.I("SelectFilePage_MouseUp = E");
        }

        /// <summary>
        /// マウスのホイール
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectFilePage_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            _logUtil.I("SelectFilePage_MouseUp = S");

            // Only Ctrl plus the wheel zooms: a positive Delta, wheel away from the user, steps
            // the scale slider up and a negative one steps it down.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (e.Delta > 0)
                {
                    Slider.IncreaseSmall.Execute(null, this.ScaleSliderImage);
                }
                else if (e.Delta < 0)
                {
                    Slider.DecreaseSmall.Execute(null, this.ScaleSliderImage);
                }

                // Marking the event handled keeps the thumbnail list from also scrolling while the
                // user zooms, including for a Delta of 0.
                e.Handled = true;
            }

            _logUtil.I("SelectFilePage_MouseUp = E");
        }

        /// <summary>
        /// 連続選択
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageBrowser_ShiftSelect(object sender, MouseButtonEventArgs e)
        {
            // Selects every item between the previous anchor and the Shift-clicked item. It exits
            // quietly when there is no anchor, the anchor is no longer in the list, or the click
            // did not land on an item.
            _logUtil.I("ImageBrowser_ShiftSelect = S");

            if (ImageBrowser.PreSelectImage == null)
            {
                _logUtil.I("(ImageBrowser.PreSelectImage == null) 【retrun】");

                return;
            }
            // IndexOf gives -1 when the anchor object is not in the current list, for example
            // after the folder list was rebuilt.
            int preIndex = ImageBrowser.ThumbnailListBox.Items.IndexOf(ImageBrowser.PreSelectImage);
            if (preIndex < 0)
            {
                _logUtil.I("(preIndex < 0) 【retrun】");

                return;
            }


            //クリックイベントのソースが画像だったときのみ処理
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // Only elements whose DataContext is an ImageItem count, so a Shift-click on empty
            // space does nothing.
            if (element == null)
            {
                _logUtil.I("(element == null) 【retrun】");

                return;
            }

            ImageItem nowSelectImage = element.DataContext as ImageItem;
            if (nowSelectImage == null)
            {
                _logUtil.I("(nowSelectImage == null) 【retrun】");

                return;
            }


            int selectIndex = ImageBrowser.ThumbnailListBox.Items.IndexOf(nowSelectImage);

            // Copies the items in their current display order so the range below follows what the
            // user sees.
            List<ImageItem> items = ImageBrowser.ThumbnailListBox.Items.Cast<ImageItem>().ToList();

            List<ImageItem> list = new List<ImageItem>();
            // The anchor is included and the clicked item is left out: with preIndex 2 and
            // selectIndex 5 the list is items 2, 3 and 4, and with preIndex 5 and selectIndex 2 it
            // is 5, 4 and 3. The clicked item is counted separately by AllowAddImageItems through
            // isShift.
            if (preIndex > selectIndex)
            {
                for (int i = preIndex; i > selectIndex; i--)
                {
                    list.Add(items[i]);
                }
            }
            else
            {
                for (int i = preIndex; i < selectIndex; i++)
                {
                    list.Add(items[i]);
                }
            }

            //選択解除しかけてる
            if (nowSelectImage.IsSelected)
            {
                // The list is about to toggle this item off. Storing it lets the RemoveItem that
                // follows restore the mark instead of dropping it from the selection.
                _reSelectItem = nowSelectImage;
            }

            SelectPictures(SelectOperationType.SelectItems, list);

            _logUtil.I("ImageBrowser_ShiftSelect = E");
        }

        #endregion

        #region　各コントロールのイベント

        private void FolderLayerView_TopFolderChanged(object sender, RoutedEventArgs e)
        {
            _logUtil.I("FolderLayerView_TopFolderChanged = S");

            // Depth 0 is the top folder. The new path is saved so the constructor reopens it next
            // time.
            this.FolderView.SetFolderLayer(0);

            AppConfig.SetLastSelectImageDirName(this.FolderView.GetShellItemsNameArray());

            _logUtil.I("FolderLayerView_TopFolderChanged = E");
        }

        private void FolderLayerView_FolderLayerChanged(object sender, RoutedEventArgs e)
        {
            _logUtil.I("FolderLayerView_FolderLayerChanged = S");

            // The clicked breadcrumb button's Depth tells FolderView how many levels to keep.
            this.FolderView.SetFolderLayer(((FolderLayerNameButton)sender).Depth);

            AppConfig.SetLastSelectImageDirName(this.FolderView.GetShellItemsNameArray());

            this.FolderView.FocusGoBackButton();

            _logUtil.I("FolderLayerView_FolderLayerChanged = E");
        }

        private void FolderLayerView_SizeChanged(object sender, RoutedEventArgs e)
        {
            _logUtil.I("FolderLayerView_SizeChanged = S");

            // Rebuilds the breadcrumb buttons from the current folder chain so they fit the new
            // size.
            ShellItem[] shellitems = this.FolderView.GetShellItemsArray();
            this.FolderLayerView.SetFolderLayer(shellitems);

            _logUtil.I("FolderLayerView_SizeChanged = E");
        }

        private void FolderView_ImageFileChanged(object sender, FolderView.ImageFileChangedEventArgs e)
        {
            _logUtil.I("FolderView_ImageFileChanged = S");

            // This check comes first, so once a change has been deferred, every later change is
            // ignored until Loaded clears the flag.
            if (this._isApplyWatcherChangeDelayed)
            {
                _logUtil.I("(_isApplyWatcherChangeDelayed) 【retrun】");

                return;
            }

            //ページアクティブでないときは"遅延"させるためのフラグをたてて動きを止める。
            if (!this.IsPageActivated)
            {
                this._isApplyWatcherChangeDelayed = true;

                _logUtil.I("(!this.IsPageActivated) 【retrun】");

                return;
            }

            switch (e.ChangeType)
            {
                case FolderView.ImageFileChangeType.Created:
                    {
                        _logUtil.I("Created");

                        // An existing entry with the same path is removed first. Both actions are
                        // queued in order on the dispatcher, so the removal runs before the new
                        // item is added and no duplicate is left.
                        var targetItem = _imageItems.GetItemFromPath(e.FullPath);
                        if (targetItem != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this._imageItems.Remove(targetItem);
                            }));
                        }

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var newItem = new ImageItem(e.FullPath);
                            // File info is read at once for a new file so its date and other
                            // details are available for sorting and display.
                            newItem.UpdateFileInfoSync();//新規作成は情報更新
                            this._imageItems.Add(newItem);
                        }));
                    }
                    break;

                case FolderView.ImageFileChangeType.Deleted:
                    {
                        _logUtil.I("Deleted");

                        var targetItem = this._imageItems.GetItemFromPath(e.FullPath);
                        if (targetItem != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // The vertical offset is saved before removing and put back
                                // afterwards. An offset of 0 needs no restore.
                                var sv = VisualUtil.FindVisualChild<ScrollViewer>(this.ImageBrowser.ThumbnailListBox);
                                var scrollOffset = sv.VerticalOffset;

                                this._imageItems.Remove(targetItem);

                                if (scrollOffset > 0)
                                {
                                    sv.ScrollToVerticalOffset(scrollOffset);
                                }
                            }));
                        }
                    }
                    break;

                case FolderView.ImageFileChangeType.Changed:
                    {
                        _logUtil.I("Changed");

                        var targetItem = this._imageItems.GetItemFromPath(e.FullPath);
                        if (targetItem != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // File info is reread, then ApplyImageItemUpdate replaces the
                                // item's slot so the list redraws its thumbnail.
                                targetItem.UpdateFileInfoSync();

                                this.ApplyImageItemUpdate(targetItem);
                            }));
                        }
                    }
                    break;

                case FolderView.ImageFileChangeType.Renamed:
                    {
                        _logUtil.I("Renamed");

                        ImageItem targetItem = this._imageItems.GetItemFromPath(e.OldFullPath);
                        if (targetItem != null)
                        {
                            // When the old path is known, the item is renamed in place on the
                            // calling thread, not through the dispatcher as the other cases are.
                            targetItem.ThumbnailPath = e.FullPath;
                        }
                        else
                        {
                            // A rename whose old path is not in the list, such as a file renamed
                            // in from a name not listed, is added like a newly created file.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                var newItem = new ImageItem(e.FullPath);
                                newItem.UpdateFileInfoSync();
                                this._imageItems.Add(newItem);
                            }));
                        }
                    }
                    break;

                case FolderView.ImageFileChangeType.Error:
                    {
                        _logUtil.I("Error");
                        // Error and unknown change types are only logged; the list is left as it
                        // is.
                        break;
                    }

                default:
                    {
                        _logUtil.I("Unknown");
                        break;
                    }
            }

            _logUtil.I("FolderView_ImageFileChanged = E");
        }

        private void SelectedImageItems_FileChanged(
            object sender, SelectedImageItems.FileChangedEventArgs e)
        {
            _logUtil.I("S");

            // The sender is the selected-items collection itself, so lookups and removals act on
            // the selection, not on the thumbnails. Change types other than the three below fall
            // through with nothing done.
            var items = sender as SelectedImageItems;

            switch (e.ChangeType)
            {
                case SelectedImageItems.FileChangeType.Deleted:
                    {
                        _logUtil.I("Deleted");

                        var item = items.GetItemFromPath(e.FullPath);
                        if (item != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                items.Remove(item);
                            }));
                        }
                    }
                    break;

                case SelectedImageItems.FileChangeType.Changed:
                    {
                        _logUtil.I("Changed");

                        var item = items.GetItemFromPath(e.FullPath);
                        if (item != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                item.UpdateFileInfoSync();

                                //Pathが変更しても通知しないのでなんか変えるこれで更新できる？
                                string temp = item.ThumbnailPath;
                                // Setting null and then the original value gives the ThumbnailPath
                                // setter two real changes, so a setter that skips equal values
                                // still reports a change.
                                item.ThumbnailPath = null;
                                item.ThumbnailPath = temp;
                            }));
                        }
                    }
                    break;

                case SelectedImageItems.FileChangeType.Renamed:
                    {
                        _logUtil.I("Renamed");

                        var item = items.GetItemFromPath(e.OldFullPath);
                        if (item != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Only the path is changed; the entry keeps its place in the
                                // selection list.
                                item.ThumbnailPath = e.FullPath;
                            }));
                        }
                    }
                    break;
            }

            _logUtil.I("E");
        }

        private void FolderView_RequestBulk(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            // A bulk change from the folder view is handled by rebuilding the whole list, queued
            // on the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                RefreshImageBrowser(true);
            }));

            _logUtil.I("E");
        }

        private void _selectedImageItems_RequestBulk(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // After a bulk change, every selected entry whose file no longer exists is
                // collected and removed in one RemoveItems call. File.Exists also returns false
                // for a null or malformed path, so such entries are dropped too.
                var removeTmp = new List<ImageItem>();
                foreach (ImageItem item in _selectedImageItems)
                {
                    if (!File.Exists(item.ThumbnailPath))
                    {
                        removeTmp.Add(item);
                    }
                }

                if (removeTmp.Count > 0)
                {
                    _selectedImageItems.RemoveItems(removeTmp);
                }
            }));

            _logUtil.I("E");
        }

        private void FolderView_PrepareFolderChange(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            // Cleared in FolderView_CurrentFolderChanged once the new list is in place.
            Mouse.OverrideCursor = Cursors.Wait;

            _logUtil.I("E");
        }

        private void FolderView_CurrentFolderChanged(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            try
            {
                RefreshImageBrowser(true);

                ShellItem[] shellitems = this.FolderView.GetShellItemsArray();
                this.FolderLayerView.SetFolderLayer(shellitems);
            }
            finally
            {
                // In finally, so the wait cursor is cleared even when the rebuild or the
                // breadcrumb update throws.
                Mouse.OverrideCursor = null;
            }

            _logUtil.I("E");
        }

        private void ImageBrowser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _logUtil.I("S");

            // Skipped while RefreshImageBrowser is marking items and while ImageBrowser reports a
            // scale change, so only real user selection reaches SelectPictures.
            if (_ignoreImageBrowserSelectionChanged || this.ImageBrowser.IsScaleChanging())
            {
                return;
            }

            if (e.AddedItems != null)
            {
                // Added items are handled before removed ones, one SelectPictures call per item.
                foreach (ImageItem item in e.AddedItems.Cast<ImageItem>())
                {
                    SelectPictures(SelectOperationType.SelectItem, item);
                }
            }

            if (e.RemovedItems != null)
            {
                foreach (ImageItem item in e.RemovedItems.Cast<ImageItem>())
                {
                    SelectPictures(SelectOperationType.RemoveItem, item);
                }
            }

            _logUtil.I("E");
        }

        #endregion 

        /// <summary>
        /// 画像の選択・選択解除処理
        /// </summary>
        /// <param name="type">操作種別</param>
        /// <param name="image">対象の画像または画像リスト</param>
        private void SelectPictures(SelectOperationType type, object image)
        {
            _logUtil.I("S");

            // The wait cursor is set here and cleared after the switch. The early break in
            // SelectItem still reaches that reset.
            Mouse.OverrideCursor = Cursors.Wait;
            
            switch (type)
            {
                case SelectOperationType.SelectItem:
                    {
                        _logUtil.I("SelectItem");

                        var item = image as ImageItem;

                        _logUtil.I(string.Format("item.ThumbnailPath = {0}", item.ThumbnailPath));

                        // Duplicates are found by ThumbnailPath, so clicking an image already in
                        // the selection adds nothing.
                        if (this._selectedImageItems.FirstOrDefault(x => x.ThumbnailPath == item.ThumbnailPath) == null)
                        {
                            if (!this.AllowAddImageItems(1, false))
                            {
                                // When the limit would be exceeded, the thumbnail's mark is taken
                                // back so it does not look selected.
                                item.IsSelected = false;

                                break;
                            }

                            // Only files still on disk are added. The added item becomes the
                            // anchor for the next Shift-click, and the side list scrolls to its
                            // end where the item was appended.
                            if (File.Exists(item.ThumbnailPath))
                            {
                                _selectedImageItems.Add(item);
                                item.IsSelected = true;
                                this.ImageBrowser.PreSelectImage = item;
                                this.SelectedImageBrowser.ScrollIntoEndView();
                            }
                        }
                    }
                    break;

                case SelectOperationType.SelectAll:
                    {
                        _logUtil.I("SelectAll");

                        // Only unselected items count toward the limit. With 10 selected, a
                        // maximum of 12 and 3 unselected items, 10 + 3 = 13 exceeds 12, so the
                        // alert is shown and nothing is added.
                        var items = this._imageItems.Where(x => !x.IsSelected).ToList();

                        if (items.Count > 0 && this.AllowAddImageItems(items.Count, false))
                        {
                            // Items are appended in the same order the thumbnails are sorted: by
                            // DateTimeOrigin in date mode, otherwise by path.
                            var addItems = (this.ImageBrowser.SortMode == ImageBrowser.SortModeEnum.DateTime)
                                            ? items.OrderBy(x => x.DateTimeOrigin).ToList()
                                            : items.OrderBy(x => x.ThumbnailPath).ToList();

                            _selectedImageItems.AddRange(addItems);

                            foreach (var item in addItems)
                            {
                                _logUtil.I(string.Format("item.ThumbnailPath = {0}", item.ThumbnailPath));

                                item.IsSelected = true;
                            }

                            // The last added item becomes the anchor for a later Shift-click.
                            this.ImageBrowser.PreSelectImage = addItems.Last();
                            this.SelectedImageBrowser.ScrollIntoEndView();
                        }
                    }
                    break;
                case SelectOperationType.SelectItems:
                    {
                        _logUtil.I("SelectItems");

                        // The range from ImageBrowser_ShiftSelect. isShift is true so the limit
                        // check also counts the clicked item, which is not in this list.
                        var items = (image as List<ImageItem>).Where(x => !x.IsSelected).ToList();

                        if (items.Count > 0 && this.AllowAddImageItems(items.Count, true))
                        {
                            var addItems = (this.ImageBrowser.SortMode == ImageBrowser.SortModeEnum.DateTime)
                                            ? items.OrderBy(x => x.DateTimeOrigin).ToList()
                                            : items.OrderBy(x => x.ThumbnailPath).ToList();

                            _selectedImageItems.AddRange(addItems);

                            foreach (var item in addItems)
                            {
                                // Marks are set on the matching entries in _imageItems, found by
                                // path, rather than on the range list's objects.
                                var target = this._imageItems.FirstOrDefault(x => x.ThumbnailPath == item.ThumbnailPath);
                                if (target != null)
                                {
                                    target.IsSelected = true;
                                }

                                _logUtil.I(string.Format("s.ThumbnailPath = {0}", item.ThumbnailPath));
                            }

                            this.ImageBrowser.PreSelectImage = this._imageItems.Last();
                            this.SelectedImageBrowser.ScrollIntoEndView();
                        }
                    }
                    break;

                case SelectOperationType.RemoveItem:
                    {
                        _logUtil.I("RemoveItem");

                        var item = image as ImageItem;

                        _logUtil.I(string.Format("item.ThumbnailPath = {0}", item.ThumbnailPath));

                        // The item set by ImageBrowser_ShiftSelect is not removed: the field is
                        // cleared and the mark is restored through the dispatcher, after the list
                        // has finished its own deselection. The entry never left
                        // _selectedImageItems.
                        if (this._reSelectItem == item)
                        {
                            this._reSelectItem = null;
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                //選択をまた付ける
                                item.IsSelected = true;
                            }));
                        }
                        else
                        {
                            try
                            {
                                var sv = VisualUtil.FindVisualChild<ScrollViewer>(this.ImageBrowser.ThumbnailListBox);
                                var scrollOffset = sv.VerticalOffset;

                                // First throws when no selected entry has this path. The empty
                                // catch then ends the case quietly, and it also covers a missing
                                // ScrollViewer.
                                var target = this._selectedImageItems.First(x => x.ThumbnailPath == item.ThumbnailPath);
                                this._selectedImageItems.Remove(target);

                                //Note:当初設計と変わりViewとKeyを内包するImageItem.ThumbnailPath(ImageBrowser)がバインドソースとリンクしているが、_selectedImageItems(SelectedImageBrowser)は内包していない
                                // そのため、選択解除時すぐにSelectedImageBrowserから選択画像が削除されるとImageBrowserのバインドソースのソース切替えを確実にしてしまう。そのため、Focus関連で不具合を起こすみたい。
                                // なので、SelectedImageBrowserからの選択削除とImageBrowser側の選択解除順をずらして回避"しているような感じ"

                                _imageItems.First(x => x.ThumbnailPath == target.ThumbnailPath).IsSelected = false;

                                // The anchor is cleared, so a Shift-click right after a deselect
                                // does nothing until a new single selection.
                                ImageBrowser.PreSelectImage = null;

                                if (scrollOffset > 0)
                                {
                                    sv.ScrollToVerticalOffset(scrollOffset);
                                }
                            }
                            catch { }
                        }
                    }
                    break;
                case SelectOperationType.RemoveItems:
                    {
                        _logUtil.I("RemoveItems");

                        // Targets are the items highlighted in SelectedImageBrowser, which may
                        // come from folders other than the one shown.
                        List<ImageItem> items2 = this.SelectedImageBrowser.GetSelectedItems();

                        if (items2.Count > 0)
                        {
                            _selectedImageItems.RemoveItems(items2);

                            if (_imageItems.Count() > 0)
                            {
                                // The shown folder is taken from the first thumbnail's directory
                                // and compared in lower case, so paths that differ only by case
                                // match.
                                string curDirName = this._imageItems[0].ThumbnailDirName.ToLower(CultureInfo.InvariantCulture);

                                var updateShowingListTargetItems = items2.Where(x => x.ThumbnailDirName.ToLower(CultureInfo.InvariantCulture) == curDirName).ToList();

                                if (updateShowingListTargetItems != null && updateShowingListTargetItems.Count() > 0)
                                {
                                    // Above 100 removed items in the shown folder, the whole list
                                    // is rebuilt and the scroll position restored. At 100 or
                                    // fewer, each thumbnail is refreshed on its own. For example,
                                    // removing 150 rebuilds the list, while removing 100 goes
                                    // through ApplyImageItemUpdate 100 times.
                                    if (updateShowingListTargetItems.Count() > 100)
                                    {
                                        //リスト作り直し
                                        var sv = VisualUtil.FindVisualChild<ScrollViewer>(this.ImageBrowser.ThumbnailListBox);
                                        var scrollOffset = sv.VerticalOffset;

                                        //リストを毎回再作成すると時間がかかるので、大量のレコードを削除したときだけリスト作り直し
                                        this.RefreshImageBrowser(true);

                                        if (scrollOffset > 0)
                                        {
                                            sv.ScrollToVerticalOffset(scrollOffset);
                                        }
                                    }
                                    else
                                    {
                                        foreach (ImageItem item in updateShowingListTargetItems)
                                        {
                                            _logUtil.I(string.Format("item.ThumbnailPath = {0}", item.ThumbnailPath));
                                            // ApplyImageItemUpdate puts this item into its folder
                                            // slot with IsSelected cleared, which removes the
                                            // thumbnail's mark.
                                            this.ApplyImageItemUpdate(item);
                                        }
                                    }
                                }

                                ImageBrowser.PreSelectImage = null;
                            }
                        }
                    }
                    break;
            }

            Mouse.OverrideCursor = null;

            _logUtil.I("E");
        }

        /// <summary>
        /// 画像最大枚数チェック処理
        /// </summary>
        /// <param name="cout">追加する件数</param>
        private bool AllowAddImageItems(int cout, bool isShift)
        {
            // A Shift-click's clicked item is added to the count. With a maximum of 50 and 45
            // selected, a range of 4 gives 4 + 1 + 45 = 50 and is allowed, while a range of 5
            // gives 51 and is refused.
            if (isShift) cout += 1;//シフト押下時、押下したアイテムはこの時点で入ってないため

            _logUtil.I("S");

            //画像ファイル格納数が閾値よりも大きいかどうかをチェックする
            int totalCount = cout + this._selectedImageItems.Count;
            _logUtil.I("totalCount =  cout + _selectedImageItems ," + totalCount + "," + cout + "," + this._selectedImageItems.Count);

            // The comparison is strict, so reaching the maximum exactly is allowed. When refused,
            // the alert IDS_A17 is shown and the caller adds nothing.
            if (totalCount > AppConfig.GetInstance().SelectPhotoCountMax())
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A17);

                _logUtil.I(Properties.Resources.IDS_A17 + "【 return 】");

                return false;
            }

            _logUtil.I("E");

            return true;
        }

        #region 再利用可能

        /// <summary>
        /// 画像一覧
        /// </summary>
        /// <param name="reset"></param>
        private void RefreshImageBrowser(bool reset)
        {
            _logUtil.I("S");

            // Raised for the whole rebuild so that setting IsSelected and swapping ItemsSource do
            // not run ImageBrowser_SelectionChanged. It is lowered at the end.
            _ignoreImageBrowserSelectionChanged = true;

            // FolderViewで選択されているフォルダの画像一覧を作り直す
            if (reset)
            {
                // With reset false, the current list is kept and only marked and rebound again.
                this._imageItems = this.FolderView.GetImageItems();
            }

            // 画像一覧で選択情報を復元する
            if (this._imageItems != null && this._imageItems.Count > 0)
            {
                // ディレクトリパスを統一化
                string targetFolderPath = System.IO.Path.GetDirectoryName(this._imageItems[0].ThumbnailPath);
                // All thumbnails are taken to share the first item's directory. Lower-casing both
                // sides makes the folder match below ignore case.
                targetFolderPath = targetFolderPath.ToLower(CultureInfo.InvariantCulture);

                // 選択済み画像一覧のうち現在表示しているフォルダの画像を対象に元にして選択情報を復元する。
                foreach (var item in this._selectedImageItems.Where(x => targetFolderPath.Equals(System.IO.Path.GetDirectoryName(x.ThumbnailPath).ToLower(CultureInfo.InvariantCulture))))
                {
                    // Selected entries from the shown folder are looked up by path in the new
                    // list, so marks carry over to the new item objects. Entries from other
                    // folders are left alone.
                    ImageItem target = _imageItems.GetItemFromPath(item.ThumbnailPath);
                    if (target != null)
                    {
                        _logUtil.I(string.Format("item.ThumbnailPath = {0}", item.ThumbnailPath));
                        target.IsSelected = true;
                    }
                }
            }

            // ItemsSource is assigned after the marks are set, so the list starts with the
            // restored selection.
            ImageBrowser.ItemsSource = _imageItems;

            _ignoreImageBrowserSelectionChanged = false;

            _logUtil.I("E");
        }

        /// <summary>
        /// 画像一覧とサムネイル一覧にItemを適応させる。
        /// サムネイル一覧にはキーとなるパスしかバインディングしていないので、Keyが変化したとき(パスの変更時)はサムネイル一覧も置き換える。
        /// </summary>
        /// <param name="item"></param>
        public void ApplyImageItemUpdate(ImageItem item)
        {
            _logUtil.I("S");

            // Nothing is done before the first rebuild has filled _imageItems, or when no
            // thumbnail has the item's path.
            if (this._imageItems == null) return;

            var target = this._imageItems.FirstOrDefault(x => x.ThumbnailPath == item.ThumbnailPath);
            if (target != null)
            {
                var idx = this._imageItems.IndexOf(target);

                if (idx >= 0)
                {
                    //ページが戻ったときに画像サイズの影響で選択を繰り返すのを防ぐために選択だけ解除しておく。
                    item.IsSelected = false;

                    // Replacing the slot with the given object makes the list show that object
                    // from now on. From the watcher's Changed case it is the same object, so it is
                    // put back in place with its mark cleared.
                    this._imageItems[idx] = item;
                }
            }

            _logUtil.I("E");
        }

        #endregion
    }
}
