/*
 * Describes a template's text element for JSON: the text, whether it is word art or a text frame,
 * its size, centre, angle, scale, layout and alignment. It also holds nested font, arc and shadow
 * settings. Enum members are written by name through StringEnumConverter. CopyTo builds a deep
 * copy: arrays are copied element by element, and each nested settings object is cloned through
 * its own copy constructor, so a copy can be edited without affecting the source.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace EPPlusTool.Data
{
    /// <summary>
    /// 文字要素　属性
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateMessage : TemplateItemBase, TemplateItemInterface
    {
        /// <summary>
        /// 文字
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public string content { get; set; }

        /// <summary>
        /// Stored as "wordart" or "textframe". When JSON leaves it out, it stays at the zero value,
        /// wordart.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Type type { get; set; }
        /// <summary>
        /// Because this enum is nested and named Type, inside this class the name refers to it
        /// rather than to System.Type.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// ワードアート
            /// </summary>
            wordart,
            /// <summary>
            /// テキストボックス
            /// </summary>
            textframe,
        }

        /// <summary>
        /// サイズ
        /// [0]:width,[1]:height,
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int[] size { get; set; }

        /// <summary>
        /// 文字の属性
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public TemplateFontInfo fontInfo { get; set; }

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
                // Reads 0 unless both coordinates exist, so {30} reads as 0.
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
                // A null or shorter array is replaced by a new two-element one, and only index 0
                // is written. Longer arrays keep their extra entries.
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
                // Widening keeps x: {30} becomes {30, 0} before y is written.
                if (center.Length < 2)
                {
                    float cx = center.Length > 0 ? center[0] : 0f;
                    center = new float[] { cx, 0f };
                }
                center[1] = value;
            }
        }

        /// <summary>
        /// 表示角度
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float angle { get; set; }

        /// <summary>
        /// 表示倍率
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public float scale { get; set; }

        /// <summary>
        /// Stored by name. horizontal is the zero value, so a layout missing from JSON reads as
        /// horizontal.
        /// </summary>
        public enum Layout
        {
            /// <summary>
            /// 横並び
            /// </summary>
            horizontal,
            /// <summary>
            /// 縦並び
            /// </summary>
            vertical,
        }

        /// <summary>
        /// フォントのレイアウト
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Layout layout { get; set; }

        /// <summary>
        /// left is the zero value and the result when JSON omits horizontalAlignment.
        /// </summary>
        public enum HorizontalPosition
        {
            /// <summary>
            /// 左寄せ
            /// </summary>
            left,
            /// <summary>
            /// 中央揃え
            /// </summary>
            center,
            /// <summary>
            /// 右寄せ
            /// </summary>
            right,
        }

        /// <summary>
        /// 横方向の位置
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        public HorizontalPosition horizontalAlignment { get; set; }

        /// <summary>
        /// top is the zero value and the result when JSON omits verticalAlignment.
        /// </summary>
        public enum VerticalPotision
        {
            /// <summary>
            /// 上端
            /// </summary>
            top,
            /// <summary>
            /// 中央
            /// </summary>
            center,
            /// <summary>
            /// 下端
            /// </summary>
            bottom,
        }

        /// <summary>
        /// 縦方向の位置
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        public VerticalPotision verticalAlignment { get; set; }

        /// <summary>
        /// 横並びの時のテキスト位置設定
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public TemplateArcInfo arcInfo { get; set; }

        /// <summary>
        /// 文字の影
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public TemplateShadow shadow { get; set; }

        /// <summary>
        /// Leaves fontInfo, arcInfo and shadow null, so code that reads them has to allow for null.
        /// </summary>
        public TemplateMessage()
        {
        }

        /// <summary>
        /// A null source yields an object with every member at its default.
        /// </summary>
        public TemplateMessage(TemplateMessage c)
            : this()
        {
            if (c == null)
            {
                return;
            }

            c.CopyTo(this);
        }

        public void CopyTo(TemplateMessage dst)
        {
            if (dst == null)
            {
                return;
            }

            TemplateMessage s = this;

            dst.layout = s.layout;

            dst.content = s.content;
            dst.type = s.type;

            // Cleared first so a null source size also clears dst's. Otherwise a new array is
            // filled at the source's length.
            dst.size = null;
            if (s.size != null)
            {
                dst.size = new int[s.size.Length];
                for (int i = 0; i < s.size.Length; i++)
                {
                    dst.size[i] = s.size[i];
                }
            }

            // Cloned through the TemplateFontInfo copy constructor, which also copies its colour
            // arrays, so font edits on the copy stay local.
            dst.fontInfo = (s.fontInfo != null) ? new TemplateFontInfo(s.fontInfo) : null;

            dst.center = null;
            if (s.center != null)
            {
                dst.center = new float[s.center.Length];
                for (int i = 0; i < s.center.Length; i++)
                {
                    dst.center[i] = s.center[i];
                }
            }

            dst.angle = s.angle;
            dst.scale = s.scale;

            dst.horizontalAlignment = s.horizontalAlignment;
            dst.verticalAlignment = s.verticalAlignment;

            // TemplateArcInfo's copy constructor gives the clone its own size array.
            dst.arcInfo = (s.arcInfo != null) ? new TemplateArcInfo(s.arcInfo) : null;

            // Cloned the same way, so the copy does not share the shadow object.
            dst.shadow = (s.shadow != null) ? new TemplateShadow(s.shadow) : null;

            // zindex and itemId are members of TemplateItemBase. The clone carries the same itemId
            // as its source.
            dst.zindex = s.zindex;
            dst.itemId = s.itemId;
        }
    }
}
