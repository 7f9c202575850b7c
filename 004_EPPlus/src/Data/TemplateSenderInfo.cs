/*
 * Json.NET data classes describing a sender: TemplateSenderInfo gathers address, name, family
 * members, phone numbers, emails and font. TemplateSenderEditInfo records where each editable
 * sender field sits and what it says, through one TemplateSenderEditItemInfo per field. Every
 * class follows one pattern: a copy constructor that leaves an empty object for a null source and
 * otherwise calls the source's CopyTo on itself. CopyTo overwrites every serialized member of the
 * destination, and an IsEmpty property checks the content-bearing members in a fixed order and
 * stops at the first one with text. Nested objects and lists are rebuilt in CopyTo, so a copy can
 * be edited without touching its source; strings are shared, which is harmless because they are
 * immutable.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    /// <summary>
    /// OptIn restricts serialization to JsonProperty members, so IsEmpty is never written. Ignore
    /// drops members still at their null default.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateSenderInfo : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressInfo addressInfo { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateNameInfo nameInfo { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplateFamilyInfo> familyInfo { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<String> phone { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<String> email { get; set; } = null;
        /// <summary>
        /// Copied along with the rest but plays no part in IsEmpty, so a sender with only font
        /// settings counts as empty.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateFontInfo fontInfo { get; set; } = null;
        public TemplateSenderInfo()
        {
        }
        /// <summary>
        /// A null source leaves all members null.
        /// </summary>
        public TemplateSenderInfo(TemplateSenderInfo c) : this()
        {
            if (c == null) return;

            c.CopyTo(this);
        }
        /// <summary>
        /// Returns without effect when dst is null. Otherwise every member of dst is replaced, with
        /// null when the source member is null, so no earlier data in dst survives. For example,
        /// copying a sender whose phone is null onto one holding ["123"] leaves dst.phone null.
        /// </summary>
        public void CopyTo(TemplateSenderInfo dst)
        {
            if (dst == null) return;
            var src = this;

            dst.addressInfo = (src.addressInfo != null) ? new TemplateAddressInfo(src.addressInfo) : null;
            dst.nameInfo = (src.nameInfo != null) ? new TemplateNameInfo(src.nameInfo) : null;
            // Cleared first so that a null source list also clears the destination. The list is
            // then rebuilt only when the source has one.
            dst.familyInfo = null;
            if (src.familyInfo != null)
            {
                dst.familyInfo = new List<TemplateFamilyInfo>();
                foreach (TemplateFamilyInfo item in src.familyInfo)
                {
                    // Each family entry is copied through its copy constructor. A null entry in
                    // the source becomes an empty TemplateFamilyInfo, because that constructor
                    // returns early on null.
                    dst.familyInfo.Add(new TemplateFamilyInfo(item));
                }
            }
            dst.phone = null;
            if (src.phone != null)
            {
                // A new list holding the same strings, so adding or removing numbers on the copy
                // leaves the source list unchanged. The email list below is rebuilt the same way.
                dst.phone = new List<string>();
                foreach (string item in src.phone)
                {
                    dst.phone.Add(item);
                }
            }
            dst.email = null;
            if (src.email != null)
            {
                dst.email = new List<string>();
                foreach (string item in src.email)
                {
                    dst.email.Add(item);
                }
            }
            dst.fontInfo = (src.fontInfo != null) ? new TemplateFontInfo(src.fontInfo) : null;
        }
        /// <summary>
        /// True when address, name, every family entry, phone and email carry no content, with null
        /// members and lists counting as empty. An address holding only post = "100" makes the
        /// whole sender non-empty. Each block runs only while ret is still true, so later checks
        /// are skipped once content is found.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                bool ret = true;
                if (ret)
                {
                    // A null address is treated as empty and skipped, so a sender with no address
                    // object still passes this step.
                    if ((addressInfo != null) && !addressInfo.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((nameInfo != null) && !nameInfo.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    // A null list, an empty list, or one whose entries all report IsEmpty leaves
                    // ret true.
                    if (familyInfo != null)
                    {
                        foreach (var item in familyInfo)
                        {
                            if (!item.IsEmpty)
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
                if (ret)
                {
                    // Whitespace-only strings count as blank, so ["", "  "] leaves ret true while
                    // ["123"] sets it false.
                    if (phone != null)
                    {
                        foreach (var item in phone)
                        {
                            if (!String.IsNullOrWhiteSpace(item))
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
                if (ret)
                {
                    if (email != null)
                    {
                        foreach (var item in email)
                        {
                            if (!String.IsNullOrWhiteSpace(item))
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
                return ret;
            }
        }
    }
    /// <summary>
    /// Address part of the sender: a postcode string and two address lines, all copied as plain
    /// strings.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateAddressInfo : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string post { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string address1 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string address2 { get; set; } = null;
        public TemplateAddressInfo()
        {
        }
        /// <summary>
        /// A null source leaves post and both address lines null.
        /// </summary>
        public TemplateAddressInfo(TemplateAddressInfo c)
        {
            if (c == null) return;

            c.CopyTo(this);
        }
        /// <summary>
        /// Copies all three strings, null included, so afterwards dst holds exactly the source's
        /// values.
        /// </summary>
        public void CopyTo(TemplateAddressInfo dst)
        {
            if (dst == null) return;
            var src = this;

            dst.post = src.post;
            dst.address1 = src.address1;
            dst.address2 = src.address2;
        }
        /// <summary>
        /// True only when post, address1 and address2 are all null, empty or whitespace.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                bool ret = true;
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(post))
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(address1))
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(address2))
                    {
                        ret = false;
                    }
                }
                return ret;
            }
        }
    }
    /// <summary>
    /// Sender name, held as family name, first name and honorific.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateNameInfo : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string familyName { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string firstName { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string honorific { get; set; } = null;
        public TemplateNameInfo()
        {
        }
        public TemplateNameInfo(TemplateNameInfo c)
        {
            if (c == null) return;

            c.CopyTo(this);
        }
        public void CopyTo(TemplateNameInfo dst)
        {
            if (dst == null) return;
            var src = this;

            dst.familyName = src.familyName;
            dst.firstName = src.firstName;
            dst.honorific = src.honorific;
        }
        /// <summary>
        /// Unlike TemplateSendee.IsEmpty, the honorific counts here, so a name with only an
        /// honorific set is not empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                bool ret = true;
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(familyName))
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(firstName))
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(honorific))
                    {
                        ret = false;
                    }
                }
                return ret;
            }
        }
    }
    /// <summary>
    /// One family member: a given name, an honorific and a family name.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateFamilyInfo : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string name { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string honorific { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string familyName { get; set; } = null;
        public TemplateFamilyInfo()
        {
        }
        public TemplateFamilyInfo(TemplateFamilyInfo c)
        {
            if (c == null) return;

            c.CopyTo(this);
        }
        public void CopyTo(TemplateFamilyInfo dst)
        {
            if (dst == null) return;
            var src = this;

            dst.name = src.name;
            dst.honorific = src.honorific;
            dst.familyName = src.familyName;
        }
        /// <summary>
        /// Becomes false as soon as any one of name, honorific or familyName has non-whitespace
        /// text.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                bool ret = true;
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(name))
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(honorific))
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(familyName))
                    {
                        ret = false;
                    }
                }
                return ret;
            }
        }
    }
    /// <summary>
    /// Layout and content for editing the sender block: a data root id, a font name, and one item
    /// per editable field. Joint names are held in five fixed numbered pairs rather than lists.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateSenderEditInfo : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string dataRootID { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string fontName { get; set; } = null;
        /// <summary>
        /// Each field is a separate TemplateSenderEditItemInfo holding its own position, size, font
        /// size and text.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo address1 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo address2 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo familyName { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo firstName { get; set; } = null;
        /// <summary>
        /// Joint names occupy numbered slots 1 to 5, each a family-name item paired with a
        /// first-name item. There is no slot beyond the fifth.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFamilyName1 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFirstName1 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFamilyName2 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFirstName2 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFamilyName3 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFirstName3 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFamilyName4 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFirstName4 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFamilyName5 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo jointFirstName5 { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo phone { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderEditItemInfo email { get; set; } = null;
        public TemplateSenderEditInfo()
        {
        }
        public TemplateSenderEditInfo(TemplateSenderEditInfo c)
        {
            if (c == null) return;

            c.CopyTo(this);
        }
        /// <summary>
        /// Every item is rebuilt through its copy constructor, so moving or resizing a field on the
        /// copy leaves the source's item unchanged. A null source item sets the destination item to
        /// null.
        /// </summary>
        public void CopyTo(TemplateSenderEditInfo dst)
        {
            if (dst == null) return;
            var src = this;

            dst.dataRootID = src.dataRootID;
            dst.fontName = src.fontName;
            dst.address1 = (src.address1 != null) ? new TemplateSenderEditItemInfo(src.address1) : null;
            dst.address2 = (src.address2 != null) ? new TemplateSenderEditItemInfo(src.address2) : null;
            dst.familyName = (src.familyName != null) ? new TemplateSenderEditItemInfo(src.familyName) : null;
            dst.firstName = (src.firstName != null) ? new TemplateSenderEditItemInfo(src.firstName) : null;
            dst.jointFamilyName1 = (src.jointFamilyName1 != null) ? new TemplateSenderEditItemInfo(src.jointFamilyName1) : null;
            dst.jointFirstName1 = (src.jointFirstName1 !=  null) ? new TemplateSenderEditItemInfo(src.jointFirstName1) : null;
            dst.jointFamilyName2 = (src.jointFamilyName2 !=  null) ? new TemplateSenderEditItemInfo(src.jointFamilyName2) : null;
            dst.jointFirstName2 = (src.jointFirstName2 !=  null) ? new TemplateSenderEditItemInfo(src.jointFirstName2) : null;
            dst.jointFamilyName3 = (src.jointFamilyName3 !=  null) ? new TemplateSenderEditItemInfo(src.jointFamilyName3) : null;
            dst.jointFirstName3 = (src.jointFirstName3 !=  null) ? new TemplateSenderEditItemInfo(src.jointFirstName3) : null;
            dst.jointFamilyName4 = (src.jointFamilyName4 !=  null) ? new TemplateSenderEditItemInfo(src.jointFamilyName4) : null;
            dst.jointFirstName4 = (src.jointFirstName4 !=  null) ? new TemplateSenderEditItemInfo(src.jointFirstName4) : null;
            dst.jointFamilyName5 = (src.jointFamilyName5 !=  null) ? new TemplateSenderEditItemInfo(src.jointFamilyName5) : null;
            dst.jointFirstName5 = (src.jointFirstName5 !=  null) ? new TemplateSenderEditItemInfo(src.jointFirstName5) : null;
            dst.phone = (src.phone != null) ? new TemplateSenderEditItemInfo(src.phone) : null;
            dst.email = (src.email !=  null) ? new TemplateSenderEditItemInfo(src.email) : null;
        }
        /// <summary>
        /// Checks dataRootID and fontName for text, then each item's IsEmpty in declaration order,
        /// stopping at the first non-empty one. Because an item is empty when its content is blank,
        /// an edit info whose items have positions but no text still counts as empty unless
        /// dataRootID or fontName is set.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                bool ret = true;
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(dataRootID))
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(fontName))
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((address1 != null) && !address1.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((address2 != null) && !address2.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((familyName != null) && !familyName.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((firstName != null) && !firstName.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFamilyName1 != null) && !jointFamilyName1.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFirstName1 != null) && !jointFirstName1.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFamilyName2 != null) && !jointFamilyName2.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFirstName2 != null) && !jointFirstName2.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFamilyName3 != null) && !jointFamilyName3.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFirstName3 != null) && !jointFirstName3.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFamilyName4 != null) && !jointFamilyName4.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFirstName4 != null) && !jointFirstName4.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFamilyName5 != null) && !jointFamilyName5.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((jointFirstName5 != null) && !jointFirstName5.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((phone != null) && !phone.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if (ret)
                {
                    if ((email != null) && !email.IsEmpty)
                    {
                        ret = false;
                    }
                }
                return ret;
            }
        }
    }
    /// <summary>
    /// One positioned text field: left, top, width, height and font size as doubles, plus its text.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateSenderEditItemInfo : TemplateItemInterface
    {
        /// <summary>
        /// Ignore omits any of these numbers equal to 0. A field at the origin is written without
        /// left and top and reads back as 0 because that is the initial value.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double left { get; set; } = 0;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double top { get; set; } = 0;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double width { get; set; } = 0;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double height { get; set; } = 0;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double fontSize { get; set; } = 0;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string content { get; set; } = null;

        public TemplateSenderEditItemInfo()
        {
        }

        public TemplateSenderEditItemInfo(TemplateSenderEditItemInfo c)
        {
            if (c == null) return;

            c.CopyTo(this);
        }
        /// <summary>
        /// Copies the five numbers and the text. Since these are value types or strings, dst shares
        /// no mutable state with the source afterwards.
        /// </summary>
        public void CopyTo(TemplateSenderEditItemInfo dst)
        {
            if (dst == null) return;
            var src = this;

            dst.left = src.left;
            dst.top = src.top;
            dst.width = src.width;
            dst.height = src.height;
            dst.fontSize = src.fontSize;
            dst.content = src.content;
        }
        /// <summary>
        /// Depends only on content; geometry and font size are ignored. An item with width 200 and
        /// content "  " counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                bool ret = true;
                if (ret)
                {
                    if (!String.IsNullOrWhiteSpace(content))
                    {
                        ret = false;
                    }
                }
                return ret;
            }
        }
    }
}
