/*
 * Lets the user pick a stamp from a horizontal category strip and a stamp list, plus a "QR"
 * category added at construction that shows a text-entry grid instead of stamps. A category change
 * goes through CategoryView_CategoryChanged into UpdateStampListBox. That method clears the list,
 * SelectedFile and the scroll position, then either shows the QR grid or loads and binds the
 * category's StampFileCollection. _currentCategoryIndex is shared between them to skip reloading
 * the category already shown. Clicking or double-clicking a stamp calls the OnSelected callback.
 * Computed properties for the scale slider, the arrow buttons and the QR OK button are refreshed
 * through PropertyChanged with cached event args.
 */
using EPPlus.Data;
using EPPlus.Properties;
using EPPlus.Util;
using QRCoder;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace EPPlus.UI
{
    public partial class StampSettingsControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Called without a null check by AddButton_Click, which the stamp list's click and
        /// double-click handlers reach, so it must be assigned before the user can click a stamp.
        /// </summary>
        public Action OnSelected;

        /// <summary>
        /// Builds the cached event args for the computed properties, so each notification reuses
        /// one instance instead of allocating a new one.
        /// </summary>
        static StampSettingsControl()
        {
            ScaleSliderVisibilityChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("ScaleSliderVisibility");
            IsLeftButtonEnabledChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("IsLeftButtonEnabled");
            IsRightButtonEnabledChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("IsRightButtonEnabled");
            IsQrOkButtonEnabledChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("IsQrOkButtonEnabled");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty SelectedFileProperty =
            DependencyProperty.Register("SelectedFile", typeof(StampFile), typeof(StampSettingsControl),
            new UIPropertyMetadata(null, OnSelectedFilePropertyChanged));

        public StampFile SelectedFile
        {
            get { return (StampFile)GetValue(SelectedFileProperty); }
            // Set only from inside the control: by stamp selection, by a category reload, or by
            // cancel.
            private set { SetValue(SelectedFileProperty, value); }
        }

        private ObservableCollection<StampCategoryData> _categoriesListCollection = new ObservableCollection<StampCategoryData>();
        /// <summary>
        /// Index of the category whose stamps are shown; -1 means none, so the next non-forced
        /// reload runs for any index.
        /// </summary>
        private int _currentCategoryIndex = -1;
        private StampCategoryManager _stampCategoryManager;

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(StampSettingsControl), new UIPropertyMetadata(false));

        private bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        /// <summary>
        /// IsSelected becomes true for any non-null StampFile and false when the selection is
        /// cleared.
        /// </summary>
        private static void OnSelectedFilePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var s = obj as StampSettingsControl;
            var stampFile = e.NewValue as StampFile;

            s.IsSelected = stampFile != null;
        }

        public static readonly DependencyProperty ZoomScaleIndexProperty =
            DependencyProperty.Register("ZoomScaleIndex", typeof(int), typeof(StampSettingsControl),
            new UIPropertyMetadata(1, OnZoomScaleIndexChanged));

        private int ZoomScaleIndex
        {
            get { return (int)GetValue(ZoomScaleIndexProperty); }
            set { SetValue(ZoomScaleIndexProperty, value); }
        }
        private static void OnZoomScaleIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The QR entry is appended after the root categories, so it is the last item in the strip.
        /// </summary>
        public StampSettingsControl()
        {
            InitializeComponent();

            _stampCategoryManager = StampCategoryManager.GetInstance();
            _categoriesListCollection = _stampCategoryManager.GetRootCategories();
            // QR追加
            _categoriesListCollection.Add(new StampCategoryData("QR", Properties.Resources.IDS_QR_STAMP, null, false, new BitmapImage(new Uri("pack://application:,,,/Resources/QRC.png"))));
            this.StampCategoryView.ItemsSource = _categoriesListCollection;

            this.PreviewMouseWheel += TemplateDialog_PreviewMouseWheel;

            // カテゴリ変更イベント
            this.StampCategoryView.SelectionChanged += CategoryView_CategoryChanged;
        }
        /// <summary>
        /// Also called from Loaded with null event args; only the sender is read, so that is
        /// enough.
        /// </summary>
        private void CategoryView_CategoryChanged(object sender, RoutedEventArgs e)
        {
            if (_categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Collapsed;
                return;
            }

            var listBox = sender as ListBox;
            var selectedIndex = listBox.SelectedIndex;

            // 未選択時に0番目のカテゴリーを選択する
            if (selectedIndex < 0)
            {
                // When the first category has subcategories, no stamp list is loaded and the strip
                // is left with no selection.
                if (_categoriesListCollection.Count < 0 || _categoriesListCollection.ElementAt(0).HasSubCategories)
                {
                    // フルリロードする。
                    StampListBox.ItemsSource = null;

                    ProgressPenel.Visibility = Visibility.Collapsed;
                    StampCategoryView.SelectedIndex = -1;
                    _currentCategoryIndex = -1;
                    return;
                }
                // Forced because _currentCategoryIndex may already be 0 from an earlier load,
                // which would otherwise make UpdateStampListBox skip the reload.
                UpdateStampListBox(0, true);
                StampCategoryView.SelectedIndex = 0;
                // Setting SelectedIndex raises SelectionChanged again, which re-enters this method
                // with index 0; this line leaves the stored index at 0 afterwards.
                _currentCategoryIndex = 0;
            }
            else
            {
                var selectedItem = _categoriesListCollection.ElementAt(selectedIndex);

                // Not forced, so choosing the category already shown changes nothing.
                UpdateStampListBox(selectedIndex, false);
            }
        }

        /// <summary>
        /// Returns false when the reload is skipped and true when it runs. For example, with
        /// category 2 shown, choosing 2 again returns false; choosing 3 clears the list, records 3
        /// and loads its stamps.
        /// </summary>
        private bool UpdateStampListBox(int categoryNum, bool updateForcibly)
        {
            // updateForcibly == false:前回カテゴリと同一の場合はリロードしない。
            // updateForcibly == true:SelectionChangedイベント時、選択中カテゴリが0番目の場合の対応（強制リロード)
            if (updateForcibly == false)
            {
                if (categoryNum == _currentCategoryIndex)
                {
                    return false;
                }
            }
            // フルリロードする。
            StampListBox.ItemsSource = null;

            _currentCategoryIndex = categoryNum;

            // Clearing the selection also sets IsSelected to false through the property callback.
            SelectedFile = null;

            // リストボックスのスクロール位置を戻す
            ResetListBoxScrollPos();

            var stampCategoryData = _categoriesListCollection.ElementAt(categoryNum);
            // "QR" matches the id of the category appended in the constructor; its stamp list
            // stays empty.
            if (stampCategoryData.CategoryId == "QR")
            {
                // The setter also raises ScaleSliderVisibility, so the scale slider is hidden
                // while the QR grid shows.
                QrGridVisibility = Visibility.Visible;
            }
            else
            {
                QrGridVisibility = Visibility.Collapsed;

                ProgressPenel.Visibility = Visibility.Visible;
                // A new collection is built every time the category is loaded, replacing any
                // earlier one.
                stampCategoryData.StampFiles = new StampFileCollection(stampCategoryData.CategoryId);

                // Takes the strip's actual SelectedIndex, which can differ from categoryNum when
                // the load was forced before the strip had a selection.
                _currentCategoryIndex = StampCategoryView.SelectedIndex;

                ProgressPenel.Visibility = Visibility.Collapsed;
                StampListBox.ItemsSource = stampCategoryData.StampFiles;
            }
            return true;
        }

        private void ResetListBoxScrollPos()
        {
            VisualUtil.FindVisualChild<ScrollViewer>(StampListBox)?.ScrollToHome();
        }

        /// <summary>
        /// PreviewMouseWheel tunnels, so this runs before child controls see the wheel. With Ctrl
        /// held, a positive delta moves the slider up one small step and a negative one moves it
        /// down. The event is marked handled so the list does not also scroll.
        /// </summary>
        private void TemplateDialog_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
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

        private void StampListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddButton_Click(null, null);
        }

        /// <summary>
        /// A single left-button release confirms the stamp too, through the same path as a
        /// double-click.
        /// </summary>
        private void StampListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AddButton_Click(null, null);
        }

        private void StampListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            var selected = list.SelectedItem as StampFile;

            SelectedFile = selected;
        }

        private void StampListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CorrectScrollPosition(StampListBox);
        }

        /// <summary>
        /// Re-requests the current vertical offset after a resize so the ScrollViewer re-applies it
        /// against the new content extent.
        /// </summary>
        public void CorrectScrollPosition(ListBox listbox)
        {
            var sc = VisualUtil.FindVisualChild<ScrollViewer>(listbox);
            if (sc != null)
            {
                sc.ScrollToVerticalOffset(sc.VerticalOffset);
            }
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedFile == null)
            {
                return;
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            OnSelected();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // 選択サンプルを解除
            SelectedFile = null;
        }


        /// <summary>
        /// The strip usually has no selection on first load, so this takes the path that selects
        /// category 0.
        /// </summary>
        private void StampSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            CategoryView_CategoryChanged(StampCategoryView, null);
        }

        /// <summary>
        /// Pages left by one viewport width, clamped at 0. For example, offset 250 with viewport
        /// 200 gives 50, and offset 150 gives 0.
        /// </summary>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer scrollViewer = GetStampCategoryViewScrollViewer();
            scrollViewer.ScrollToHorizontalOffset(Math.Max(0, scrollViewer.HorizontalOffset - scrollViewer.ViewportWidth));
        }

        /// <summary>
        /// Pages right by one viewport width, clamped at ScrollableWidth. For example, scrollable
        /// width 500, offset 400 and viewport 200 give 500.
        /// </summary>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer scrollViewer = GetStampCategoryViewScrollViewer();
            scrollViewer.ScrollToHorizontalOffset(Math.Min(scrollViewer.ScrollableWidth, scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth));
        }

        private System.Windows.Visibility _qrGridVisibility;
        /// <summary>
        /// The backing field starts at the enum default Visible until the first category load. A
        /// change also notifies ScaleSliderVisibility, which is derived from this value.
        /// </summary>
        public System.Windows.Visibility QrGridVisibility
        {
            get
            {
                return this._qrGridVisibility;
            }
            set
            {
                if (this._qrGridVisibility != value)
                {
                    this._qrGridVisibility = value;
                    this.PropertyChanged?.Invoke(this, QrGridVisibilityChangedEventArgs);
                    this.PropertyChanged?.Invoke(this, ScaleSliderVisibilityChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// The inverse of QrGridVisibility, computed on each read with no backing field.
        /// </summary>
        public System.Windows.Visibility ScaleSliderVisibility
        {
            get
            {
                if (QrGridVisibility == Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public bool IsLeftButtonEnabled
        {
            get
            {
                var scrollViewer = GetStampCategoryViewScrollViewer();
                // True while the strip's ScrollViewer is not found yet; after that, false only at
                // offset 0.
                return scrollViewer == null ? true : scrollViewer.HorizontalOffset != 0;
            }
        }
        public bool IsRightButtonEnabled
        {
            get
            {
                var scrollViewer = GetStampCategoryViewScrollViewer();
                // Compares nullable values: with no ScrollViewer, both sides are null and the
                // result is false. Otherwise it is false only at the right end.
                return scrollViewer?.HorizontalOffset != scrollViewer?.ScrollableWidth;
            }
        }
        /// <summary>
        /// Both arrow-button properties are computed, so this handler is where bindings learn that
        /// they changed.
        /// </summary>
        private void StampCategoryView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, IsLeftButtonEnabledChangedEventArgs);
            this.PropertyChanged?.Invoke(this, IsRightButtonEnabledChangedEventArgs);
        }
        private ScrollViewer GetStampCategoryViewScrollViewer()
        {
            return VisualUtil.FindVisualChild<ScrollViewer>(this.StampCategoryView);
        }

        public bool IsQrOkButtonEnabled
        {
            get
            {
                // True once the text has at least one character; whitespace counts.
                return qrTextBox.Text.Any();
            }
        }
        private void QrTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, IsQrOkButtonEnabledChangedEventArgs);
        }

        private static readonly System.ComponentModel.PropertyChangedEventArgs QrGridVisibilityChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("QrGridVisibility");
        private static readonly System.ComponentModel.PropertyChangedEventArgs ScaleSliderVisibilityChangedEventArgs;
        private static readonly System.ComponentModel.PropertyChangedEventArgs IsLeftButtonEnabledChangedEventArgs;
        private static readonly System.ComponentModel.PropertyChangedEventArgs IsRightButtonEnabledChangedEventArgs;
        private static readonly System.ComponentModel.PropertyChangedEventArgs IsQrOkButtonEnabledChangedEventArgs;

        // ListBox の Key操作を抑止する
        private void StampListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Undo、Redo のキー入力は許容する
            if (KeyUtil.IsInputUndoOrRedoKey(e.Key))
                return;  // 通常イベント

            // Marking every other key handled keeps the ListBox from moving the selection with the
            // keyboard.
            e.Handled = true;  // つまり何もしない
        }
    }
}
