/*
 * A ListBox that raises ItemClick on every left-button release over an item, including the item
 * that is already selected, which SelectionChanged would not report.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// カテゴリの縦並びメニュー。項目をクリックするたびに ItemClick を通知する（選択中の項目の再クリックも含む）。
    /// </summary>
    public class HamburgerMenu : ListBox
    {
        public class ItemClickEventArgs : EventArgs
        {
            public object ClickedItem { get; }

            public ItemClickEventArgs(object clickedItem)
            {
                ClickedItem = clickedItem;
            }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>
        /// 選択はボタンを押したときに変わるので、離したときには選択済みの項目を通知できる
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // ContainerFromElement walks up from the element under the pointer to its ListBoxItem;
            // a release over empty space or outside any item raises nothing.
            base.OnPreviewMouseLeftButtonUp(e);

            if (ContainerFromElement(this, e.OriginalSource as DependencyObject) is ListBoxItem item)
            {
                // Handlers get the data item, not the container.
                ItemClick?.Invoke(this, new ItemClickEventArgs(ItemContainerGenerator.ItemFromContainer(item)));
            }
        }
    }
}
