namespace EPPlus.Data
{
    /// <summary>
    /// Print settings that EPPlusTool writes as XML and passes with /set:, read back by
    /// PrintManager.LoadSettingsData.
    /// </summary>
    public class SettingsData
    {
        public string QueueName { get; set; }
        public bool NoMargin { get; set; }
        public DisplayNameValuePair PaperSize { get; set; }
        public DisplayNameValuePair FeedSource { get; set; }
        public DisplayNameValuePair MediaType { get; set; }
        public DisplayNameValuePair Quality { get; set; }

        /// <summary>
        /// The settings can be applied only with a queue name and all four choices.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(QueueName)
                && PaperSize != null
                && FeedSource != null
                && MediaType != null
                && Quality != null;
        }
    }
}
