/*
 * Code-behind of the main window, which clips the screen or accepts dropped files and sends them
 * to the selected printer. The constructor checks for a usable printer and falls back to the first
 * available one, or closes if there is none. It loads the printer list and settings on a worker,
 * raises IsFinishToInitSettings on the UI thread, creates the capture and drop services, and
 * listens for arguments from later launches. Each capture handler checks the printer, gets a
 * bitmap, stores the clip type and passes the bitmap to ClipPrintCore, which saves, prints and
 * counts it. Drop handlers check files while dragging, then hand them to the drop service with the
 * window disabled.
 */
using EPPlusTool.Data;
using EPPlusTool.Services;
using EPPlusTool.Properties;
using EPPlusTool.Util;
using EPPlus.Port;
using EPPlus.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using AppConfig = EPPlusTool.Util.AppConfig;
using SystemCommands = EPPlus.Port.SystemCommands;

namespace EPPlusTool.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Registered without metadata, so it reads null until ClipPrintCore first assigns the
        /// shared print manager.
        /// </summary>
        public static readonly DependencyProperty PrintManagerProperty =
            DependencyProperty.Register(
                name: nameof(PrintManager),
                propertyType: typeof(PrintManager),
                ownerType: typeof(MainWindow));

        public PrintManager PrintManager
        {
            get => (PrintManager)GetValue(PrintManagerProperty);
            private set => SetValue(PrintManagerProperty, value);
        }

        /// <summary>
        /// Starts false and turns true only after the background load in the constructor has
        /// finished.
        /// </summary>
        public static readonly DependencyProperty IsFinishToInitSettingsProperty =
            DependencyProperty.Register(
                name: nameof(IsFinishToInitSettings),
                propertyType: typeof(bool),
                ownerType: typeof(MainWindow),
                typeMetadata: new PropertyMetadata(false));

        public bool IsFinishToInitSettings
        {
            get => (bool)GetValue(IsFinishToInitSettingsProperty);
            set => SetValue(IsFinishToInitSettingsProperty, value);
        }

        /// <summary>
        /// Evaluated on each read, but it raises no change notification, so a binding keeps the
        /// value it read first.
        /// </summary>
        public bool IsHelpEnabled => AppConfig.NetworkIsConnect();

        private WindowCaptureService _windowCaptureService;
        private ScreenCaptureService _screenCaptureService;
        private ClipScreenService _clipScreenService;
        private DropFileService _dropFileService;

        private static LogUtil logUtil = LogUtil.GetInstance();


        public MainWindow()
        {
            logUtil.I("S");

            this.InitializeComponent();

            // Makes XAML bindings resolve against this window's own properties.
            DataContext = this;

            // printer settings
            PrintManager.GetInstance().Initialize();

            // With checkOnlyExist false, a failed check leads to the first available printer
            // becoming the default.
            if (!SettingDataManager.GetInstance().CheckCurrentPrinter(false, (int)CheckPrinterMode.SettingsWindow))
            {
                string printer = PrintManager.GetInstance().GetFirstAvailablePrinter();
                if (string.IsNullOrEmpty(printer))
                {
                    MessageBox.Show(Properties.Resources.IDS_ERR_NOPRINTER, Properties.Resources.IDS_APP_NAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                    // Closing and returning here skips the background load, service creation and
                    // argument listener.
                    this.Close();
                    return;
                }
                SettingDataManager.GetInstance().SetDefaultPrinter(printer);
            }

            IsFinishToInitSettings = false;
            TaskUtil.Run(new Action(() =>
            {
                PrintManager.GetInstance().GetAvailablePriners();
                SettingDataManager.GetInstance().LoadSettings();
                // The dependency property must be set on the window's own thread, so the flag
                // change is posted back to the dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsFinishToInitSettings = true;
                }));
            }));

            // initialize other services
            _windowCaptureService = new WindowCaptureService();
            _screenCaptureService = new ScreenCaptureService();
            _clipScreenService = new ClipScreenService();
            _dropFileService = new DropFileService();

            if(AppConfig.GetInstance().AppLaunchMode == AppConfig.LaunchMode.ClipMode)
            {
                ShowClipTab();
            }
            CommandLineArgsNotifier.CreateServer();
            // Each notification is posted to the UI thread; non-null Params switch to the clip
            // tab, and the window is activated either way.
            CommandLineArgsNotifier.ArgsReceived += (_, args) =>
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    logUtil.I("EPPlusTool received args from following process.");
                    if (args.Params != null)
                    {
                        ShowClipTab();
                    }
                    Activate();
                }));

            logUtil.I("E");
        }

        private void OnClickHome(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");
            try
            {
                // The executable is resolved next to this assembly, not the working directory.
                var pathAssembly = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var pathExe = Path.Combine(pathAssembly, AppConfig.PhotoPlusFileName);
                // A null result means no new process was started; any exception is logged instead
                // of shown.
                if (Process.Start(pathExe) == null)
                {
                    logUtil.I("Could not launch EPPlus.exe.");
                }
            }
            catch (Exception ex)
            {
                logUtil.I(ex.ToString());
            }
            logUtil.I("E");
        }

        /// <summary>
        /// Values stored into the Clip_Type setting by SetClipType to record which capture kind was
        /// used.
        /// </summary>
        private static string Clip_Block = "Block";
        private static string Clip_Window = "Window";
        private static string Clip_Full = "Full";

        private void OnCaptureScreen(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");
            if (!CheckPrinter((int)CheckPrinterMode.Clip))
            {
                Close();
                return;
            }

            // Full-screen capture records its type before capturing, whereas window and block
            // capture record it after getting the bitmap.
            SetClipType(Clip_Full);
            var bmp = _screenCaptureService.CaptureScreen();
            ClipPrintCore(bmp, GoogleAnalyticsForTool.CountType.ClipFull);
            logUtil.I("E");
        }

        private async void OnCaptureWindow(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");
            try
            {
                if (!CheckPrinter((int)CheckPrinterMode.Clip))
                {
                    Close();
                    return;
                }

                // The hand cursor shows while the user picks a window; the finally block resets it
                // even on an exception or the early return.
                Mouse.OverrideCursor = Cursors.Hand;
                var bmp = await _windowCaptureService.CaptureAsync();
                SetClipType(Clip_Window);
                ClipPrintCore(bmp, GoogleAnalyticsForTool.CountType.ClipWindow);
            }
            finally
            {
                Mouse.OverrideCursor = null;

            }
            logUtil.I("E");
        }

        private void OnClipScreen(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");
            // Kept so the finally block restores the window however the clip ends.
            var state = WindowState;
            try
            {
                if (!CheckPrinter((int)CheckPrinterMode.Clip))
                {
                    Close();
                    return;
                }

                // Minimized before clipping so the window does not cover the area the user
                // selects.
                WindowState = WindowState.Minimized;
                this.Activate();
                var bmp = _clipScreenService.Clip();
                // A null bitmap ends the clip without printing; the finally block still restores
                // the window state.
                if (bmp == null)
                {
                    return;
                }
                SetClipType(Clip_Block);
                ClipPrintCore(bmp, GoogleAnalyticsForTool.CountType.ClipBlock);
            }
            finally
            {
                WindowState = state;
            }
            logUtil.I("E");
        }

        private void OnClickSettings(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");
            if (!CheckPrinter((int)CheckPrinterMode.SettingsWindow))
            {
                Close();
                return;
            }

            // Shown modally and owned by this window, so the main window is blocked until it
            // closes.
            var setting = new SettingWindow();
            setting.Initialize();
            setting.Owner = this;
            setting.ShowDialog();
            logUtil.I("E");
        }

        public void SetClipType(string clipType)
        {
            // Saved at once, so the clip type is persisted before ClipPrintCore runs.
            Properties.Settings.Default.Clip_Type = clipType;
            Properties.Settings.Default.Save();
        }

        #region "Mivolix.SizeToContent"

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.HandleSizeToContent();
        }

        /// <summary>
        /// Fixes Width and Height to the measured size, switches to Manual, then restores the
        /// earlier mode at Loaded priority; e.g. WidthAndHeight becomes Manual and returns to
        /// WidthAndHeight after layout.
        /// </summary>
        private void HandleSizeToContent()
        {
            if (SizeToContent == SizeToContent.Manual)
            {
                return;
            }

            Width = ActualWidth;
            Height = ActualHeight;

            var previous = SizeToContent;
            SizeToContent = SizeToContent.Manual;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                SizeToContent = previous;
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
        #endregion

        private void OnPreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            logUtil.I("S");
            // The true argument also accepts data that can be converted to a file list.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (!_dropFileService.IsValid(files))
                {
                    // Dragしたときにできるだけ早く無効化
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.Copy;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marking the event handled makes the effect chosen above final for this drag.
            e.Handled = true;
            logUtil.I("E");
        }

        private async void OnFileDrop(object sender, DragEventArgs e)
        {
            logUtil.I("S");

            // The printer is checked before any dropped file is read.
            if (!CheckPrinter((int)CheckPrinterMode.Drop))
            {
                Close();
                return;
            }

            try
            {
                // Input is blocked and a wait cursor shown until the drop work finishes; the
                // finally block restores both even if OnDropAsync throws.
                this.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                await _dropFileService.OnDropAsync(files);
            }
            finally
            {
                this.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }

            logUtil.I("E");
        }

        private async void OnClickHelp(object sender, RoutedEventArgs e)
        {
            // Null means offline or a non-200 reply, and then nothing is opened.
            var helpUrl = await AppConfig.GetMivolixHelpUri();
            if (helpUrl != null)
            {
                System.Diagnostics.Process.Start(helpUrl.ToString());
            }
        }
        #region "Tab changed event handling"

        /// <summary>
        /// 選択しているTabが切り替わったときに呼ばれるイベント
        /// </summary>
        private void btnToggleDrop_Checked(object sender, RoutedEventArgs e)
        {
            // Checking one toggle unchecks the other, so at most one tab is selected.
            btnToggleClip.IsChecked = false;
        }

        /// <summary>
        /// 選択しているTabが切り替わったときに呼ばれるイベント
        /// </summary>
        private void btnToggleClip_Checked(object sender, RoutedEventArgs e)
        {
            btnToggleDrop.IsChecked = false;
        }

        /// <summary>
        /// クリップモードに変更
        /// </summary>
        public void ShowClipTab()
        {
            // Sets both toggles directly, so the drop toggle is cleared even if no Checked handler
            // runs.
            this.btnToggleClip.IsChecked = true; ;
            this.btnToggleDrop.IsChecked = false; ;
        }

        #endregion "Tab changed event handling"

        private void ClipPrintCore(BitmapSource bmp, GoogleAnalyticsForTool.CountType countType)
        {
            // Assigning the dependency property exposes the shared print manager to bindings.
            PrintManager = EPPlusTool.Data.PrintManager.GetInstance();
            // The singleton is re-initialized before every clip print. Printing runs only if
            // SaveClipData reports success, and then the clip kind is counted as a drop is.
            PrintManager.Initialize();
            if (PrintManager.SaveClipData(bmp))
            {
                PrintManager.ExecutePrintProcess(PrintManager.SettingDataType.Clip);
                var ga = GoogleAnalyticsForTool.GetInstance();
                ga.Add(countType);
                ga.Regist();
            }
        }

        /// <summary>
        /// Defaults to clip mode when no mode is passed.
        /// </summary>
        private bool CheckPrinter(int checkMode = (int)CheckPrinterMode.Clip)
        {
            // Only whether the saved printers are installed is checked here. A false result
            // displays the error, and every caller then closes the window.
            if (!SettingDataManager.GetInstance().CheckCurrentPrinter(checkOnlyExist: true, checkMode))
            {
                MessageBox.Show(Properties.Resources.IDS_ERR_NOSELECTEDPRINTER, Properties.Resources.IDS_APP_NAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        #region SystemCommand
        public void SystemCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every bound system command is always enabled.
            e.CanExecute = true;
        }

        public void SystemCommand_MinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // Minimizing and closing are delegated to the shared SystemCommands helper.
            SystemCommands.MinimizeWindow(this);
        }

        public void SystemCommand_CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
        #endregion

    }


}
