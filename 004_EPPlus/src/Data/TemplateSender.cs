/*
 * Holds the sender block of a template: position, size and scale, layout, a font, a sender info
 * object, a list of edit entries, and the postcode and address groups whose lines carry their own
 * fonts. CopyTo deep-copies each nested object and each list entry through their copy
 * constructors, then copies the base fields. SetFont and SetFontColor push one font name or colour
 * into every address line and postcode. IsEmpty reports whether either group holds content.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateSender : TemplateItemBase ,TemplateItemInterface
    {
        public enum Layout
        {
            horizontal = 0,
            vertical,
        }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float[] center { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] size { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float scale { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Layout layout { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string layoutName { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateFontInfo fontInfo { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSenderInfo senderInfo { get; set; }

        /// <summary>
        /// Populate with DefaultValue(true) makes a missing "show" key load as true, and the value
        /// is still written on save. A sender built with new starts with show false, because the
        /// constructor does not set it.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(true)]
        public bool show { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplateSenderEditInfo> senderEditInfoList { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplatePostcodeGroup postcodeGroup{ get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateAddressGroup addressGroup { get; set; }

        public float CenterX { get { if (center == null || center.Length < 2) return 0.0f; return center[0]; } set { if (center == null) center = new float[2]; if (center.Length < 2) center = new float[2]; center[0] = value; } }
        public float CenterY { get { if (center == null || center.Length < 2) return 0.0f; return center[1]; } set { if (center == null) center = new float[2]; if (center.Length < 2) center = new float[] { center.Length > 0 ? center[0] : 0.0f, 0.0f }; center[1] = value; } }
        /// <summary>
        /// These getters return 0 unless size has two values, and they have no setters.
        /// </summary>
        public int Width { get { if (size == null || size.Length < 2) return 0; return size[0]; } }
        public int Height { get { if (size == null || size.Length < 2) return 0; return size[1]; } }

        /// <summary>
        /// Each scaled value is the raw value times Scale: size {200, 80} with scale 0.5 gives 100
        /// by 40.
        /// </summary>
        public double ScaledWidth { get { return Width * Scale; } }
        public double ScaledHeight { get { return Height * Scale; } }

        /// <summary>
        /// The getter normalises scale in place, overwriting 0 or a negative value with 1. After
        /// any read of Scale, ScaledWidth equals Width, and the serialized scale becomes 1.
        /// </summary>
        public float Scale { get { if (scale <= 0) scale = 1.0f; return scale; } set { scale = value; } }

        public TemplateSender() : base()
        {

        }
        public TemplateSender(TemplateSender c): this()
        {
            if (c == null)
                return;
            c.CopyTo(this);
        }
        /// <summary>
        /// Expects item to be a TemplateSender. Arrays are reallocated, and each nested object is
        /// cloned through its copy constructor.
        /// </summary>
        public override void CopyTo(TemplateItemBase item)
        {
            if (item == null)
                return;
            var src = this;
            var dst = item as TemplateSender;
            dst.center = null;
            if (src.center != null)
            {
                dst.center = new float[src.center.Length];
                for (var i = 0; i < src.center.Length; i++)
                {
                    dst.center[i] = src.center[i];
                }
            }
            dst.size = null;
            if (src.size != null)
            {
                dst.size = new int[src.size.Length];
                for (var i = 0; i < src.size.Length; i++)
                {
                    dst.size[i] = src.size[i];
                }
            }
            dst.scale = src.scale;
            dst.layout = src.layout;
            dst.layoutName = src.layoutName;
            dst.fontInfo= src.fontInfo!=null ? new TemplateFontInfo(src.fontInfo) : null;
            dst.senderInfo = src.senderInfo != null ? new TemplateSenderInfo(src.senderInfo) : null;
            dst.postcodeGroup = src.postcodeGroup != null ? new TemplatePostcodeGroup(src.postcodeGroup) : null;
            dst.addressGroup = src.addressGroup != null ? new TemplateAddressGroup(src.addressGroup) : null;
            dst.show = src.show;
            // Each edit entry is cloned into a new list. When the source list is null, dst's list
            // is left as it was.
            if (src.senderEditInfoList != null)
            {
                dst.senderEditInfoList = new List<TemplateSenderEditInfo>();
                foreach(var ii in src.senderEditInfoList)
                {
                    dst.senderEditInfoList.Add(new TemplateSenderEditInfo(ii));
                }
            }
            base.CopyTo(dst);
        }
        /// <summary>
        /// Needs addressGroup with address1, address2, nameSet, email and phone, and postcodeGroup
        /// with its postcodes, all non-null and each with a fontInfo. If one is missing, a
        /// NullReferenceException is thrown partway, after the earlier lines have already changed.
        /// </summary>
        public void SetFontColor(System.Windows.Media.Color fontColor)
        {
            addressGroup.address1.fontInfo.Color = fontColor;
            addressGroup.address2.fontInfo.Color = fontColor;
            addressGroup.nameSet.fontInfo.Color = fontColor;
            addressGroup.email.fontInfo.Color = fontColor;
            addressGroup.phone.fontInfo.Color = fontColor;
            foreach(var ii in postcodeGroup.postcodes)
            {
                ii.fontInfo.Color = fontColor;
            }
        }
        /// <summary>
        /// Has the same preconditions and visiting order as SetFontColor, but sets fontName instead
        /// of the colour.
        /// </summary>
        public void SetFont(string fontName)
        {
            addressGroup.address1.fontInfo.fontName = fontName;
            addressGroup.address2.fontInfo.fontName = fontName;
            addressGroup.nameSet.fontInfo.fontName = fontName;
            addressGroup.email.fontInfo.fontName = fontName;
            addressGroup.phone.fontInfo.fontName = fontName;
            foreach (var ii in postcodeGroup.postcodes)
            {
                ii.fontInfo.fontName = fontName;
            }
        }
        /// <summary>
        /// Returns true unless a group is present and reports itself non-empty, so null groups
        /// count as empty. The address check is skipped once the postcode group has already decided
        /// the result.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                var result = true;
                if( result && postcodeGroup != null && !postcodeGroup.IsEmpty)
                {
                    result = false;
                }
                if( result && addressGroup != null && !addressGroup.IsEmpty)
                {
                    result = false;
                }
                return result;
            }
        }
    }
}
