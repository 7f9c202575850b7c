using System;
using System.Linq;
using System.Threading;
using System.Windows;
using EPPlus.Util;
using EPPlusTool.Views;
using AppConfig = EPPlusTool.Util.AppConfig;

namespace EPPlusTool
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private const string LogOnParameter = "/log";
        private const string ToolParameter = "/toolparam:";
        private const string ClipActionParameter = "ac=Clip";
        /// <summary>
        /// The tool's own name for its single-instance mutex and its IPC port, apart from the main
        /// program's.
        /// </summary>
        private static readonly string ApplicationId = "7B4EF25B-B7D5-4CF0-B1E2-9F604223C875";
        static LogUtil _logUtil = LogUtil.GetInstance();
        private static Mutex _mutex;

        /// <summary>
        /// アプリケーション開始処理
        /// </summary>
        public App()
        {
            this.Startup += new StartupEventHandler(this.App_Startup);
            this.Exit += new ExitEventHandler(this.App_Exit);
        }

        /// <summary>
        /// アプリ起動時の処理
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // ユーザーフォルダ内のファイルを更新する
            AppConfig.UpgradeUserFile();

            // 起動パラメータの解析を行う
            this.PerseArgs(e.Args);

            _logUtil.I("S");
            // A second start hands its arguments to the first and exits. Only a clip start sends
            // them, and the first one then shows its clip tab.
            CommandLineArgsNotifier.ApplicationId = ApplicationId;
            _mutex = new Mutex(true, ApplicationId, out bool createdNew);
            if (!createdNew)
            {
                _mutex.Dispose();
                _mutex = null;
                CommandLineArgsNotifier.Send(AppConfig.GetInstance().AppLaunchMode == AppConfig.LaunchMode.ClipMode ? e.Args : null);
                this.Shutdown();
                return;
            }

            // メインウィンドウを生成
            MainWindow mw = new MainWindow();
            // With no printer installed the window has closed itself in its constructor.
            if (this.MainWindow == mw)
            {
                mw.Show();
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// アプリ終了時の処理
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
            }
        }

        /// <summary>
        /// 起動引数を解析する。"/toolparam:ac=Clip" starts in clip mode, "/log" writes the log.
        /// </summary>
        private void PerseArgs(string[] args)
        {
            AppConfig config = AppConfig.GetInstance();
            foreach (string arg in args)
            {
                if (arg.Equals(LogOnParameter, StringComparison.OrdinalIgnoreCase))
                {
                    _logUtil.IsEnabled = true;
                }
                else if (arg.StartsWith(ToolParameter, StringComparison.OrdinalIgnoreCase)
                    && arg.Substring(ToolParameter.Length).Split('&').Contains(ClipActionParameter, StringComparer.OrdinalIgnoreCase))
                {
                    config.AppLaunchMode = AppConfig.LaunchMode.ClipMode;
                }
            }
        }
    }
}
