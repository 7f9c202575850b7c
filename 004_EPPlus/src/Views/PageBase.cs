/*
 * Gives WPF pages a shared lifecycle. Each Loaded event hooks the page's navigation service events
 * to the overridable Page_Navigating and Page_Navigated methods, and each Unloaded event removes
 * those same handlers. The first Loaded of an instance goes to Page_FirstLoaded and every later
 * one to Page_Loaded, so subclasses can keep one-time data setup apart from work repeated on each
 * display. Closing, GetFocus and OnKeyUp are default or empty hooks for subclasses to override,
 * and two properties report whether the page is hosted and whether help is available.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

using EPPlus.Util;

namespace EPPlus.Views
{
    /// <summary>
    /// ウィンドウベースクラス
    /// </summary>
    public class PageBase : Page
    {
        /// <summary>
        /// ページのアクティブ状態に基づきフラグを返す
        /// </summary>
        public bool IsPageActivated
        {
            get
            {
                // A page has a UI parent only while something hosts it, so a null parent means the
                // page is not currently attached.
                return GetUIParentCore() != null;
            }
        }

        /// <summary>
        /// ヘルプ機能の有効判定
        /// </summary>
        public bool IsHelpEnabled
        {
            get
            {
                // Evaluated on every read, so the result follows the network state at that moment
                // and is never cached.
                return NetworkUtil.NetworkIsConnect();
            }
        }

        /// <summary>
        /// ナビゲーションサービス
        /// </summary>
        NavigationService _nav;

        /// <summary>
        /// ページナビゲーションイベントハンドラー
        /// </summary>
        NavigatingCancelEventHandler _navigating_EventHandler;

        /// <summary>
        /// ページナビゲーション後ハンドラ
        /// </summary>
        NavigatedEventHandler _navigated_EventHandler;

        /// <summary>
        /// 初回表示フラグ
        /// ページごとにデータ初期化を一回のみ実現させるための命令
        /// </summary>
        bool _isFirstLoaded;

        /// <summary>
        /// ウィンドウベースクラスコンストラクタ
        /// </summary>
        public PageBase()
        {
            // Loaded and Unloaded can fire many times for one instance, so subscribing once here
            // lets the pair attach and detach navigation handlers on each display.
            Loaded += PageBase_Loaded;
            Unloaded += PageBase_Unloaded;

        }

        /// <summary>
        /// ウィンドウ表示イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PageBase_Loaded(object sender, RoutedEventArgs e)
        {
            // The delegates are kept in fields so that Unloaded removes exactly the instances
            // added here.
            _navigating_EventHandler = new NavigatingCancelEventHandler(Page_Navigating);
            _navigated_EventHandler = new NavigatedEventHandler(Page_Navigated);
            // The service is captured so that Unloaded detaches from the same service it attached
            // to, instead of reading the property again after the page has left its host.
            _nav = NavigationService;
            _nav.Navigating += _navigating_EventHandler;
            _nav.Navigated += _navigated_EventHandler;
            // The flag is set before the hook runs, so only the first Loaded of this instance
            // reaches Page_FirstLoaded, even if that hook throws, and every later Loaded goes to
            // Page_Loaded.
            if (!_isFirstLoaded)
            {
                _isFirstLoaded = true;
                Page_FirstLoaded(sender, e);
            }
            else
            {
                Page_Loaded(sender, e);
            }
        }

        /// <summary>
        /// ウィンドウ非表示イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handlers on each unload balances the subscription made on each load, so
            // a page shown twice does not receive every navigation event twice.
            _nav.Navigating -= _navigating_EventHandler;
            _nav.Navigated -= _navigated_EventHandler;
        }

        /// <summary>
        /// ウィンドウ初回表示イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Page_FirstLoaded(object sender, RoutedEventArgs e)
        {
            // The default only writes the type name and a marker to debug output; overrides put
            // their one-time setup here.
            System.Diagnostics.Debug.Write(GetType().Name);
            System.Diagnostics.Debug.WriteLine("Loaded (First Only)");
        }

        /// <summary>
        /// ウィンドウ表示イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Page_Loaded(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Debug.Write(GetType().Name);
            System.Diagnostics.Debug.WriteLine("Loaded");
        }

        /// <summary>
        /// ウィンドウ遷移（画面切り替え）イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Page_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            System.Diagnostics.Debug.Write(GetType().Name);
            System.Diagnostics.Debug.WriteLine("Navigating");
        }

        /// <summary>
        /// ウィンドウ遷移後イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Page_Navigated(object sender, NavigationEventArgs e)
        {
            System.Diagnostics.Debug.Write(GetType().Name);
            System.Diagnostics.Debug.WriteLine("Navigated");
        }

        /// <summary>
        /// ウィンドウクローズ処理の分岐
        /// </summary>
        /// <returns></returns>
        internal virtual bool Closing()
        {
            // The default result is true for every page unless a subclass overrides it.
            return true;
        }

        /// <summary>
        /// フォーカス適用処理の分岐
        /// </summary>
        internal virtual void GetFocus()
        {
        }

        /// <summary>
        /// ウィンドウ取得処理
        /// </summary>
        /// <returns></returns>
        public virtual Window GetOwnerWindow()
        {
            // Window.GetWindow walks up to the window that contains this page and returns null if
            // there is none.
            return Window.GetWindow(this);
        }

        /// <summary>
        /// キーイベント処理の分岐
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnKeyUp(KeyEventArgs e)
        {
        }
    }
}
