/*
 * Describes a decorative stamp or pen-lettering item for JSON. It holds the kind, a clipart name,
 * centre, integer size, angle, scale, maximum scale and the target workspace number, which starts
 * at 1. The centre and size accessors wrap two-element arrays and stay out of JSON. CopyTo
 * overrides the TemplateItemBase version: it copies this type's members with fresh arrays, then
 * calls the base CopyTo on the same target.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    /// <summary>
    /// 飾り社判　属性
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateClipart : TemplateItemBase, TemplateItemInterface
    {
        /// <summary>
        /// 飾り社判の種類
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Kind type { get; set; }
        /// <summary>
        /// Written by name. stamp is the zero value and the result when type is missing from JSON.
        /// </summary>
        public enum Kind
        {
            /// <summary>
            /// 印影
            /// </summary>
            stamp,
            /// <summary>
            /// ペン字
            /// </summary>
            pen,
        }

        /// <summary>
        /// 飾り社判の名称
        /// ファイル名のようなもの
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public string clipartName { get; set; }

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
                // Reads 0 unless both coordinates exist.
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
                if (center.Length < 2)
                {
                    // Keeps x when widening: {25} becomes {25, 0} before y is written.
                    float cx = center.Length > 0 ? center[0] : 0f;
                    center = new float[] { cx, 0f };
                }
                center[1] = value;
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
                // Reads 0 unless both width and height exist, so {64} reads as 0.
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
                    // Keeps the width: {64} becomes {64, 0} before the height is written.
                    int w = size.Length > 0 ? size[0] : 0;
                    size = new int[] { w, 0 };
                }
                size[1] = value;
            }
        }

        /// <summary>
        /// 表示角度
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float angle { get; set; }

        /// <summary>
        /// サイズの倍率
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
        /// 配置先のワークスペース
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int workSpaceNumber { get; set; } = 1;

        /// <summary>
        /// workSpaceNumber is already 1 from its initializer when this runs, so JSON without that
        /// property keeps workspace 1.
        /// </summary>
        public TemplateClipart()
        {

        }

        /// <summary>
        /// The parameterless constructor runs first, so a null source gives workspace 1 and null
        /// arrays.
        /// </summary>
        public TemplateClipart(TemplateClipart c)
            : this()
        {
            if (c == null)
            {
                return;
            }

            c.CopyTo(this);
        }

        public override void CopyTo(TemplateItemBase item)
        {
            if (item == null)
            {
                return;
            }

            TemplateClipart s = this;
            // item has to be a TemplateClipart, since the cast result is written to with no
            // further check. A null item returns without any change.
            TemplateClipart dst = item as TemplateClipart;

            dst.type = s.type;
            dst.clipartName = s.clipartName;

            // Arrays are cleared and then rebuilt at the source's length, so null stays null and
            // dst shares no array with this object.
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

            dst.angle = s.angle;
            dst.scale = s.scale;
            dst.maxScale = s.maxScale;
            // Copied so the clone is placed in the same workspace as its source.
            dst.workSpaceNumber = s.workSpaceNumber;

            // Runs after this type's own members are copied, handing the same target to the base
            // class's CopyTo.
            base.CopyTo(dst);
        }
    }
}
