/*
 * A WPF dialog for browsing stamp categories as a drill-down hierarchy and picking a stamp file
 * from the chosen category. The category view raises CategoryChanged and CategoryBacked. Their
 * handlers replace _categoriesListCollection with root or sub categories from the shared
 * StampCategoryManager, and push or pop category ids on the view's stack. When a leaf category is
 * chosen, UpdateStampListBox builds its StampFileCollection and binds it to StampListBox, showing
 * a progress panel meanwhile. Picking a list item sets SelectedFile, which drives IsSelected. Open
 * closes with DialogResult true, Add or double-click invokes OnSelected, and Cancel clears the
 * selection and closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using EPPlus;
using EPPlus.Data;
using EPPlus.Util;
using EPPlus.UI;

namespace EPPlus.Dialog {
  /// <summary>
  /// StampDialog.xaml の相互作用ロジック
  /// </summary>
  public partial class StampDialog : Window {
    /// <summary>
    /// Read-only to callers because the setter is private; it is written by list selection, cleared
    /// on every list rebuild and on Cancel.
    /// </summary>
    public static readonly DependencyProperty SelectedFileProperty =
        DependencyProperty.Register("SelectedFile", typeof(StampFile), typeof(StampDialog),
        new UIPropertyMetadata(null, new PropertyChangedCallback(OnSelectedFilePropertyChanged)));
    public StampFile SelectedFile {
      get { return (StampFile)GetValue(SelectedFileProperty); }
      private set { SetValue(SelectedFileProperty, value); }
    }

    public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register("IsSelected", typeof(bool), typeof(StampDialog),
        new UIPropertyMetadata(false));
    private bool IsSelected {
      get { return (bool)GetValue(IsSelectedProperty); }
      set { SetValue(IsSelectedProperty, value); }
    }
    /// <summary>
    /// Keeps IsSelected in step with SelectedFile, true exactly when a file is set.
    /// </summary>
    static void OnSelectedFilePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
      var normalAnchorFilesDialog = obj as StampDialog;
      var selectedFile = (StampFile)e.NewValue;
      normalAnchorFilesDialog.IsSelected = selectedFile != null;
    }

    /// <summary>
    /// Defaults to 1.
    /// </summary>
    public static readonly DependencyProperty ZoomScaleIndexProperty =
        DependencyProperty.Register("ZoomScaleIndex", typeof(int), typeof(StampDialog),
        new UIPropertyMetadata(1, new PropertyChangedCallback(OnZoomScaleIndexChanged)));
    private int ZoomScaleIndex {
      get { return (int)GetValue(ZoomScaleIndexProperty); }
      set { SetValue(ZoomScaleIndexProperty, value); }
    }
    static void OnZoomScaleIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
    }

    /// <summary>
    /// Holds the categories of the level currently shown; handlers replace this reference, so the
    /// view's ItemsSource must be reassigned each time.
    /// </summary>
    ObservableCollection<StampCategoryData> _categoriesListCollection = new ObservableCollection<StampCategoryData>();
    /// <summary>
    /// Index of the category whose stamps are bound, or -1 when no stamp list is shown.
    /// </summary>
    int _currentCategoryIndex = -1;

    /// <summary>
    /// Invoked by Add and by double-click.
    /// </summary>
    public Action OnSelected;

    StampCategoryManager _stampCategoryManager;
    public StampDialog() {
      InitializeComponent();
      _stampCategoryManager = StampCategoryManager.GetInstance();
      _categoriesListCollection = _stampCategoryManager.GetRootCategories();
      StampCategoryView.ItemsSource = _categoriesListCollection;
      // The empty string marks the root level on the view's stack, so popping back to it reloads
      // the root via GetSubCategories("").
      StampCategoryView.PushStack("");

      this.PreviewMouseWheel += TemplateDialog_PreviewMouseWheel;
      StampCategoryView.CategoryChanged += CategoryView_CategoryChanged;
      StampCategoryView.CategoryBacked += CategoryView_CategoryBacked;
    }

    #region window events
    protected override void OnSourceInitialized(EventArgs e) {
      base.OnSourceInitialized(e);
      WindowHelper.RemoveIcon(this);
      WindowHelper.HideMinimizeButton(this);
      WindowHelper.DeleteSystemMenu(this, 0xF020);
    }
    #endregion

    /// <summary>
    /// Either descends into a category that has subcategories or shows the stamps of a leaf
    /// category.
    /// </summary>
    private async void CategoryView_CategoryChanged(object sender, RoutedEventArgs e) {
      //カテゴリ一覧が0ならスタンプ一覧を表示しない
      if (_categoriesListCollection.Count <= 0) {
        ProgressPenel.Visibility = Visibility.Hidden;
        return;
      }

      // Indexes _categoriesListCollection at the current level.
      var id = ((StampCategoryView)sender).SelectedIndex;
      if (id < 0) {
        //カテゴリー選択が外れたら、先頭のカテゴリを選択しなおす
        if (_categoriesListCollection.Count < 0
            || _categoriesListCollection.ElementAt(0).HasSubCategories) {
          StampListBox.ItemsSource = null;
          ProgressPenel.Visibility = Visibility.Hidden;
          StampCategoryView.SelectedIndex = -1;
          _currentCategoryIndex = -1;
        } else {
          await UpdateStampListBox(0, true);
          StampCategoryView.SelectedIndex = 0;
          _currentCategoryIndex = 0;
        }
        return;
      }

      //スタンプ一覧更新
      var category = _categoriesListCollection.ElementAt(id);
      if (category.HasSubCategories) {
        //サブカテゴリーが存在する場合はサブカテゴリ一覧更新
        _categoriesListCollection.Clear();
        // The id is pushed before the collection is replaced so CategoryBacked can later pop it
        // and peek the parent.
        StampCategoryView.PushStack(category.CategoryId);
        StampCategoryView.ParentCategoryName = category.CategoryName;

        _categoriesListCollection = _stampCategoryManager.GetSubCategories(category.CategoryId);
        StampCategoryView.ItemsSource = _categoriesListCollection;
        StampCategoryView.ScrollToTop();

        // After descending, the first child is auto-selected only if it is a leaf; otherwise no
        // stamps are shown until the user picks.
        if (_categoriesListCollection.ElementAt(0).HasSubCategories) {
          //先頭のカテゴリにさらにサブカテゴリが存在する場合
          StampListBox.ItemsSource = null;
          ProgressPenel.Visibility = Visibility.Hidden;
          StampCategoryView.SelectedIndex = -1;
          _currentCategoryIndex = -1;
        } else {
          await UpdateStampListBox(0, true);
          StampCategoryView.SelectedIndex = 0;
          _currentCategoryIndex = 0;
        }
      } else {
        //カテゴリー一覧
        await UpdateStampListBox(id, false);
      }
    }
    private async void CategoryView_CategoryBacked(object sender, RoutedEventArgs e) {
      //カテゴリ一覧が0ならスタンプ一覧を表示しない
      if (_categoriesListCollection.Count <= 0) {
        ProgressPenel.Visibility = Visibility.Hidden;
        return;
      }

      // With stack "", A, B showing B's children, back pops B and peeks A, so A's subcategories
      // are reloaded and named.
      StampCategoryView.PopStack();
      var peek = StampCategoryView.PeekStack();
      StampCategoryView.ParentCategoryName = _stampCategoryManager.GetCategoryName(peek);
      _categoriesListCollection.Clear();

      _categoriesListCollection = _stampCategoryManager.GetSubCategories(peek);
      StampCategoryView.ItemsSource = _categoriesListCollection;
      StampCategoryView.ScrollToTop();

      if (_categoriesListCollection.ElementAt(0).HasSubCategories) {
        //先頭のカテゴリにさらにサブカテゴリが存在する場合
        StampListBox.ItemsSource = null;
        ProgressPenel.Visibility = Visibility.Hidden;
        StampCategoryView.SelectedIndex = -1;
        _currentCategoryIndex = -1;
      } else {
        await UpdateStampListBox(0, true);
        StampCategoryView.SelectedIndex = 0;
        _currentCategoryIndex = 0;
      }
    }
    /// <summary>
    /// Returns false and does nothing when not forced and categoryNum already matches
    /// _currentCategoryIndex, e.g. reselecting index 2 while 2 is shown. Otherwise it rebinds the
    /// list and returns true.
    /// </summary>
    async Task<bool> UpdateStampListBox(int categoryNum, bool updateForcibly) {
      if (!updateForcibly && categoryNum == _currentCategoryIndex) {
        return false;
      }

      StampListBox.ItemsSource = null;

      _currentCategoryIndex = categoryNum;

      // Clearing the selection also sets IsSelected to false through the property callback.
      SelectedFile = null;
      ResetListBoxScrollPos();

      var categoryData = _categoriesListCollection.ElementAt(categoryNum);
      ProgressPenel.Visibility = Visibility.Visible;
      // The await yields so the progress panel can appear before the stamp collection is
      // constructed.
      await TaskUtil.Delay(100);
      //カテゴリIDからスタンプ一覧を生成
      categoryData.StampFiles = new StampFileCollection(categoryData.CategoryId);

      // Records whatever the view has selected once the delay ends, which may differ from
      // categoryNum; forced callers overwrite it with 0 afterwards.
      _currentCategoryIndex = StampCategoryView.SelectedIndex;
      ProgressPenel.Visibility = Visibility.Hidden;
      StampListBox.ItemsSource = categoryData.StampFiles;

      return true;
    }
    private void ResetListBoxScrollPos() {
      var scrollViewer = VisualUtil.FindVisualChild<ScrollViewer>(StampListBox);
      scrollViewer?.ScrollToHome();
    }

    #region events
    /// <summary>
    /// Ctrl plus wheel steps ScaleSlider by a small increment instead of scrolling. A positive
    /// Delta such as 120 zooms in. The event is marked handled so the list does not scroll too.
    /// </summary>
    private void TemplateDialog_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
      if((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
        if (e.Delta > 0) {
          Slider.IncreaseSmall.Execute(null, ScaleSlider);
        } else if (e.Delta < 0) {
          Slider.DecreaseSmall.Execute(null, ScaleSlider);
        }
        e.Handled = true;
      }
    }

    void StampListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      AddButton_Click(null, null);
    }

    private void StampListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var file = (sender as ListBox).SelectedItem as StampFile;
      SelectedFile = file;
    }

    private void StampListBox_SizeChanged(object sender, SizeChangedEventArgs e) {
      CorrectScrollPosition(StampListBox);
    }

    /// <summary>
    /// Reapplies the current vertical offset to the list's inner ScrollViewer; nothing happens if
    /// none is found.
    /// </summary>
    public void CorrectScrollPosition(ListBox listbox) {
      ScrollViewer scrollViewer = VisualUtil.FindVisualChild<ScrollViewer>(listbox);
      if (scrollViewer != null) {
        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
      }
    }

    /// <summary>
    /// Closes only when a file is selected, so a caller seeing DialogResult true can read
    /// SelectedFile.
    /// </summary>
    private void OpenButton_Click(object sender, RoutedEventArgs e) {
      if (SelectedFile == null) return;

      DialogResult = true;
      Close();
    }
    /// <summary>
    /// Passes the action to the caller's callback without closing the dialog.
    /// </summary>
    private void AddButton_Click(object sender, RoutedEventArgs e) {
      OnSelected.Invoke();
    }

    /// <summary>
    /// SelectedFile is cleared before closing so the caller sees no selection.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e) {
      SelectedFile = null;
      Close();
    }
    #endregion
  }
}
