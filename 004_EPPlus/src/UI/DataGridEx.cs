/*
 * Extends DataGrid so that, after the base grid handles a change to its items, subscribers to
 * ItemsChanged receive the same change arguments.
 */
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Windows;

namespace EPPlus.UI
{
    class DataGridEx : DataGrid
    {
        public event ItemsChangedEventHandler ItemsChanged;

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ItemsChanged?.Invoke(e);
        }
    }
}
