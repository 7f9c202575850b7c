/*
 * Holds image adjustment settings: a blur and transparency pair, and a mode with a level and four
 * tuning values. Both classes serialize opt-in to JSON. Each copies through a copy constructor
 * that runs the default constructor and then CopyTo.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateEffectInfo : TemplateItemInterface
    {
        /// <summary>
        /// Both constants equal int's default, so Ignore omits the fields from JSON exactly when
        /// these defaults are in effect.
        /// </summary>
        public const int DEFAULT_TRANSPARENCY = 0;
        public const int DEFAULT_BLUR = 0;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int blur { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int transparency { get; set; }

        /// <summary>
        /// Transparency and Blur read and write the serialized fields directly, with no conversion.
        /// </summary>
        public int Transparency { get { return transparency; } set { transparency = value; } }
        public int Blur { get { return blur; } set { blur = value; } }

        public TemplateEffectInfo() : base()
        {
        }

        public TemplateEffectInfo(TemplateEffectInfo c) : this()
        {
            if (c == null)
                return;
            c.CopyTo(this);
        }
        public void CopyTo(TemplateEffectInfo dst)
        {
            if (dst == null)
                return;
            var src = this;
            dst.blur = src.blur;
            dst.transparency = src.transparency;
        }
    }
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateApfInfo : TemplateItemInterface
    {
        public enum ModeEnum
        {
            none =0,
            standard,
            portrait,
            scenery,
            night,
            mono,
            sepia,
            hdr
        }

        /// <summary>
        /// Populate writes mode on save and loads a missing key as standard. The initializer and
        /// the constructor give new objects the same value.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(StringEnumConverter))]
        [System.ComponentModel.DefaultValue(ModeEnum.standard)]
        public ModeEnum mode { get; set; } = ModeEnum.standard;
        /// <summary>
        /// level is always written, because the constructor sets it to 5; if a 0 were omitted, it
        /// would load back as 5.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int level { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int brightness { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int contrast { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int saturation { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int sharpness { get; set; }

        /// <summary>
        /// TempMode has no JsonProperty, so under opt-in serialization it is never saved, but
        /// CopyTo still carries it across.
        /// </summary>
        public ModeEnum TempMode { get; set; } = ModeEnum.standard;

        public TemplateApfInfo() : base()
        {
            mode = ModeEnum.standard;
            level = 5;
            brightness = 0;
            contrast = 0;
            saturation = 0;
            sharpness = 0;
        }

        public TemplateApfInfo(TemplateApfInfo c) : this()
        {
            if (c == null)
                return;
            c.CopyTo(this);
        }
        public void CopyTo(TemplateApfInfo dst)
        {
            if (dst == null)
                return;
            var src = this;
            dst.mode = src.mode;
            dst.level = src.level;
            dst.brightness = src.brightness;
            dst.contrast = src.contrast;
            dst.saturation = src.saturation;
            dst.sharpness = src.sharpness;
            dst.TempMode = src.TempMode;
        }

        /// <summary>
        /// Formats with the invariant culture; a new instance prints
        /// mode=standard,lv=5,br=0,con=0,sat=0,sha=0.
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "mode={0},lv={1},br={2},con={3},sat={4},sha={5}", mode, level, brightness, contrast, saturation, sharpness);
        }
    }
}
