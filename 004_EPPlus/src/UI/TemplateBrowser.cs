/*
 * Shows TemplateId items in a ListBox and reports which one the user picked. A selection change
 * flags only the matching item as selected, stores it in SelectedFile, and raises
 * SelectedTemplateChanged. A queued dispatcher call then shows the per-item control buttons only
 * for a selected custom template. The edit and delete buttons forward their clicks as events with
 * this control as sender. ScaledItemTemplateSelector picks each item's DataTemplate from the
 * ListBox's scale index, clamped to its template array.
 */
using EPPlus.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Util;
using System.Windows.Threading;

namespace EPPlus.UI
{
    public partial class TemplateBrowser : UserControl
    {
        /// <summary>
        /// Public setter; its callback keeps IsSelected equal to whether the value is non-null.
        /// </summary>
        public static readonly DependencyProperty SelectedFileProperty =
            DependencyProperty.Register("SelectedFile", typeof(TemplateId), typeof(TemplateBrowser),
            new UIPropertyMetadata(null, OnSelectedFilePropertyChanged));

        public TemplateId SelectedFile
        {
            get { return (TemplateId)GetValue(SelectedFileProperty); }
            set { SetValue(SelectedFileProperty, value); }
        }
        private static void OnSelectedFilePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var tb = obj as TemplateBrowser;
            var tempPath = e.NewValue as TemplateId;

            tb.IsSelected = tempPath != null;
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(TemplateBrowser),
            new UIPropertyMetadata(false));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static readonly DependencyProperty ZoomScaleIndexProperty =
            DependencyProperty.Register("ZoomScaleIndex", typeof(int), typeof(TemplateBrowser),
            new UIPropertyMetadata(0));
        public int ZoomScaleIndex
        {
            get { return (int)GetValue(ZoomScaleIndexProperty); }
            set { SetValue(ZoomScaleIndexProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(TemplateBrowser),
            new FrameworkPropertyMetadata(null));
        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        /// <summary>
        /// Captured on Loaded; the two scroll helpers do nothing until it is set.
        /// </summary>
        private ListBox _currentListBox;
        private void TemplateListBox_Loaded(object sender, RoutedEventArgs e)
        {
            _currentListBox = sender as ListBox;

            ((ListBox)sender).Items?.Refresh();
            // Queued with BeginInvoke so the button visibility is recomputed after the refresh
            // already in progress on the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() => { UpdateTemplateControlButtonVisibility(); }));
        }

        public TemplateBrowser()
        {
            InitializeComponent();

            // イベント登録
            this.TemplateListBox.Loaded += TemplateListBox_Loaded;
            this.TemplateListBox.SizeChanged += TemplateListBox_SizeChanged;
            this.TemplateListBox.SelectionChanged += TemplateListBox_SelectionChanged;
        }

        private void TemplateListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CorrectScrollPosition();
        }

        /// <summary>
        /// Order: item flags first, then SelectedFile, then the event. Button visibility is updated
        /// later on the dispatcher, so it reads the new flags. A null selection leaves the item
        /// flags as they were.
        /// </summary>
        private void TemplateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            var selected = list.SelectedItem as TemplateId;

            UpdateTemplateSelected(selected);
            SelectedFile = selected;

            SelectedTemplateChanged?.Invoke(this, new SelectedTemplateChangedEventArgs(selected));

            this.Dispatcher.BeginInvoke(new Action(() => { UpdateTemplateControlButtonVisibility(); }));

        }

        /// <summary>
        /// Uses TemplateId.Equals; items of other types are skipped. For example, with three items
        /// where the second equals the selection, only the second ends up with IsSelected true.
        /// </summary>
        private void UpdateTemplateSelected(TemplateId selectTemplate)
        {
            if (selectTemplate == null)
            {
                return;
            }

            if (TemplateListBox == null || TemplateListBox.Items == null)
            {
                return;
            }

            foreach (var item in TemplateListBox.Items)
            {
                if (item is TemplateId)
                {
                    var tid = item as TemplateId;
                    // 該当の Template Object に印をつける。
                    if (tid.Equals(selectTemplate))
                    {
                        tid.IsSelected = true;
                    }
                    else
                    {
                        tid.IsSelected = false;
                    }
                }
            }
        }

        private void UpdateTemplateControlButtonVisibility()
        {
            // The foreach casts each item, so this assumes every item is a TemplateId. Buttons
            // show only for an item that is both selected and a custom template; a selected
            // built-in template gets Collapsed.
            foreach (TemplateId selectedTemplate in TemplateListBox.Items)
            {
                if (selectedTemplate.IsSelected && selectedTemplate.IsCustomTemplate)
                {
                    selectedTemplate.TemplateControlButtonsVisibility = Visibility.Visible;
                }
                else
                {
                    selectedTemplate.TemplateControlButtonsVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Carries the newly selected template, which is null when the selection was cleared.
        /// </summary>
        internal class SelectedTemplateChangedEventArgs : EventArgs
        {
            private TemplateId _templateId;
            public TemplateId TemplateId { get { return _templateId; } }

            public SelectedTemplateChangedEventArgs(TemplateId templateId)
            {
                _templateId = templateId;
            }
        }

        internal delegate void SelectedTemplateChangedEventHandler(object sender, SelectedTemplateChangedEventArgs e);
        /// <summary>
        /// A plain delegate field rather than an event, invoked with a null check.
        /// </summary>
        internal SelectedTemplateChangedEventHandler SelectedTemplateChanged;

        internal void ClearSelectedFile()
        {
            this.TemplateListBox.SelectedItem = null;
            // Set explicitly so SelectedFile is null even when clearing SelectedItem raised no
            // SelectionChanged.
            SelectedFile = null;
        }

        internal void ResetListBoxScrollPos()
        {
            if (_currentListBox == null)
            {
                return;
            }
            VisualUtil.FindVisualChild<ScrollViewer>(_currentListBox)?.ScrollToHome();
        }
        internal void ScrollListBoxEndPos()
        {
            if (_currentListBox == null)
            {
                return;
            }
            VisualUtil.FindVisualChild<ScrollViewer>(_currentListBox)?.ScrollToEnd();
        }

        void CorrectScrollPosition()
        {
            var sc = VisualUtil.FindVisualChild<ScrollViewer>(this.TemplateListBox);
            if (sc != null)
            {
                sc.ScrollToVerticalOffset(sc.VerticalOffset);
            }
        }

        /// <summary>
        /// Forwards the click with its original args, but with this browser as the sender.
        /// </summary>
        public event RoutedEventHandler DeleteTemplateButtonClicked;
        private void DeleteTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteTemplateButtonClicked?.Invoke(this, e);
        }

        public event RoutedEventHandler EditTemplateButtonClicked;
        private void EditTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            EditTemplateButtonClicked?.Invoke(this, e);
        }
    }

    class ScaledItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate[] Templates
        {
            get;
            set;
        }

        /// <summary>
        /// Finds the ancestor ListBox and reads its attached scale index, clamped into Templates.
        /// With three templates, 5 becomes 2 and -1 becomes 0. Templates must be set and non-empty,
        /// and an item outside any ListBox gets null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var listBox = VisualUtil.FindVisualParent<ListBox>(container);
            if (listBox != null)
            {
                int zoom = ScaledListBoxBehavior.GetScaleIndex(listBox);
                zoom = (zoom < 0) ? 0 : (zoom >= Templates.Length) ? Templates.Length - 1 : zoom;
                return Templates[zoom];
            }
            return null;
        }

    }

}
