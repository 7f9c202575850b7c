namespace EPPlus.Data
{
    /// <summary>
    /// 印刷情報(WebGL)キャッシュ
    /// </summary>
    public class GoogleAnalytics4PrintData
    {
        // プリント情報
        /// <summary>
        /// プリンターに機器IDを送付
        /// </summary>
        public bool SettingPrinter { get; set; }
        /// <summary>
        /// 印刷用紙サイズに紙種IDを送付
        /// </summary>
        public bool SettingMediaCategory { get; set; }
        /// <summary>
        /// 用紙ふち有無に用紙ふち有無IDを送付
        /// </summary>
        public bool SettingBorderless { get; set; }
        /// <summary>
        /// 給紙方法に給紙方法IDを送付
        /// </summary>
        public bool SettingPaperFeeder { get; set; }
        /// <summary>
        /// 紙種に紙種IDを送付
        /// </summary>
        public bool SettingMediaType { get; set; }
        /// <summary>
        /// 印刷品位に印刷品位IDを送付
        /// </summary>
        public bool SettingPrintQuality { get; set; }
        /// <summary>
        /// 両面印刷に両面印刷ONであれば0を送付
        /// </summary>
        public bool SettingTwoSidePrint { get; set; }
        /// <summary>
        /// 日付書込み撮影日数あり日付書き込みONであれば0を送付
        /// </summary>
        public bool SettingPhotoDate { get; set; }
    }
}
