namespace EPPlus.Data
{
    /// <summary>
    /// A driver setting as its id and the name the driver gives it.
    /// </summary>
    public class DisplayNameValuePair
    {
        public string DisplayName { get; set; }
        public int Value { get; set; }
    }
}
