/*
 * Sets up the page where a project's pages are edited. It declares routed commands and
 * change-notifying properties, and the constructor hooks edit-view, edit-type, tool-bar, align and
 * panel events to handlers that mostly call into EditViewControl. The first load picks a design
 * when the project is empty, then sets CurrentPage to 1, whose setter notifies bindings and calls
 * CurrentPageChanged. Other helpers place photos from a file dialog, copy the saved sender into
 * every page, confirm deletions, and support printing by adjusting borderless settings, prompting
 * between ID-card sides, waiting for rendering, aborting with an alert and sending a print event.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.UI;
using EPPlus.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace EPPlus.Views
{
    public partial class EditContentPage : PageBase, INotifyPropertyChanged
    {
        #region ルーティングコマンド定義
        /// <summary>
        /// Static RoutedCommand instances, so every page instance and its markup refer to the same
        /// command objects.
        /// </summary>
        public static RoutedCommand PreviousPageCommand = new RoutedCommand();
        public static RoutedCommand NextPageCommand = new RoutedCommand();
        public static RoutedCommand AppendPageCommand = new RoutedCommand();
        public static RoutedCommand InsertPageCommand = new RoutedCommand();
        public static RoutedCommand CopyPageCommand = new RoutedCommand();
        public static RoutedCommand DeletePageCommand = new RoutedCommand();
        public static RoutedCommand ShowPageListCommand = new RoutedCommand();
        public static RoutedCommand CardChangePageCommand = new RoutedCommand();
        public static RoutedCommand SelectFileCommand = new RoutedCommand();
        public static RoutedCommand ManageSendeeCommand = new RoutedCommand();
        public static RoutedCommand ResetSendeeAndSenderLayoutCommand = new RoutedCommand();
        public static RoutedCommand DiscSettingsCommand = new RoutedCommand();
        #endregion

        /// <summary>
        /// 1プロジェクトの最大ページ数
        /// </summary>
        public const int MAX_EDITCONTENTPAGE = AppConfig.MaxEditPageNum;

        /// <summary>
        /// デザインを選んでページを追加している最中か（多重起動防止）
        /// </summary>
        private static bool IsAddingDesignPage { get; set; }

        /// <summary>
        /// Shared logger; the methods below that log write "S" on entry and "E" before each return.
        /// </summary>
        private LogUtil _logUtil = LogUtil.GetInstance();

        private ICommand _keyboardInputCommand;

        /// <summary>
        /// Selects the alert PrintException shows: Cancel shows none, LoadImage has its own
        /// message, and PreparePrint and Other share one.
        /// </summary>
        private enum PrintExceptionType
        {
            Cancel,
            PreparePrint,
            LoadImage,
            Other,
        }

        #region INotifyPropertyChanged メンバの実装
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Cached event args, so each notification reuses one instance instead of allocating a new
        /// one.
        /// </summary>
        private static readonly PropertyChangedEventArgs CurrentPageChangedEventArgs = new PropertyChangedEventArgs(nameof(CurrentPage));
        private static readonly PropertyChangedEventArgs PageCountChangedEventArgs = new PropertyChangedEventArgs(nameof(PageCount));
        private static readonly PropertyChangedEventArgs RefreshChangedEventArgs = new PropertyChangedEventArgs(nameof(Refresh));
        private static readonly PropertyChangedEventArgs DisplayedSettingsControlChangedEventArgs = new PropertyChangedEventArgs(nameof(DisplayedSettingsControl));
        private static readonly PropertyChangedEventArgs IsGoBackEnabledChangedEventArgs = new PropertyChangedEventArgs(nameof(IsGoBackEnabled));

        // ページを移動したときに知らせるレイアウト設定の項目
        private static readonly PropertyChangedEventArgs IsVerticalChangedEventArgs = new PropertyChangedEventArgs("IsVertical");
        private static readonly PropertyChangedEventArgs IsFrameEnabledEventArgs = new PropertyChangedEventArgs("IsFrameEnabled");
        private static readonly PropertyChangedEventArgs FrameMarginChangedEventArgs = new PropertyChangedEventArgs("FrameMargin");
        private static readonly PropertyChangedEventArgs OrientationVisibilityChangedEventArgs = new PropertyChangedEventArgs("OrientationVisibility");
        private static readonly PropertyChangedEventArgs SelectedWorkSpaceVisibilityChangedEventArgs = new PropertyChangedEventArgs("SelectedWorkSpaceVisibility");
        private static readonly PropertyChangedEventArgs SelectedWorkSpaceEventArgs = new PropertyChangedEventArgs("SelectedWorkSpace");
        private static readonly PropertyChangedEventArgs FrameVisibilityChangedEventArgs = new PropertyChangedEventArgs("FrameVisibility");
        private static readonly PropertyChangedEventArgs CutoffLineCheckboxVisibilityChangedEventArgs = new PropertyChangedEventArgs("CutoffLineCheckboxVisibility");
        #endregion

        #region プロパティ実装
        /// <summary>
        /// Dependency property, so markup bindings can observe the PrintManager; the setter is
        /// private and the constructor assigns the shared instance.
        /// </summary>
        public static readonly DependencyProperty PrintManagerProperty =
            DependencyProperty.Register("PrintManager", typeof(PrintManager), typeof(EditContentPage));
        public PrintManager PrintManager
        {
            get { return (PrintManager)GetValue(PrintManagerProperty); }
            private set { SetValue(PrintManagerProperty, value); }
        }

        /// <summary>
        /// One-based; it stays 0 until the first load, so setting 1 there counts as a change and
        /// triggers loading.
        /// </summary>
        private int _currentPage;

        /// <summary>
        /// 表示中のページ（1から）。変わると、そのページを読み込む。
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // Assigning the current value again neither notifies nor calls CurrentPageChanged.
                if (_currentPage != value)
                {
                    _currentPage = value;
                    // Bindings are notified before CurrentPageChanged runs, so controls already
                    // show the new number while it works.
                    PropertyChanged?.Invoke(this, CurrentPageChangedEventArgs);
                    CurrentPageChanged();
                }
            }
        }

        private int _pageCount;
        /// <summary>
        /// Only changes notify; the first load sets it from the project's page count.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                if (_pageCount != value)
                {
                    _pageCount = value;
                    PropertyChanged?.Invoke(this, PageCountChangedEventArgs);
                }
            }
        }

        private bool _refresh;

        /// <summary>
        /// ページ番号コントロールの再計算を要求する（true にしてから false に戻す）
        /// </summary>
        public bool Refresh
        {
            get { return _refresh; }
            set
            {
                // Only changes notify, so a caller must set true and then false to produce two
                // notifications; setting true twice sends one.
                if (_refresh != value)
                {
                    _refresh = value;
                    PropertyChanged?.Invoke(this, RefreshChangedEventArgs);
                }
            }
        }

        private SettingsControl _displayedSettingsControl = SettingsControl.None;

        /// <summary>
        /// 表示中のアイテム設定パネル
        /// </summary>
        public SettingsControl DisplayedSettingsControl
        {
            get { return _displayedSettingsControl; }
            set
            {
                if (_displayedSettingsControl != value)
                {
                    _displayedSettingsControl = value;
                    PropertyChanged?.Invoke(this, DisplayedSettingsControlChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Plain property without change notification, so bindings do not see updates.
        /// </summary>
        public bool IsImageEditItemSelected { get; set; }

        /// <summary>
        /// Starts true, so going back is allowed until something turns it off.
        /// </summary>
        private bool _isGoBackEnabled = true;

        /// <summary>
        /// 前の画面へ戻れるか
        /// </summary>
        public bool IsGoBackEnabled
        {
            get { return _isGoBackEnabled; }
            set
            {
                if (_isGoBackEnabled != value)
                {
                    _isGoBackEnabled = value;
                    PropertyChanged?.Invoke(this, IsGoBackEnabledChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// 編集ビュー上で文字を入力中なら表示中
        /// </summary>
        public Visibility TextFieldCanvasVisibility
        {
            get
            {
                // && binds tighter than ?:, so the value is Visible only when focus is inside
                // EditViewControl and the focused element is a TextBox. It has no backing field
                // and is recomputed on each read.
                return EditViewControl.IsKeyboardFocusWithin && Keyboard.FocusedElement is TextBox ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 写真が枠より多いとき、ページを足して配置できるか
        /// </summary>
        private bool IsMultiPageSupported
        {
            get
            {
                ProjectManager projectManager = ProjectManager.GetInstance();
                // Needs more than one allowed page and not two-sided ID card mode; with MaxPage 1
                // it is false whatever the mode.
                return projectManager.MaxPage > 1 && !projectManager.IsIdCardTwoSideMode();
            }
        }
        #endregion

        #region コンストラクタ
        public EditContentPage()
        {
            _logUtil.I("S");

            InitializeComponent();
            // Markup bindings resolve against this object's own properties, such as CurrentPage
            // and PageCount.
            this.DataContext = this;

            // The shared print manager is assigned through the dependency property before
            // InitPrintSettingsUI runs.
            PrintManager = PrintManager.GetInstance();
            InitPrintSettingsUI();

            EditViewControl.SelectChanged += EditViewControl_SelectChanged;
            EditViewControl.AllowedActionChanged += EditViewControl_AllowedActionChanged;
            EditViewControl.ItemAdded += EditViewControl_ItemAdded;
            EditViewControl.RangeSelectionStatusChanged += EditViewControl_RangeSelectionStatusChanged;
            EditViewControl.UndoRedoItemChange += EditViewControl_UndoRedoItemChanged;
            EditViewControl.BackgroundChange += EditViewControl_BackgroundChanged;

            // The shape choice arrives from the popup's own control, and the popup's closing is
            // handled separately from the type buttons.
            EditTypeButtons.EditTypeSelected += EditTypeButtons_EditTypeSelected;
            EditTypeButtons.selectShapesPopupControl.ShapeTypeSelected += EditTypeButtons_ShapeTypeSelected;
            EditTypeButtons.SelectShapePopup.Closed += EditTypeButtons_SelectShapePopup_Closed;

            // 各設定パネルの編集ボタンはこのページが処理する
            foreach (ItemEditControl itemEditControl in new[] { imageSettingsControl.itemEditControl, shapeSettingsControl.itemEditControl,
                textEditSettingsControl.itemEditControl, stampEditSettingsControl.itemEditControl, standardSettingsControl.itemEditControl })
            {
                // All five panels share these handlers, so a tool-bar or align click reaches the
                // same code whichever panel shows it.
                itemEditControl.EditContentToolBarControl.EditTypeSelected += EditContentToolBarControl_EditTypeSelected;
                itemEditControl.EditAlignControl.EditTypeSelected += EditAlignControl_EditTypeSelected;
                // The lambda ignores its arguments and only calls EditViewControl.ApplySamePhoto.
                itemEditControl.ApplySamePhotoButton.Click += (sender, e) => EditViewControl.ApplySamePhoto();
            }

            // Assigned rather than added, so this replaces any earlier callback on the stamp
            // panel.
            stampSettingsControl.OnSelected = StampSettingsControl_Selected;

            // Two-way binding, so moving the slider writes Scale back to CanvasRectInfo as well as
            // reading it.
            EditCanvasControlPanel.ScaleSlider.SetBinding(RangeBase.ValueProperty, new Binding(nameof(EditViewCanvasRectInfo.Scale))
            {
                Source = EditViewControl.CanvasRectInfo,
                Mode = BindingMode.TwoWay,
            });

            _logUtil.I("E");
        }
        #endregion

        #region ページの表示
        /// <summary>
        /// デザインを選ばずに開いたときは最初のページのデザインを選んでから、1ページ目を表示する
        /// </summary>
        protected override void Page_FirstLoaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            base.Page_FirstLoaded(sender, e);

            ProjectManager projectManager = ProjectManager.GetInstance();
            // Short-circuit: the design dialog opens only for an empty project, and if it returns
            // false CurrentPage is never set, so no page is loaded.
            if (projectManager.Count == 0 && !DesignSelectAndAddPage(isFirstPage: true))
            {
                _logUtil.I("E");
                return;
            }

            // Read after the design step, so a page added there is counted.
            PageCount = projectManager.Count;
            TemplatePageControl.Initialize();
            PageControl.MaxPage = projectManager.MaxPage;
            PageControl.Initialize();
            // ページ番号が変わると、そのページが読み込まれる
            CurrentPage = 1;

            _logUtil.I("E");
        }

        internal override void GetFocus()
        {
            // Runs the base behaviour, then moves keyboard focus to the page itself.
            base.GetFocus();
            this.Focus();
        }

        /// <summary>
        /// 現在のページを編集ビューに読み込み、ページに合わせて編集ボタンを切り替える
        /// </summary>
        private void InitEditViewControl()
        {
            _logUtil.I("S");

            ProjectManager projectManager = ProjectManager.GetInstance();
            TemplateDataManager tdm = projectManager.TemplateDataManager;
            // Without template data nothing is loaded, and the buttons keep whatever state they
            // had.
            if (tdm?.Data == null)
            {
                _logUtil.I("E");
                return;
            }

            EditViewControl.CanvasRectInfo.BaseRect = PrintManager.BaseRect;
            // Disc jackets clip to the full BaseRect; other designs clip to PrintManager.ClipRect.
            // Both rectangles are set before LoadTemplateData runs.
            EditViewControl.CanvasRectInfo.ClipRect = tdm.Data.IsDiskJacket ? PrintManager.BaseRect : PrintManager.ClipRect;
            EditViewControl.LoadTemplateData(tdm);

            // 追加できる数の上限は、追加するときに編集ビューが確認する
            EditTypeButtons.IsTemplateLoaded = true;
            EditTypeButtons.CanSetPhoto = true;
            EditTypeButtons.CanSetStamp = true;
            EditTypeButtons.CanSetText = true;
            EditTypeButtons.CanSetShapes = true;
            // The background colour button follows the template's own permission, unlike the four
            // add buttons, which are always enabled.
            EditTypeButtons.CanSetBackgroundColor = tdm.Data.CanSpecifyBackgroundColor;
            EditTypeButtons.DiscVisibility = tdm.IsDiskLabelFunction() ? Visibility.Visible : Visibility.Collapsed;
            EditTypeButtons.CardVisibility = tdm.IsIDCardFunction() ? Visibility.Visible : Visibility.Collapsed;

            SelectFileButton.Visibility = projectManager.HasFrame() ? Visibility.Visible : Visibility.Collapsed;
            ManageSendeeButton.Visibility = tdm.IsPAFunction() ? Visibility.Visible : Visibility.Collapsed;
            // The reset button always mirrors the sender-management button's visibility.
            ResetSendeeAndSenderLayoutButton.Visibility = ManageSendeeButton.Visibility;
            // Reuses the disc visibility computed just above.
            DiscSettingsButton.Visibility = EditTypeButtons.DiscVisibility;
            // Test print is offered only for disc label and ID card designs.
            TestPrintButton.Visibility = tdm.IsDiskLabelFunction() || tdm.IsIDCardFunction() ? Visibility.Visible : Visibility.Collapsed;

            if (projectManager.IsIdCardTwoSideMode())
            {
                // In two-sided ID card mode, the side tab follows whether the front is being
                // edited.
                TemplatePageControl.ChangeSideTabView(projectManager.IsIdCardFrontEdit() ? PagerControl.PaperSide.Front : PagerControl.PaperSide.Back);
            }

            _logUtil.I("E");
        }

        private void SetInfoMessage()
        {
            // Replaces the items source with a freshly built list on each call.
            InfoMessageItemsControl.ItemsSource = EditInformationUtil.CreateInfoMessageList();
        }

        /// <summary>
        /// アイテム設定パネルを開く/閉じる
        /// </summary>
        private void ExpanderCollapsed(bool isExpanded)
        {
            // true opens the panel and false closes it.
            EditItemExpander.IsExpanded = isExpanded;
        }

        /// <summary>
        /// 追加したテキストを描画後に表示範囲へ入れる
        /// </summary>
        private async Task VisualizeTextField(TextEditView textEditView)
        {
            // Awaiting an empty Render-priority dispatcher call lets pending layout and rendering
            // run first, so BringIntoView sees the new view's final position.
            await this.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render);
            textEditView.BringIntoView();
        }

        private void GoToHome()
        {
            // NavigationService is null when the page is not hosted in a navigation container, and
            // then nothing happens.
            NavigationService?.Navigate(new TopPage());
        }
        #endregion

        #region 編集ボタン
        /// <summary>
        /// 編集種別ボタン。スタンプ・背景・ディスク・カードは、種別に合わせて表示されるパネルで操作する。
        /// </summary>
        private void EditTypeButtons_EditTypeSelected(object sender, EditTypeButtons.EditTypeButtonsEventArgs e)
        {
            _logUtil.I("S");

            // Types with no case here get no action from this handler.
            switch (e.Type)
            {
                case EditTypeButtons.EditType.Photo:
                    EditViewControl.AddPhotoView();
                    // Only Photo resets the selected type to None here; Text and Shapes leave it
                    // selected while range selection or the shape popup continues.
                    EditTypeButtons.SelectedEditType = EditTypeButtons.EditType.None;
                    break;
                case EditTypeButtons.EditType.Text:
                    EditViewControl.RequestAddItemWithRangeSelection(EditViewControl.RangeSelectionPurposes.Text);
                    break;
                case EditTypeButtons.EditType.Shapes:
                    EditTypeButtons.SelectShapePopup.IsOpen = true;
                    break;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 拡大・縮小・重なり順・回転・中央・削除ボタン（sender が押されたボタンの種別）
        /// </summary>
        private void EditContentToolBarControl_EditTypeSelected(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            // sender carries the boxed EditType value itself, not a control, so it is unboxed
            // directly.
            switch ((EditContentToolBarControl.EditType)sender)
            {
                case EditContentToolBarControl.EditType.ScaleUp:
                    EditViewControl.ScaleUpEditViewItem();
                    break;
                case EditContentToolBarControl.EditType.ScaleDown:
                    EditViewControl.ScaleDownEditViewItem();
                    break;
                case EditContentToolBarControl.EditType.ZIndexUp:
                    EditViewControl.ZIndexUpActiveEditViewItem();
                    break;
                case EditContentToolBarControl.EditType.ZIndexDown:
                    EditViewControl.ZIndexDownActiveEditViewItem();
                    break;
                case EditContentToolBarControl.EditType.RotateLeft:
                    EditViewControl.RotateLeftActiveEditViewItem();
                    break;
                case EditContentToolBarControl.EditType.RotateRight:
                    EditViewControl.RotateRightActiveEditViewItem();
                    break;
                case EditContentToolBarControl.EditType.MoveCenter:
                    EditViewControl.MoveCenterActiveEditViewItem();
                    break;
                case EditContentToolBarControl.EditType.Remove:
                    // Remove calls EditMenuCommand_Delete with null sender and args.
                    EditMenuCommand_Delete(null, null);
                    break;
            }
            // The item edit controls are refreshed after every button, including one matched by no
            // case.
            UpdateItemEditControl();

            _logUtil.I("E");
        }

        /// <summary>
        /// 整列ボタン（sender が押されたボタンの種別）
        /// </summary>
        private void EditAlignControl_EditTypeSelected(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            switch ((EditAlignControl.EditType)sender)
            {
                case EditAlignControl.EditType.AlignTop:
                    EditViewControl.ItemAlign(EditViewControl.Align.Top);
                    break;
                case EditAlignControl.EditType.AlignBottom:
                    EditViewControl.ItemAlign(EditViewControl.Align.Bottom);
                    break;
                case EditAlignControl.EditType.AlignCenterVertically:
                    EditViewControl.ItemAlign(EditViewControl.Align.VerticalCenter);
                    break;
                case EditAlignControl.EditType.AlignCenterHorizontally:
                    EditViewControl.ItemAlign(EditViewControl.Align.HorizontalCenter);
                    break;
                case EditAlignControl.EditType.AlignLeft:
                    EditViewControl.ItemAlign(EditViewControl.Align.Left);
                    break;
                case EditAlignControl.EditType.AlignRight:
                    EditViewControl.ItemAlign(EditViewControl.Align.Right);
                    break;
            }
            // As with the tool bar, the refresh runs after any align button.
            UpdateItemEditControl();

            _logUtil.I("E");
        }

        /// <summary>
        /// スタンプパネルで選んだスタンプを追加する。QRコードのカテゴリでは入力した文字のQRコードを追加する。
        /// </summary>
        private void StampSettingsControl_Selected()
        {
            // A visible QR grid decides the mode: its text is passed as typed and the file
            // selection is ignored. Outside QR mode, a null SelectedFile adds nothing.
            if (stampSettingsControl.QrGridVisibility == Visibility.Visible)
            {
                EditViewControl.AddIllustrationViewForQrCode(GetOwnerWindow(), stampSettingsControl.qrTextBox.Text);
            }
            else if (stampSettingsControl.SelectedFile != null)
            {
                EditViewControl.AddStamp(stampSettingsControl.SelectedFile.StampFilePath);
            }
        }

        /// <summary>
        /// 背景パネルで選んだ背景をページに適用する（null は背景色の解除）
        /// </summary>
        private void BackgroundPatternSettingsControl_SelectedFilePropertyChanged(object sender, EventArgs e)
        {
            EditViewControl.ChangeBackgroundPattern(backgroundPatternSettingsControl.SelectedFile);
        }

        /// <summary>
        /// ディスクの内径・外径が変わったら編集ビューの円を描き直す
        /// </summary>
        private void DiscSettingsControl_PropertyChanged(object sender, EventArgs e)
        {
            EditViewControl.CanvasRectInfo.UpdateDiscDiameter();
        }

        private bool ConfirmDeleteItem()
        {
            // With nothing selected no dialog appears, and the answer is false.
            if (EditViewControl.SelectedCount == 0)
            {
                return false;
            }
            // Only Yes counts; closing the dialog any other way keeps the items.
            return MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_C16, Properties.Resources.IDS_DELETE, Properties.Resources.IDS_CANCEL) == MessageBoxResult.Yes;
        }
        #endregion

        #region 写真の選択
        /// <summary>
        /// 選んだ空の写真枠に、ファイルダイアログで選んだ写真を入れる。キャンセルしたら枠の選択を外す。
        /// </summary>
        private void ImageSelectView_ImageAppend(object sender, RoutedEventArgs e)
        {
            // Single-selection dialog, so only the first entry is ever used.
            string[] files = FileDialogUtil.FileOpenDialog(FileDialogUtil.ReadObject.Photo, false);
            if (files != null)
            {
                // The folder is remembered for the next dialog only when a file was chosen.
                AppConfig.SetDefaultPhotoDialogDir(Path.GetDirectoryName(files[0]));
            }
            // files?[0] passes null when the dialog was cancelled.
            EditViewControl.SetFrameImage(files?[0]);
        }

        /// <summary>
        /// ファイルダイアログで選んだ写真を、現在のページの枠へ順に配置する
        /// </summary>
        private void SelectPhotoForFileDialog()
        {
            SelectPhotoForFileDialog(true);
        }

        /// <summary>
        /// ファイルダイアログで選んだ1枚の写真を、現在のページのすべての枠に配置する
        /// </summary>
        private void SelectSinglePhotoForFileDialog()
        {
            SelectPhotoForFileDialog(false);
        }

        /// <summary>
        /// Shared body: true opens a multi-file dialog and lays out every file; false opens a
        /// single-file dialog and lays out only that one.
        /// </summary>
        private void SelectPhotoForFileDialog(bool multiselect)
        {
            ProjectManager projectManager = ProjectManager.GetInstance();
            // 写真用の枠がないページでは選ばせない
            if (!projectManager.HasFrame())
            {
                return;
            }

            string[] files = FileDialogUtil.FileOpenDialog(FileDialogUtil.ReadObject.Photo, multiselect);
            // A cancelled dialog leaves the page untouched.
            if (files == null)
            {
                return;
            }
            AppConfig.SetDefaultPhotoDialogDir(Path.GetDirectoryName(files[0]));

            // The wait cursor spans the layout and the forced reload of the current page.
            Mouse.OverrideCursor = Cursors.Wait;
            if (multiselect)
            {
                projectManager.DoAutoPhotoLayoutToCurrentPage(files);
            }
            else
            {
                projectManager.DoAutoPhotoLayoutToCurrentPage(files[0]);
            }
            // forceRefresh reloads even though the page number is unchanged, which the CurrentPage
            // setter alone would not do.
            MoveContentPage(CurrentPage, forceRefresh: true);
            Mouse.OverrideCursor = null;
        }
        #endregion

        #region ページの管理
        /// <summary>
        /// 現在のページを削除してよいか確認する
        /// </summary>
        private bool PageDeleteItem()
        {
            // Uses the same messages as item deletion, but with no early return, so the dialog
            // always shows.
            return MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_C16, Properties.Resources.IDS_DELETE, Properties.Resources.IDS_CANCEL) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// 差出人の編集で保存した差出人情報を、すべてのページの差出人に読み込む
        /// </summary>
        private void LoadAllPageSenderInfo()
        {
            _logUtil.I("S");

            string senderInfoJson = Properties.Settings.Default.SenderInfo;
            // When nothing is saved, every page keeps its current sender.
            if (string.IsNullOrEmpty(senderInfoJson))
            {
                _logUtil.I("E");
                return;
            }
            var senderInfo = JsonConvert.DeserializeObject<TemplateSenderInfo>(senderInfoJson);
            string senderEditInfoListJson = Properties.Settings.Default.SenderEditInfoList;
            // An empty edit-info setting yields null; pages then keep their existing edit info
            // while still receiving the new sender info.
            var senderEditInfoList = string.IsNullOrEmpty(senderEditInfoListJson) ? null : JsonConvert.DeserializeObject<List<TemplateSenderEditInfo>>(senderEditInfoListJson);

            // Walks every ProjectData the manager enumerates.
            foreach (ProjectData projectData in ProjectManager.GetInstance())
            {
                // Pages whose template has no sender section are skipped.
                TemplateSender sender = projectData.TemplateDataManager.Data?.sender;
                if (sender == null)
                {
                    continue;
                }
                // A new TemplateSenderInfo is built from the saved one for each page instead of
                // sharing the deserialized instance.
                sender.senderInfo = new TemplateSenderInfo(senderInfo);
                if (senderEditInfoList != null)
                {
                    sender.senderEditInfoList = senderEditInfoList.Select(editInfo => new TemplateSenderEditInfo(editInfo)).ToList();
                }
            }

            _logUtil.I("E");
        }
        #endregion

        #region 印刷
        /// <summary>
        /// 印刷前の設定確認。余白なしを選べない設定のときは余白ありで印刷する。
        /// </summary>
        private bool displayMessageBeforePrinting()
        {
            // If borderless is requested but no entry in Borderlesses is true, it falls back to
            // bordered. The method always returns true, so printing always continues.
            if (PrintManager.IsBorderless && !PrintManager.Borderlesses.Any(borderless => borderless.Value))
            {
                PrintManager.IsBorderless = false;
            }
            return true;
        }

        /// <summary>
        /// 印刷キューごとの確認。IDカードの両面では、表を印刷したあと裏返して入れ直してから裏を印刷する。
        /// </summary>
        /// <returns>印刷を続けるなら true</returns>
        private bool displayMessagePrinting(int queueIndex, List<TemplateDataManager> printQueue)
        {
            // The first queue item, and any item outside two-sided ID card mode, goes straight
            // through; only later items in that mode ask.
            if (queueIndex == 0 || !ProjectManager.GetInstance().IsIdCardTwoSideMode())
            {
                return true;
            }

            // Measuring with unlimited space makes DesiredSize the size the guide wants, which
            // then sizes the canvas.
            var guide = new CardTwoSideGuide(printQueue.First().IsVertical);
            guide.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var accessoryCanvas = new Canvas { Width = guide.DesiredSize.Width, Height = guide.DesiredSize.Height };
            accessoryCanvas.Children.Add(guide);

            // Only a Yes result lets printing continue.
            return CustomMessageBox.Show(GetOwnerWindow(), string.Empty, Properties.Resources.IDS_APP_TITLE, MessageBoxButton.OKCancel,
                new[] { Properties.Resources.CONTINUE_PRINTING, Properties.Resources.IDS_CANCEL }, accessoryCanvas) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// 印刷用キャンバスの画像の読み込みと描画が終わるまで待つ
        /// </summary>
        private async Task WaitForLayoutCompleted(PrintManager pm, TemplateDataManager tdm)
        {
            // An empty call at ContextIdle priority returns only after higher-priority work such
            // as layout and rendering has drained.
            await this.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ContextIdle);
            // A cancel requested meanwhile is raised as PrintCanceledException for the caller to
            // handle.
            if (pm.IsCanceled)
            {
                throw new PrintManager.PrintCanceledException();
            }
        }

        /// <summary>
        /// 印刷を中止し、原因を知らせる（キャンセルは知らせない）
        /// </summary>
        private void PrintException(PrintExceptionType type, PrintManager pm)
        {
            // The type is logged before aborting, so cancels are logged too.
            _logUtil.I("PrintException:" + type);

            // The print is aborted for every type, including Cancel, before any alert.
            pm.AbortPrint();

            switch (type)
            {
                case PrintExceptionType.LoadImage:
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                    break;
                case PrintExceptionType.PreparePrint:
                case PrintExceptionType.Other:
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_CANNOT_PRINT);
                    break;
            }
        }

        /// <summary>
        /// 印刷の情報を送る
        /// </summary>
        private void SendAnalytics(PrintManager pm, string templateId, string paperSizeId, int printCount)
        {
            TemplateDataManager tdm = ProjectManager.GetInstance().TemplateDataManager;
            // Defaults to NewEdit when no case below applies. The first matching case wins, so a
            // test print outranks a tool launch.
            PrintType printType = PrintType.NewEdit;
            if (pm.IsTestPrinting)
            {
                // For test prints, disc label templates report DiscTest and all others CardTest.
                printType = tdm.IsDiskLabelFunction() ? PrintType.DiscTest : PrintType.CardTest;
            }
            else if (AppConfig.GetInstance().IsToolLaunch)
            {
                // ツールの起動パラメータ（ac=Drop / ac=Clip&md=Print / ac=Clip&md=Edit）
                AppConfig config = AppConfig.GetInstance();
                // Any action other than Clip counts as a drop. With Clip, mode Edit gives
                // ToolClipEdit and any other mode ToolPrintClip.
                printType = config.ToolActionParam != "Clip" ? PrintType.ToolPrintDrop
                          : config.ToolModeParam == "Edit" ? PrintType.ToolClipEdit : PrintType.ToolPrintClip;
            }
            else if (AppConfig.GetInstance().IsGalleryActionProcess)
            {
                printType = PrintType.GalleryPrint;
            }
            else if (TemplateFileInfo.GetInstance().TemplateFile?.ContentType == TemplateFile.ContentTypeDefinition.CreatePlus)
            {
                printType = PrintType.CreatePlus;
            }
            else if (ProjectManager.GetInstance().LoadMode == ProjectManager.LoadTemplateMode.SavedTemplate)
            {
                printType = PrintType.ReEdit;
            }

            // Border type is reported as 0 for borderless and 1 otherwise. A PrintPageValue of 1
            // is reported as the current page, and any other value as all pages.
            GoogleAnalytics4Manager.GetInstance().SendPrint(new AnalyticsPrintInfo
            {
                printerName = pm.PrinterTypeValue,
                templateID = templateId,
                printType = printType,
                printCount = printCount,
                paperSizeSN = paperSizeId,
                borderTypeID = pm.IsBorderless ? 0 : 1,
                feedSourceID = pm.PaperFeederValue,
                mediaTypeID = pm.MediaTypeValue,
                printQualityID = pm.PrintQualityValue,
                duplexID = (int)pm.TwoSidePrintValue,
                printPage = pm.PrintPageValue == 1 ? PrintPage.CurrentPage : PrintPage.AllPages,
            });
        }
        #endregion
    }
}
