/*
 * Hosts the app's pages and picks the first page from the launch mode: a saved file opens the
 * layout selection page, a URI scheme goes through GetNavigatedPage, and anything else shows the
 * top page. Outside silent mode it listens for arguments from a second launch, and OnArgsReceived
 * turns them into the same kinds of navigation after the unsaved-data check. In silent mode,
 * reaching the editor page prints directly and then closes the window. Window placement is
 * restored from Settings and saved back to it. The usage tracker counts navigations, starts on
 * load and ends on close, and closing also shuts the application down.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Threading;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Properties;
using EPPlus.Util;

namespace EPPlus.Views
{
    /// <summary>
    /// メインウィンドウ。ページの遷移を受け持つ
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        public delegate void SetProgressValueCallback(int value);

        /// <summary>
        /// レイアウト選択画面への遷移。パラメータはカテゴリID（"LA_SP" などの文字列）またはキーワード
        /// </summary>
        public static RoutedCommand NavigationSelectLayoutPageCommand = new RoutedCommand();

        private static LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// Progress reporter from the caller, which may be null; Initialize reports 80 and then 90
        /// through it.
        /// </summary>
        private readonly SetProgressValueCallback _setProgressValue;

        private readonly UsageTracker _usageTracker = new UsageTracker();

        public MainWindow(SetProgressValueCallback setProgressValue)
        {
            _logUtil.I("S");

            InitializeComponent();

            // 起動中のメッセージボックスが先に作られていても、アプリのメインウィンドウはこのウィンドウとする
            Application.Current.MainWindow = this;
            _setProgressValue = setProgressValue;

            _logUtil.I("E");
        }

        /// <summary>
        /// 起動モードに応じて最初のページを表示する
        /// </summary>
        public void Initialize()
        {
            _logUtil.I("S");

            AppConfig config = AppConfig.GetInstance();
            // Stays null when loading fails or no scheme is found, so the top page is shown below
            // (or, in silent mode, the window closes).
            PageBase firstPage = null;

            switch (config.AppLaunchMode)
            {
                case AppConfig.LaunchMode.SilentMode:
                    // ツールからの印刷：保存ファイルと印刷設定を読み込み、エディタで印刷して終了する（文書印刷には保存ファイルがない）
                    if (!string.IsNullOrEmpty(config.EtdxPath) && ProjectManager.GetInstance().PreLoadSavedTemplateData(config.EtdxPath))
                    {
                        // A settings file that fails to load is only logged; the saved file is
                        // still opened for printing.
                        if (!PrintManager.GetInstance().LoadSettingsData(config.SettingsDataPath))
                        {
                            _logUtil.W("LoadSettingsData failed: " + config.SettingsDataPath);
                        }
                        firstPage = new SelectLayoutPage { IsFileOpened = true };
                    }
                    break;

                case AppConfig.LaunchMode.EditMode:
                    if (ProjectManager.GetInstance().PreLoadSavedTemplateData(config.EtdxPath))
                    {
                        firstPage = new SelectLayoutPage { IsFileOpened = true };
                    }
                    break;

                case AppConfig.LaunchMode.UriSchemeMode:
                    // If UriScheme is null after this, firstPage stays null and the top page is
                    // used.
                    config.SetUriSchemeSelectData();
                    if (config.UriScheme != null)
                    {
                        firstPage = GetNavigatedPage(config.UriScheme);
                    }
                    break;
            }
            _setProgressValue?.Invoke(80);

            // A silent launch prints and closes, so it never starts the server that receives later
            // launches' arguments.
            if (config.AppLaunchMode != AppConfig.LaunchMode.SilentMode)
            {
                // 2つ目の起動からの引数を受け取る
                CommandLineArgsNotifier.ArgsReceived += CommandLineArgsNotifier_ArgsReceived;
                CommandLineArgsNotifier.CreateServer();
            }
            _setProgressValue?.Invoke(90);

            // サイレント起動で印刷するファイルがない（ツールの文書印刷）ときは、何も表示せず終了する
            if (firstPage == null && config.AppLaunchMode == AppConfig.LaunchMode.SilentMode)
            {
                // Close is queued at idle priority rather than called here, so it runs after
                // Initialize returns; Navigate is not called in this case.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(Close));
                _logUtil.I("E");
                return;
            }
            Navigate(firstPage ?? new TopPage());

            _logUtil.I("E");
        }

        /// <summary>
        /// フォトプラススキームの機能に応じた遷移先ページを返す
        /// select はカテゴリ(TCA)とサブカテゴリ(SCA)で絞り込み、該当がなければトップ
        /// edit はレイアウト選択画面がテンプレートを開いてエディタへ進む
        /// </summary>
        public PageBase GetNavigatedPage(PhotoPlusUriScheme scheme)
        {
            // Example: a select scheme whose TCA and SCA match nothing makes Filter return false,
            // so the switch breaks out to the top page; a function other than select or edit also
            // reaches the top page.
            switch (scheme.GetFunction())
            {
                case PhotoPlusUriScheme.Function.select:
                    var selectLayoutPage = new SelectLayoutPage();
                    if (selectLayoutPage.Filter(scheme.GetTopCategoryId(), scheme.GetSubCategoryId()))
                    {
                        return selectLayoutPage;
                    }
                    break;

                case PhotoPlusUriScheme.Function.edit:
                    return new SelectLayoutPage();
            }
            return new TopPage();
        }

        /// <summary>
        /// エディタ画面へ遷移する
        /// </summary>
        public void ForceNavigation_EditContentPage()
        {
            Navigate(new EditContentPage());
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // 前回終了時の位置に戻す（保存がなければ既定の位置、最小化では開かない）
            WINDOWPLACEMENT placement = Settings.Default.WindowPlacement;
            // A zero length is taken as no saved placement, so the window keeps its default
            // position.
            if (placement.length == 0)
            {
                return;
            }
            // The Win32 call needs length to hold the struct size, and flags are cleared so no
            // saved flag carries over.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            // A window saved while minimized reopens normal instead of minimized.
            if (placement.showCmd == WINDOWPLACEMENT.SW.SHOWMINIMIZED)
            {
                placement.showCmd = WINDOWPLACEMENT.SW.SHOWNORMAL;
            }
            WINDOWPLACEMENT.SetWindowPlacement(new WindowInteropHelper(this).Handle, ref placement);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            (Content as PageBase)?.GetFocus();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            (Content as PageBase)?.OnKeyUp(e);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            AppConfig config = AppConfig.GetInstance();
            // Silent launches skip the survey prompt and usage tracking.
            if (config.AppLaunchMode == AppConfig.LaunchMode.SilentMode)
            {
                return;
            }

            // 初回起動（バージョンアップ後を含む）は利用状況調査への協力を確認する
            if (AppRegistry.IsUseSurveyConfirmationFirstLaunch())
            {
                var dialog = new UseSurveyConfirmationDialog
                {
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = this
                };
                dialog.ShowDialog();
                // Closing the dialog any way other than accepting it counts as declining.
                config.IsUseSurveyValid = dialog.DialogResult == true;
                Settings.Default.UseSurveyVersion = AppRegistry.GetAppVersion();
                Settings.Default.Save();
            }

            _usageTracker.StartTracking();
            // 今月以外の月の利用状況を送信する
            _usageTracker.SendUnsentMonthlyUsage();
        }

        private void MainWindow_Navigated(object sender, NavigationEventArgs e)
        {
            // ページの遷移を利用状況のPVとして数える
            _usageTracker.IncrementDailyUsage(1);

            // サイレント起動ではエディタが開いたら印刷して終了する
            if (AppConfig.GetInstance().AppLaunchMode == AppConfig.LaunchMode.SilentMode && e.Content is EditContentPage editContentPage)
            {
                // Deferred to idle priority so the navigation finishes first; the Close that
                // follows StartDirectPrint still goes through MainWindow_Closing like any other
                // close.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    editContentPage.StartDirectPrint();
                    Close();
                }));
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            _logUtil.I("S");

            // 表示中のページが閉じられない、または未保存データの確認でキャンセルされたら終了しない
            if ((Content is PageBase page && !page.Closing()) || !ProjectManager.GetInstance().CheckUnsavedData())
            {
                e.Cancel = true;
                return;
            }

            // Placement is saved only when the close goes ahead, and it is read while the window
            // handle still exists.
            WINDOWPLACEMENT.GetWindowPlacement(new WindowInteropHelper(this).Handle, out WINDOWPLACEMENT placement);
            Settings.Default.WindowPlacement = placement;
            Settings.Default.Save();

            _logUtil.I("E");
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            _usageTracker.EndTracking();
            // Closing this window shuts down the whole application, including any other open
            // windows.
            Application.Current.Shutdown();
        }

        private void NavigationSelectLayoutPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            ProjectManager pm = ProjectManager.GetInstance();
            var selectLayoutPage = new SelectLayoutPage();

            // The parameter is either a Keyword or a category id string; anything else becomes a
            // null id through the as cast.
            if (e.Parameter is Keyword keyword)
            {
                // キーワード検索はカテゴリをまたぐ
                pm.SelectedCategoryData = null;
                selectLayoutPage.Filter(keyword);
            }
            else
            {
                string categoryId = e.Parameter as string;
                pm.SelectedCategoryData = TemplateCategoryManager.GetInstance().GetTemplateCategoryData(categoryId);

                // レイアウト選択を飛ばすカテゴリはレイアウト選択画面がそのままエディタへ進む
                if (!selectLayoutPage.Filter(categoryId) && !pm.IsSelectedLayoutSelectSkipFunction())
                {
                    // After the alert the current page stays, but SelectedCategoryData keeps the
                    // newly set category.
                    MessageBoxUtil.ShowAlert(Properties.Resources.ERROR_MESSAGE_CANNOT_PAPERSIZE);
                    return;
                }
            }

            Navigate(selectLayoutPage);

            _logUtil.I("E");
        }

        private void CommandLineArgsNotifier_ArgsReceived(object sender, CommandLineEventArgs e)
        {
            // Invoke runs the handler on the window's dispatcher thread and waits for it, whatever
            // thread raised the event.
            Dispatcher.Invoke(new Action(() => OnArgsReceived(e.Params)));
        }

        /// <summary>
        /// 2つ目の起動の引数を処理する。保存ファイルなら開き、スキームならその画面へ遷移する
        /// </summary>
        private void OnArgsReceived(string[] args)
        {
            _logUtil.I("S");

            // The window is restored and brought forward even when the arguments are then ignored.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();

            // ダイアログ表示中は受け付けない
            AppConfig config = AppConfig.GetInstance();
            if (args == null || config.IsMultipleExecutionProhibited)
            {
                return;
            }

            // Takes the first argument with the template extension and strips a leading /dat: in
            // any letter case; for example, "/dat:" followed by a path yields just the path.
            string etdxPath = args.Where(arg => Path.GetExtension(arg) == "." + AppConfig.TemplateFileNameExtension)
                                  .Select(arg => arg.StartsWith("/dat:", StringComparison.OrdinalIgnoreCase) ? arg.Substring("/dat:".Length) : arg)
                                  .FirstOrDefault();
            string uri = args.FirstOrDefault(arg => PhotoPlusUriScheme.IsPhotoPlusProtocol(arg));
            // Nothing happens when neither a file nor a URI is present, or when the unsaved-data
            // check is cancelled.
            if ((etdxPath == null && uri == null) || !ProjectManager.GetInstance().CheckUnsavedData())
            {
                return;
            }

            // 前の起動の /ua と /toolparam: を消し、受け取った引数のものを設定する
            ((App)Application.Current).PerseReceivedArgs(args);

            // When both a file and a URI are passed, only the file is used.
            if (etdxPath != null)
            {
                // 読み込めなければ（プロジェクトは初期化済み）起動時と同じくトップ画面を表示する
                if (ProjectManager.GetInstance().PreLoadSavedTemplateData(etdxPath, true))
                {
                    Navigate(new SelectLayoutPage { IsFileOpened = true });
                }
                else
                {
                    Navigate(new TopPage());
                }
            }
            else
            {
                // The URI is parsed into config first; if no scheme results, nothing navigates and
                // the current page and project stay as they are.
                config.SetUriSchemeParamData(uri);
                config.SetUriSchemeSelectData();
                if (config.UriScheme != null)
                {
                    // 開いているプロジェクトを閉じる（レイアウト選択画面が読み込み済みとしてエディタへ戻らないように）
                    ProjectManager.GetInstance().Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
                    Navigate(GetNavigatedPage(config.UriScheme));
                }
            }

            _logUtil.I("E");
        }

        #region SystemCommand
        /// <summary>
        /// The four system-command handlers pass this window to Port.SystemCommands for the
        /// matching title-bar action.
        /// </summary>
        private void SystemCommand_CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            Port.SystemCommands.CloseWindow(this);
        }

        private void SystemCommand_MaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            Port.SystemCommands.MaximizeWindow(this);
        }

        private void SystemCommand_MinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            Port.SystemCommands.MinimizeWindow(this);
        }

        private void SystemCommand_RestoreWindow(object sender, ExecutedRoutedEventArgs e)
        {
            Port.SystemCommands.RestoreWindow(this);
        }
        #endregion
    }
}
