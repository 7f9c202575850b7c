/*
 * Holds a template's image correction settings as a JSON-mapped object: a mode from ModeEnum plus
 * five integer adjustments. The constructor sets standard mode, level 5 and zero for the four
 * -2..+2 adjustments. The copy constructor starts from those values and then overwrites them
 * through CopyTo, so a null source yields the defaults. Because the class opts in, only members
 * marked JsonProperty are written to or read from JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace EPPlusTool.Data
{
    /// <summary>
    /// 画像補正の設定
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateApfInfo : TemplateItemInterface
    {
        /// <summary>
        /// アドバンスポートレートフォトの各項目
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(ModeEnum.standard)]
        public ModeEnum mode { get; set; }
        /// <summary>
        /// Since mode ignores its default of standard when written, a standard mode is left out of
        /// the JSON. On reading, a missing mode keeps the constructor's standard value. Other
        /// values are stored by member name through StringEnumConverter, so a renamed member no
        /// longer matches text written under the old name. none is a separate value from that
        /// standard default.
        /// </summary>
        public enum ModeEnum
        {
            /// <summary>
            /// 何も選択していない
            /// </summary>
            none,
            /// <summary>
            /// スタンダード
            /// </summary>
            standard,
            /// <summary>
            /// ポートレート
            /// </summary>
            portrait,
            /// <summary>
            /// 風景
            /// </summary>
            scenery,
            /// <summary>
            /// ナイトショット
            /// </summary>
            night,
            /// <summary>
            /// モノクロ
            /// </summary>
            mono,
            /// <summary>
            /// セピア
            /// </summary>
            sepia,
        };

        /// <summary>
        /// レベル (0=強いブレを除く,3=強い手ブレを除く,5=標準,7=弱い手ブレを除く)
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int level { get; set; }

        /// <summary>
        /// 明るさ (-2 ～ +2)
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int brightness { get; set; }

        /// <summary>
        /// コントラスト(-2 ～ +2)
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int contrast { get; set; }

        /// <summary>
        /// 彩度(-2 ～ +2)
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int saturation { get; set; }

        /// <summary>
        /// シャープネス(-2 ～ +2)
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int sharpness { get; set; }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public TemplateApfInfo()
        {
            this.mode = ModeEnum.standard;
            this.level = 5;
            this.brightness = 0;
            this.contrast = 0;
            this.saturation = 0;
            this.sharpness = 0;
        }

        /// <summary>
        /// The parameterless constructor runs first, so a null source leaves level 5 and standard
        /// mode rather than zeros.
        /// </summary>
        public TemplateApfInfo(TemplateApfInfo c)
            : this()
        {
            if (c == null)
            {
                return;
            }

            c.CopyTo(this);
        }

        /// <summary>
        /// Copies all six members into dst. Nothing here is an array or nested object, so plain
        /// assignment gives an independent copy. A null dst is ignored.
        /// </summary>
        public void CopyTo(TemplateApfInfo dst)
        {
            if (dst == null)
            {
                return;
            }

            TemplateApfInfo s = this;

            dst.mode = s.mode;
            dst.level = s.level;
            dst.brightness = s.brightness;
            dst.contrast = s.contrast;
            dst.saturation = s.saturation;
            dst.sharpness = s.sharpness;
        }

        public override string ToString()
        {
            // Uses the invariant culture so the text does not change with locale. The defaults
            // give "mode=standard,lv=5,br=0,con=0,sat=0,sha=0", and the enum is printed by name.
            return string.Format(CultureInfo.InvariantCulture,
                "mode={0},lv={1},br={2},con={3},sat={4},sha={5}",
                this.mode, this.level, this.brightness, this.contrast, this.saturation, this.sharpness);
        }
    }
}
