/*
 * Describes a template's address block as JSON: a group offset plus up to nine text items, each
 * with its own text, font, direction, offset, size and conversion flags. Only members marked
 * JsonProperty are read or written, and members holding null or their default value are left out
 * when writing. Copies go through CopyTo, which builds new lists and new item objects rather than
 * sharing them. IsEmpty tells whether any item holds visible text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    /// <summary>
    /// 宛名・差出人の住所グループ(会社名、部署、役職、住所、名前、メール、電話)
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateAddressGroup : TemplateItemInterface
    {
        /// <summary>
        /// 宛名・差出人の枠内での位置 [left, top]
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> relativeCoordinates { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressItem company { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressItem department { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressItem title { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressItem address1 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressItem address2 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressItem nameSet { get; set; } = null;
        /// <summary>
        /// 会社名があるときの名前の枠
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressItem nameSetCompany { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressItem email { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressItem phone { get; set; } = null;

        public TemplateAddressGroup()
        {
        }
        /// <summary>
        /// A null source gives a group whose members all stay null.
        /// </summary>
        public TemplateAddressGroup(TemplateAddressGroup c) : this()
        {
            if (c == null) return;

            c.CopyTo(this);
        }
        /// <summary>
        /// Every member of dst is overwritten, with null where the source member is null, so
        /// nothing of dst's earlier state remains; a null dst is ignored.
        /// </summary>
        public void CopyTo(TemplateAddressGroup dst)
        {
            if (dst == null) return;
            var src = this;

            // A new list, so changing the copy's offsets leaves the source unchanged.
            dst.relativeCoordinates = (src.relativeCoordinates != null) ? new List<int>(src.relativeCoordinates) : null;
            dst.company = (src.company != null) ? new TemplateAddressItem(src.company) : null;
            dst.department = (src.department != null) ? new TemplateAddressItem(src.department) : null;
            dst.title = (src.title != null) ? new TemplateAddressItem(src.title) : null;
            dst.address1 = (src.address1 != null) ? new TemplateAddressItem(src.address1) : null;
            dst.address2 = (src.address2 != null) ? new TemplateAddressItem(src.address2) : null;
            dst.nameSet = (src.nameSet != null) ? new TemplateAddressItem(src.nameSet) : null;
            dst.nameSetCompany = (src.nameSetCompany != null) ? new TemplateAddressItem(src.nameSetCompany) : null;
            dst.email = (src.email != null) ? new TemplateAddressItem(src.email) : null;
            dst.phone = (src.phone != null) ? new TemplateAddressItem(src.phone) : null;
        }
        /// <summary>
        /// どの項目にも文字がなければ空
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Example: a group whose only set item is company with content "  " counts as
                // empty, because whitespace-only text is no text; null items are skipped.
                foreach (var item in new[] { company, department, title, address1, address2, nameSet, nameSetCompany, email, phone })
                {
                    if ((item != null) && !item.IsEmpty)
                    {
                        // Returns at the first item with text, so the order of the array doesn't
                        // change the result.
                        return false;
                    }
                }
                return true;
            }
        }
    }
    /// <summary>
    /// 住所グループの1項目
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateAddressItem : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string content { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateFontInfo fontInfo { get; set; } = null;
        /// <summary>
        /// "horizontal" または "vertical"
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string layout { get; set; } = null;
        /// <summary>
        /// グループ内での位置 [left, top]
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> relativeCoordinates { get; set; } = null;
        /// <summary>
        /// [width, height]
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> size { get; set; } = null;
        /// <summary>
        /// 全角に変換する
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool convertFullWidth { get; set; }
        /// <summary>
        /// 漢数字に変換する
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool convertChineseNumeral { get; set; }

        public TemplateAddressItem()
        {
        }
        /// <summary>
        /// A null source leaves every member at its default: null references and false flags.
        /// </summary>
        public TemplateAddressItem(TemplateAddressItem c) : this()
        {
            if (c == null) return;

            c.CopyTo(this);
        }
        /// <summary>
        /// Overwrites every member of dst; the content and layout strings are assigned directly
        /// because strings are immutable.
        /// </summary>
        public void CopyTo(TemplateAddressItem dst)
        {
            if (dst == null) return;
            var src = this;

            dst.content = src.content;
            // The font info is rebuilt through its copy constructor instead of being shared with
            // the source.
            dst.fontInfo = (src.fontInfo != null) ? new TemplateFontInfo(src.fontInfo) : null;
            dst.layout = src.layout;
            dst.relativeCoordinates = (src.relativeCoordinates != null) ? new List<int>(src.relativeCoordinates) : null;
            dst.size = (src.size != null) ? new List<int>(src.size) : null;
            // The flags are copied by value; a false flag is left out when the item is written to
            // JSON.
            dst.convertFullWidth = src.convertFullWidth;
            dst.convertChineseNumeral = src.convertChineseNumeral;
        }
        /// <summary>
        /// Only the text decides: null, empty or whitespace-only content is empty, whatever the
        /// font, size or flags.
        /// </summary>
        public bool IsEmpty => String.IsNullOrWhiteSpace(content);
    }
}
