/*
 * Describes how text is laid along an arc: a two-element width/height array, start and end angles,
 * and an invert flag. Width and Height wrap the size array for code and are kept out of JSON. They
 * read 0 when the array is missing or short, and create or widen it when written. CopyTo gives the
 * target its own copy of the array, so edits on a clone do not reach the source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EPPlusTool.Data
{
    /// <summary>
    /// 文字の横並びの時の位置情報
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateArcInfo : TemplateItemInterface
    {
        /// <summary>
        /// 文字サイズ
        /// [0]:width,[1]:height,
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float[] size { get; set; }

        [JsonIgnore]
        public float Width
        {
            get
            {
                // Both elements must exist, so a one-element array {8} reads as width 0, not 8.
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
                    size = new float[2];
                }
                // A null or shorter array is replaced by a fresh two-element one before the write.
                // A longer array is kept, and only index 0 changes.
                if (size.Length < 2)
                {
                    size = new float[2];
                }
                size[0] = value;
            }
        }

        [JsonIgnore]
        public float Height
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
                    size = new float[2];
                }
                // Keeps an existing width when widening: {8} becomes {8, 0}, then index 1 takes
                // the new height.
                if (size.Length < 2)
                {
                    float w = size.Length > 0 ? size[0] : 0;
                    size = new float[] { w, 0 };
                }
                size[1] = value;
            }
        }

        /// <summary>
        /// 開始角度
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public double startAngle { get; set; }

        /// <summary>
        /// 終了角度
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public double endAngle { get; set; }

        /// <summary>
        /// 反転
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool invert { get; set; }

        /// <summary>
        /// Leaves size null, both angles 0 and invert false, so Width and Height read 0 until set.
        /// </summary>
        public TemplateArcInfo()
        {
        }

        public TemplateArcInfo(TemplateArcInfo c)
            : this()
        {
            if (c == null)
            {
                return;
            }

            c.CopyTo(this);
        }

        public void CopyTo(TemplateArcInfo dst)
        {
            if (dst == null)
            {
                return;
            }

            TemplateArcInfo s = this;

            // Cleared first so a null source size also clears dst's old array. A non-null one is
            // rebuilt at the source's length and filled element by element.
            dst.size = null;
            if (s.size != null)
            {
                dst.size = new float[s.size.Length];
                for (int i = 0; i < s.size.Length; i++)
                {
                    dst.size[i] = s.size[i];
                }
            }

            dst.startAngle = s.startAngle;
            dst.endAngle = s.endAngle;

            dst.invert = s.invert;
        }
    }
}
