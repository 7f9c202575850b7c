/*
 * Builds the GA4 custom parameters for a notice: its id, how it was shown, whether it was read and
 * where its link pointed, each under a fixed key. Enum values are mapped to fixed strings and a
 * missing redirect becomes "None", so only the id can reach AddIfNotNull as null.
 */
namespace EPPlus.Util
{
    public class AnalyticsInformationInfo
    {
        /// <summary>
        /// お知らせID
        /// </summary>
        public string InfoId { get; set; }
        /// <summary>
        /// お知らせ表示の区分
        /// </summary>
        public InformationTypeForGA4 InfoType { get; set; }
        /// <summary>
        /// お知らせを読んだかどうか
        /// </summary>
        public InformationReadForGA4 InfoRead { get; set; }
        /// <summary>
        /// リンクを持っていたお知らせの場合、リンク先
        /// </summary>
        public string InfoRedirect { get; set; }

        private static string CustomParamKey_InfoID = "info_id";
        private static string CustomParamKey_InfoType = "info_type";
        private static string CustomParamKey_InfoRead = "info_read";
        private static string CustomParamKey_InfoRedirect = "info_redirect";

        private static string InfoType_PopUp = "PopUp";
        private static string InfoType_Menu = "Menu";

        private static string InfoRead_NotRead = "NotRead";
        private static string InfoRead_Read = "Read";

        private static string InfoRedirect_Default = "None";
        
        public System.Collections.Generic.Dictionary<string, object> sendParams()
        {
            var param = new CustomDictionary<string, object>();
            // InfoId goes in unchanged, while the other three values come from getters that never
            // return null.
            param.AddIfNotNull(CustomParamKey_InfoID, InfoId);
            param.AddIfNotNull(CustomParamKey_InfoType, GetInfoTypeValue());
            param.AddIfNotNull(CustomParamKey_InfoRead, GetInfoReadValue());
            param.AddIfNotNull(CustomParamKey_InfoRedirect, GetInfoRedirectValue());

            return param;
        }

        private string GetInfoTypeValue()
        {
            if(InfoType == InformationTypeForGA4.PopUp)
            {
                return InfoType_PopUp;
            }
            else if(InfoType == InformationTypeForGA4.Menu)
            {
                return InfoType_Menu;
            }
            else
            {
                // Any InfoType other than PopUp or Menu is sent as an empty string rather than
                // left out.
                return "";
            }
        }

        private string GetInfoReadValue()
        {
            if (InfoRead == InformationReadForGA4.NotRead)
            {
                return InfoRead_NotRead;
            }
            else if (InfoRead == InformationReadForGA4.Read)
            {
                return InfoRead_Read;
            }
            else
            {
                // Likewise, a read state other than NotRead or Read is sent as an empty string.
                return "";
            }
        }

        private string GetInfoRedirectValue()
        {
            // A notice without a link, whether null or empty, is reported as "None", so the
            // info_redirect key always has a value.
            if(string.IsNullOrEmpty(this.InfoRedirect))
            {
                return InfoRedirect_Default;
            }
            else
            {
                return InfoRedirect;
            }
        }
    }
}
