/*
 * Lets the user pick a background pattern by walking a category tree and choosing one item from a
 * pattern list. Category navigation is tracked by the category view's id stack. Choosing a
 * category with subcategories pushes its id and swaps the category collection for its children.
 * Going back pops the stack and reloads the parent's children. When a level holds leaf categories,
 * one of them is loaded through UpdateBgPatternListBox, which rebuilds its pattern collection
 * while a progress panel is shown. Picking an item sets SelectedFile, and IsSelected follows it;
 * image files can also be copied into or deleted from the custom background folder, after which
 * the current category is reloaded.
 */
using EPPlus.Data;
using EPPlus.UI;
using EPPlus.Util;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.Dialog
{
    /// <summary>
    /// 背景パターン選択ダイアログ
    /// </summary>
    public partial class BackgroundPatternDialog : Window
    {
        /// <summary>
        /// The change callback keeps IsSelected in step, so every assignment updates it, including
        /// the null assignments made on reload and cancel.
        /// </summary>
        public static readonly DependencyProperty SelectedFileProperty = DependencyProperty.Register
        (
            "SelectedFile", typeof(BackgroundPatternBase), typeof(BackgroundPatternDialog), new UIPropertyMetadata(null, OnSelectedFilePropertyChanged)
        );
        // 選択されたか否かを保持するプロパティ
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register
        (
            "IsSelected", typeof(bool), typeof(BackgroundPatternDialog), new UIPropertyMetadata(false)
        );

        /// <summary>選択された背景パターン</summary>
        public BackgroundPatternBase SelectedFile
        {
            get { return (BackgroundPatternBase)GetValue(SelectedFileProperty); }
            private set { SetValue(SelectedFileProperty, value); }
        }
        /// <summary>背景パターンが選択されているか</summary>
        bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        /// <summary>選択背景パターンが変更されたときにIsSelectedも連動して変更する</summary>
        static void OnSelectedFilePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var win = obj as BackgroundPatternDialog;
            var sf = e.NewValue as BackgroundPatternBase;
            // Any non-null pattern yields true and null yields false, so clearing SelectedFile in
            // UpdateBgPatternListBox also resets IsSelected.
            win.IsSelected = (sf == null) ? false : true;
        }

        // ズームインデックスを保持するプロパティ
        public static readonly DependencyProperty ZoomScaleIndexProperty = DependencyProperty.Register
        (
            "ZoomScaleIndex", typeof(int), typeof(BackgroundPatternDialog), new UIPropertyMetadata(1, OnZoomScaleIndexChanged)
        );

        /// <summary>
        /// The default index is 1, as registered in ZoomScaleIndexProperty's metadata.
        /// </summary>
        int ZoomScaleIndex
        {
            get { return (int)GetValue(ZoomScaleIndexProperty); }
            set { SetValue(ZoomScaleIndexProperty, value); }
        }
        static void OnZoomScaleIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This flag is recomputed at the end of CategoryView_CategoryChanged from the Type of the
        /// selected category.
        /// </summary>
        public static readonly DependencyProperty IsOriginalPatternSelectedProperty = DependencyProperty.Register
        (
            "IsOriginalPatternSelected", typeof(bool), typeof(BackgroundPatternDialog), new UIPropertyMetadata(false)
        );
        bool IsOriginalPatternSelected
        {
            get { return (bool)GetValue(IsOriginalPatternSelectedProperty); }
            set { SetValue(IsOriginalPatternSelectedProperty, value); }
        }

        readonly BackgroundPatternCategoryManager _bgPatternCategoryManager;
        /// <summary>
        /// Holds the categories of the level currently shown. Navigation replaces this with a new
        /// collection rather than refilling it, so ItemsSource must be reassigned after each swap.
        /// </summary>
        ObservableCollection<BackgroundPatternCategoryData> _categoriesListCollection = new ObservableCollection<BackgroundPatternCategoryData>();
        /// <summary>
        /// Index of the leaf category whose patterns are loaded, or -1 when none is loaded.
        /// UpdateBgPatternListBox compares against it to skip redundant loads.
        /// </summary>
        int _currentCategoryIndex = -1;

        readonly LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BackgroundPatternDialog()
        {
            InitializeComponent();

            // 選択されているテンプレートの種類ごとに，利用可能な選択カテゴリを作成
            _bgPatternCategoryManager = BackgroundPatternCategoryManager.GetInstance();
            _categoriesListCollection = _bgPatternCategoryManager.GetRootCategories();

            BackgroundCategoryView.ItemsSource = _categoriesListCollection;
            // An empty id forms the bottom of the navigation stack, so after popping back from a
            // first-level subcategory there is still an entry to peek.
            BackgroundCategoryView.PushStack("");

            // Ctrl+wheel zooms the pattern list; see TemplateDialog_PreviewMouseWheel.
            PreviewMouseWheel += TemplateDialog_PreviewMouseWheel;
            BackgroundCategoryView.CategoryChanged += CategoryView_CategoryChanged;
            BackgroundCategoryView.CategoryBacked += CategoryView_CategoryBacked;
        }

        /// <summary>
        /// OnSourceInitializedでウィンドウアイコン非表示、最小化ボタン非表示、システムメニュー項目削除処理を実行
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.RemoveIcon(this);
            WindowHelper.HideMinimizeButton(this);
            WindowHelper.DeleteSystemMenu(this, 0xF020);
        }

        /// <summary>
        /// A negative SelectedIndex on the sender is treated as a back step at the current level;
        /// any other index is an ordinary category pick. Both paths end by recomputing
        /// IsOriginalPatternSelected.
        /// </summary>
        async void CategoryView_CategoryChanged(object sender, RoutedEventArgs e)
        {
            // With no categories at this level there is nothing to load, so the handler only hides
            // the progress panel.
            if (_categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Hidden;
                return;
            }

            int selectedIndex = ((StampCategoryView)sender).SelectedIndex;

            if (selectedIndex < 0)
            {
                // 戻るが行われた
                if (_categoriesListCollection.Count >= 0 && _categoriesListCollection.ElementAt(0).HasSubCategories)
                {
                    // A level whose first entry has subcategories is shown as a menu: the pattern
                    // list is emptied and nothing stays selected.
                    BgPatternListBox.ItemsSource = null;
                    ProgressPenel.Visibility = Visibility.Hidden;

                    BackgroundCategoryView.SelectedIndex = -1;
                    _currentCategoryIndex = -1;
                }
                else
                {
                    // The load is forced because _currentCategoryIndex may already be 0, which
                    // would otherwise make UpdateBgPatternListBox skip it.
                    await UpdateBgPatternListBox(0, true);
                    BackgroundCategoryView.SelectedIndex = 0;
                    _currentCategoryIndex = 0;
                }

            }
            else
            {
                // 通常のカテゴリ選択が行われた
                var category = _categoriesListCollection.ElementAt(selectedIndex);
                if (category.HasSubCategories)
                {
                    // 選択されたカテゴリにサブカテゴリが存在する場合
                    _categoriesListCollection.Clear();
                    // The id is pushed before the level is swapped, so CategoryView_CategoryBacked
                    // can pop it later and return to the parent.
                    BackgroundCategoryView.PushStack(category.CategoryId);
                    BackgroundCategoryView.ParentCategoryName = category.CategoryName;
                    // The new child collection replaces the field, so the view is rebound to it on
                    // the next line.
                    _categoriesListCollection = _bgPatternCategoryManager.GetSubCategories(category.CategoryId);
                    BackgroundCategoryView.ItemsSource = _categoriesListCollection;
                    BackgroundCategoryView.ScrollToTop();

                    // The first child alone decides whether the whole new level is treated as a
                    // menu or as a list of leaf categories.
                    if (_categoriesListCollection.ElementAt(0).HasSubCategories)
                    {
                        BgPatternListBox.ItemsSource = null;
                        ProgressPenel.Visibility = Visibility.Hidden;
                        BackgroundCategoryView.SelectedIndex = -1;
                        _currentCategoryIndex = -1;
                    }
                    else
                    {
                        await UpdateBgPatternListBox(0, true);
                        BackgroundCategoryView.SelectedIndex = 0;
                        _currentCategoryIndex = 0;
                    }
                }
                else
                {
                    // サブカテゴリが存在しないカテゴリが選択された場合
                    await UpdateBgPatternListBox(selectedIndex, false);
                }
            }

            // 選択したカテゴリがオリジナルか判定
            if (BackgroundCategoryView.SelectedIndex < 0)
            {
                // Without a selected category there is no Type to check, so the flag is cleared.
                IsOriginalPatternSelected = false;
                return;
            }
            // For example, if SelectedIndex is 2 and the third category's Type is Original,
            // IsOriginalPatternSelected becomes true.
            var parentCategory = _categoriesListCollection.ElementAt(BackgroundCategoryView.SelectedIndex);
            IsOriginalPatternSelected = parentCategory.Type == BackgroundPatternCategoryData.PatternType.Original;
        }

        /// <summary>
        /// Returns one level up the tree. The same menu-or-leaf rule as in
        /// CategoryView_CategoryChanged decides whether to auto-load the first category.
        /// </summary>
        async void CategoryView_CategoryBacked(object sender, RoutedEventArgs e)
        {
            if (_categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Hidden;
                return;
            }

            // For example, with a stack of "", "A", "B", popping removes "B" and peeking gives
            // "A". A's name becomes the header and A's subcategories become the list.
            BackgroundCategoryView.PopStack();

            var currentPeekedCategoryId = BackgroundCategoryView.PeekStack();
            BackgroundCategoryView.ParentCategoryName = _bgPatternCategoryManager.GetCategoryName(currentPeekedCategoryId);
            _categoriesListCollection.Clear();
            _categoriesListCollection = _bgPatternCategoryManager.GetSubCategories(currentPeekedCategoryId);
            BackgroundCategoryView.ItemsSource = _categoriesListCollection;
            BackgroundCategoryView.ScrollToTop();

            if (_categoriesListCollection.ElementAt(0).HasSubCategories)
            {
                BgPatternListBox.ItemsSource = null;
                ProgressPenel.Visibility = Visibility.Hidden;
                BackgroundCategoryView.SelectedIndex = -1;
                _currentCategoryIndex = -1;
            }
            else
            {
                await UpdateBgPatternListBox(0, true);
                BackgroundCategoryView.SelectedIndex = 0;
                _currentCategoryIndex = 0;
            }
        }

        /// <summary>
        /// Loads the patterns of category categoryNum at the current level into the list. It
        /// returns false when it skips the load and true after loading.
        /// </summary>
        async System.Threading.Tasks.Task<bool> UpdateBgPatternListBox(int categoryNum, bool updateForcibly)
        {
            // A non-forced call for the category already loaded does nothing; for example,
            // clicking category 2 twice loads it only once.
            if (!updateForcibly && categoryNum == _currentCategoryIndex) return false;

            BgPatternListBox.ItemsSource = null;

            _currentCategoryIndex = categoryNum;

            // The old selection belongs to the previous list, so it is cleared here, which also
            // sets IsSelected to false.
            SelectedFile = null;
            ResetListBoxScrollPos();

            var category = _categoriesListCollection.ElementAt(categoryNum);

            // プログレス表示を反映させるため少し待機してからファイルを取得する
            ProgressPenel.Visibility = Visibility.Visible;
            await TaskUtil.Delay(100);

            // The pattern collection is rebuilt on every call, so files added or deleted in this
            // dialog show up after a forced reload. Create runs synchronously after the delay.
            category.BgPatternFiles = BackgroundPatternCollection.Create(category.Type, category.CategoryId);

            // The index is taken back from the view, which may differ from categoryNum; callers
            // setting SelectedIndex after the await assign it again.
            _currentCategoryIndex = BackgroundCategoryView.SelectedIndex;
            ProgressPenel.Visibility = Visibility.Hidden;

            BgPatternListBox.ItemsSource = category.BgPatternFiles;

            return true;
        }

        void ResetListBoxScrollPos()
        {
            var scrollViewer = VisualUtil.FindVisualChild<ScrollViewer>(BgPatternListBox);
            // FindVisualChild can return null, for example before the list's template is applied,
            // in which case nothing is scrolled.
            scrollViewer?.ScrollToHome();
        }

        void TemplateDialog_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // While Ctrl is held, each wheel notch steps ScaleSlider by its small change. Marking
            // the event handled keeps the list from also scrolling.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None)
            {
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
        }

        void BgPatternListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click follows the same path as the Open button, which does nothing while
            // SelectedFile is null.
            OpenButton_Click(null, null);
        }

        void BgPatternListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listbox = sender as ListBox;
            // An empty selection, or an item that is not a BackgroundPatternBase, gives null here,
            // which leaves the dialog in the nothing-selected state.
            var bgPatternFile = listbox.SelectedItem as BackgroundPatternBase;
            SelectedFile = bgPatternFile;
        }

        void BgPatternListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ウィンドウがリサイズされた時にスクロール位置がずれるのを防ぐため，スクロール位置を更新する
            CorrectScrollPosition(BgPatternListBox);
        }

        // スクロールが正しく更新されないことがあるようなので，スクロール位置を更新してそれを解消する
        public void CorrectScrollPosition(ListBox listbox)
        {
            var scrollViewer = VisualUtil.FindVisualChild<ScrollViewer>(listbox);
            // Setting the offset to its own current value makes the ScrollViewer apply its
            // position again.
            if (scrollViewer != null) scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
        }

        /// <summary>
        /// 選択ボタンがクリックされた時の共通処理
        /// </summary>
        void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog cannot be confirmed without a selection, so DialogResult stays unset.
            if (SelectedFile == null) return;

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// キャンセルボタンがクリックされた時の共通処理
        /// </summary>
        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedFile is cleared so a caller reading it after cancel gets null.
            SelectedFile = null;
            DialogResult = false;
            Close();
        }

        async void AddPatternButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog returns null when the user cancels; otherwise only the first returned
            // path is used.
            string[] filePath = FileDialogUtil.FileOpenDialog(FileDialogUtil.ReadObject.Photo, false);
            if (filePath != null)
            {
                // デフォルトディレクトリ更新
                string path = filePath[0];
                AppConfig.SetDefaultPhotoDialogDir(System.IO.Path.GetDirectoryName(path));

                var baseDir = System.IO.Path.Combine(UpdateInfoManager.GetInstance().TemplatesBaseDir, AppConfig.CustomDataDirName, AppConfig.CustomBackgroundDirName);

                // パストラバーサルへの対策チェック
                var fileName = System.IO.Path.GetFileName(path);
                // GetFileName drops the source directory, so the copy always targets a file name
                // directly under baseDir. The next check still compares the combined path against
                // baseDir by string prefix.
                var outputFile = System.IO.Path.Combine(baseDir, fileName);

                try
                {
                    // パストラバーサル対策チェック
                    if (!outputFile.StartsWith(baseDir))
                    {
                        // 不正な場合は不正操作としてエラーを返さずそのまま例外扱いとして返す
                        throw new Exception();
                    }

                    // If GetImageSize fails, the file is not accepted as an image: the user is
                    // alerted and the throw skips the copy and goes to the log in the catch block.
                    if (!ImageUtil.GetImageSize(path, 0, out _, out _))
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                        throw new Exception();
                    }

                    // File.Copy without the overwrite flag throws when a file of that name already
                    // exists. The error is logged and the list is not reloaded.
                    System.IO.File.Copy(path, outputFile);

                    int selectedIndex = BackgroundCategoryView.SelectedIndex;  // 更新前の選択位置を記憶
                    // The reload is forced because the selected index usually equals
                    // _currentCategoryIndex, so the copied file appears in the list.
                    await UpdateBgPatternListBox(selectedIndex, true);  // 現在のカテゴリ選択位置を更新
                }
                catch (Exception ex)
                {
                    // Every failure here, including the deliberate throws, is only passed to
                    // _logUtil.I; the dialog state stays as it was.
                    _logUtil.I(ex.ToString());
                }
            }
        }
        async void DeletePatternButton_Click(object sender, RoutedEventArgs e)
        {
            // Only OriginalBackgroundPattern items can be deleted; for any other selection, or
            // none, the handler returns.
            var originalBgPattern = SelectedFile as OriginalBackgroundPattern;
            if (originalBgPattern == null) return;

            var baseDir = System.IO.Path.Combine(UpdateInfoManager.GetInstance().TemplatesBaseDir, AppConfig.CustomDataDirName, AppConfig.CustomBackgroundDirName);
            // Path.Combine returns BgPatternFilePath unchanged when it is rooted, so a path
            // outside baseDir fails the prefix check below and reaches the catch block.
            var outputFile = System.IO.Path.Combine(baseDir, originalBgPattern.BgPatternFilePath);

            try
            {
                // パストラバーサル対策チェック
                if (!outputFile.StartsWith(baseDir))
                {
                    // 不正な場合は不正操作としてエラーを返さずそのまま例外扱いとして返す
                    throw new Exception();
                }

                // File.Delete does not throw when the file is already gone, so the list is still
                // reloaded in that case.
                System.IO.File.Delete(outputFile);

                int selectedIndex = BackgroundCategoryView.SelectedIndex;  // 更新前の選択位置を記憶
                await UpdateBgPatternListBox(selectedIndex, true);  // 現在のカテゴリ選択位置を更新
            }
            catch (Exception ex)
            {
                _logUtil.I(ex.ToString());
            }
        }

    }
}
