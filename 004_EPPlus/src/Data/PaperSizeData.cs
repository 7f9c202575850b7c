namespace EPPlus.Data
{
    /// <summary>
    /// カスタムテンプレートの用紙（用紙IDと表示名）
    /// </summary>
    public class PaperSizeData
    {
        public PaperSizeData(string paperSizeId, string name)
        {
            PaperSizeId = paperSizeId;
            Name = name;
        }

        /// <summary>
        /// 用紙ID（テンプレートの paperSizeId）
        /// </summary>
        public string PaperSizeId { get; }

        /// <summary>
        /// プリンタドライバの用紙名
        /// </summary>
        public string Name { get; }
    }
}
