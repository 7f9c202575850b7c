/*
 * Shows background-pattern categories and lets the user pick a pattern image or a user colour as
 * SelectedFile, add image files to a custom folder, delete them, and register new colours. The
 * constructor binds the root categories from the category manager to BackgroundCategoryView. A
 * category change, or the Loaded handler, goes through CategoryView_CategoryChanged into
 * UpdateBgPatternListBox, which builds that category's pattern collection and binds it to
 * BgPatternListBox. Selection handlers in either list write SelectedFile, whose change callback
 * syncs IsSelected and raises SelectedFilePropertyChanged. IsDeletePatternEnabled and
 * ScaleSliderVisibility are computed, so each action raises PropertyChanged for them by hand.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// BackgroundPatternSettingsControl
    /// </summary>
    public partial class BackgroundPatternSettingsControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /*
         * Selected File Dependency Property
         */
        public static readonly DependencyProperty SelectedFileProperty =
            DependencyProperty.Register("SelectedFile", typeof(BackgroundPatternBase), typeof(BackgroundPatternSettingsControl),
                                        new UIPropertyMetadata(null, OnSelectedFilePropertyChanged));

        /// <summary>
        /// Raised from the SelectedFile change callback and directly from ResetButton_Click, so
        /// listeners also hear a reset when the value was already null.
        /// </summary>
        public event EventHandler SelectedFilePropertyChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Cached args, reused for every notification of the two computed properties, which have no
        /// setters and cannot notify themselves.
        /// </summary>
        private static readonly System.ComponentModel.PropertyChangedEventArgs ScaleSliderVisibilityChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("ScaleSliderVisibility");
        private static readonly System.ComponentModel.PropertyChangedEventArgs IsDeletePatternEnabledChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("IsDeletePatternEnabled");

        /// <summary>
        /// Only this control assigns it. Null means nothing is chosen; otherwise it holds a list
        /// pattern, a UserColor, or the pattern returned by the dialog.
        /// </summary>
        public BackgroundPatternBase SelectedFile
        {
            get => (BackgroundPatternBase)GetValue(SelectedFileProperty);
            private set => SetValue(SelectedFileProperty, value);
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(BackgroundPatternSettingsControl), new UIPropertyMetadata(false));

        /// <summary>
        /// Tracks whether SelectedFile is non-null. OnSelectedFilePropertyChanged keeps it in step,
        /// and ResetButton_Click clears it explicitly.
        /// </summary>
        private bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Dependency-property callbacks run only when the value really changes. This is why the
        /// selection handlers assign null before reassigning the same item.
        /// </summary>
        private static void OnSelectedFilePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            BackgroundPatternSettingsControl self = obj as BackgroundPatternSettingsControl;
            BackgroundPatternBase item = (BackgroundPatternBase)e.NewValue;
            self.IsSelected = (item != null);

            self?.SelectedFilePropertyChanged?.Invoke(self, new EventArgs());
            self?.PropertyChanged?.Invoke(self, IsDeletePatternEnabledChangedEventArgs);
        }


        /*
         * Zoom scale dependency property
         */
        public static readonly DependencyProperty ZoomScaleIndexProperty =
            DependencyProperty.Register("ZoomScaleIndex", typeof(int), typeof(BackgroundPatternSettingsControl),
                                        new UIPropertyMetadata(0, OnZoomScaleIndexChanged));
        private int ZoomScaleIndex
        {
            get { return (int)GetValue(ZoomScaleIndexProperty); }
            set { SetValue(ZoomScaleIndexProperty, value); }
        }
        private static void OnZoomScaleIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty SelectedPatternTypeProperty =
            DependencyProperty.Register("SelectedPatternType", typeof(BackgroundPatternCategoryData.PatternType), typeof(BackgroundPatternSettingsControl),
                                        new UIPropertyMetadata(BackgroundPatternCategoryData.PatternType.Color));
        /// <summary>
        /// Set from the selected category's Type each time CategoryView_CategoryChanged finds a
        /// selection.
        /// </summary>
        private BackgroundPatternCategoryData.PatternType SelectedPatternType
        {
            get => (BackgroundPatternCategoryData.PatternType)GetValue(SelectedPatternTypeProperty);
            set => SetValue(SelectedPatternTypeProperty, value);
        }

        /// <summary>
        /// Read from the AppConfig singleton on every access, so registration and the colour list
        /// work on the shared collection.
        /// </summary>
        public UserColorCollection UserColorCollection => AppConfig.GetInstance().UserColorCollection;

        private BackgroundPatternCategoryManager _bgPatternCategoryManager;
        private System.Collections.ObjectModel.ObservableCollection<BackgroundPatternCategoryData> _categoriesListCollection = new System.Collections.ObjectModel.ObservableCollection<BackgroundPatternCategoryData>();

        /// <summary>
        /// -1 means no category is loaded. UpdateBgPatternListBox compares against it to skip
        /// reloading the current category.
        /// </summary>
        private int _currentCategoryIndex = -1;
        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// The Loaded handler later calls CategoryView_CategoryChanged once by hand, so the initial
        /// category is shown without a user click.
        /// </summary>
        public BackgroundPatternSettingsControl()
        {
            InitializeComponent();

            _bgPatternCategoryManager = BackgroundPatternCategoryManager.GetInstance();
            _categoriesListCollection = _bgPatternCategoryManager.GetRootCategories();

            BackgroundCategoryView.ItemsSource = _categoriesListCollection;
            BackgroundCategoryView.SelectionChanged += CategoryView_CategoryChanged;
        }

        /// <summary>
        /// With no selection, the list is cleared if the first category has subcategories;
        /// otherwise category 0 is force-loaded and selected. With a selection, that category is
        /// loaded unless it is already current. Type, row height and notifications follow only when
        /// a category ends up selected.
        /// </summary>
        private void CategoryView_CategoryChanged(object sender, RoutedEventArgs e)
        {
            if (_categoriesListCollection.Count <= 0)
            {
                // Nothing can be shown, so the loading indicator is hidden and the rest is
                // skipped.
                ProgressPenel.Visibility = Visibility.Hidden;
                return;
            }

            int currentCategoryIndex = (sender as ListBox).SelectedIndex;

            if (currentCategoryIndex < 0)
            {
                if (_categoriesListCollection.Count < 0 || _categoriesListCollection.ElementAt(0).HasSubCategories)
                {
                    BgPatternListBox.ItemsSource = null;
                    ProgressPenel.Visibility = Visibility.Hidden;
                    BackgroundCategoryView.SelectedIndex = -1;
                    _currentCategoryIndex = -1;
                }
                else
                {
                    UpdateBgPatternListBox(0, true);
                    BackgroundCategoryView.SelectedIndex = 0;
                    // Records category 0 as loaded, so a later selection of it skips the reload in
                    // UpdateBgPatternListBox.
                    _currentCategoryIndex = 0;
                }
            }
            else
            {
                _categoriesListCollection.ElementAt(currentCategoryIndex);
                UpdateBgPatternListBox(currentCategoryIndex);
            }
            // Still negative when the first category has subcategories; the type, row height and
            // notifications are left as they were.
            if (BackgroundCategoryView.SelectedIndex < 0)
            {
                return;
            }
            var category = _categoriesListCollection.ElementAt(BackgroundCategoryView.SelectedIndex);
            SelectedPatternType = category.Type;
            // Colour categories size the pattern row to its content. Other categories stretch it
            // over the remaining space.
            BgPatternListBoxRowDefinition.Height = (category.Type == BackgroundPatternCategoryData.PatternType.Color) ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
            // ScaleSliderVisibility depends on the selected category index, so it is announced
            // after each category change.
            this.PropertyChanged?.Invoke(this, ScaleSliderVisibilityChangedEventArgs);
            this.PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        /// <summary>
        /// Returns false without work when categoryNum is already current and no reload is forced.
        /// Otherwise it rebuilds the category's files with BackgroundPatternCollection.Create and
        /// binds them. The add and delete handlers force a reload because the index is unchanged
        /// while the folder contents changed.
        /// </summary>
        private bool UpdateBgPatternListBox(int categoryNum, bool updateForcibly = false)
        {
            if (!updateForcibly && categoryNum == _currentCategoryIndex)
            {
                return false;
            }

            // The old items are detached before the new collection is created, so the list is
            // empty while loading.
            BgPatternListBox.ItemsSource = null;
            _currentCategoryIndex = categoryNum;
            ResetListBoxScrollPos();
            var category = _categoriesListCollection.ElementAt(categoryNum);

            ProgressPenel.Visibility = Visibility.Visible;
            category.BgPatternFiles = BackgroundPatternCollection.Create(category.Type, category.CategoryId);
            // The tracked index is taken from the view's selection, not categoryNum. In the forced
            // load of category 0, SelectedIndex is still -1 at this point, and the caller assigns
            // 0 afterwards.
            _currentCategoryIndex = BackgroundCategoryView.SelectedIndex;
            ProgressPenel.Visibility = Visibility.Hidden;
            BgPatternListBox.ItemsSource = category.BgPatternFiles;
            return true;
        }

        private void ResetListBoxScrollPos()
        {
            // Scrolls back to the top so a newly loaded category starts at its first item. Nothing
            // happens if no ScrollViewer is found in the list.
            VisualUtil.FindVisualChild<ScrollViewer>(BgPatternListBox)?.ScrollToHome();
        }

        private void BgPatternListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Both arguments are passed as null; OpenButton_Click uses neither.
            OpenButton_Click(null, null);
        }

        /// <summary>
        /// The item comes from the routed source container. Clearing the colour list's selection
        /// keeps only one of the two lists showing a selection.
        /// </summary>
        private void BgPatternListBox_Selected(object sender, RoutedEventArgs e)
        {
            var current = e.Source as ListBoxItem;
            BackgroundPatternBase item = current.Content as BackgroundPatternBase;
            if (item != null)
            {
                // Reselecting the current item passes through null first, so two real changes
                // occur and SelectedFilePropertyChanged still fires. For example, clicking item A
                // twice raises it on each click.
                if (SelectedFile == item)
                {
                    SelectedFile = null;
                }
                SelectedFile = item;
                BgPatternListBox.SelectedIndex = BgPatternListBox.ItemContainerGenerator.IndexFromContainer(current);
                OriginalBgColorListBox.SelectedIndex = -1;
            }

            // IsDeletePatternEnabled reads BgPatternListBox.SelectedIndex, so it is re-announced
            // after every selection.
            PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        /// <summary>
        /// scroll位置を元の場所に戻す
        /// </summary>
        private void BgPatternListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CorrectScrollPosition(BgPatternListBox);
        }

        /// <summary>
        /// scroll位置を元の場所に戻す
        /// </summary>
        /// <param name="listbox"></param>
        public void CorrectScrollPosition(ListBox listbox)
        {
            var scrollViewer = VisualUtil.FindVisualChild<ScrollViewer>(listbox);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
            }
        }

        /// <summary>
        /// 背景パターン選択ダイアログで選んだパターンを設定する
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Owner ties the modal dialog to this control's window. ShowDialog returns a nullable
            // bool, so only an explicit true (accept) replaces SelectedFile.
            var dialog = new Dialog.BackgroundPatternDialog { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() == true)
            {
                SelectedFile = dialog.SelectedFile;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike ResetButton_Click, this leaves the list selections and IsSelected-related UI
            // state to the property callback.
            SelectedFile = null;
            PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        /// <summary>
        /// 背景パターンの追加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddPatternButton_Click(object sender, RoutedEventArgs e)
        {
            string[] result = FileDialogUtil.FileOpenDialog(FileDialogUtil.ReadObject.Photo, false);
            if (result != null)
            {
                // Only the first returned path is used.
                string filePath = result[0];
                // Remembers the folder so the next photo dialog opens there.
                AppConfig.SetDefaultPhotoDialogDir(Path.GetDirectoryName(filePath));

                // The copy lands in TemplatesBaseDir/CustomDataDirName/CustomBackgroundDirName
                // under its original file name.
                string customBackgroundPatternBaseFolder = Path.Combine(UpdateInfoManager.GetInstance().TemplatesBaseDir, AppConfig.CustomDataDirName, AppConfig.CustomBackgroundDirName);
                string fileName = Path.GetFileName(filePath);
                string customBackgroundPatternFileCopy = Path.Combine(customBackgroundPatternBaseFolder, fileName);

                try
                {
                    // Each throw in this block lands in the catch below, which only logs. The user
                    // sees nothing except the IDS_A14 alert for unreadable images.
                    if (!customBackgroundPatternFileCopy.StartsWith(customBackgroundPatternBaseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception();
                    }
                    // Only the success flag is used; both returned sizes are ignored.
                    if (!ImageUtil.GetImageSize(filePath, 0, out Size tempSize, out Size originalSize))
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                        throw new Exception();
                    }

                    // File.Copy without the overwrite flag throws if the name already exists, so a
                    // duplicate name is logged and the list is not refreshed.
                    File.Copy(filePath, customBackgroundPatternFileCopy);

                    int cur = BackgroundCategoryView.SelectedIndex;
                    // Forced because the category index is unchanged while the folder now has a
                    // new file.
                    UpdateBgPatternListBox(cur, true);
                }
                catch (Exception ex)
                {
                    _logUtil.I(ex.ToString());
                }
            }
            // Raised on every path, including a cancelled dialog or a failed copy.
            PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        /// <summary>
        /// 背景パターンの削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeletePatternButton_Click(object sender, RoutedEventArgs e)
        {
            // Only OriginalBackgroundPattern selections can be deleted; anything else returns
            // without notifying.
            var selected = SelectedFile as OriginalBackgroundPattern;
            if (selected == null)
            {
                return;
            }

            var customBackgroundPatternBaseFolder = System.IO.Path.Combine(UpdateInfoManager.GetInstance().TemplatesBaseDir, AppConfig.CustomDataDirName, AppConfig.CustomBackgroundDirName);
            // If BgPatternFilePath is rooted, Path.Combine returns it unchanged. The StartsWith
            // check below still requires the result to lie under the custom folder.
            var deletedFilePath = System.IO.Path.Combine(customBackgroundPatternBaseFolder, selected.BgPatternFilePath);
            try
            {
                if (!deletedFilePath.StartsWith(customBackgroundPatternBaseFolder, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception();
                }
                System.IO.File.Delete(deletedFilePath);
                // SelectedFile is cleared, the list is reloaded and undo/redo is reinitialised
                // only when the delete succeeds; an exception skips all three.
                SelectedFile = null;

                int cur = BackgroundCategoryView.SelectedIndex;
                UpdateBgPatternListBox(cur, true);
                ProjectManager.GetInstance().InitUndoRedoManager();
            }
            catch (Exception ex)
            {
                _logUtil.I(ex.ToString());
            }
            PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        private void BackgroundPatternSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Passes the category view as sender because the handler reads SelectedIndex from it.
            // The null args are unused.
            CategoryView_CategoryChanged(BackgroundCategoryView, null);
        }

        /// <summary>
        /// If SelectedFile was already null, the property callback does not run. The explicit
        /// IsSelected reset and event invocation make sure listeners still see the reset.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedFile = null;
            IsSelected = false;
            BgPatternListBox.SelectedIndex = -1;
            OriginalBgColorListBox.SelectedIndex = -1;
            SelectedFilePropertyChanged?.Invoke(this, new EventArgs());
            PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        /// <summary>
        /// Collapsed only for category index 0. It is Visible for other indexes, including -1, and
        /// when the view is null.
        /// </summary>
        public Visibility ScaleSliderVisibility => BackgroundCategoryView?.SelectedIndex == 0 ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// True whenever a row in BgPatternListBox is selected, whatever its type.
        /// DeletePatternButton_Click still rejects non-OriginalBackgroundPattern items.
        /// </summary>
        public bool IsDeletePatternEnabled => !(BgPatternListBox.SelectedIndex == -1);

        /// <summary>
        /// Clears only the list row; SelectedFile keeps its value.
        /// </summary>
        public void UnselectOriginalBackgroundPattern()
        {
            if (SelectedFile is OriginalBackgroundPattern)
            {
                BgPatternListBox.SelectedIndex = -1;
                PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
            }
        }

        private void BackgroundPatternSettingsControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In the tunnelling preview phase, every key except undo/redo is marked handled, so
            // child controls never receive it while undo/redo keys keep routing.
            if (!KeyUtil.IsInputUndoOrRedoKey(e.Key))
            {
                e.Handled = true;
            }
        }

        public void UnselectItem()
        {
            // Clears only the visual selection of both lists; SelectedFile and IsSelected are
            // untouched.
            BgPatternListBox.UnselectAll();
            OriginalBgColorListBox.UnselectAll();
        }

        private void RegisterColorButton_Click(object sender, RoutedEventArgs e)
        {
            var cd = new System.Windows.Forms.ColorDialog();
            cd.FullOpen = false;
            // Seeds the WinForms dialog with the saved custom colours; they are saved back after
            // an OK.
            cd.CustomColors = AppConfig.GetColorDialogColorCollection();

            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var drawingColor = cd.Color;
                // Converts the System.Drawing colour into a WPF colour so it can be compared with
                // UserColor entries.
                var registerdColor = System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
                UserColorCollection.Register(registerdColor);
                AppConfig.SaveColorDialogColorCollection(cd.CustomColors);

                // Linear search that selects the first entry equal to the new colour. With no
                // match, the current selection stays.
                for (var i = 0; i < OriginalBgColorListBox.Items.Count; i++)
                {
                    if ((OriginalBgColorListBox.Items[i] as UserColor).Color.Equals(registerdColor))
                    {
                        OriginalBgColorListBox.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        private void OriginalBgColorListBox_Selected(object sender, RoutedEventArgs e)
        {
            var current = e.Source as ListBoxItem;
            UserColor item = current.Content as UserColor;
            // Empty colour entries are not selectable as SelectedFile, but the notification below
            // still fires.
            if (item != null && !item.IsEmpty)
            {
                if (SelectedFile == item)
                {
                    SelectedFile = null;
                }
                SelectedFile = item;
                BgPatternListBox.SelectedIndex = -1;
            }

            PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }
    }
}
