using System.Collections.Generic;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// _search.json of a content group: search keywords and the template files each one finds.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SearchRoot
    {
        public static readonly int CurrentFormatVersion = 1;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int formatVersion { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<Keyword> keywords { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Keyword
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string key { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<DirectoryCategoryName> names { get; set; }
        /// <summary>
        /// Template file names.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string> files { get; set; }

        /// <summary>
        /// The text the keyword combo box shows.
        /// </summary>
        public override string ToString()
        {
            return DirectoryCategoryName.GetName(names);
        }
    }
}
