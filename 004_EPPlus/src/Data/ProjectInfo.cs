/*
 * JSON models for project metadata: app version, format and edit information. CardEditInfo stores
 * its edit mode as the enum name text, "OneSide" or "TwoSide", not as a number.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    class ProjectInfo
    {
        public string appVersion { get; set; }

        public FormatInfo formatInfo { get; set; }
        
        /// <summary>
        /// Starts as a new object, so it is non-null unless deserialized JSON sets it to null.
        /// </summary>
        public EditInfo editInfo { get; set; } = new EditInfo();
    }

    /// <summary>
    /// 作成物の編集情報
    /// </summary>
    public class CardEditInfo
    {
        /// <summary>
        /// 編集モード
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public CardSide editMode { get; set; }

        /// <summary>
        /// 作成物の編集面
        /// </summary>
        public enum CardSide
        {
            /// <summary>
            /// 片面
            /// </summary>
            OneSide,
            /// <summary>
            /// 両面
            /// </summary>
            TwoSide
        }
    }

}
