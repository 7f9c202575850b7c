/*
 * Holds the driver message text that PrintManager fills in when it sets up disc printing.
 */
namespace EPPlus.Data
{
    public class DriverMessage
    {
        public string DiscModeMessage { get; set; }
    }
}
