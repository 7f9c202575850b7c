/*
 * Wraps a ListBox that shows a SelectedImageItems collection. Pressing the deselect button only
 * raises RequestToDeselectItems, and the listener removes items, typically after reading them with
 * GetSelectedItems. It can also drop entries whose thumbnail file is gone and scroll to the last
 * entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// 選んだ写真の一覧。ここで選んだ写真は選択から外せる
    /// </summary>
    public partial class SelectedImageBrowser : UserControl
    {
        /// <summary>
        /// この一覧で選んだ写真を選択から外してほしい
        /// </summary>
        public event EventHandler<RoutedEventArgs> RequestToDeselectItems;

        internal SelectedImageItems ItemsSource
        {
            // The as-cast gives null when no source is set or when the source is another type.
            get { return SelectedListBox.ItemsSource as SelectedImageItems; }
            set { SelectedListBox.ItemsSource = value; }
        }

        public SelectedImageBrowser()
        {
            InitializeComponent();
        }

        public List<ImageItem> GetSelectedItems()
        {
            return SelectedListBox.SelectedItems.Cast<ImageItem>().ToList();
        }

        /// <summary>
        /// ファイルがなくなった写真を選択から外す
        /// </summary>
        public void RemoveFileNotExists()
        {
            // Checks only the thumbnail path. ToList collects the matches before removal, so the
            // collection is not changed while it is being enumerated. With no source, missingItems
            // is null, the lifted comparison is false, and nothing happens.
            var missingItems = ItemsSource?.Where(item => !File.Exists(item.ThumbnailPath)).ToList();
            if (missingItems?.Count > 0)
            {
                ItemsSource.RemoveItems(missingItems);
            }
        }

        public void ScrollIntoEndView()
        {
            // An empty list has no last item to scroll to.
            if (SelectedListBox.Items.Count > 0)
            {
                SelectedListBox.ScrollIntoView(SelectedListBox.Items[SelectedListBox.Items.Count - 1]);
            }
        }

        private void DeselectButton_Click(object sender, RoutedEventArgs e)
        {
            RequestToDeselectItems?.Invoke(this, e);
        }
    }
}
