/*
 * Maps the template's postcode elements to JSON: a group holding the whole code and one
 * TemplatePostcode per digit, each with its own font info. Only members marked JsonProperty are
 * serialized, and null or default values are left out. Both classes copy deeply: the copy
 * constructors and CopyTo create new digit and font objects instead of sharing them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    /// <summary>
    /// 郵便番号グループ
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplatePostcodeGroup : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string postCode { get; set; } = null;
        /// <summary>
        /// 郵便番号の各桁
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplatePostcode> postcodes { get; set; } = null;

        public TemplatePostcodeGroup()
        {
        }
        public TemplatePostcodeGroup(TemplatePostcodeGroup c) : this()
        {
            // A null source leaves a new group with both members null.
            if (c == null) return;

            c.CopyTo(this);
        }
        public void CopyTo(TemplatePostcodeGroup dst)
        {
            if (dst == null) return;
            var src = this;

            dst.postCode = src.postCode;
            // Reset first, so a source with no digit list also clears any digits dst already held.
            dst.postcodes = null;
            if (src.postcodes != null)
            {
                dst.postcodes = new List<TemplatePostcode>();
                foreach (var item in src.postcodes)
                {
                    dst.postcodes.Add(new TemplatePostcode(item));
                }
            }
        }
        /// <summary>
        /// A code of only whitespace counts as empty too; the digit list is not checked.
        /// </summary>
        public bool IsEmpty => String.IsNullOrWhiteSpace(postCode);
    }
    /// <summary>
    /// 郵便番号の1桁
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplatePostcode : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateFontInfo fontInfo { get; set; } = null;

        public TemplatePostcode()
        {
        }
        public TemplatePostcode(TemplatePostcode c) : this()
        {
            if (c == null) return;

            c.CopyTo(this);
        }
        public void CopyTo(TemplatePostcode dst)
        {
            if (dst == null) return;

            dst.fontInfo = (fontInfo != null) ? new TemplateFontInfo(fontInfo) : null;
        }
    }
}
