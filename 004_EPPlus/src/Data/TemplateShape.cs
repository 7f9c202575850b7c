/*
 * Holds one shape from a template (square, rounded square, circle, line, heart or star) as a
 * Json.NET object, with its position, size, line and fill styling, rotation, scale and workspace
 * number. The lowercase array and scalar members are what get serialized. The PascalCase
 * properties below them read and write single slots of those arrays, return 0 or black when an
 * array is missing or too short, and allocate the array when written. CopyTo copies every field,
 * cloning each array, and then hands off to the base class. The copy constructor reuses CopyTo.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace EPPlus.Data
{
    /// <summary>
    /// With OptIn, only members marked JsonProperty are serialized, so the wrapper properties such
    /// as CenterX, Width or FillColor never appear in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateShape : TemplateItemBase, TemplateItemInterface
    {


        /// <summary>
        /// StringEnumConverter writes the member name, and Ignore drops the default value, so a
        /// square (value 0) is written with no "type" key, and JSON without one reads back as
        /// square.
        /// </summary>
        [JsonProperty(DefaultValueHandling=DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Kind type { get; set; }

        /// <summary>
        /// Member order fixes the numeric values, and square, being first, is the default that
        /// Ignore leaves out.
        /// </summary>
        public enum Kind
        {
            square,
            roundsquare,
            circle,
            line,
            heart,
            star,
        }

        /// <summary>
        /// 図形の中心座標［Xpos、Ypos］
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float[] center { get; set; }

        /// <summary>
        /// 角丸半径(角だけ)、X半径、Y半径
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float[] cornerRadius { get; set; }

        /// <summary>
        /// ・たくさん　width、height
        /// ・行　終点x、終点y
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] size { get; set; }

        /// <summary>
        /// ・行　線の種類
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public LineType lineType { get; set; }
        /// <summary>
        /// lineType has no string converter, so it is written as a number, and none (0) is omitted.
        /// </summary>
        public enum LineType
        {
            none = 0,
            single,
            rectdot,
            rounddot,
        }

        /// <summary>
        /// ・たくさん　線の太さ
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float lineWidth { get; set; }

        /// <summary>
        /// ・たくさん　レッド、グリーン、ブルー、Aαチャンネル
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] lineColor { get; set; }

        /// <summary>
        /// ・たくさん　図形を塗りつぶすかどうか
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public FillType fillType { get; set; }
        public enum FillType
        {
            none = 0,
            color,
        }

        /// <summary>
        /// ・たくさん　レッド、グリーン、ブルー、Aαチャンネル
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] fillColor { get; set; }

        /// <summary>
        /// Like the other Ignore members, a value of 0 is not written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int fillTransparency { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float angle { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float scale { get; set; }

        /// <summary>
        /// Ignore compares against default(int), which is 0, so the initial 1 is still written;
        /// JSON that lacks the key keeps the initializer's 1 when read.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int workSpaceNumber { get; set; }=1;

        #region type別参照用サブプロパティ
        /// <summary>
        /// The getter returns 0 unless center holds at least two elements, even if center[0]
        /// exists; the setter replaces a null or shorter array with a zeroed float[2] before
        /// storing X.
        /// </summary>
        public float CenterX
        {
            get
            {
                if(center==null || center.Length < 2)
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
                // A one-element array is replaced outright here, so its old value is not carried
                // over.
                if (center.Length < 2)
                {
                    center = new float[2];
                }
                center[0] = value;
            }
        }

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
                if (center.Length < 2)
                {
                    // Keeps an existing first element: center {5} becomes {5, 0} before Y is
                    // stored, giving {5, value}.
                    center = new float[2] { center.Length > 0 ? center[0] : 0, 0 };
                }
                center[1] = value;
            }
        }

        /// <summary>
        /// Same pattern as CenterX, applied to the two cornerRadius slots.
        /// </summary>
        public float CornerRadiusX
        {
            get
            {
                if (cornerRadius == null || cornerRadius.Length < 2)
                {
                    return 0;
                }
                return cornerRadius[0];
            }
            set
            {
                if (cornerRadius == null)
                {
                    cornerRadius = new float[2];
                }
                if (cornerRadius.Length < 2)
                {
                    cornerRadius = new float[2];
                }
                cornerRadius[0] = value;
            }
        }

        public float CornerRadiusY
        {
            get
            {
                if (cornerRadius == null || cornerRadius.Length < 2)
                {
                    return 0;
                }
                return cornerRadius[1];
            }
            set
            {
                if (cornerRadius == null)
                {
                    cornerRadius = new float[2];
                }
                if (cornerRadius.Length < 2)
                {
                    // As in CenterY, a one-element array keeps its first value when it is widened
                    // to two.
                    cornerRadius = new float[2] { cornerRadius.Length > 0 ? cornerRadius[0] : 0, 0 };
                }
                cornerRadius[1] = value;
            }
        }

        /// <summary>
        /// Width and EndPointX both read and write size[0], and Height and EndPointY both use
        /// size[1], so writing one changes the other; which meaning applies depends on type, which
        /// these accessors do not check.
        /// </summary>
        public int Width
        {
            get
            {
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
                    // Preserves size[0] when widening, as in CenterY; EndPointX and EndPointY
                    // instead start from a zeroed array.
                    size = new int[2] { size.Length > 0 ? size[0] : 0, 0 };
                }
                size[1] = value;
            }
        }

        public int EndPointX
        {
            get
            {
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

        /// <summary>
        /// For lines, the stored angle runs in the opposite direction to the value exposed here;
        /// for every other kind it passes through unchanged.
        /// </summary>
        public float Angle
        {
            get
            {
                if(type==Kind.line)
                {
                    // The mapping undoes itself: a stored 270 reads as (360-270)%360 = 90, and a
                    // stored 0 reads as 360%360 = 0.
                    return (360 - angle) % 360;

                }
                return angle;
            }
            set
            {
                if (type == Kind.line)
                {
                    // Setting 90 stores 270. C# % keeps the sign of the dividend, so setting 400
                    // stores -40, which then reads back as 40.
                    angle = (360 - value) % 360;
                    return;
                }
                angle = value;
            }
        }

        public int EndPointY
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
                    size = new int[2];
                }
                size[1] = value;
            }
        }

        /// <summary>
        /// lineColor is stored in R, G, B, A order, but Color.FromArgb takes alpha first, hence
        /// index 3 comes first; anything but exactly four elements reads as black.
        /// </summary>
        public Color OutlineColor
        {
            get
            {
                if (lineColor == null || lineColor.Length != 4)
                    return Colors.Black;
                return System.Windows.Media.Color.FromArgb(
                    (byte)lineColor[3], (byte)lineColor[0],
                    (byte)lineColor[1], (byte)lineColor[2]);
            }
            set
            {
                if (lineColor == null)
                {
                    lineColor = new int[4];
                }
                if (lineColor.Length < 4)
                {
                    lineColor = new int[4];
                }
                // Writes in the same R, G, B, A order the getter expects, so a value set here
                // reads back as the same color.
                lineColor[0] = value.R;
                lineColor[1] = value.G;
                lineColor[2] = value.B;
                lineColor[3] = value.A;
            }
        }

        /// <summary>
        /// Same layout and black fallback as OutlineColor, applied to fillColor.
        /// </summary>
        public Color FillColor
        {
            get
            {
                if (fillColor == null || fillColor.Length != 4)
                    return Colors.Black;
                return Color.FromArgb(
                    (byte)fillColor[3], (byte)fillColor[0],
                    (byte)fillColor[1], (byte)fillColor[2]);
            }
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
        #endregion

        public TemplateShape()
            : base()
        {
        }
        /// <summary>
        /// A null source leaves a default-constructed shape; otherwise the source's CopyTo fills
        /// this instance.
        /// </summary>
        public TemplateShape(TemplateShape c)
            : this()
        {
            if (c == null) return;
            c.CopyTo(this);
        }

        /// <summary>
        /// item must be a TemplateShape, because r is used without a null check after the as cast;
        /// a null item is ignored.
        /// </summary>
        public override void CopyTo(TemplateItemBase item)
        {
            if (item == null) return;
            TemplateShape r = item as TemplateShape;
            TemplateShape s = this;
            r.type = s.type;
            r.lineType = s.lineType;
            r.lineWidth = s.lineWidth;

            // Clearing first means a null source array leaves the target null too, instead of
            // keeping the target's old array.
            r.lineColor = null;
            if (s.lineColor != null)
            {
                // A new array is allocated so that later edits to one shape's colors do not show
                // up in the other.
                r.lineColor = new int[s.lineColor.Length];
                for (int i = 0; i < s.lineColor.Length; i++)
                {
                    r.lineColor[i] = s.lineColor[i];
                }
            }
            r.fillType = s.fillType;
            r.fillTransparency = s.fillTransparency;
            r.fillColor = null;
            if (s.fillColor != null)
            {
                r.fillColor = new int[s.fillColor.Length];
                for (int i = 0; i < s.fillColor.Length; i++)
                {
                    r.fillColor[i] = s.fillColor[i];
                }
            }
            // center, cornerRadius and size follow the same clear-then-clone steps, keeping each
            // source length, short arrays included.
            r.center = null;
            if (s.center != null)
            {
                r.center = new float[s.center.Length];
                for (int i = 0; i < s.center.Length; i++)
                {
                    r.center[i] = s.center[i];
                }
            }
            r.cornerRadius = null;
            if (s.cornerRadius != null)
            {
                r.cornerRadius = new float[s.cornerRadius.Length];
                for (int i = 0; i < s.cornerRadius.Length; i++)
                {
                    r.cornerRadius[i] = s.cornerRadius[i];
                }
            }
            r.size = null;
            if (s.size != null)
            {
                r.size = new int[s.size.Length];
                for (int i = 0; i < s.size.Length; i++)
                {
                    r.size[i] = s.size[i];
                }
            }
            // Scalars and enums are value types and are assigned directly.
            r.angle = s.angle;
            r.scale = s.scale;
            r.workSpaceNumber = s.workSpaceNumber;
            // Runs after the shape's own fields are copied, so the base class copies its members
            // into the same target.
            base.CopyTo(r);

        }

    }
}
