using System.Collections.Specialized;

namespace EPPlus.UI
{
    /// <summary>
    /// DataGridEx.ItemsChanged の通知先
    /// </summary>
    public delegate void ItemsChangedEventHandler(NotifyCollectionChangedEventArgs e);
}
