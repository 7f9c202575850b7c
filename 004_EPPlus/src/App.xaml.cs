/*
 * Runs the WPF application's startup and shutdown. The startup path upgrades user files, parses
 * command-line switches into the AppConfig singleton, and hands the arguments to an already
 * running instance when there is one. It then checks that required DLLs and printer drivers are
 * present. In normal mode it shows a splash window while a background task prepares fonts,
 * printers, update data and the address database. The UI thread blocks on a ManualResetEvent until
 * that work is done. Silent mode skips the splash, the preparation task and analytics. Optional
 * handlers log unhandled and first-chance exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Util;
using EPPlus.Views;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Forms = System.Windows.Forms;

namespace EPPlus
{

  /// <summary>
  /// App.xaml の相互作用ロジック
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// Captured once when the type is initialized, so it records process start rather than the time
    /// logging was switched on. It is written out by WriteSystemInfo when /log is given.
    /// </summary>
    static string _startUpTime = DateTime.Now.ToString("yyyy/MM/dd/HH:mm:ss:ffff", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// The switch constants are compared against the argument after ToLower with the invariant
    /// culture, so they must stay lower-case. The ones ending in ':' carry a path after the colon.
    /// </summary>
    private const string SilentModeParameter     = "/s";
    private const string EditModeParameter       = "/dat:";
    private const string SettingParameter        = "/set:";
    private const string LogOnParameter          = "/log";
    private const string NonExParameter          = "/nonex";
    private const string DebugPrintParameter     = "/debugprint";
    /// <summary>
    /// Public, together with PreUninstallMode and ToolParameter, so code outside App can refer to
    /// these switch texts.
    /// </summary>
    public  const string UnableArchiveMode       = "/ua";
    public  const string PreUninstallMode       = "/preuninstall";
    public  const string ToolParameter           = "/toolparam:";
    static LogUtil _logUtil = LogUtil.GetInstance();
    /// <summary>
    /// SetProgressValue sleeps SplashDurationMS / 100 = 10 ms for each percent, so a full 0 to 100
    /// sweep takes about one second.
    /// </summary>
    private static readonly int SplashDurationMS = 1000;
    /// <summary>
    /// Used only to warn about template paths whose full length reaches 260 characters.
    /// </summary>
    private static readonly int MAX_PATH = 260;

    public SplashWindow Splash { get; private set; }

    /// <summary>
    /// アプリケーション開始処理
    /// </summary>
    public App()
    {
      this.Startup    += new StartupEventHandler(this.App_Startup);
      this.Exit       += new ExitEventHandler(this.App_Exit);
      // Set before any request is made, so later HTTP downloads through the framework's
      // ServicePointManager stack use TLS 1.2.
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
    }

    /// <summary>
    /// アプリ起動時の処理
    /// </summary>
    /// <param name="sender">送信元オブジェクト</param>
    /// <param name="e">起動時のイベントパラメータ</param>
    private void App_Startup(object sender, StartupEventArgs e)
    {

			// 開始時の言語設定を適用する
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
			// Copies the current culture to the process-wide defaults, so threads started later,
			// including the TaskUtil.Run work, format and load resources the same way.
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;


			// ユーザーフォルダ内のファイルを更新する
			UserFileUpgrade();

      // アプリケーション起動時に参照される情報をクリアする
      AppConfig config = AppConfig.GetInstance();
      config.IsShowPhotoFrameDateTime = false;  // 日付・時刻を未表示に設定

      // 起動パラメータの解析を行う
      if (this.PerseArgs(e.Args) == false)
      {
        // Shutdown only schedules the exit, so every failure branch in this handler must also
        // return to stop the rest of startup.
        this.Shutdown();
        return;
      }

      if (config.AppLaunchMode == AppConfig.LaunchMode.PreUninstallMode)
      {
        // Pre-uninstall mode does its cleanup and exits before the single-instance check, the logs
        // and any UI.
        AppConfig.PreUninstall();
        this.Shutdown();
        return;
      }

      
      _logUtil.I("S");
      // Silent mode skips the single-instance check entirely. In the other modes, a failed
      // Initialize means another instance exists, so the arguments are forwarded to it and this
      // process exits.
      if ((config.AppLaunchMode != AppConfig.LaunchMode.SilentMode) && (!SingleInstanceAppChecker.Initialize()))
      {
        if (config.AppLaunchMode == AppConfig.LaunchMode.EditMode)
        {
          CommandLineArgsNotifier.Send(e.Args);
        }
        else if (config.AppLaunchMode == AppConfig.LaunchMode.UriSchemeMode)
        {
          // A URI-scheme launch forwards only the absolute URI, not the raw arguments.
          CommandLineArgsNotifier.Send(new string[] { config.UriScheme.AbsoluteUri });
        }
        else
        {
          CommandLineArgsNotifier.Send(null);
        }

        this.Shutdown();
        return;
      }

      if (!CheckLaunchable())
      {
        MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E05);
        this.Shutdown();
        return;
      }

      // 画面解像度のチェック
      _logUtil.I("ScreenUtil.CheckScreenSize().S");
      // A screen that fails the size check only produces a warning, and startup continues.
      if (!ScreenUtil.CheckScreenSize())
      {
        MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A38);
      }
      _logUtil.I("ScreenUtil.CheckScreenSize().E");

      DebugUtil util = DebugUtil.GetInstance();

      // 初回起動時は、起動時にテンプレート更新を確認する
      if (AppConfig.IsCurrentVersionFirstLaunch == true)
      {
        config.ConfirmsTemplateUpdateOnLaunch = true;
      }

			// Softwareアップデーター連携-Bootの記録
			try
			{
				// Records the boot date in a per-user registry key as yyyy;MM;dd with the
				// invariant culture. Any registry failure is swallowed so it cannot block startup.
				using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"Software\MIVOLIX\Software Updater\Control\PhotoPlus"))
				{
					regKey.SetValue("LastBootDate", DateTime.Now.ToString("yyyy;MM;dd", System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			catch
			{
			}



			// メインウィンドウを生成
			MainWindow mw = new MainWindow(new MainWindow.SetProgressValueCallback(SetProgressValue));

      if (config.AppLaunchMode != AppConfig.LaunchMode.SilentMode)
      {
        _logUtil.I("SplashWindow().S");

        // スプラッシュを表示します
        _logUtil.I("SplashWindow new.S");
        Splash = new SplashWindow();
        _logUtil.I("SplashWindow new.E");

        _logUtil.I("SplashWindow show.S");
        Splash.Show();
        _logUtil.I("SplashWindow show.E");


        // プログレスバーを進める
        _logUtil.I("Splash-Progress.S");
        // Each SetProgressValue call blocks the UI thread while the bar climbs, for example 10 ms
        // per step from 0 to 10. Later targets are 20, 30 and 40 inside the driver check, then 70
        // and 100.
        this.SetProgressValue(10);
        if (!this.CheckPrinterDriverInstalled())
        {
          // CheckPrinterDriverInstalled has already shown the error and called Shutdown.
          return;
        }

        // TEMPLATES テンプレートキャッシュチェック
        if (IsUpdateCreatePlusTemplateCache())
        {
          UpdateCreatePlusTemplate();
        }

        _logUtil.I("Splash-Progress.E");

        // The event is set in the task's finally block, so WaitOne returns even when
        // PrepareStartup throws. The UI thread stays blocked until then.
        ManualResetEvent prepareCompleted = new ManualResetEvent(false);
        var task = TaskUtil.Run(async () =>
        {
          _logUtil.I("PrepareStartup()S");
          try
          {
            await this.PrepareStartup();
          }
          finally
          {
            prepareCompleted.Set();
          }
          _logUtil.I("PrepareStartup()E");
        });

        _logUtil.I("Wait.PrepareStartup.S");
        prepareCompleted.WaitOne();
        _logUtil.I("Wait.PrepareStartup.E");

        this.SetProgressValue(70);

        // A faulted preparation task is turned into an exception here, so the main window is
        // neither initialized nor shown.
        if (task.Result.Status == TaskStatus.Faulted)
        {
          throw new Exception();
        }

        mw.Initialize();

        // プログレスバーを100%
        this.SetProgressValue(100);
        Splash.Close();
      }
      else
      {
        // SetProgressValue calls inside the driver check do nothing here because Splash is still
        // null.
        if (!this.CheckPrinterDriverInstalled())
        {
          return;
        }
        mw.Initialize();

        _logUtil.I("Initialize - PrintManager.S");
        // PrepareStartup, which normally creates the PrintManager, does not run in silent mode, so
        // the singleton is obtained here instead.
        PrintManager pm = PrintManager.GetInstance();
        _logUtil.I("Initialize - PrintManager.E");
      }

      if (config.AppLaunchMode != AppConfig.LaunchMode.SilentMode)
      {
        // GAの送信処理 // 非同期処理
        Action action = delegate {
            GoogleAnalytics4Manager.GetInstance().SendAppStart(GetLaunchType());
        };
        // Passes the app-start send as a callback to the unsent-data flush. Silent launches never
        // reach the analytics service.
        GoogleAnalytics4Manager.GetInstance().SendUnsentData(action, true);
      }

      //メインウィンドウの表示
      mw.Show();
      _logUtil.I("E");
    }


    /// <summary>
    /// 起動方法の取得
    /// </summary>
    LaunchType GetLaunchType()
    {
        // The checks run in priority order. A tool launch wins over a gallery action, which wins
        // over a create action, which wins over edit mode; anything else reports the default type.
        AppConfig config = AppConfig.GetInstance();
        if (config.IsToolLaunch)
        {
            return LaunchType.Tool;
        }
        if (config.IsGalleryActionProcess)
        {
            return LaunchType.Gallery;
        }

        if (config.IsCreatePlusActionProcess)
        {
            return LaunchType.CreatePlus;
        }

        if (config.AppLaunchMode == AppConfig.LaunchMode.EditMode)
        {
            return LaunchType.SaveFile;
        }

        return LaunchType.Nomal;
    }

    /// <summary>
    /// プログレスバーの値を最終的に変更する値に 1%/10ms で到達させます
    /// </summary>
    /// <param name="targetValue"></param>
    private void SetProgressValue(int targetValue)
    {
      // Splashがアプリを未起動の場合、処理しない
      if (Splash != null)
      {
        // Counts up from the bar's current value, so a target at or below it does nothing. The bar
        // never moves backwards.
        for (int i = (int)Splash.ProgressValue; i < targetValue; i++)
        {
          Splash.ProgressValue = i + 1;
          System.Threading.Thread.Sleep(SplashDurationMS / 100);
        }
      }
    }

    /// <summary>
    /// プリンタドライバがインストールされているかどうか
    /// </summary>
    /// <returns>インストールされているかどうか</returns>
    private bool CheckPrinterDriverInstalled()
    {
      // Shows the error itself and calls Shutdown before returning false, so callers only need to
      // return.
      this.SetProgressValue(20);

      _logUtil.I("PrintManager.IsInstalledPrinterDriver().S");
      bool isError = false;

      try
      {
        if (PrintManager.IsInstalledPrinterDriver(ref isError) == false)
        {
          MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E02);
          this.Shutdown();
          return false;
        }

        // プログレスバーを進める
        this.SetProgressValue(30);
      }
      catch (Exception )
      {
          // required VC 2015 (x86)
          if (EnvironmentUtil.IsInstalledVc() == false)
          {
              MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E09);

              Uri accessUrl = null;
              ManualResetEvent prepareCompleted = new ManualResetEvent(false);
              // Opens the app download page in the default handler. The event is set in finally,
              // so a failed URL lookup still releases the wait below.
              TaskUtil.Run(async () =>
              {
                  try
                  {
                      accessUrl = await GoMivolix.GetAppDownloadURLAsync();
                      System.Diagnostics.Process.Start(accessUrl.ToString());
                  }
                  finally
                  {
                      prepareCompleted.Set();
                  }
              });

              prepareCompleted.WaitOne();
          }
          else
          {
              MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E06);
          }

          this.Shutdown();
          return false;
      }

      // 全てのプリンタがシンプルドライバーの場合
      if (PrintManager.AllSimpleDriver() == true)
      {
        MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E03);
        this.Shutdown();
        return false;
      }

      _logUtil.I("PrintManager.IsInstalledPrinterDriver().E");

      // プログレスバーを進める
      this.SetProgressValue(40);
      return true;
    }


    /// <summary>
    /// クリエイトプラスで使用するwebのテンプレートデータを更新する
    /// </summary>
    private bool UpdateCreatePlusTemplate()
    {
      // Runs only when IsUpdateCreatePlusTemplateCache allows it. It fetches the server's template
      // list and removes cached template folders that are not in it. Each failure is logged and
      // returns false without touching the cache.
      string webTemplateInfoJsonStr = GetWebTemplateInfoJsonString();
      if (string.IsNullOrEmpty(webTemplateInfoJsonStr))
      {
        _logUtil.E("Can not get WebTemplateInfoJsonString");
        return false;
      }

      List<string> templateIDList = GetCreatePlusTemplateIDList(webTemplateInfoJsonStr);
      if (templateIDList == null)
      {
        _logUtil.E("Can not get templateIDList");
        return false;
      }

      if (!DeleteCreatePlusTemplate(templateIDList))
      {
        _logUtil.E("Can not delete template");
        return false;
      }

      return true;
    }
    
    //クリエイトプラスのテンプレートキャッシュ(webテンプレート)を確認する
    private bool CheckCreatePlusTemplateCache()
    {
        // Returns true only when the web template folder exists and has at least one subfolder.
        // Loose files do not count, and any I/O error counts as a failure.
        try
        {
            //webテンプレートフォルダが無い場合はNG
            if (!Directory.Exists(PathUtil.GetCreatePlusTemplatesDirPath()))
            {
                return false;
            }

            //webテンプレートフォルダに中身が無い場合はNG
            DirectoryInfo d = new DirectoryInfo(PathUtil.GetCreatePlusTemplatesDirPath());
            if (d.GetDirectories().Length == 0)
            {
                return false;
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// クリエイトプラスのテンプレートキャッシュ(webテンプレート)を更新するかを判定する
    /// </summary>
    bool IsUpdateCreatePlusTemplateCache()
    {
        //前回更新から30日を経過していたら更新する
        if (DateUtil.IsDaysPassed(AppConfig.GetUpdateDateOfContentCache(), 30))
        {
            AppConfig.SetUpdateDateOfContentCache(DateTime.Now);
        }
        else
        {
            return false;
        }
    
        //network接続出来ている&キャッシュチェックOKのか確認
        if (NetworkUtil.NetworkIsConnect() && CheckCreatePlusTemplateCache())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// クリエイトプラスで使用するwebのテンプレートデータ情報ファイルの中身の文字列を取得する
    /// </summary>
    /// <return>取得成功：json文字列、取得失敗：null</return>
    private string GetWebTemplateInfoJsonString()
    {
      string targetUrl = "https://support.photoapp.example/fun/data/createplus_templates/";
      // In debug mode, a non-empty public template list URL from the debug data replaces the
      // built-in one.
      if (DebugUtil.GetInstance().IsDebugMode && !string.IsNullOrEmpty(DebugUtil.GetInstance().DebugItemData.publicTemplateListURL))
      {
        targetUrl = DebugUtil.GetInstance().DebugItemData.publicTemplateListURL;
      }
      return GetJsonStringFromServer(targetUrl, 10); // 10秒でタイムアウトにする
    }

    /// <summary>
    /// _categoryGroupInfo.json を更新する
    /// </summary>
    private async Task<bool> UpdateCategoryGroupInfoJson()
    {
      // Downloads the category group file to a temporary path and parses it. It installs the file
      // when no local copy exists, or when the download is newer. The temporary file is removed
      // through onFinally.
      UpdateInfoManager manager = UpdateInfoManager.GetInstance();

      Uri baseURL;
      try
      {
        // Any failure to get the base URL, or a null URL, means the update is skipped with false.
        baseURL = await GoMivolix.GetUpdateInfoBaseURLAsync();
      }
      catch (Exception exception)
      {
        _logUtil.I(exception.ToString());
        return false;
      }

      if (baseURL == null)
      {
        _logUtil.I("Failed Connect Server");
        return false;
      }

      Uri accessUrl = new Uri(baseURL, "_categoryGroupInfo.json");
      // The name combines a timestamp and a GUID, so downloads never overwrite each other in the
      // temp folder.
      string dstPath = Path.Combine(manager.TempUpdateInfoDirPath, System.DateTime.Now.ToString("yyyyMMdd_HHmmss_") + System.Guid.NewGuid().ToString() + ".json");
      try
      {
        manager.DownloadFile(accessUrl, dstPath);
      }
      catch
      {
        _logUtil.I("Failed Download CategoryGroupInfo.json");
        return false;
      }

      CategoryGroupInfo latestRecord = null;
      if (File.Exists(dstPath))
      {
        try
        {
          latestRecord = JsonUtil.ParseJsonContents<CategoryGroupInfo>(dstPath);
        }
        catch (Exception exception)
        {
          _logUtil.I(exception.ToString());
          onFinally(ref dstPath);
          return false;
        }
      }
      else
      {
        return false;
      }

      if (latestRecord == null)
      {
        return false;
      }

      string currentRecordPath = Path.Combine(PathUtil.GetIncludeTemplatesPath(), "_categoryGroupInfo.json");
      CategoryGroupInfo currentRecord = null;
      if (File.Exists(currentRecordPath))
      {
        try
        {
          currentRecord = JsonUtil.ParseJsonContents<CategoryGroupInfo>(currentRecordPath);
        }
        catch (Exception exception)
        {
          _logUtil.I(exception.ToString());
          onFinally(ref dstPath);
          return false;
        }
      }
      else
      {
        _logUtil.I("Not Exists CategoryGroupInfo.json");
        // 現在のファイルが無いため、ダウンロードしたファイルをコピーする
        try
        {
          // With no current file, the download is installed as is, without a version comparison.
          File.Copy(dstPath, currentRecordPath, true);
        }
        catch (Exception)
        {
          _logUtil.I("Failed Copy CategoryGroupInfo.json");
          onFinally(ref dstPath);
          return false;
        }
        onFinally(ref dstPath);
        return true;
      }

      // Either a higher formatVersion or a higher version is enough. For example, current 2/5
      // against downloaded 1/9 is replaced because 9 > 5. Current 2/5 against 2/5 is kept.
      if ((currentRecord.formatVersion < latestRecord.formatVersion)
        || (currentRecord.version < latestRecord.version))
      {
        try
        {
          File.Copy(dstPath, currentRecordPath, true);
        }
        catch (Exception exception)
        {
          _logUtil.I(exception.ToString());
          onFinally(ref dstPath);
          return false;
        }
      }

      onFinally(ref dstPath);
      return true;
    }

    /// <summary>
    /// ダウンロードした一時ファイルを削除する
    /// </summary>
    /// <param name="dstPath">一時ファイルのパス</param>
    private static void onFinally(ref string dstPath)
    {
      // Failures are only logged, so a temporary file that cannot be deleted never changes the
      // caller's result.
      try
      {
        if (File.Exists(dstPath))
        {
          File.Delete(dstPath);
        }
      }
      catch (Exception exception)
      {
        _logUtil.I(exception.ToString());
      }
    }

    /// <summary>
    /// サーバーから特定のファイルを読み込んで、string型で返却する
    /// </summary>
    /// <returns>成功した場合はstring、失敗した場合はnull</returns>
    private string GetJsonStringFromServer(string targetUrl, double timeout)
    {
      string jsonStr= null;
      ManualResetEvent prepareCompleted = new ManualResetEvent(false);
      // Runs the request on a worker and blocks the caller on the event until it finishes. jsonStr
      // is only read after WaitOne, when the worker has set it or left it null.
      var task = TaskUtil.Run(async() =>
      {
        try
        {
          using (HttpClient httpClient = new HttpClient())
          {
            // timeout is in seconds. Expiry surfaces as TaskCanceledException and leaves jsonStr
            // null.
            httpClient.Timeout = TimeSpan.FromSeconds(timeout);
            try
            {
              string response = await httpClient.GetStringAsync(targetUrl);
              Console.WriteLine(response);
              jsonStr = response;
            }
            catch (TaskCanceledException)
            {
              _logUtil.E("GetWebTemplateInfoJson TimeOut");
            }
          }
        }
        catch (Exception exception)
        {
          _logUtil.E(exception.ToString());
        }
        finally
        {
          prepareCompleted.Set();
        }

      });
      prepareCompleted.WaitOne();
      return jsonStr;
    }

    /// <summary>
    /// jsonStrの中からクリエイトプラスで使用するwebのテンプレートIDリストを返却する
    /// </summary>
    /// <returns>成功した場合はtemplateIDList、失敗した場合はnull</returns>
    private List<string> GetCreatePlusTemplateIDList(string webTemplateInfoJsonStr)
    {
      List<string> templateIDList = new List<string>();
      // JSONの"templates"配列の各要素から"templateID"を取得する
      try
      {
        // Expects an object with a "templates" array of objects, each holding "templateID". A
        // missing key or a wrong shape throws and yields null. Empty IDs are skipped, so an empty
        // array yields an empty list.
        JObject jsonObj = JsonConvert.DeserializeObject<JObject>(webTemplateInfoJsonStr);

        // JSONオブジェクトのパース
        JArray array = (JArray)jsonObj["templates"]; // 配列の場合
        foreach (JToken jsonArray in array)
        {
          JObject obj = (JObject)jsonArray;
          string templateID = obj["templateID"].ToString();
          if (!string.IsNullOrEmpty(templateID))
          {
            templateIDList.Add(templateID);
          }
        }
      }
      catch
      {
        return null;
      }

      return templateIDList;
    }

    /// <summary>
    /// クリエイトプラスで使用するwebのテンプレートIDリストを参照し、テンプレートフォルダの中身を削除する
    /// </summary>
    /// <returns>成功した場合はtrue、失敗した場合はfalse</returns>
    private bool DeleteCreatePlusTemplate(List<string> templateIDList)
    {
      // Any top-level folder whose name is not an exact, case-sensitive match for a listed ID is
      // deleted. With an empty list, every cached template folder is removed.
      if (templateIDList == null)
      {
        return false;
      }

      // webテンプレート保存フォルダ内の指定テンプレート以外を削除する
      DirectoryInfo[] directorys;
      try
      {
        DirectoryInfo d = new DirectoryInfo(PathUtil.GetCreatePlusTemplatesDirPath());
        directorys = d.GetDirectories();
      }
      catch
      {
        // Failing to list the folder returns false before anything is deleted. After that the
        // method returns true no matter what each deletion does.
        return false;
      }
      foreach (var dir in directorys)
      {
        string dirName = dir.Name;
        if (!string.IsNullOrEmpty(dirName))
        {
          bool isDelete = true;
          foreach (string ID in templateIDList)
          {
            // フォルダがwebテンプレートで使用するテンプレートの場合削除を飛ばす
            if (dirName.Equals(ID))
            {
              isDelete = false;
              break;
            }
          }
          if (isDelete)
          {
            PathUtil.DeleteDirectory(dir.FullName);
          }
        }
      }
      return true;
    }

    /// <summary>
    /// アプリケーションの起動引数を解析し、各フラグを定義する。
    /// </summary>
    /// <param name="args">起動引数</param>
    private bool PerseArgs(string[] args)
    {
      // Exception handlers are registered by default, but only when /log is also given. /nonex
      // turns them off.
      bool isException = true;
      bool isLogOn = false;
      AppConfig config = AppConfig.GetInstance();
      foreach (string arg in args)
      {
        // Scheme URIs are stored as they are and skip all the switch and path checks below.
        if (PhotoPlusUriScheme.IsPhotoPlusProtocol(arg))
        {
          config.SetUriSchemeParamData(arg);
        }
        else
        {
          string path = "";
          string seg = this.SplitArgString(arg, ref path);
          // Returning false makes the caller shut down. That happens for a null segment (an empty
          // /set: or /toolparam:) or a path that does not exist. The existence check is skipped
          // for /toolparam:, and a bare switch such as /s has an empty path, so it passes.
          if (!ToolParameter.Equals(seg))
          {
            if (string.IsNullOrEmpty(seg) ||
              (!string.IsNullOrEmpty(path) && !File.Exists(path)))
            {
              return false;
            }
          }

          try
          {
            // Any exception from a branch, such as GetFullPath on an invalid argument, is
            // swallowed and the loop continues.
            switch (seg.ToLower(System.Globalization.CultureInfo.InvariantCulture))
            {
              case SilentModeParameter:
                config.AppLaunchMode = AppConfig.LaunchMode.SilentMode;
                break;
              case EditModeParameter:
                // Order matters. "/s" followed by a template file stays silent, but a template
                // file followed by "/s" ends in silent mode as well, because /s always overwrites.
                if (config.AppLaunchMode != AppConfig.LaunchMode.SilentMode)
                {
                  config.AppLaunchMode = AppConfig.LaunchMode.EditMode;
                }
                config.EtdxPath = path;
                break;
              case SettingParameter:
                config.SettingsDataPath = path;
                break;
              case LogOnParameter:
                isLogOn = true;
                break;
              case NonExParameter:
                isException = false;
                break;
              case DebugPrintParameter:
                config.IsDebugPrint = true;
                break;
              case UnableArchiveMode:
              case ToolParameter:
                this.PerseToolArg(seg, path);
                break;
              case PreUninstallMode:
                config.AppLaunchMode = AppConfig.LaunchMode.PreUninstallMode;
                break;
              default:
                {
                  // Arguments that match no switch end up here. The only action is a warning when
                  // a template-extension path reaches MAX_PATH.
                  string fullPath = Path.GetFullPath(seg);

                  if (Path.GetExtension(fullPath) == ("." + AppConfig.TemplateFileNameExtension)
                      && fullPath.Length >= MAX_PATH)
                  {
                    MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A01);
                  }
                }
                break;
            }
          }
          catch
          {
          }
        }
      }

      // ロガー/例外ハンドラ の登録
      if (isLogOn)
      {
        // Logging is turned on only after parsing. Messages written earlier in startup, such as
        // from UserFileUpgrade, depend on the logger's default state.
        _logUtil.IsEnabled = true;
        _logUtil.WriteSystemInfo(_startUpTime);
        if (isException)
        {
          AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
          base.DispatcherUnhandledException += App_DispatcherUnhandledException;
          AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
        }
      }
      return true;
    }

    /// <summary>
    /// 2つ目の起動から受け取った引数の /ua と /toolparam: を、前の起動の値を消してから起動時と同じく設定する
    /// </summary>
    /// <param name="args">受け取った起動引数</param>
    public void PerseReceivedArgs(string[] args)
    {
      // Only the flags that a later launch can change are reset. Other switches forwarded from a
      // second launch are ignored, because PerseToolArg matches only /ua and /toolparam:.
      AppConfig config = AppConfig.GetInstance();
      config.IsUnableArchiveMode = false;
      config.IsToolLaunch = false;
      config.ClearGAStacks();
      foreach (string arg in args)
      {
        string path = "";
        this.PerseToolArg(this.SplitArgString(arg, ref path), path);
      }
    }

    /// <summary>
    /// 起動引数のアーカイブ不可（/ua）とツールのパラメータ（/toolparam:）を設定する
    /// </summary>
    private void PerseToolArg(string seg, string path)
    {
      AppConfig config = AppConfig.GetInstance();
      // seg can be null after SplitArgString, so the null-conditional call makes the switch fall
      // through without error.
      switch (seg?.ToLower(System.Globalization.CultureInfo.InvariantCulture))
      {
        case UnableArchiveMode:
          config.IsUnableArchiveMode = true;
          break;
        case ToolParameter:
          config.IsToolLaunch = true;
          config.SetToolParamData(path);
          break;
      }
    }

    /// <summary>
    /// 起動引数から呼び出し元モードとデータのパスを取得する
    /// </summary>
    /// <param name="arg">起動引数</param>
    /// <param name="path">データパス格納用の変数</param>
    /// <returns>呼び出し元モードのパラメータ</returns>
    private string SplitArgString(string arg, ref string path)
    {
      string param = arg;
      // IndexOf finds the colon that ends the switch itself. For example, "/set:C:\a.json" gives
      // param "/set:" and path "C:\a.json". "/set:" alone gives an empty path, which turns both
      // into null.
      if (arg.StartsWith(SettingParameter, StringComparison.OrdinalIgnoreCase)
        || arg.StartsWith(ToolParameter, StringComparison.OrdinalIgnoreCase))
      {
        int parseIndex = arg.IndexOf(':');
        param = arg.Substring(0, parseIndex + 1);
        path = arg.Substring(parseIndex + 1);
        if (path == "")
        {
          param = null;
          path = null;
        }
      }
      // Any argument ending in the template extension becomes edit mode, including one that began
      // with /set:. After /dat: the path is the part that follows the switch.
      if (Path.GetExtension(arg) == "." + AppConfig.TemplateFileNameExtension)
      {
        param = EditModeParameter;
        path = arg.StartsWith(EditModeParameter, StringComparison.OrdinalIgnoreCase) ? arg.Substring(EditModeParameter.Length) : arg;
      }
      return param;
    }

    /// <summary>
    /// 起動の準備を行う
    /// </summary>
    /// <returns>準備の開始に成功したか。</returns>
    private async Task<bool> PrepareStartup()
    {
      _logUtil.I("S");

      _logUtil.I("TategakiText.AvailableFonts.S");
      try
      {
        // Reading the property runs its loading work on the background task. A failure is only
        // logged.
        var availableFonts = Tategaki.TategakiText.AvailableFonts;
      }
      catch (Exception exption)
      {
        _logUtil.I("e.Message: " + exption.Message);
        _logUtil.I("e.StackTrace: " + exption.StackTrace);
      }
      _logUtil.I("TategakiText.AvailableFonts.E");

      // プリンタマネージャーの初期化
      _logUtil.I("Initialize - PrintManager.S");
      PrintManager pm = PrintManager.GetInstance();
      _logUtil.I("Initialize - PrintManager.E");

      // _categoryGroupInfo.json 更新
      await UpdateCategoryGroupInfoJson();

      UpdateInfoManager updateInfoManager = UpdateInfoManager.GetInstance();

      // 起動時にテンプレート更新を確認する場合
      if (AppConfig.GetInstance().ConfirmsTemplateUpdateOnLaunch)
      {
        // アップデートチェック
        try
        {
          // Every exception is swallowed, so update problems never block startup. If UpdateCheck
          // throws, UpdatePostcodeCheck is skipped.
          await updateInfoManager.UpdateCheck();
          await updateInfoManager.UpdatePostcodeCheck();
        }
        catch (UpdateInfoManager.NetworkDisableException)
        {
        }
        catch (UpdateInfoManager.ConnectServerException)
        {
        }
        catch (UpdateInfoManager.FailedDownloadFileException)
        {
        }
        catch(UpdateInfoManager.ParseJsonException)
        {
        }
        catch (UpdateInfoManager.UpdateInfoJsonVersionUnmatchException)
        {
        }
        catch { }
      }

      // DBファイル移動
      // DBファイル3がなく、2がある場合は2から移動
      // DBファイル2がなく、1がある場合は1から移動
      try
      {
        // Only the newest existing database is used as a source. Version 3 is just initialized;
        // otherwise data from 2 or 1 is copied into a new version 3. With no file at all, an empty
        // version 3 is created.
        if (File.Exists(AddressContext3.DATA_SOURCE_PATH))
        {
          using (AddressContext3 c = AddressContext3.Create())
          {
            c.Database.Initialize(false);
          }
        }
        else if (File.Exists(AddressContext2.DATA_SOURCE_PATH))
        {
          using (AddressContext2 c = AddressContext2.Create())
          {
            c.Database.Initialize(false);

            using (AddressContext3 c2 = AddressContext3.Create())
            {
              c2.Database.Initialize(false);
              c2.AddAddresses2(c.Addresses);
              c2.SaveChanges();
            }
          }
        }
        else if (File.Exists(AddressContext.DATA_SOURCE_PATH))
        {
          using (AddressContext c = AddressContext.Create())
          {
            c.Database.Initialize(false);

            using (AddressContext3 c2 = AddressContext3.Create())
            {
              c2.Database.Initialize(false);
              c2.AddAddresses(c.Addresses);
              c2.SaveChanges();
            }
          }
        }
        else
        {
          using (AddressContext3 c = AddressContext3.Create())
          {
            c.Database.Initialize(false);
          }
        }
      }
      catch (Exception exption)
      {
        _logUtil.I("e.Message: " + exption.Message);
        _logUtil.I("e.StackTrace: " + exption.StackTrace);
      }

      // information.jsonの読み込みを実施する
      InformationManager.GetInstance().LoadInformation();

      _logUtil.I("E");
      return true;
    }

    /// <summary>
    /// アプリ終了時の処理
    /// </summary>
    /// <param name="sender">送信元オブジェクト</param>
    /// <param name="e">終了イベント</param>
    private void App_Exit(object sender, ExitEventArgs e)
    {
      // Releases what SingleInstanceAppChecker.Initialize acquired, so a later launch can become
      // the primary instance.
      SingleInstanceAppChecker.Release();
    }

    private bool CheckLaunchable()
    {
      _logUtil.I("S");
      // Every listed DLL must sit beside the executing assembly. The first missing one makes the
      // method return false, and the caller shows an error and exits.
      string[] requiredFiles = new string[]{
        "DotNetZip.dll",
        "E_DGE321.dll",
        "MivolixPrint.dll",
        "jpeg.dll",
        "libtiff.dll",
        "Microsoft.Expression.Drawing.dll",
        "Newtonsoft.Json.dll",
        "PicClr.dll",
        "PICSDK3W32.dll",
        "WaterTrans.TypeLoader.dll",
        "zlib.dll",
      };
      string dllPath = Assembly.GetExecutingAssembly().Location;
      dllPath = Path.GetDirectoryName(dllPath);
      foreach (var file in requiredFiles)
      {
        if (!File.Exists(Path.Combine(dllPath, file)))
        {
          return false;
        }
      }
      _logUtil.I("E");
      return true;
    }

    private int GetPreviousProcess()
    {
      int previousProcessCount = 0;
      using (System.Diagnostics.Process me = System.Diagnostics.Process.GetCurrentProcess())
      {
        // Counts other processes with the same name, excluding this one by Id.
        previousProcessCount = System.Diagnostics.Process.GetProcessesByName(me.ProcessName).Count(process => process.Id != me.Id);
      }

      return previousProcessCount;
    }

    /// <summary>
    /// First-chance notifications arrive for every thrown exception, even ones caught later.
    /// Messages containing these texts are not logged. The texts are Japanese, so they only match
    /// when exception messages come in that language.
    /// </summary>
    private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
    {
      // 無視する例外
      List<string> ignoreList = new List<string>()
      {
        "System.IO.IOException: 別のプロセスで使用されているため、プロセスはファイル",
        "System.FormatException: 入力文字列の形式が正しくありません。",
        "System.IO.FileFormatException: このコーデックでは、提供された種類のストリームを処理できません。",
        "System.InvalidOperationException: ストリームは現在、ストリームに対する前の操作で使用中です。",
        "System.ObjectDisposedException: 閉じているファイルにはアクセスできません。",
      };

      string exceptionString = e.Exception.ToString();
      // Logging is posted to the UI dispatcher rather than done on the throwing thread. The string
      // is captured first so the exception object is not read later.
      this.Dispatcher.BeginInvoke(
        new Action(
          () =>
          {
            foreach (string ignore in ignoreList)
            {
              if (exceptionString.Contains(ignore))
                return;
            }

            _logUtil = LogUtil.GetInstance();
            _logUtil.E("【CurrentDomain_FirstChanceException】" + exceptionString);
          }),
       null);
    }

    private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
      this.Dispatcher.BeginInvoke(
        new Action(
          () =>
          {
            // ログ出力
            _logUtil = LogUtil.GetInstance();
            _logUtil.E("【App_DispatcherUnhandledException】" + e.Exception.ToString());
          }),
       null);
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      this.Dispatcher.BeginInvoke(
        new Action(
          () =>
          {
            // ログ出力
            _logUtil = LogUtil.GetInstance();
            Exception ex = (Exception)e.ExceptionObject;
            _logUtil.E("【CurrentDomain_UnhandledException】" + ex.ToString());
          }),
       null);
    }

    /// <summary>
    /// ユーザーフォルダ内にあるファイルを更新する
    /// </summary>
    private void UserFileUpgrade()
    {
      try
      {
        // This runs before arguments are parsed, so the exit paths below happen regardless of the
        // launch mode.
        AppConfig.UpgradeUserFile();
      }
      catch (Exception)
      {
        _logUtil.E("UserFileCorruption");
        // ユーザーフォルダ内のファイルを削除後、PhotoPlusを再起動させる
        if (PathUtil.DeleteUserFile())
        {
          // Restart starts a new instance through Windows Forms, and Environment.Exit(0) ends this
          // one right away without running the rest of startup.
          Forms.Application.Restart();
          Environment.Exit(0);
        }
        else
        {//ユーザーデータフォルダ削除失敗
          ErrorUtil.ShowErrorMeesage(ErrorUtil.ErrorTag.ErrorFileNotDelete);
          Environment.Exit(0);
        }
      }
    }
  }
}
