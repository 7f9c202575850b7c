using System;
using System.Collections.Generic;
using System.Linq;
using EPPlus.Util;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// updateinfo.json: the content groups (directories) the server offers.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UpdateInfoRoot
    {
        public static readonly int CurrentVersion = 1;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int version { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<UpdateInfo> directories { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class UpdateInfo
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string directory { get; set; }
        /// <summary>
        /// Compared as text: any change is an update.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string version { get; set; }
        /// <summary>
        /// Region codes the group is offered in; null means everywhere.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string> countries { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool notUpdate { get; set; }
        /// <summary>
        /// Download size in bytes.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long size { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<DirectoryCategoryName> names { get; set; }

        public string Name => DirectoryCategoryName.GetName(names);
    }

    /// <summary>
    /// updatepostcode.json: the postcode list offered for download.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UpdatepostcodeRoot
    {
        public static readonly int CurrentVersion = 1;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int formatVersion { get; set; }
        /// <summary>
        /// Data version, a number written as text (e.g. "1.2").
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string version { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string> countries { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long size { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<DirectoryCategoryName> names { get; set; }

        public string Name => DirectoryCategoryName.GetName(names);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class DirectoryCategoryName
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string lang { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string name { get; set; }

        /// <summary>
        /// The name in the UI language, else the English one (both matched ignoring case); null
        /// when there is neither.
        /// </summary>
        internal static string GetName(List<DirectoryCategoryName> names)
        {
            if (names == null)
            {
                return null;
            }
            string uiLang = LanguageUtil.GetMivolixLanguageCode();
            DirectoryCategoryName found = names.FirstOrDefault(n => String.Compare(n.lang, uiLang, true) == 0)
                ?? names.FirstOrDefault(n => String.Compare(n.lang, LanguageUtil.DEFAULT_MIVOLIX_LANGUAGE_CODE, true) == 0);
            return found?.name;
        }
    }
}
