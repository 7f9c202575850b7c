/*
 * Lets the user reorder and delete pages in a working copy of the project's page list, and writes
 * that copy back only on OK. The constructor fills _projectDatas from the ProjectManager
 * singleton. The move and delete commands edit that list and SelectedPageIndex, then UpdateBrowser
 * rebuilds the per-file PageListFileCollection, hands it to the browser and raises PropertyChanged
 * so the button bindings re-evaluate. A click in the browser maps the chosen row and side back to
 * a page index. OK clears the singleton and refills it from the working list, while cancel just
 * closes, and a global AppConfig flag is set on Loaded and cleared on Closed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.UI;
using EPPlus.Util;

namespace EPPlus.Views
{
    /// <summary>
    /// ページ整理ウィンドウ
    /// </summary>
    public partial class PageListWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// シングルトンパターン
        /// </summary>
        /// <returns></returns>
        public static bool IsShowingWindow { get; set; } = false;

        /// <summary>
        /// ScaleIndexバインディング変数
        /// </summary>
        public static readonly DependencyProperty ZoomScaleIndexProperty =
            DependencyProperty.Register("ZoomScaleIndex", typeof(int), typeof(PageListWindow),
            new UIPropertyMetadata(1));

        /// <summary>
        /// 戻るBtnバインディング変数
        /// </summary>
        private static readonly PropertyChangedEventArgs BackwardButtonIsEnabledChangedEventArgs =
            new PropertyChangedEventArgs("BackwardButtonIsEnabled");

        /// <summary>
        /// 進むBtnバインディング変数
        /// </summary>
        private static readonly PropertyChangedEventArgs ForwardButtonIsEnabledChangedEventArgs =
            new PropertyChangedEventArgs("ForwardButtonIsEnabled");

        /// <summary>
        /// 削除Btnバインディング変数
        /// </summary>
        private static readonly PropertyChangedEventArgs DeleteButtonIsEnabledChangedEventArgs =
            new PropertyChangedEventArgs("DeleteButtonIsEnabled");

        /// <summary>
        /// OKBtnハンドラ
        /// </summary>
        public static RoutedCommand ClickedOKButton = new RoutedCommand();

        /// <summary>
        /// キャンセルBtnハンドラ
        /// </summary>
        public static RoutedCommand ClosePageListWindow = new RoutedCommand();

        /// <summary>
        /// 戻るBtnハンドラ
        /// </summary>
        public static RoutedCommand ClickedBackwardButton = new RoutedCommand();

        /// <summary>
        /// 進むBtnハンドラ
        /// </summary>
        public static RoutedCommand ClickedForwardButton = new RoutedCommand();

        /// <summary>
        /// 削除Bnハンドラ
        /// </summary>
        public static RoutedCommand ClickedDeleteButton = new RoutedCommand();

        /// <summary>
        /// プロパティ変化の定義イベント（INotifyPropertyChanged関連）
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ズーム倍率のインデックス
        /// </summary>
        public int ZoomScaleIndex
        {
            // Backed by ZoomScaleIndexProperty, whose default is 1. The constructor binds it one
            // way to the list box's ScaleIndex, so changes here flow to the list box but changes
            // there do not flow back.
            get { return (int)GetValue(ZoomScaleIndexProperty); }
            set { SetValue(ZoomScaleIndexProperty, value); }
        }

        /// <summary>
        /// 戻るBtn処理の分岐（押下可能・不可能の決定）
        /// </summary>
        public bool BackwardButtonIsEnabled
        {
            get
            {
                try
                {
                    // Disabled at the first page or when only one page exists. For example, with 5
                    // pages, index 0 gives false and index 2 gives true. Any exception while
                    // reading the state also yields false.
                    return (SelectedPageIndex == 0 || _projectDatas.Count == 1) ? false : true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 進むBtn処理の分岐（押下可能・不可能の決定）
        /// </summary>
        public bool ForwardButtonIsEnabled
        {
            get
            {
                try
                {
                    // Disabled at the last index (Count - 1) or when only one page exists. For
                    // example, with 5 pages, index 4 gives false and index 3 gives true.
                    return (SelectedPageIndex == _projectDatas.Count - 1 || _projectDatas.Count == 1) ? false : true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 削除Btn処理の分岐（押下可能・不可能の決定）
        /// </summary>
        public bool DeleteButtonIsEnabled
        {
            get
            {
                try
                {
                    // Only a single remaining page disables deletion, so the last page keeps the
                    // button off.
                    return (_projectDatas.Count == 1) ? false : true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// OKBtnイベント処理の実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ClickedOKButton_Executed(object sender, RoutedEventArgs e)
        {
            // Replaces the singleton's contents with the working list in its current order; this
            // is the only place in the window that writes edits back to ProjectManager.
            ProjectManager projectManager = ProjectManager.GetInstance();
            projectManager.Clear();
            foreach (ProjectData data in _projectDatas)
            {
                projectManager.Add(data);
            }
            // Setting DialogResult to true tells the caller of ShowDialog that changes were
            // committed; the cancel path leaves it unset.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// キャンセルBtnイベント処理の実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ClosePageListWindow_Executed(object sender, RoutedEventArgs e)
        {
            // Closes without touching ProjectManager, so every move and deletion made in the
            // working list is dropped.
            Close();
        }

        /// <summary>
        /// 戻るBtnイベント処理の実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ClickedBackwardButton_Executed(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            try
            {
                //移動先インデックスを選択したページのインデックスで指定
                int nextIndex = SelectedPageIndex - 1;
                //Collection内、選択されたページのデータをセット
                ProjectData selectedData = _projectDatas.ElementAt(SelectedPageIndex);
                //選択したページのデータを削除
                _projectDatas.RemoveAt(SelectedPageIndex);
                //移動先インデックスを目標とし、Collection内、選択されたページのデータを再配置
                if (nextIndex == _projectDatas.Count)
                {
                    _projectDatas.Add(selectedData);
                }
                else
                {
                    // Example: with 5 pages and index 2, the page is removed (Count becomes 4) and
                    // inserted at 1, which swaps it with the page before it.
                    _projectDatas.Insert(nextIndex, selectedData);
                }
                //移動後、最終的に、選択されたページのインデックスを移動先インデックスへ変更
                SelectedPageIndex = nextIndex;
                // The browser is rebuilt only after SelectedPageIndex is updated, so the new
                // collection is built with the moved page's new position.
                UpdateBrowser(_projectDatas);
            }
            catch
            {
                // Any failure, such as an index outside the list, is rethrown as an
                // ArgumentException carrying the property name, and the closing "E" log entry is
                // then not written.
                throw new System.ArgumentException(nameof(SelectedPageIndex));
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// 進むBtnイベント処理の実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ClickedForwardButton_Executed(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            try
            {
                //移動先インデックスを選択したページのインデックスで指定。
                int nextIndex = SelectedPageIndex + 1;
                //Collection内、選択されたページのデータをセット
                ProjectData selectedData = _projectDatas.ElementAt(SelectedPageIndex);
                //選択したページのデータを削除
                _projectDatas.RemoveAt(SelectedPageIndex);
                //移動先インデックスを目標とし、Collection内、選択されたページのデータを再配置
                if (nextIndex == _projectDatas.Count)
                {
                    // Moving onto the end: with 5 pages at index 3, nextIndex is 4, and after
                    // removal Count is 4, so the page is appended.
                    _projectDatas.Add(selectedData);
                }
                else
                {
                    // Otherwise, for example at index 1 of 5 pages, the page is removed and
                    // inserted at 2, which swaps it with the page after it.
                    _projectDatas.Insert(nextIndex, selectedData);
                }
                //移動後、最終的に、選択されたページのインデックスを移動先インデックスへ変更
                SelectedPageIndex = nextIndex;
                UpdateBrowser(_projectDatas);
            }
            catch
            {
                throw new System.ArgumentException(nameof(SelectedPageIndex));
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// 削除Btnイベント処理の実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ClickedDeleteButton_Executed(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            try
            {
                _projectDatas.RemoveAt(SelectedPageIndex);
                // After removal, the same index points at the following page; it steps back only
                // when the deleted page was the last one. For example, with 4 pages at index 3,
                // Count becomes 3 and 3 > 2, so the index becomes 2. At index 1 it stays 1.
                int index = SelectedPageIndex > _projectDatas.Count - 1 ? SelectedPageIndex - 1 : SelectedPageIndex;
                SelectedPageIndex = index;
                UpdateBrowser(_projectDatas);
            }
            catch
            {
                throw new System.ArgumentException(nameof(SelectedPageIndex));
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// ページ一覧プロパティ変更イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageListWindowBrowser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The list box row index becomes a page index by doubling it: the even side maps to
            // row * 2 - 1 and the odd side to row * 2.
            var browser = sender as PageListBrowser;
            var pageListFileCollection = browser.ItemsSource as PageListFileCollection;
            foreach (PageListFile file in pageListFileCollection)
            {
                if (file.IsEvenPageSelected)
                {
                    // For example, row 2 gives 3 on the even side and 4 on the odd side; row 0 on
                    // the even side gives -1, which is clamped to 0. Every file is checked, so the
                    // last file with a side flagged decides the index.
                    var index = ((browser.TemplateListBox.SelectedIndex * 2) - 1);
                    SelectedPageIndex = index < 0 ? 0 : index;
                }
                else if (file.IsOddPageSelected)
                {
                    SelectedPageIndex = (browser.TemplateListBox.SelectedIndex * 2);
                }
            }
            // Rebuilding after every browser property change keeps the selection and the button
            // states in step with the click.
            UpdateBrowser(_projectDatas);
        }

        /// <summary>
        /// ページ整理の、選択されたページのインデックス（P001, P002のP）　
        /// </summary>
        /// <returns></returns>
        public int SelectedPageIndex { get; set; } =
            ProjectManager.GetInstance().CurrentPage - 1;

        /// <summary>
        /// ページ整理の、ファイル単位の実態
        /// </summary>
        private PageListFileCollection _pageListFileCollection = new PageListFileCollection();

        /// <summary>
        /// ページ整理の、ページ単位の実態
        /// </summary>
        private List<ProjectData> _projectDatas = new ProjectManager();

        /// <summary>
        /// ログ取得ユーティリティ
        /// </summary>
        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// ページ整理ウィンドウ
        /// </summary>
        public PageListWindow()
        {
            _logUtil.I("S");
            InitializeComponent();
            DataContext = this;
            IsShowingWindow = false;
            Loaded += PageListWindow_Loaded;
            Unloaded += PageListWindow_Unloaded;

            Closed += PageListWindow_Closed;

            //値変更イベントハンドラ登録(データの再取得)
            PageListBrowser.PropertyChanged += PageListWindowBrowser_PropertyChanged;
            //コレクションを再作成
            foreach (ProjectData data in ProjectManager.GetInstance())
            {
                // Each item is added to the separate working list, whose order the commands change
                // freely until OK writes it back to the singleton.
                _projectDatas.Add(data);
            }
            //PageListBrowserのScaleIndexプロパティに対して、バインディングにて、制御。
            PageListBrowser.TemplateListBox.SetBinding(ScaledListBoxBehavior.ScaleIndexProperty, new Binding()
            {
                Source = this,
                Path = new PropertyPath(ZoomScaleIndexProperty),
                Mode = BindingMode.OneWay
            });
            //イベント登録
            PreviewMouseWheel += PageListBrowser_PreviewMouseWheel;
            _logUtil.I("E");
        }

        /// <summary>
        /// ハンドルの表示設定
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            // The WindowHelper calls act on the native window, so they run after base
            // initialization has created its handle rather than in the constructor.
            base.OnSourceInitialized(e);
            WindowHelper.HideMinimizeButton(this);
            WindowHelper.DeleteSystemMenu(this, 0xF060);
        }

        /// <summary>
        /// ページ一覧マウスホイールイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageListBrowser_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            _logUtil.I("S");
            // Only Ctrl plus wheel is taken over. A positive Delta steps ScaleSlider up by its
            // small change, a negative Delta steps it down, and zero does nothing. Marking the
            // event handled stops the wheel from also scrolling the list; without Ctrl the wheel
            // scrolls normally.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Ctrlを押しながらマウスのホイールをまわした時
                if (e.Delta > 0)
                {
                    Slider.IncreaseSmall.Execute(null, ScaleSlider);
                }
                else if (e.Delta < 0)
                {
                    Slider.DecreaseSmall.Execute(null, ScaleSlider);
                }
                e.Handled = true;
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// ウィンドウ表示イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            //画面描画停止
            PageListBrowser.ItemsSource = null;

            // Same rebuild sequence as UpdateBrowser, preceded by clearing the source and
            // resetting the scroll position, but it raises no button PropertyChanged events.
            PageListBrowser.ResetListBoxScrollPos();

            //ファイル単位のコレクションを作成
            _pageListFileCollection = new PageListFileCollection(_projectDatas, SelectedPageIndex);

            //画像建造で「描画中のメッセージ」を表示
            ProgressPenel.Visibility = Visibility.Visible;

            //画面の描画を再開（画像伽藍）
            PageListBrowser.ItemsSource = _pageListFileCollection;

            //リストボックスのビジュアルを再構成
            PageListBrowser.TemplateListBox.Items.Refresh();

            //Itemの位置にスクロールする
            PageListBrowser.ScrollToSelectedItemPosition();

            //「描画中のメッセージ」を非表示にする
            ProgressPenel.Visibility = Visibility.Hidden;

            //ページ一覧が表示されたらフラグをオン
            AppConfig.GetInstance().IsMultipleExecutionProhibited = true;
            // The flag is set here and cleared in PageListWindow_Closed, so it stays true from
            // load until this window closes.
            _logUtil.I("E");
        }

        /// <summary>
        /// ページ整理ブラウザの更新
        /// </summary>
        private void UpdateBrowser(List<ProjectData> projectDatas)
        {
            //ファイル単位のコレクションを作成
            _pageListFileCollection = new PageListFileCollection(_projectDatas, SelectedPageIndex);

            //画像建造で「描画中のメッセージ」を表示
            ProgressPenel.Visibility = Visibility.Visible;
            //画面の描画を再開（画像伽藍）
            PageListBrowser.ItemsSource = _pageListFileCollection;

            //リストボックスのビジュアルを再構成
            PageListBrowser.TemplateListBox.Items.Refresh();

            //Itemの位置にスクロールする
            PageListBrowser.ScrollToSelectedItemPosition();

            //「描画中のメッセージ」を非表示にする
            ProgressPenel.Visibility = Visibility.Hidden;

            //ボタンの活性状態をバインディング変数にて更新
            PropertyChanged?.Invoke(this, BackwardButtonIsEnabledChangedEventArgs);
            // The three button properties are computed getters with no stored value, so bindings
            // see new states only when these events are raised after each change.
            PropertyChanged?.Invoke(this, ForwardButtonIsEnabledChangedEventArgs);
            PropertyChanged?.Invoke(this, DeleteButtonIsEnabledChangedEventArgs);
        }

        /// <summary>
        /// ウィンドウクローズイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageListWindow_Closed(object sender, System.EventArgs e)
        {
            //ページ一覧が非表示になったらフラグをオフ
            AppConfig.GetInstance().IsMultipleExecutionProhibited = false;
        }

        /// <summary>
        /// ウィンドウ非表示イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageListWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only logs entry and exit; the AppConfig flag is reset in PageListWindow_Closed, not
            // here.
            _logUtil.I("S");
            _logUtil.I("E");
        }
    }
}
