namespace EPPlus.UI
{
    /// <summary>
    /// 編集アイテムがクリックされたときの通知。wasSelectedはクリック前に選択されていたか
    /// </summary>
    internal delegate void EditViewItemClickedHandler(EditViewItemBase item, bool wasSelected);
}
