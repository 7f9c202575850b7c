namespace EPPlus.UI
{
    /// <summary>
    /// 画像一覧の表示方法（サムネイルを並べる / 1行に1枚）
    /// </summary>
    public enum ImageBrowserViewModeEnum
    {
        Symbol,
        List
    }
}
