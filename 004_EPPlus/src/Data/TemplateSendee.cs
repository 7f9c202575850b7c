/*
 * Holds one recipient's placement, postcode and address groups, name fields and saved message JSON
 * for a template, serialized with Json.NET. The copy constructor calls CopyTo, which fills the
 * receiver and then lets the base class copy its own part. SetDatabaseAddress writes a database
 * record's names, address lines, postcode and layout-specific saved messages into the existing
 * groups. SetFontInfo pushes one font name and color into every address item and postcode, and
 * both methods expect addressGroup and postcodeGroup to be populated first. IsEmpty reports
 * whether any name, postcode or address content is present.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace EPPlus.Data
{
    /// <summary>
    /// OptIn means only members marked JsonProperty are written or read, so the computed Width,
    /// Height, Left, Top and IsEmpty never appear in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateSendee : TemplateItemBase , TemplateItemInterface//名前と住所も含む
    {

        /// <summary>
        /// Read as [x, y]. With Ignore, the key is left out of the JSON while the list is null.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> absoluteCoordinates { get; set; } = null;

        /// <summary>
        /// Read as [width, height], with the first element returned by Width and the second by
        /// Height.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> size { get; set; } = null;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplatePostcodeGroup postcodeGroup { get; set; } = null;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressGroup addressGroup { get; set; } = null;

        /// <summary>
        /// Zero is the default, so with the Ignore setting an unset id is omitted from the JSON.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int addressId { get; set; } = 0;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string firstName { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string familyName { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string honorific { get; set; } = null;
        /// <summary>
        /// jointNames, jointHonorifics and jointFamilyNames are parallel lists: SetDatabaseAddress
        /// fills index i of each from the same joint-name entry.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string> jointNames { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string> jointHonorifics { get; set; } = null;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string> jointFamilyNames { get; set; } = null;
        /// <summary>
        /// Raw JSON text stored as a string. SetDatabaseAddress picks the vertical or horizontal
        /// version according to the name set's layout.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string savedTemplateMessagesJson { get; set; } = null;

        /// <summary>
        /// Returns 0 unless size holds at least two values. For size [120, 80], Width is 120 and
        /// Height 80, while [120] gives 0 for both. Left and Top apply the same rule to
        /// absoluteCoordinates.
        /// </summary>
        public int Width { get { if (size == null || size.Count < 2) return (0); return (size[0]); } }
        public int Height { get { if (size == null || size.Count < 2) return (0); return (size[1]); } }
        public int Left { get { if (absoluteCoordinates == null || absoluteCoordinates.Count < 2) return (0); return (absoluteCoordinates[0]); } }
        public int Top { get { if (absoluteCoordinates == null || absoluteCoordinates.Count < 2) return (0); return (absoluteCoordinates[1]); } }

        public TemplateSendee()
        {
        }
        /// <summary>
        /// Copy constructor. A null source leaves every field at its default.
        /// </summary>
        public TemplateSendee(TemplateSendee c ) : this()
        {
            if (c == null) return;

            c.CopyTo(this);
        }

        /// <summary>
        /// The copy assigns the same list instances for coordinates, size and the three joint name
        /// lists, so changes to those lists through one object show in the other. The postcode and
        /// address groups are replaced by new objects built from the source's groups. base.CopyTo
        /// runs last to copy the inherited part.
        /// </summary>
        public override void CopyTo(TemplateItemBase item)
        {
            if(item == null) return;
            var src = this;
            var dst = item as TemplateSendee;

            dst.absoluteCoordinates = src.absoluteCoordinates;
            dst.size = src.size;
            dst.postcodeGroup = (src.postcodeGroup != null) ? new TemplatePostcodeGroup(src.postcodeGroup) :  null;
            dst.addressGroup = (src.addressGroup != null) ? new TemplateAddressGroup(src.addressGroup) : null;
            dst.familyName = src.familyName;
            dst.firstName = src.firstName;
            dst.honorific = src.honorific;
            dst.jointNames = src.jointNames;
            dst.jointHonorifics = src.jointHonorifics;
            dst.jointFamilyNames = src.jointFamilyNames;
            dst.savedTemplateMessagesJson = src.savedTemplateMessagesJson;
            dst.addressId = src.addressId;

            base.CopyTo(dst);
        }
        /// <summary>
        /// Overwrites the name fields, joint name lists, address item contents, postcode and id
        /// from the record. It writes into addressGroup's company, department, title, address1,
        /// address2 and nameSet items and into postcodeGroup rather than creating them, so those
        /// must already exist.
        /// </summary>
        public void SetDatabaseAddress(DatabaseAddress3 address)
        {
            firstName = address.Sendee.FirstName;
            familyName = address.Sendee.FamilyName;
            honorific = address.Sendee.Honorific;
            // Fresh lists are built and assigned, so any previous joint names are replaced rather
            // than appended to. A record with no joint names yields three empty lists, not null.
            List<String> tmp1 = new List<string>();
            List<String> tmp2 = new List<string>();
            List<String> tmp3 = new List<string>();
            foreach (DatabaseJointName2 item in address.JointNames2)
            {
                tmp1.Add(item.FirstName);
                tmp2.Add(item.Honorific);
                tmp3.Add(item.FamilyName);
            }
            jointNames = tmp1;
            jointHonorifics = tmp2;
            jointFamilyNames = tmp3;
            addressGroup.company.content = address.Sendee.CompanyName;
            addressGroup.department.content = address.Sendee.DepartmentName;
            addressGroup.title.content = address.Sendee.PositionName;
            addressGroup.address1.content = address.Address1;
            addressGroup.address2.content = address.Address2;
            addressId = address.DatabaseAddress3Id;

            postcodeGroup.postCode = address.Postcode;
            // Only the exact string "vertical" selects the vertical saved messages. Any other
            // layout value, including null, takes the horizontal ones.
            if (addressGroup.nameSet.layout == "vertical")
            {
                savedTemplateMessagesJson = address.SavedVerticalTemplateMessagesJson;
            }
            else
            {
                savedTemplateMessagesJson = address.SavedHorizontalTemplateMessagesJson;
            }
        }

        /// <summary>
        /// Applies the same font name and color to the six address group items and to every
        /// postcode in postcodeGroup.postcodes.
        /// </summary>
        public void SetFontInfo(string fontName , System.Windows.Media.Color fontColor)
        {
            addressGroup.address1.fontInfo.fontName = fontName;
            addressGroup.address1.fontInfo.Color = fontColor;
            addressGroup.address2.fontInfo.fontName = fontName;
            addressGroup.address2.fontInfo.Color = fontColor;
            addressGroup.company.fontInfo.fontName = fontName;
            addressGroup.company.fontInfo.Color = fontColor;
            addressGroup.department.fontInfo.fontName = fontName;
            addressGroup.department.fontInfo.Color = fontColor;
            addressGroup.nameSet.fontInfo.fontName = fontName;
            addressGroup.nameSet.fontInfo.Color = fontColor;
            addressGroup.title.fontInfo.fontName = fontName;
            addressGroup.title.fontInfo.Color = fontColor;
            foreach(TemplatePostcode tppc in postcodeGroup.postcodes)
            {
                tppc.fontInfo.fontName = fontName;
                tppc.fontInfo.Color = fontColor;
            }
        }
        public string GetNameSetFontName()
        {
            return (addressGroup.nameSet.fontInfo.fontName);
        }
        public System.Windows.Media.Color GetNameSetFontColor()
        {
            return (addressGroup.nameSet.fontInfo.Color);
        }
        /// <summary>
        /// True only when family name, first name, every joint family name and every joint name are
        /// null or whitespace, and each group is either null or reports itself empty. Honorifics,
        /// addressId, coordinates, size and savedTemplateMessagesJson are not considered, so a
        /// sendee with only an honorific still counts as empty. Each check runs only while ret is
        /// still true, so the first content found ends the search.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                bool ret = true;
                if(ret)
                {
                    if(!String.IsNullOrWhiteSpace(familyName))
                    {
                        ret = false;
                    }
                }
                if(ret)
                {
                    if(!String.IsNullOrWhiteSpace(firstName))
                    {
                        ret = false;
                    }
                }
                if(ret)
                {
                    if(jointFamilyNames != null)
                    {
                        foreach(var item in jointFamilyNames)
                        {
                            if(!String.IsNullOrWhiteSpace(item))
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
                if(ret)
                {
                    if (jointNames != null)
                    {
                        foreach (var item in jointNames)
                        {
                            if (!String.IsNullOrWhiteSpace(item))
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
                if(ret)
                {
                    if((postcodeGroup != null) && !postcodeGroup.IsEmpty)
                    {
                        ret = false;
                    }
                }
                if(ret)
                {
                    if((addressGroup != null) && !addressGroup.IsEmpty)
                    {
                        ret = false;
                    }
                }
                return(ret);
            }
        }
    }
}
