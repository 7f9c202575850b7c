/*
 * Holds one text item on a template: its content, its kind (wordart, textframe or sendee), box
 * size, centre, angle, scale, layout and alignment, plus nested font and arc settings. Enum
 * properties are written to JSON by name. Ignore handling drops each enum's zero member, zero
 * numbers, false flags and nulls. The five IsDefault flags are only stored and copied by this
 * class. Copying goes through CopyTo, which clones arrays and nested objects and finishes with the
 * base class's fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateMessage : TemplateItemBase , TemplateItemInterface
    {
        public enum Type
        {
            wordart = 0,
            textframe,
            sendee,
        }
        public enum Layout
        {
            horizontal = 0,
            vertical,
        }
        public enum HorizontalPosition
        {
            left= 0,
            center,
            right,
        }
        public enum VerticalPotision
        {
            top = 0,
            center,
            bottom,
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string content { get; set; }
        /// <summary>
        /// StringEnumConverter writes the value as its name, for example "textframe". wordart is
        /// the zero value, so it is omitted and a missing key reads back as wordart; the same holds
        /// for horizontal, left and top below.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Type type { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] size { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateFontInfo fontInfo { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateArcInfo arcInfo { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float[] center { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float angle { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float scale { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Layout layout { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public HorizontalPosition horizontalAlignment { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public VerticalPotision verticalAlignment { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool sizeIsDefault { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool centerIsDefault { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool fontSizeIsDefault { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool fontNameIsDefault { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool fontColorIsDefault { get; set; }

        /// <summary>
        /// These accessors follow the pattern of TemplateArcInfo's size. The getters read 0 when
        /// the array has fewer than two elements. Only the CenterY and Height setters keep an
        /// existing first element when they grow a one-element array.
        /// </summary>
        public float CenterX { get { if (center == null || center.Length < 2) return 0.0f; return center[0]; } set { if (center == null) center = new float[2]; if (center.Length < 2) center = new float[2]; center[0] = value; } }
        public float CenterY { get { if (center == null || center.Length < 2) return 0.0f; return center[1]; } set { if (center == null) center = new float[2]; if (center.Length < 2) center = new float[] { center.Length > 0 ? center[0] : 0.0f, 0.0f }; center[1] = value; } }
        public int Width { get { if (size == null || size.Length < 2) return 0; return size[0]; } set { if (size == null) size = new int[2]; if (size.Length < 2) size = new int[2]; size[0] = value; } }
        public int Height { get { if (size == null || size.Length < 2) return 0; return size[1]; } set { if (size == null) size = new int[2]; if (size.Length < 2) size = new int[] { size.Length > 0 ? size[0] : 0, 0 }; size[1] = value; } }
        /// <summary>
        /// The initializer starts this at 1. Ignore omits only 0, so 1 is written, and a missing
        /// key leaves 1.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int workSpaceNumber { get; set; } = 1;

        public TemplateMessage() : base()
        {

        }

        /// <summary>
        /// A null source leaves a default message whose workSpaceNumber is 1.
        /// </summary>
        public TemplateMessage(TemplateMessage c) : this()
        {
            if (c == null)
                return;
            c.CopyTo(this);
        }
        /// <summary>
        /// Expects item to be a TemplateMessage. Fields are copied one by one, and the nested font
        /// and arc objects are rebuilt through their copy constructors, so the copy can be edited
        /// without touching the source.
        /// </summary>
        public override void CopyTo(TemplateItemBase item)
        {
            if (item == null)
                return;
            var src = this;
            var dst = item as TemplateMessage;
            dst.layout = src.layout;
            dst.content = src.content;
            dst.type = src.type;
            // size and center are reallocated, and a null source array gives null.
            dst.size = null;
            if (src.size != null)
            {
                dst.size = new int[src.size.Length];
                for (var i = 0; i < src.size.Length; i++)
                {
                    dst.size[i] = src.size[i];
                }
            }
            dst.fontInfo = src.fontInfo != null ? new TemplateFontInfo(src.fontInfo) : null;
            dst.center = null;
            if (src.center != null)
            {
                dst.center = new float[src.center.Length];
                for (var i = 0; i < src.center.Length; i++)
                {
                    dst.center[i] = src.center[i];
                }
            }
            dst.angle = src.angle;
            dst.scale = src.scale;
            dst.horizontalAlignment = src.horizontalAlignment;
            dst.verticalAlignment = src.verticalAlignment;
            dst.arcInfo = src.arcInfo != null ? new TemplateArcInfo(src.arcInfo) : null;
            dst.sizeIsDefault = src.sizeIsDefault;
            dst.centerIsDefault = src.centerIsDefault;
            dst.fontSizeIsDefault = src.fontSizeIsDefault;
            dst.fontNameIsDefault = src.fontNameIsDefault;
            dst.fontColorIsDefault = src.fontColorIsDefault;
            dst.workSpaceNumber = src.workSpaceNumber;
            // The base fields are copied last, after every message-specific field.
            base.CopyTo(dst);
        }
    }
}
