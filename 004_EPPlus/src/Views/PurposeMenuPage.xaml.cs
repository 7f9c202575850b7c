/*
 * Drives the start menu page: it fills the printer combo box, builds a priority-sorted list of
 * menu tiles, and turns each tile on or off for the selected printer. Two fixed photo and
 * free-layout tiles are combined with one tile for each template root category that has at least
 * one template. On first load it shows news, offers a template download and an application update,
 * then builds the tiles and the search keywords. In that order, MenuDatas must exist before
 * UpdateMenuDisplay does anything, and LoadSearchJson runs before CreateSearchKeywords. Changing
 * the printer saves the choice and re-evaluates every tile, whose MenuData raises change
 * notifications for the bound controls.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Port;
using EPPlus.UI;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EPPlus.Views
{
    /// <summary>
    /// MenuPage.xaml の相互作用ロジック
    /// </summary>
    public partial class PurposeMenuPage : PageBase, INotifyPropertyChanged
    {
        /// <summary>
        /// サポートサイトの URL
        /// </summary>
        const string CREATE_PLUS_URL = "https://support.vendor.example/dvc_sn/?DeviceID=%@&PINF=create&EXE=PHOTOPLUS";
        /// <summary>
        /// ガイド URL
        /// </summary>
        const string CREATE_PLUS_GUIDE_URL = "https://support.vendor.example/rd/weblist/?code=createguide";

        #region define
        /// <summary>
        /// 印刷マネージャクラス
        /// </summary>
        public EPPlus.Data.PrintManager PrintManager { get; } = EPPlus.Data.PrintManager.GetInstance();
        /// <summary>
        /// Shared event-args instances raised by the property setters below.
        /// </summary>
        private static readonly PropertyChangedEventArgs SearchKeywordsChangedEventArgs = new PropertyChangedEventArgs(nameof(SearchKeywords));
        private static readonly PropertyChangedEventArgs SearchKeywordsComboBoxVisibilityChangedEventArgs = new PropertyChangedEventArgs(nameof(SearchKeywordsComboBoxVisibility));
        private static readonly PropertyChangedEventArgs SearchKeywordsComboBoxSelectedIndexChangedEventArgs = new PropertyChangedEventArgs(nameof(SearchKeywordsComboBoxSelectedIndex));
        private static readonly PropertyChangedEventArgs MenuDatasChangedEventArgs = new PropertyChangedEventArgs(nameof(MenuDatas));

        private EPPlus.Util.LogUtil _logUtil = EPPlus.Util.LogUtil.GetInstance();
        #endregion

        #region constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PurposeMenuPage()
        {
            // InitializeComponent must run first, because it creates PrinterComboBox, which the
            // next calls use.
            InitializeComponent();
            // The page is its own binding source, so the XAML binds straight to MenuDatas,
            // SearchKeywords, PrintManager and the visibility properties.
            DataContext = this;
            InitializePrinterComboBox();
        }
        #endregion

        #region method
        /// <summary>
        /// 全メニューの表示状態と有効状態を更新します。
        /// </summary>
        void UpdateMenuDisplay()
        {
            // Page_Loaded can run before Page_FirstLoaded has built the list, so a null list is
            // skipped here.
            if (MenuDatas == null)
            {
                return;
            }
            foreach (MenuData data in MenuDatas)
            {
                UpdateMenuVisibility(data);
                UpdateMenuEnable(data);
            }
        }

        /// <summary>
        /// 指定したメニューの表示状態を更新します。
        /// </summary>
        /// <param name="data">メニューデータ</param>
        void UpdateMenuVisibility(MenuData data)
        {
            if (data == null)
            {
                return;
            }
            // A tile is hidden, not just disabled, when the selected printer lacks the tile's
            // Function.
            bool supported = PrintManager.IsPrinterSupportFunction(data.Function);
            data.Visible = supported ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 指定したメニューの有効状態を更新します。
        /// </summary>
        /// <param name="data">メニューデータ</param>
        void UpdateMenuEnable(MenuData data)
        {
            if (data == null)
            {
                return;
            }
            // Tiles with no paper sizes, such as the two fixed tiles, are left as they are, so
            // they keep the defaults IsEnabled true and no tooltip.
            if (data.PaperSizeIds?.Any() == true)
            {
                // One supported size is enough: with sizes a and b where only b is supported, the
                // tile is enabled. PaperSizeIds is a deferred Distinct query, so each check
                // enumerates the template infos again.
                if (data.PaperSizeIds.Any(size => PrintManager.IsSupportedPaperSize(size, 0)))
                {
                    data.IsEnabled = true;
                    data.ToolTip = null;
                }
                else
                {
                    data.IsEnabled = false;
                    // The tooltip explains why the tile cannot be clicked, and setting it back to
                    // null in the other branch removes it once a supported printer is chosen.
                    data.ToolTip = new ToolTip { Content = Properties.Resources.IDS_CANNOT_PRINT };
                }
            }
        }

        /// <summary>
        /// プリンター一覧コンボボックスを初期化します。
        /// </summary>
        void InitializePrinterComboBox()
        {
            PrinterComboBox.ItemsSource = PrintManager.PrinterTypes;
            // Shows the saved printer as the current selection.
            PrinterComboBox.SelectedValue = PrintManager.PrinterTypeValue;
        }

        /// <summary>
        /// メニューの一覧を作成します。
        /// </summary>
        /// <returns>一覧</returns>
        static ObservableCollection<MenuData> CreateMenuDatas()
        {
            var manager = TemplateCategoryManager.GetInstance();
            // Templates are loaded before the root categories are read, so categories reflect the
            // current template data.
            manager.LoadTemplate();
            var categories = manager.GetRootCategories();

            var menuDatas = new ObservableCollection<MenuData>();
            // The fixed tiles pass string parameters to the same navigation command that category
            // tiles call with a category id.
            menuDatas.Add(new MenuData
            {
                Function = "LA",
                Text = Properties.Resources.IDS_PHOTO,
                Command = MainWindow.NavigationSelectLayoutPageCommand,
                CommandParameter = "LA_SP",
                Thumbnail = new BitmapImage(new Uri("pack://application:,,,/Resources/img_photo.png")),
                Priority = 1,
            });
            menuDatas.Add(new MenuData
            {
                Function = "LA",
                Text = Properties.Resources.IDS_FREE_LAYOUT,
                Command = MainWindow.NavigationSelectLayoutPageCommand,
                CommandParameter = "LA_FL",
                Thumbnail = new BitmapImage(new Uri("pack://application:,,,/Resources/img_free.png")),
                Priority = 15,
            });
            // A category with sub-categories collects the templates of every sub-category;
            // otherwise it uses its own templates.
            foreach (var category in categories)
            {
                List<TemplateContentInfo> infos = new List<TemplateContentInfo>();
                if (category.HasSubCategories)
                {
                    var subCategories = manager.GetSubCategories(category.CategoryId);
                    foreach (var subCategoryData in subCategories)
                    {
                        infos.AddRange(manager.TemplateCategories.GetTemplatesContentInfo(subCategoryData.CategoryId));
                    }
                }
                else
                {
                    infos.AddRange(manager.TemplateCategories.GetTemplatesContentInfo(category.CategoryId));
                }
                // Categories with no templates get no tile.
                if ((infos != null) && (infos.Any()))
                {
                    // Paper sizes are merged across all templates of the category and
                    // deduplicated.
                    IEnumerable<string> paperSizeIds = infos.SelectMany(info => info.paperSizeIds).Distinct();
                    menuDatas.Add(new MenuData(category, paperSizeIds));
                }
            }
            // OrderBy is stable: fixed tiles at 1 and 15 and a category at 10 give the order 1,
            // 10, 15, and equal priorities keep the order they were added in, fixed tiles first.
            return new ObservableCollection<MenuData>(menuDatas.OrderBy((n) => n.Priority));
        }

        #region property
        /// <summary>
        /// 検索キーワードコレクション
        /// </summary>
        ObservableCollection<Keyword> _searchKeywords;
        /// <summary>
        /// 検索キーワードコレクション
        /// </summary>
        public ObservableCollection<Keyword> SearchKeywords
        {
            get => _searchKeywords;
            set
            {
                if (_searchKeywords != value)
                {
                    _searchKeywords = value;
                    PropertyChanged?.Invoke(this, SearchKeywordsChangedEventArgs);
                    // The visibility and selected-index getters depend on the keyword data, so
                    // bindings to them are refreshed too.
                    PropertyChanged?.Invoke(this, SearchKeywordsComboBoxVisibilityChangedEventArgs);
                    PropertyChanged?.Invoke(this, SearchKeywordsComboBoxSelectedIndexChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// 検索キーワードコレクション情報を作成します。
        /// </summary>
        /// <returns>検索キーワードコレクション情報</returns>
        ObservableCollection<Keyword> CreateSearchKeywords()
        {
            UpdateInfoManager manager = UpdateInfoManager.GetInstance();
            if (manager != null)
            {
                // Returns null, which hides the keywords, when there is no search data or its
                // keyword list is empty.
                if ((manager.SearchRootData?.keywords?.Any() == true))
                {
                    // A guide entry built without files is placed at index 0, so the combo box
                    // shows a prompt first and choosing it causes no navigation.
                    var collection = new ObservableCollection<Keyword>
                    {
                        new Keyword
                        {
                            names = new List<DirectoryCategoryName>
                            {
                                new DirectoryCategoryName
                                {
                                    lang = "EN",
                                    name = Properties.Resources.IDS_SELECT_TEMPLATE
                                }
                            }
                        },
                    };
                    collection.AddRange(manager.SearchRootData.keywords);
                    return collection;
                }
            }
            return null;
        }

        /// <summary>
        /// 検索キーワードのコンボボックスの有効状態
        /// </summary>
        public Visibility SearchKeywordsComboBoxVisibility
        {
            get
            {
                var manager = UpdateInfoManager.GetInstance();
                // Reads the manager directly rather than SearchKeywords, so it is shown exactly
                // when CreateSearchKeywords returns a list.
                if (manager?.SearchRootData?.keywords?.Any() == true)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 選択項目番号
        /// </summary>
        int _searchKeywordsComboBoxSelectedIndex = 0;
        /// <summary>
        /// 選択項目番号
        /// </summary>
        public int SearchKeywordsComboBoxSelectedIndex
        {
            get
            {
                // A negative index, such as -1 after a cleared selection, is clamped to 0 only
                // while keywords exist. The clamp writes the field without raising a notification.
                if (SearchKeywords?.Any() == true)
                {
                    if (_searchKeywordsComboBoxSelectedIndex < 0)
                    {
                        _searchKeywordsComboBoxSelectedIndex = 0;
                    }
                }
                return _searchKeywordsComboBoxSelectedIndex;
            }
            set
            {
                // Assigning the current value raises nothing.
                if (_searchKeywordsComboBoxSelectedIndex != value)
                {
                    _searchKeywordsComboBoxSelectedIndex = value;
                    PropertyChanged?.Invoke(this, SearchKeywordsComboBoxSelectedIndexChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// メニューの一覧
        /// </summary>
        private ObservableCollection<MenuData> _menuDatas;
        /// <summary>
        /// メニューの一覧
        /// </summary>
        public ObservableCollection<MenuData> MenuDatas
        {
            get => _menuDatas;
            set
            {
                if (_menuDatas != value)
                {
                    _menuDatas = value;
                    PropertyChanged?.Invoke(this, MenuDatasChangedEventArgs);
                }
            }
        }
        #endregion

        #region event
        /// <summary>
        /// 画面が初回表示された時のイベント
        /// </summary>
        protected override async void Page_FirstLoaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            base.Page_FirstLoaded(sender, e);
            // The steps below run as a continuation after this await, not inside the load event
            // call itself.
            await TaskUtil.Delay(1);
            // 新着情報の表示
            EPPlus.Data.InformationManager infoManager = EPPlus.Data.InformationManager.GetInstance();
            infoManager.NewDisplayInformation(GetOwnerWindow());
            var manager = UpdateInfoManager.GetInstance();

            // Because && binds tighter than ||, the prompt appears only when the launch setting is
            // on and either download flag is set.
            if (manager.NeedsDownload && AppConfig.GetInstance().ConfirmsTemplateUpdateOnLaunch ||
            manager.IsNeedsDownload && AppConfig.GetInstance().ConfirmsTemplateUpdateOnLaunch)
            {
                // ダウンロード確認ダイアログの表示
                var dialog = new TemplateDLConfirmationDialog
                {
                    Owner = GetOwnerWindow(),
                };
                long total = manager.GetUpdateCategoriesTotalSize();
                // The total size of the categories to update is formatted into the first line of
                // the dialog.
                dialog.Message1 = string.Format(Properties.Resources.IDS_CONFIRM_DOWNLOAD_LATEST_TEMPLATES, total);
                dialog.Message2 = manager.GetUpdateCategoriesMessage();
                dialog.ShowDialog();
                // DialogResult is nullable; false or null, for example when the dialog is closed,
                // skips the download.
                if (dialog.DialogResult == true)
                {
                    //ダウンロードの実行
                    new CommonProgressDialog(ExecDownloadAsync)
                    {
                        // The progress dialog is modal and runs ExecDownloadAsync itself, so
                        // control returns here only after the download ends.
                        Owner = GetOwnerWindow(),
                        Message = Properties.Resources.IDS_TEMPLATES_LIST_UPDATING,
                    }.ShowDialog();
                }
            }
            //バージョン情報を更新
            manager.InitNeedDownloadCategoriesFlag();
            // 郵便番号APIのリフレッシュ
            manager.InitNeedDownloadPostcodeFlag();
            // サーバJSONバージョンが非サポートで、かつ、アプリ設定JSONから正しくURLが取れていれば、表示
            if (manager.IsServerUpdateInfoJsonVersionUnsupported && manager.IsAppUpdateUrlCached ||
            manager.IsServerUpdatePostcodeJsonVersionUnsupported && manager.IsAppUpdateUrlCached)
            {
                // Offered only when the server update-info or postcode JSON has an unsupported
                // version and an application update URL is cached.
                var dialog = new ApplicationDLConfirmationDialog
                {
                    Owner = GetOwnerWindow(),
                    Message1 = Properties.Resources.IDS_CONFIRM_UPDATE_APPLICATION,
                };
                dialog.ShowDialog();
                if (dialog.DialogResult == true)
                {
                    // アプリケーションダウンロードの実行
                    //URLを開く
                    string updateUrl = null;
                    if (manager.IsAppUpdateUrlCached)
                    {
                        updateUrl = manager.AppUpdateUri.AbsoluteUri;
                    }
                    if (manager.IsAppUpdateUrlCached)
                    {
                        updateUrl = manager.AppUpdateUri.AbsoluteUri;
                    }
                    // On .NET Framework, Process.Start with a URL goes through the shell, which
                    // opens it in the default handler.
                    System.Diagnostics.Process.Start(updateUrl);
                }
            }
            //バージョン情報を更新
            manager.InitNeedUpdateAppFlag();
            // Update flags are reset whether or not the user accepted the update.
            manager.InitNeedUpdateAppFlag();

            // 一時ファイルの削除
            manager.DeleteTempFile();
            // Temporary files are removed before the menu is built from template data.
            manager.DeleteTempFile();

            // メニューの一覧を作成
            MenuDatas = CreateMenuDatas();
            //印刷可能なメニューの表示状態と有効状態を更新
            UpdateMenuDisplay();

            // Search data must be loaded before CreateSearchKeywords reads it.
            manager.LoadSearchJson();

            // 検索キーワード情報を作成
            SearchKeywords = CreateSearchKeywords();
            _logUtil.I("E");
        }


        /// <summary>
        /// アプリのバージョンを取得
        /// </summary>
        /// <returns>バージョン</returns>
        private static string GetAppVersion()
        {
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart);
        }


        /// <summary>
        /// ダウンロード実行メソッドです。
        /// </summary>
        /// <param name="progress">ダウンロードの進捗状態を表現するデータ</param>
        /// <param name="cancellationToken">キャンセルリクエスト情報</param>
        /// <returns>true:成功、false:失敗/キャンセル</returns>
        async Task<bool> ExecDownloadAsync(EPPlus.Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            UpdateInfoManager updateInfoManager = UpdateInfoManager.GetInstance();

            try
            {
                // A cancellation that arrives before the first download throws at once and goes to
                // the OperationCanceledException handler.
                cancellationToken.ThrowIfCancellationRequested();
                // Content is downloaded before postcode data, and both before their JSON is
                // refreshed. A failure at any step skips all later steps.
                await updateInfoManager.DownloadUpdateContentAsync(progress, cancellationToken);
                await updateInfoManager.DownloadUpdatePostcodeAsync(progress, cancellationToken);
                updateInfoManager.RefreshUpdateInfoJson();
                // The search JSON is fetched last, after the update info has been refreshed.
                updateInfoManager.RefreshUpdatePostcodeJson();

                // search jsonを取得する
                await updateInfoManager.DownloadSearchJson();
            }
            catch (OperationCanceledException e)
            {
                _logUtil.I(e.ToString());
                // Cancellation, whether as OperationCanceledException or the manager's own
                // exception, returns false with no alert.
                return false;
            }
            catch (UpdateInfoManager.DownloadCancelException e)
            {
                _logUtil.I(e.ToString());
                return false;
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());
                // Other failures are logged and also reported to the user with an alert before
                // returning false.
                EPPlus.Util.MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A25);
                return false;
            }
            finally
            {
                // 3秒後にダウンロード要否フラグを初期化
                await TaskUtil.Run(async () =>
                {
                    // The finally block awaits this task, so the method returns about 3000 ms
                    // after the download ends, fails or is cancelled, and only then does the
                    // progress dialog receive the result.
                    await TaskUtil.Delay(3000);
                    updateInfoManager.InitNeedDownloadCategoriesFlag();
                });
            }
            return true;
        }

        /// <summary>
        /// 印刷プリンター一覧コントロールの選択項目が変更された時のイベント
        /// </summary>
        private void PrinterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //カーソルを待機カーソルに
            Mouse.OverrideCursor = Cursors.Wait;
            // Name is null when the event adds no item.
            var printerTypeName = e.AddedItems.Cast<EPPlus.Data.PrintManager.PrinterType>().FirstOrDefault()?.Name;

            // 印刷実行ドライバーが未登録かをチェック
            if (!PrintManager.IsPrintDriverEnabled(printerTypeName))
            {
                // 印刷実行プリンター未登録メッセージを表示
                EPPlus.Util.MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                //カーソルを通常のカーソルに戻す
                Mouse.OverrideCursor = null;
                // Here the combo box keeps the new item while the saved PrinterTypeValue stays
                // unchanged. Every return path resets the wait cursor.
                return;
            }
            // 印刷対象となるデバイスの選択状態が変更されていた場合
            if (PrintManager.IsPrinterTypeChanged(printerTypeName))
            {
                //簡易ドライバーを利用していないかの確認を行い排除する
                if (PrintManager.IsSimpleDriver(printerTypeName))
                {
                    EPPlus.Util.MessageBoxUtil.ShowError(Properties.Resources.IDS_E07);
                    if (PrintManager.PrinterTypeValue != null)
                    {
                        // Putting the saved printer back in the combo box raises this handler
                        // again, this time for the saved printer.
                        PrinterComboBox.SelectedValue = PrintManager.PrinterTypeValue;
                    }
                    //カーソルを通常のカーソルに戻す
                    Mouse.OverrideCursor = null;
                    return;

                }
                else if (!PrintManager.IsPicSupportedDriver(printerTypeName))
                {
                    EPPlus.Util.MessageBoxUtil.ShowError(Properties.Resources.IDS_E08);
                    if (PrintManager.PrinterTypeValue != null)
                    {
                        // Same restore as for a simple driver, here for a driver without picture
                        // support.
                        PrinterComboBox.SelectedValue = PrintManager.PrinterTypeValue;
                    }
                    //カーソルを通常のカーソルに戻す
                    Mouse.OverrideCursor = null;
                    return;
                }

                // 選択されたプリンターを保存
                PrintManager.PrinterTypeValue = printerTypeName;
                // メニューの表示状態と有効状態を更新
                UpdateMenuDisplay();
            }
            //カーソルを通常のカーソルに戻す
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// 画面が表示された時のイベントです。
        /// </summary>
        protected override void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every display of the page, so a printer chosen elsewhere is reflected in the
            // selection and the tile states. On the first display MenuDatas may still be null and
            // no tile is updated.
            InitializePrinterComboBox();
            UpdateMenuDisplay();
        }

        /// <summary>
        /// クリエイティブシートのボタンの有効状態
        /// </summary>
        public Visibility CreativePlusButtonVisibility
        {
            get
            {
                // Windows10以上の場合
                if (OsUtil.IsMoreThanWindows10())
                {
                    // The getter raises no change notification, so the value is read whenever a
                    // binding evaluates it.
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 検索キーワードのコンボボックスの選択項目が変更されました。
        /// </summary>
        void SearchKeywordsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedKeyword = e.AddedItems.Cast<Keyword>().FirstOrDefault();
            if (selectedKeyword != null)
            {
                // Only keywords with files navigate. The selected Keyword itself becomes the
                // navigation parameter.
                if (selectedKeyword.files?.Any() == true)
                {
                    //レイアウト選択送り
                    MainWindow.NavigationSelectLayoutPageCommand.Execute(selectedKeyword, null);
                }
            }
            //ガイドテキストを再表示
            SearchKeywordsComboBoxSelectedIndex = 0;
        }


        /// <summary>
        /// クリエイティブシート作成ボタン
        /// </summary>
        void CreativePlus_Button_Click(object sender, RoutedEventArgs e)
        {
            // Without a network connection, an alert is shown and the handler stops.
            if (!NetworkUtil.NetworkIsConnect())
            {
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_CANNOT_CONNECT_INTERNET);
                return;
            }
        }

        /// <summary>
        /// クリエイティブシートのガイドボタン
        /// </summary>
        private void CreativePlus_Guide_Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the guide address through the shell.
            Process.Start(CREATE_PLUS_GUIDE_URL);
        }
        #endregion event

        #region INotifyPropertyChanged
        /// <summary>
        /// プロパティ変更イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #endregion method
    }

    /// <summary>
    /// メニューデータです。
    /// </summary>
    public class MenuData : INotifyPropertyChanged
    {
        #region define
        /// <summary>
        /// Shared event-args instances for the three notifying properties.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsEnabledChangedEventArgs = new PropertyChangedEventArgs(nameof(IsEnabled));
        private static readonly PropertyChangedEventArgs ToolTipChangedEventArgs = new PropertyChangedEventArgs(nameof(ToolTip));
        private static readonly PropertyChangedEventArgs VisibleChangedEventArgs = new PropertyChangedEventArgs(nameof(Visible));
        #endregion

        #region constructor
        /// <summary>
        /// 引数なしのコンストラクタ
        /// </summary>
        public MenuData()
        {
        }

        /// <summary>
        /// 引数ありのコンストラクタ
        /// </summary>
        /// <param name="category">カテゴリーデータ</param>
        /// <param name="paperSizeIds">用紙のリソース ID のコレクション</param>
        public MenuData(TemplateCategoryData category, IEnumerable<string> paperSizeIds)
        {
            Function = category.Function;
            Text = category.CategoryName;
            Thumbnail = category.ImageSource;
            // Every category tile uses the same navigation command, and its category id tells the
            // layout page what to show.
            Command = MainWindow.NavigationSelectLayoutPageCommand;
            CommandParameter = category.CategoryId;
            // A deferred sequence that UpdateMenuEnable enumerates on each check.
            PaperSizeIds = paperSizeIds;
            Priority = category.Priority;
        }
        #endregion

        #region property
        /// <summary>
        /// 機能名
        /// </summary>
        public string Function { get; set; }

        /// <summary>
        /// テキスト
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// サムネイル
        /// </summary>
        public ImageSource Thumbnail { get; set; }

        /// <summary>
        /// コマンド
        /// </summary>
        public ICommand Command { get; set; }

        /// <summary>
        /// コマンドパラメータ
        /// </summary>
        public object CommandParameter { get; set; }

        /// <summary>
        /// 用紙 ID のコレクション
        /// </summary>
        public IEnumerable<string> PaperSizeIds { get; set; }

        /// <summary>
        /// 表示順
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// 有効かどうか
        /// </summary>
        private bool _isEnabled = true;
        /// <summary>
        /// 有効かどうか
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // IsEnabled starts true, so a tile that UpdateMenuEnable never touches stays
                // clickable.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    PropertyChanged?.Invoke(this, IsEnabledChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// メッセージ
        /// </summary>
        private ToolTip _toopTip;
        /// <summary>
        /// メッセージ
        /// </summary>
        public ToolTip ToolTip
        {
            get => _toopTip;
            set
            {
                // Reference comparison: a new ToolTip with the same text still counts as a change
                // and raises the event.
                if (_toopTip != value)
                {
                    _toopTip = value;
                    PropertyChanged?.Invoke(this, ToolTipChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// 表示状態
        /// </summary>
        private Visibility _visible;
        /// <summary>
        /// 表示状態
        /// </summary>
        public Visibility Visible
        {
            // The default of Visibility is Visible, so a tile is shown until UpdateMenuVisibility
            // hides it.
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    PropertyChanged?.Invoke(this, VisibleChangedEventArgs);
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// プロパティ変更イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
