/*
 * JSON model of a disc size preset. Only the marked members are serialized, and a null name or
 * zero diameter is omitted when writing.
 */
using Newtonsoft.Json;
using System.Windows;

namespace EPPlus.Data
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DiscDiameterPreset
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string name { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int innerDiameter { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int outerDiameter { get; set; }
    }
}
