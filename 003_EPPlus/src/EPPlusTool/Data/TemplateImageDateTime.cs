/*
 * Places an image's date-time element on the layout with a centre point, a scale and an integer
 * width/height array, plus zindex and itemId from TemplateItemBase. CenterX and CenterY guard the
 * centre array, while Width and Height index size directly. zindex is overridden here as an
 * auto-property marked JsonIgnore, so it is not written to JSON. CopyTo still copies it, along
 * with deep copies of both arrays.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EPPlusTool.Data
{
    /// <summary>
    /// イメージの時間情報
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateImageDateTime : TemplateItemBase, TemplateItemInterface
    {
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
                // Reads 0 unless both coordinates exist, so {12} reads as 0.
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
                // Keeps an existing x when widening: {12} becomes {12, 0} before y is written.
                if (center.Length < 2)
                {
                    float cx = center.Length > 0 ? center[0] : 0f;
                    center = new float[] { cx, 0f };
                }
                center[1] = value;
            }
        }

        /// <summary>
        /// 表示倍率
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float scale { get; set; }

        /// <summary>
        /// 文字サイズ
        /// [0]:width,[1]:height,
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int[] size { get; set; }

        [JsonIgnore]
        public int Width
        {
            // Reads size[0] directly, so size must be set with at least one element before Width
            // is read.
            get
            {
                return size[0];
            }
        }

        [JsonIgnore]
        public int Height
        {
            // Needs size to hold at least two elements.
            get
            {
                return size[1];
            }
        }


        [JsonIgnore]
        public override int zindex { get; set; }

        public TemplateImageDateTime()
        {
        }

        public TemplateImageDateTime(TemplateImageDateTime c)
            : this()
        {
            if (c == null)
            {
                return;
            }

            c.CopyTo(this);
        }

        public void CopyTo(TemplateImageDateTime dst)
        {
            if (dst == null)
            {
                return;
            }

            TemplateImageDateTime s = this;

            // Each array is cleared and then rebuilt at the source's length. Null stays null, and
            // dst never shares an array with this object.
            dst.center = null;
            if (s.center != null)
            {
                dst.center = new float[s.center.Length];
                for (int i = 0; i < s.center.Length; i++)
                {
                    dst.center[i] = s.center[i];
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

            dst.scale = s.scale;

            // Because of the JsonIgnore override, zindex carries over only through CopyTo and not
            // through JSON.
            dst.zindex = s.zindex;
            dst.itemId = s.itemId;
        }
    }
}
