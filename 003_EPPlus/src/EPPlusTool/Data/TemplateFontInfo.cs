/*
 * Holds a text element's font settings for JSON: font name, point size, bold and outline flags,
 * and text and outline colours. The colours are kept as int arrays in R, G, B, A order. The Color
 * and OutlineColor properties convert between those arrays and WPF Color values and are excluded
 * from JSON. CopyTo copies scalars directly and gives the target fresh colour arrays, so a copy
 * made through the copy constructor shares no array with its source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace EPPlusTool.Data
{
    /// <summary>
    /// 文字属性
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateFontInfo : TemplateItemInterface
    {
        /// <summary>
        /// フォント名
        /// fonts.jsonにあるname
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public string fontName { get; set; }

        /// <summary>
        /// フォントサイズ(pt)
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float size { get; set; }

        /// <summary>
        /// 標準値　edit
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int[] color { get; set; }

        [JsonIgnore]
        public Color Color
        {
            get
            {
                // Needs exactly four entries; null or any other length gives black. Each int is
                // cast to byte, which in an unchecked context keeps only the low 8 bits, so 300
                // becomes 44. The array {255, 0, 0, 128} gives red with alpha 128.
                if (color != null && color.Length == 4)
                {
                    return Color.FromArgb((byte)color[3], (byte)color[0], (byte)color[1], (byte)color[2]);
                }
                return Colors.Black;
            }
            set
            {
                // Writes R, G, B, A into indexes 0 to 3, the order the getter reads back. A null
                // or shorter array is replaced by a new four-element one.
                if (color == null)
                {
                    color = new int[4];
                }
                if (color.Length < 4)
                {
                    color = new int[4];
                }
                color[0] = value.R;
                color[1] = value.G;
                color[2] = value.B;
                color[3] = value.A;
            }
        }

        /// <summary>
        /// 太文字フラグ(true=太文字,false=太文字ではない)
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool bold { get; set; }

        /// <summary>
        /// 文字の輪郭線のON/OFF
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool outline { get; set; }

        /// <summary>
        /// 標準値　edit
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int[] outlineColor { get; set; }

        [JsonIgnore]
        public Color OutlineColor
        {
            get
            {
                // Same rule as Color: four entries read as R, G, B, A, otherwise black.
                if (outlineColor != null && outlineColor.Length == 4)
                {
                    return Color.FromArgb((byte)outlineColor[3], (byte)outlineColor[0], (byte)outlineColor[1], (byte)outlineColor[2]);
                }
                return Colors.Black;
            }
            set
            {
                if (outlineColor == null)
                {
                    outlineColor = new int[4];
                }
                if (outlineColor.Length < 4)
                {
                    outlineColor = new int[4];
                }
                outlineColor[0] = value.R;
                outlineColor[1] = value.G;
                outlineColor[2] = value.B;
                outlineColor[3] = value.A;
            }
        }

        public TemplateFontInfo()
        {
        }

        /// <summary>
        /// A null source leaves every member at its type default: null name and arrays, size 0 and
        /// both flags false.
        /// </summary>
        public TemplateFontInfo(TemplateFontInfo c)
            : this()
        {
            if (c == null)
            {
                return;
            }

            c.CopyTo(this);
        }

        public void CopyTo(TemplateFontInfo dst)
        {
            if (dst == null)
            {
                return;
            }

            TemplateFontInfo s = this;

            dst.fontName = s.fontName;

            dst.size = s.size;

            // Cleared first so a null source colour also clears dst's. Otherwise a new array of
            // the source's length is filled, so later writes through dst.Color leave the source
            // unchanged.
            dst.color = null;
            if (s.color != null)
            {
                dst.color = new int[s.color.Length];
                for (int i = 0; i < s.color.Length; i++)
                {
                    dst.color[i] = s.color[i];
                }
            }

            dst.bold = s.bold;

            dst.outline = s.outline;

            // Copied the same way as color, regardless of the outline flag: the array is
            // duplicated even when outline is false.
            dst.outlineColor = null;
            if (s.outlineColor != null)
            {
                dst.outlineColor = new int[s.outlineColor.Length];
                for (int i = 0; i < s.outlineColor.Length; i++)
                {
                    dst.outlineColor[i] = s.outlineColor[i];
                }
            }
        }
    }
}
