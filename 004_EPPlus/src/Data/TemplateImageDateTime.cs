/*
 * Describes the placement of a date-time image item: a centre point, a scale and an integer size,
 * serialized opt-in to JSON. Its copy constructor runs CopyTo, which duplicates this class's
 * arrays and then passes dst to the base class to copy the inherited item fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateImageDateTime : TemplateItemBase , TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float[] center { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float scale { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] size { get; set; }
        /// <summary>
        /// zindex is overridden so that it stays out of this type's JSON.
        /// </summary>
        [JsonIgnore]
        public override int zindex { get; set; }

        /// <summary>
        /// The getters return 0 unless center holds two values. The CenterY setter keeps a lone
        /// stored X when it grows the array, while the CenterX setter replaces a short array with a
        /// zeroed pair.
        /// </summary>
        public float CenterX { get { if (center == null || center.Length < 2) return 0.0f; return center[0]; } set { if (center == null) center = new float[2]; if (center.Length < 2) center = new float[2]; center[0] = value; } }
        public float CenterY { get { if (center == null || center.Length < 2) return 0.0f; return center[1]; } set { if (center == null) center = new float[2]; if (center.Length < 2) center = new float[] { center.Length > 0 ? center[0] : 0.0f, 0.0f }; center[1] = value; } }
        /// <summary>
        /// Width and Height index size directly, so size must hold at least two values before
        /// either is read.
        /// </summary>
        public int Width { get { return size[0]; } }
        public int Height { get {return size[1];  } }

        public TemplateImageDateTime() : base()
        {
        }

        public TemplateImageDateTime(TemplateImageDateTime c) : this()
        {
            if (c == null)
                return;
            c.CopyTo(this);
        }
        /// <summary>
        /// item is cast with as, so it is expected to be a TemplateImageDateTime. This class's own
        /// fields are copied first, and base.CopyTo handles the inherited ones.
        /// </summary>
        public override void CopyTo(TemplateItemBase item)
        {
            if (item == null)
                return;
            var src = this;
            var dst = item as TemplateImageDateTime;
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
            base.CopyTo(dst);
        }
    }
}
