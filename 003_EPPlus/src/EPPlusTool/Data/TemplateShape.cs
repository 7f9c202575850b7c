/*
 * Describes a background shape (rectangle, rounded rectangle, ellipse or line) for JSON. It holds
 * the centre, radii, size, outline width and colour, fill flag and colour, angle, scale and
 * maximum scale. Paired accessors such as CenterX, RadiusY or Width wrap the two-element arrays.
 * FillColor and OutlineColor convert four-int R, G, B, A arrays to WPF colours. None of these
 * accessors reach JSON. CopyTo makes a deep copy with fresh arrays and also carries zindex and
 * itemId from TemplateItemBase.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace EPPlusTool.Data
{
    /// <summary>
    /// 背景物　属性
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateShape : TemplateItemBase, TemplateItemInterface
    {
        /// <summary>
        /// 背景物の種類
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Kind type { get; set; }
        /// <summary>
        /// Written as the member name. rect is the zero value and the result when type is missing
        /// from JSON.
        /// </summary>
        public enum Kind
        {
            /// <summary>
            /// 矩形
            /// </summary>
            rect,
            /// <summary>
            /// 角丸矩形
            /// </summary>
            roundrect,
            /// <summary>
            /// 楕円
            /// </summary>
            circle,
            /// <summary>
            /// 線
            /// </summary>
            line,
        }

        /// <summary>
        /// 中心位置
        /// [0]:x座標,[1]:y座標,
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float[] center { get; set; }

        [JsonIgnore]
        public float CenterX
        {
            get
            {
                // Both coordinates must exist, so {40} reads as 0.
                if (center == null || center.Length < 2)
                {
                    return 0;
                }
                return center[0];
            }
            set
            {
                if (center == null)
                {
                    center = new float[2];
                }
                // A null or shorter array becomes a new two-element array. A longer one keeps its
                // extra entries, and only index 0 changes.
                if (center.Length < 2)
                {
                    center = new float[2];
                }
                center[0] = value;
            }
        }

        [JsonIgnore]
        public float CenterY
        {
            get
            {
                if (center == null || center.Length < 2)
                {
                    return 0;
                }
                return center[1];
            }
            set
            {
                if (center == null)
                {
                    center = new float[2];
                }
                // Keeps x when widening: {40} becomes {40, 0}, then y is written.
                if (center.Length < 2)
                {
                    float cx = center.Length > 0 ? center[0] : 0f;
                    center = new float[] { cx, 0f };
                }
                center[1] = value;
            }
        }

        /// <summary>
        /// 半径
        /// [0]:X方向の半径,[1]:Y方向の半径,
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float[] radius { get; set; }

        [JsonIgnore]
        public float RadiusX
        {
            get
            {
                // Radii follow the same two-element rule as center, so a one-element array reads
                // as 0.
                if (radius == null || radius.Length < 2)
                {
                    return 0;
                }
                return radius[0];
            }
            set
            {
                if (radius == null)
                {
                    radius = new float[2];
                }
                if (radius.Length < 2)
                {
                    radius = new float[2];
                }
                radius[0] = value;
            }
        }

        [JsonIgnore]
        public float RadiusY
        {
            get
            {
                if (radius == null || radius.Length < 2)
                {
                    return 0;
                }
                return radius[1];
            }
            set
            {
                if (radius == null)
                {
                    radius = new float[2];
                }
                if (radius.Length < 2)
                {
                    // Widening keeps the X radius: {6} becomes {6, 0} before the Y radius is
                    // written.
                    float rx = radius.Length > 0 ? radius[0] : 0f;
                    radius = new float[] { rx, 0f };
                }
                radius[1] = value;
            }
        }

        /// <summary>
        /// サイズ
        /// [0]:幅,[1]:高さ,
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int[] size { get; set; }

        [JsonIgnore]
        public int Width
        {
            get
            {
                // Integer counterpart of the centre accessors: it reads 0 unless both width and
                // height exist.
                if (size == null || size.Length < 2)
                {
                    return 0;
                }
                return size[0];
            }
            set
            {
                if (size == null)
                {
                    size = new int[2];
                }
                if (size.Length < 2)
                {
                    size = new int[2];
                }
                size[0] = value;
            }
        }

        [JsonIgnore]
        public int Height
        {
            get
            {
                if (size == null || size.Length < 2)
                {
                    return 0;
                }
                return size[1];
            }
            set
            {
                if (size == null)
                {
                    size = new int[2];
                }
                if (size.Length < 2)
                {
                    // Keeps an existing width, so {120} becomes {120, 0} before the height is
                    // written.
                    int w = size.Length > 0 ? size[0] : 0;
                    size = new int[] { w, 0 };
                }
                size[1] = value;
            }
        }

        /// <summary>
        /// 枠線の幅の標準値　単位はpix
        /// 倍率はかけない
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public double outlineWidth { get; set; }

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
                // Needs exactly four entries, read as R, G, B, A; any other length gives black.
                // {0, 0, 255, 255} gives opaque blue.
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
                // Stores R, G, B, A at indexes 0 to 3. A null or shorter array is replaced by a
                // new four-element one, and longer ones keep their extra entries.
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

        /// <summary>
        /// 塗りつぶし
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool isfill { get; set; }

        /// <summary>
        /// 標準値　edit
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int[] fillColor { get; set; }

        [JsonIgnore]
        public Color FillColor
        {
            get
            {
                // Falls back to black the same way as OutlineColor, whatever isfill says, so a
                // shape without a fill colour still reports black.
                if (fillColor != null && fillColor.Length == 4)
                {
                    return Color.FromArgb((byte)fillColor[3], (byte)fillColor[0], (byte)fillColor[1], (byte)fillColor[2]);
                }
                return Colors.Black;
            }
            // Writing FillColor leaves isfill as it was; the flag has to be set separately.
            set
            {
                if (fillColor == null)
                {
                    fillColor = new int[4];
                }
                if (fillColor.Length < 4)
                {
                    fillColor = new int[4];
                }
                fillColor[0] = value.R;
                fillColor[1] = value.G;
                fillColor[2] = value.B;
                fillColor[3] = value.A;
            }
        }

        /// <summary>
        /// 表示角度
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float angle { get; set; }

        /// <summary>
        /// 全体の倍率
        /// 引き伸ばしの考慮は無し
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float scale { get; set; }

        /// <summary>
        /// 拡大できる最大の倍率
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float maxScale { get; set; }

        /// <summary>
        /// Leaves every array null, so the wrapping accessors read 0 or black until values are set.
        /// </summary>
        public TemplateShape()
        {
        }

        /// <summary>
        /// A null source leaves every member at its default.
        /// </summary>
        public TemplateShape(TemplateShape c)
            : this()
        {
            if (c == null)
            {
                return;
            }

            c.CopyTo(this);
        }

        /// <summary>
        /// Copies scalars directly and rebuilds each array at the source's length, so dst shares no
        /// array with this object. A null dst is ignored.
        /// </summary>
        public void CopyTo(TemplateShape dst)
        {
            if (dst == null)
            {
                return;
            }

            TemplateShape s = this;

            dst.type = s.type;

            dst.outlineWidth = s.outlineWidth;

            // Each array is cleared first so a null source value also clears dst's old array.
            dst.outlineColor = null;
            if (s.outlineColor != null)
            {
                dst.outlineColor = new int[s.outlineColor.Length];
                for (int i = 0; i < s.outlineColor.Length; i++)
                {
                    dst.outlineColor[i] = s.outlineColor[i];
                }
            }

            dst.isfill = s.isfill;

            dst.fillColor = null;
            if (s.fillColor != null)
            {
                dst.fillColor = new int[s.fillColor.Length];
                for (int i = 0; i < s.fillColor.Length; i++)
                {
                    dst.fillColor[i] = s.fillColor[i];
                }
            }

            dst.center = null;
            if (s.center != null)
            {
                dst.center = new float[s.center.Length];
                for (int i = 0; i < s.center.Length; i++)
                {
                    dst.center[i] = s.center[i];
                }
            }

            dst.radius = null;
            if (s.radius != null)
            {
                dst.radius = new float[s.radius.Length];
                for (int i = 0; i < s.radius.Length; i++)
                {
                    dst.radius[i] = s.radius[i];
                }
            }

            dst.size = null;
            if (s.size != null)
            {
                dst.size = new int[s.size.Length];
                for (int i = 0; i < s.size.Length; i++)
                {
                    dst.size[i] = s.size[i];
                }
            }

            dst.angle = s.angle;
            dst.scale = s.scale;
            // maxScale is copied as it is; the copy does not limit scale to it.
            dst.maxScale = s.maxScale;

            // zindex and itemId come from TemplateItemBase. The copy keeps the source's itemId.
            dst.zindex = s.zindex;
            dst.itemId = s.itemId;
        }
    }
}
