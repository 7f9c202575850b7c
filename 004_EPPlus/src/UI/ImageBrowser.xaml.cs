/*
 * Wraps a thumbnail list box that shows image items in symbol or list layout, sorted by name or
 * date. Selection, Ctrl+A and Shift+click are passed on as events so the host decides what
 * selection means. The host keeps the anchor image for range selection in PreSelectImage.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EPPlus.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// フォルダの画像をサムネイルで並べ、クリックで選ぶ一覧
    /// </summary>
    public partial class ImageBrowser : UserControl
    {
        public enum SortModeEnum
        {
            Name,
            DateTime
        }

        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode", typeof(ImageBrowserViewModeEnum), typeof(ImageBrowser),
            new PropertyMetadata(ImageBrowserViewModeEnum.Symbol, OnViewModeChanged));
        public ImageBrowserViewModeEnum ViewMode
        {
            get { return (ImageBrowserViewModeEnum)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }
        private static void OnViewModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var browser = (ImageBrowser)obj;
            // Any mode other than List uses the symbol selector. Both selectors are looked up in
            // the control's own Resources.
            string key = ((ImageBrowserViewModeEnum)e.NewValue == ImageBrowserViewModeEnum.List) ? "ListTemplateSelector" : "SymbolTemplateSelector";
            browser.ThumbnailListBox.ItemTemplateSelector = (DataTemplateSelector)browser.Resources[key];
        }

        public event SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Ctrl+A が押された
        /// </summary>
        public event KeyEventHandler SelectAll;
        /// <summary>
        /// Shift を押しながらクリックされた（範囲選択）
        /// </summary>
        public event MouseButtonEventHandler ShiftSelect;

        /// <summary>
        /// 範囲選択の起点になる、直前に選んだ画像
        /// </summary>
        public ImageItem PreSelectImage { get; set; }

        /// <summary>
        /// 並び順（ItemsSource を設定した時に反映する）
        /// </summary>
        public SortModeEnum SortMode { get; set; }

        /// <summary>
        /// Sorting is applied only when this setter runs, so SortMode must be set first, and
        /// changing it later takes effect only on the next assignment.
        /// </summary>
        public ImageItems ItemsSource
        {
            get { return ThumbnailListBox.ItemsSource as ImageItems; }
            set
            {
                ThumbnailListBox.ItemsSource = value;
                ThumbnailListBox.Items.SortDescriptions.Clear();
                // Name order sorts by ThumbnailPath, in ascending order in both modes.
                string property = (SortMode == SortModeEnum.DateTime) ? nameof(ImageItem.DateTimeOrigin) : nameof(ImageItem.ThumbnailPath);
                ThumbnailListBox.Items.SortDescriptions.Add(new SortDescription(property, ListSortDirection.Ascending));
            }
        }

        public ImageBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 拡大率の変更で一覧を作り直している最中か
        /// </summary>
        public bool IsScaleChanging()
        {
            // Reads an attached property kept by ScaledListBoxBehavior, so hosts can ignore
            // selection changes caused by rebuilding the list.
            return ScaledListBoxBehavior.GetIsScaleSelectionChanging(ThumbnailListBox);
        }

        private void ThumbnailListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        private void ImageBrowser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Handled stops the list box's built-in select-all; the host performs selection
                // itself.
                SelectAll?.Invoke(this, e);
                e.Handled = true;
            }
        }

        private void ImageBrowser_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tested with a bit mask, so Shift counts even with other modifiers held. The event is
            // not marked handled, so normal list selection still follows.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                ShiftSelect?.Invoke(this, e);
            }
        }
    }
}
