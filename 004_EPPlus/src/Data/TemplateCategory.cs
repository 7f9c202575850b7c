using System.Collections.Generic;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// One category of an _info.json (templates, stamps or backgrounds).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateCategory
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string id { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string function { get; set; }
        /// <summary>
        /// True for a category shown at the top level.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool root { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int priority { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<DirectoryCategoryName> names { get; set; }
        /// <summary>
        /// Image file names under &lt;type dir&gt;/infofiles/&lt;id&gt;/.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string thumbnail { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string sampleImage { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string> subids { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplateContentInfo> objects { get; set; }

        /// <summary>
        /// Name in the UI language, else in English; null when neither is given.
        /// </summary>
        public virtual string Name => DirectoryCategoryName.GetName(names);

        public bool HasSubCategory => subids != null && subids.Count > 0;
    }

    /// <summary>
    /// One file of a category. DirPath and isDownloadContents are set by the loader, not read from
    /// the file.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateContentInfo
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string fileName { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string> paperSizeIds { get; set; }

        /// <summary>
        /// Base folder the category was loaded from.
        /// </summary>
        public string DirPath { get; set; }
        /// <summary>
        /// The file itself is fetched from the server when it is chosen.
        /// </summary>
        public bool isDownloadContents { get; set; }
    }
}
