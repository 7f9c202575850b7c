namespace EPPlus.Data
{
    /// <summary>
    /// 編集情報
    /// </summary>
    public class EditInfo
    {
        public CardEditInfo cardEditInfo { get; set; }

        public PageEditInfo pageEditInfo { get; set; }
    }

    /// <summary>
    /// ページの編集情報
    /// </summary>
    public class PageEditInfo
    {
    }
}
