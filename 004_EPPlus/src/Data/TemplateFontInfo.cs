/*
 * Defines JSON-serializable style records for text: font settings, arc sizing, shadow colour and
 * offset arrays, and shadow effect parameters. Each class serializes opt-in, property by property.
 * Most properties are left out of the JSON when they hold their type's default, so stored JSON
 * lists only the values that differ. The font, outline and shadow-info colours are stored as int
 * arrays in R, G, B, A order and exposed as WPF Color through wrapper properties. Every class has
 * a copy constructor that runs the default constructor and then CopyTo, which reallocates arrays
 * and nested objects so a copy shares no mutable state with its source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    /// <summary>
    /// Under Ignore handling, false flags, zero sizes and spacings, and null arrays or objects are
    /// not written, and a missing key reads back as that same default.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateFontInfo :TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string fontName { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float size { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] color { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool bold { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool italic { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool underline { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool outline { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] outlineColor { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool shadow { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateShadowInfo shadowInfo { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int characterSpacing { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int lineSpacing { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double minSize { get; set; }

        /// <summary>
        /// Reads color as ARGB from an R, G, B, A array: {255, 0, 0, 128} gives FromArgb(128, 255,
        /// 0, 0), which is half-transparent red. Only an array of exactly four elements is read;
        /// null or any other length returns Black. The setter replaces a null or shorter array with
        /// a fresh four-element one, and writes into a longer array in place.
        /// </summary>
        public System.Windows.Media.Color Color { get { if (color != null && color.Length == 4) return System.Windows.Media.Color.FromArgb((byte)color[3], (byte)color[0], (byte)color[1], (byte)color[2]); return System.Windows.Media.Colors.Black; } set { if (color == null) color = new int[4]; if (color.Length < 4) color = new int[4]; color[0] = value.R; color[1] = value.G; color[2] = value.B; color[3] = value.A; } }
        /// <summary>
        /// Uses the same channel order and the same Black fallback as Color, applied to
        /// outlineColor.
        /// </summary>
        public System.Windows.Media.Color OutlineColor { get { if (outlineColor != null && outlineColor.Length == 4) return System.Windows.Media.Color.FromArgb((byte)outlineColor[3], (byte)outlineColor[0], (byte)outlineColor[1], (byte)outlineColor[2]); return System.Windows.Media.Colors.Black; } set { if (outlineColor == null) outlineColor = new int[4]; if (outlineColor.Length < 4) outlineColor = new int[4]; outlineColor[0] = value.R; outlineColor[1] = value.G; outlineColor[2] = value.B; outlineColor[3] = value.A; } }

        public TemplateFontInfo() : base()
        {
        }

        /// <summary>
        /// A null source leaves the default-constructed state, with every field at its type
        /// default.
        /// </summary>
        public TemplateFontInfo(TemplateFontInfo c) : this()
        {
            if (c == null)
                return;
            c.CopyTo(this);
        }
        /// <summary>
        /// Copies every serialized field into dst. A null dst makes the call a no-op.
        /// </summary>
        public void CopyTo(TemplateFontInfo dst)
        {
            if (dst == null)
                return;
            var src = this;
            dst.fontName = src.fontName;
            dst.size = src.size;
            // The array is reallocated rather than assigned, so later edits to one object's colour
            // do not show in the other. A null source array yields a null copy.
            dst.color = null;
            if (src.color != null)
            {
                dst.color = new int[src.color.Length];
                for (var i = 0; i < src.color.Length; i++)
                {
                    dst.color[i] = src.color[i];
                }
            }
            dst.bold = src.bold;
            dst.italic = src.italic;
            dst.underline = src.underline;
            dst.outline = src.outline;
            dst.outlineColor = null;
            if (src.outlineColor != null)
            {
                dst.outlineColor = new int[src.outlineColor.Length];
                for (var i = 0; i < src.outlineColor.Length; i++)
                {
                    dst.outlineColor[i] = src.outlineColor[i];
                }
            }
            dst.shadow = src.shadow;
            dst.shadowInfo = null;
            // The shadow settings are duplicated through their copy constructor for the same
            // reason. A null source leaves dst.shadowInfo null.
            dst.shadowInfo = src.shadowInfo != null ? new TemplateShadowInfo(src.shadowInfo) : null;
            dst.characterSpacing = src.characterSpacing;
            dst.lineSpacing = src.lineSpacing;
            dst.minSize = src.minSize;
        }
    }

    /// <summary>
    /// Holds arc sizing, with width at size index 0 and height at index 1, plus an angle range and
    /// an invert flag.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateArcInfo : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float[] size { set; get; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double startAngle { set; get; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double endAngle { set; get; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool invert { set; get; }

        /// <summary>
        /// Both getters return 0 unless size has at least two elements. The Width setter replaces a
        /// null or one-element array with a zeroed pair, while the Height setter keeps an existing
        /// first value. From {40}, setting Height to 10 gives {40, 10}, but setting Width to 10
        /// gives {10, 0}. Arrays longer than two are written in place.
        /// </summary>
        public float Width { get { if (size == null || size.Length < 2) return 0.0f; return size[0]; } set { if (size == null) size = new float[2]; if (size.Length < 2) size = new float[2]; size[0] = value; } }
        public float Height { get { if (size == null || size.Length < 2) return 0.0f; return size[1]; } set { if (size == null) size = new float[2]; if (size.Length < 2) size = new float[] { size.Length > 0 ? size[0] : 0.0f, 0.0f }; size[1] = value; } }

        public TemplateArcInfo() : base()
        {
        }

        public TemplateArcInfo(TemplateArcInfo c) : this()
        {
            if (c == null)
                return;
            c.CopyTo(this);
        }
        public void CopyTo(TemplateArcInfo dst)
        {
            if (dst == null)
                return;
            var src = this;
            dst.size = null;
            if (src.size != null)
            {
                dst.size = new float[src.size.Length];
                for (var i = 0; i < src.size.Length; i++)
                {
                    dst.size[i] = src.size[i];
                }
            }
            dst.startAngle = src.startAngle;
            dst.endAngle = src.endAngle;
            dst.invert = src.invert;
        }
    }
    /// <summary>
    /// Holds colour and offset arrays for a shadow. The lengths of these arrays are not checked
    /// anywhere in this class.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateShadow : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] color { set; get; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] offset { set; get; }

        public TemplateShadow() : base()
        {
        }

        public TemplateShadow(TemplateShadow c) : this()
        {
            if (c == null)
                return;
            c.CopyTo(this);
        }
        /// <summary>
        /// Duplicates both arrays element by element. A null source array becomes null in dst.
        /// </summary>
        public void CopyTo(TemplateShadow dst)
        {
            if (dst == null)
                return;
            var src = this;
            dst.color = null;
            if (src.color != null)
            {
                dst.color = new int[src.color.Length];
                for (var i = 0; i < src.color.Length; i++)
                {
                    dst.color[i] = src.color[i];
                }
            }
            dst.offset = null;
            if (src.offset != null)
            {
                dst.offset = new int[src.offset.Length];
                for (var i = 0; i < src.offset.Length; i++)
                {
                    dst.offset[i] = src.offset[i];
                }
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateShadowInfo : TemplateItemInterface
    {
        /// <summary>
        /// blur, offset and angle use Include so that a value of zero is still written. Without it,
        /// a stored 0 would be missing from the JSON and the constructor's defaults (5, 2 and 135)
        /// would return on load.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int blur { set; get; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int offset { set; get; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float angle { set; get; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] color { get; set; }

        /// <summary>
        /// Uses the same R, G, B, A encoding as the font colours, but falls back to Gray when color
        /// is not exactly four elements.
        /// </summary>
        public System.Windows.Media.Color ShadowColor { get { if (color != null && color.Length == 4) return System.Windows.Media.Color.FromArgb((byte)color[3], (byte)color[0], (byte)color[1], (byte)color[2]); return System.Windows.Media.Colors.Gray; } set { if (color == null) color = new int[4]; if (color.Length < 4) color = new int[4]; color[0] = value.R; color[1] = value.G; color[2] = value.B; color[3] = value.A; } }

        /// <summary>
        /// The defaults are set here, so an object created by the JSON reader starts from them
        /// before stored values overwrite them. Setting ShadowColor fills color with Gray's
        /// components {128, 128, 128, 255}.
        /// </summary>
        public TemplateShadowInfo() : base()
        {
            blur = 5;
            offset = 2;
            angle = 135.0f;
            ShadowColor = System.Windows.Media.Colors.Gray;
        }

        public TemplateShadowInfo(TemplateShadowInfo c) : this()
        {
            if (c == null)
                return;
            c.CopyTo(this);
        }
        public void CopyTo(TemplateShadowInfo dst)
        {
            if (dst == null)
                return;
            var src = this;
            dst.blur = src.blur;
            dst.offset = src.offset;
            dst.angle = src.angle;
            // A null source colour leaves dst.color null, so ShadowColor on the copy then reads
            // Gray.
            dst.color = null;
            if (src.color != null)
            {
                dst.color = new int[src.color.Length];
                for (var i = 0; i < src.color.Length; i++)
                {
                    dst.color[i] = src.color[i];
                }
            }
        }
    }
}
