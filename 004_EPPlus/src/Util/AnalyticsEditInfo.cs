/*
 * Converts edit-screen usage into string parameters. Seven counts (frame swaps, frame
 * replacements, photo stamps, stamps, QR stamps, texts and shapes) are each bucketed: exact up to
 * 10, rounded up to tens through 100, and "100_Over" above that. Each family of on/off feature
 * flags is packed into one bit-mask number. The edit time in seconds is rounded up to whole
 * minutes, with a cap above 3600. sendParams calls one private formatter per parameter and adds
 * the results in a fixed order.
 */
using System;
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class AnalyticsEditInfo
    {
        private static string CustomParamKey_PhotoFrameSwap = "photo_frame_swap";
        public int PhotoFrameSwap { get; set; }
        private static string CustomParamKey_PhotoFrameReplace = "photo_frame_replace";
        public int PhotoFrameReplace { get; set; }
        private static string CustomParamKey_PhotoStampCount = "photo_stamp_count";
        public int PhotoStampCount { get; set; }
        public bool PhotoEditAPF { get; set; }
        public bool PhotoEditBacklit { get; set; }
        public bool PhotoEditCorrection { get; set; }
        public bool PhotoEditTransparency { get; set; }
        public bool PhotoEditBlur { get; set; }
        public bool PhotoEditApply { get; set; }
        public bool PhotoEditTrimming { get; set; }
        public bool PhotoEditReplacement { get; set; }
        private static string CustomParamKey_PhotoEdit = "photo_edit";
        private static string CustomParamKey_StampCount = "stamp_count";
        public int StampCount { get; set; }
        private static string CustomParamKey_QRStampCount = "qr_stamp_count";
        public int QRStampCount { get; set; }
        private static string CustomParamKey_TextCount = "text_count";
        public int TextCount { get; set; }
        public bool TextEditShadow { get; set; }
        public bool TextEditDirection { get; set; }
        public bool TextEditArc { get; set; }
        private static string CustomParamKey_TextEdit = "text_edit";
        private static string CustomParamKey_ShapeCount = "shape_count";
        public int ShapeCount { get; set; }
        public bool BackgroundEditColor { get; set; }
        public bool BackgroundEditPattern { get; set; }
        public bool BackgroundEditOriginalPattern { get; set; }
        private static string CustomParamKey_BackgroundEdit = "background_edit";
        public bool StandardEditScale { get; set; }
        public bool StandardEditFrontBack { get; set; }
        public bool StandardEditRotate { get; set; }
        public bool StandardEditCentering { get; set; }
        public bool StandardEditAlignment { get; set; }
        public bool StandardEditDetile { get; set; }
        private static string CustomParamKey_StandardEdit = "standard_edit";
        private static string CustomParamKey_EditTime = "edit_time";
        /// <summary>
        /// EditTime is read as seconds, because GetEditTimeValue rounds it to multiples of 60 and
        /// caps it above 3600.
        /// </summary>
        public int EditTime { get; set; }

        /// <summary>
        /// These labels replace the number once a count exceeds 100 or the edit time exceeds 3600
        /// seconds.
        /// </summary>
        private static string Over100String = "100_Over";
        private static string Over3600String = "3600_Over";

        public Dictionary<string, object> sendParams()
        {
            // Builds a new dictionary from the current property values on every call, through
            // twelve AddIfNotNull calls in the order shown.
            var p = new CustomDictionary<string, object>();
            // 写真フレーム入れ替え回数
            p.AddIfNotNull(CustomParamKey_PhotoFrameSwap, GetFrameSwapValue());
            // 写真フレーム交換回数
            p.AddIfNotNull(CustomParamKey_PhotoFrameReplace, GetFrameReplaceValue());
            // 写真スタンプ配置回数
            p.AddIfNotNull(CustomParamKey_PhotoStampCount, GetPhotoStampCountValue());
            // 写真編集機能使用有無
            p.AddIfNotNull(CustomParamKey_PhotoEdit, GetPhotoEditValue());
            // スタンプ配置回数
            p.AddIfNotNull(CustomParamKey_StampCount, GetStampCountValue());
            // QRスタンプ配置回数
            p.AddIfNotNull(CustomParamKey_QRStampCount, GetQRStampCountValue());
            // テキスト配置回数
            p.AddIfNotNull(CustomParamKey_TextCount, GetTextCountValue());
            // テキスト編集機能使用有無
            p.AddIfNotNull(CustomParamKey_TextEdit, GetTextEditValue());
            // シェイプ配置回数
            p.AddIfNotNull(CustomParamKey_ShapeCount, GetShapeCountValue());
            // 背景編集機能使用有無
            p.AddIfNotNull(CustomParamKey_BackgroundEdit,
                           GetBackgroundEditValue());
            // 揃える機能使用有無
            p.AddIfNotNull(CustomParamKey_StandardEdit,
                           GetStandardEditValue());
            // 編集時間
            p.AddIfNotNull(CustomParamKey_EditTime, GetEditTimeValue());
            return p;
        }

        // 写真フレーム入れ替え回数
        private string GetFrameSwapValue()
        {
            int value = 0;
            // 101 and above collapse to "100_Over", so 100 itself is still sent as a number.
            if (PhotoFrameSwap > 100)
            {
                return Over100String;
            }
            else if (PhotoFrameSwap < 11)
            {
                // Counts from 0 to 10 pass through unchanged. A negative count also lands here and
                // is turned into 0 by the check below.
                value = PhotoFrameSwap;
            }
            else
            {
                // 10で切り上げ
                var tmp = (int)Math.Ceiling(PhotoFrameSwap / 10.0);
                // Counts from 11 to 100 round up to the next multiple of ten. For example, 11
                // gives ceil(1.1)=2, so 20; 95 gives 100; 100 stays 100.
                value = tmp * 10;
            }
            if (value < 0)
            {
                value = 0;
            }
            // Returned as a decimal string, like every formatter here, so all parameter values
            // have the same type.
            return value.ToString();
        }

        // 写真フレーム交換回数
        private string GetFrameReplaceValue()
        {
            int value = 0;
            // Uses the same buckets as the frame-swap count: 7 stays 7, 42 becomes 50, and 150
            // becomes "100_Over".
            if (PhotoFrameReplace > 100)
            {
                return Over100String;
            }
            else if (PhotoFrameReplace < 11)
            {
                value = PhotoFrameReplace;
            }
            else
            {
                // 10で切り上げ
                var tmp = (int)Math.Ceiling(PhotoFrameReplace / 10.0);
                value = tmp * 10;
            }
            if (value < 0)
            {
                value = 0;
            }
            return value.ToString();
        }

        // 写真スタンプ配置回数
        private string GetPhotoStampCountValue()
        {
            int value = 0;
            if (PhotoStampCount > 100)
            {
                return Over100String;
            }
            else if (PhotoStampCount < 11)
            {
                value = PhotoStampCount;
                // Unlike the two frame counts, this branch returns the raw count straight away.
                return value.ToString();
            }
            else
            {
                // 10で切り上げ
                var tmp = (int)Math.Ceiling(PhotoStampCount / 10.0);
                value = tmp * 10;
            }
            if (value < 0)
            {
                value = 0;
            }
            return value.ToString();
        }

        // 写真編集機能使用有無
        private string GetPhotoEditValue()
        {
            var value = 0;
            // Each flag owns one bit, from 1 for APF up to 128 for replacement. APF plus trimming
            // gives 1 + 64 = 65, and all eight flags give 255. The number can only be read back by
            // these bit positions, so moving a flag to another bit changes what the number means.
            if (PhotoEditAPF) { value |= 0b00000001; }
            if (PhotoEditBacklit) { value |= 0b00000010; }
            if (PhotoEditCorrection) { value |= 0b00000100; }
            if (PhotoEditTransparency) { value |= 0b00001000; }
            if (PhotoEditBlur) { value |= 0b00010000; }
            if (PhotoEditApply) { value |= 0b00100000; }
            if (PhotoEditTrimming) { value |= 0b01000000; }
            if (PhotoEditReplacement) { value |= 0b10000000; }
            // Always a number string, "0" when no photo feature was used, so this parameter's
            // value is never null.
            return value.ToString();
        }

        // スタンプ配置回数
        private string GetStampCountValue()
        {
            int value = 0;
            if (StampCount > 100)
            {
                return Over100String;
            }
            else if (StampCount < 11)
            {
                // Uses the same bucketing as the photo stamp count: 30 is sent as "30" and 31 as
                // "40".
                value = StampCount;
                return value.ToString();
            }
            else
            {
                // 10で切り上げ
                var tmp = (int)Math.Ceiling(StampCount / 10.0);
                value = tmp * 10;
            }
            if (value < 0)
            {
                value = 0;
            }
            return value.ToString();
        }

        // QRスタンプ配置回数
        private string GetQRStampCountValue()
        {
            int value = 0;
            if (QRStampCount > 100)
            {
                return Over100String;
            }
            else if (QRStampCount < 11)
            {
                value = QRStampCount;
                return value.ToString();
            }
            else
            {
                // 10で切り上げ
                var tmp = (int)Math.Ceiling(QRStampCount / 10.0);
                // For example, 12 QR stamps give ceil(1.2)=2 and are reported as 20.
                value = tmp * 10;
            }
            if (value < 0)
            {
                value = 0;
            }
            return value.ToString();
        }

        // テキスト配置回数
        private string GetTextCountValue()
        {
            int value = 0;
            if (TextCount > 100)
            {
                return Over100String;
            }
            else if (TextCount < 11)
            {
                value = TextCount;
                return value.ToString();
            }
            else
            {
                // 10で切り上げ
                var tmp = (int)Math.Ceiling(TextCount / 10.0);
                // For example, 57 texts give ceil(5.7)=6 and are reported as 60.
                value = tmp * 10;
            }
            if (value < 0)
            {
                value = 0;
            }
            return value.ToString();
        }

        // テキスト編集機能使用有無
        private string GetTextEditValue()
        {
            var value = 0;
            // Three bits: shadow 1, direction 2, arc 4. The result ranges from 0 to 7; shadow with
            // arc gives 5.
            if (TextEditShadow) { value |= 0b00000001; }
            if (TextEditDirection) { value |= 0b00000010; }
            if (TextEditArc) { value |= 0b00000100; }
            return value.ToString();
        }

        // シェイプ配置回数
        private string GetShapeCountValue()
        {
            int value = 0;
            if (ShapeCount > 100)
            {
                return Over100String;
            }
            else if (ShapeCount < 11)
            {
                value = ShapeCount;
                return value.ToString();
            }
            else
            {
                // 10で切り上げ
                var tmp = (int)Math.Ceiling(ShapeCount / 10.0);
                // For example, 100 shapes give exactly 10 tens and stay 100, while 101 has already
                // returned the over label.
                value = tmp * 10;
            }
            if (value < 0)
            {
                value = 0;
            }
            return value.ToString();
        }

        // 背景編集機能使用有無
        private string GetBackgroundEditValue()
        {
            var value = 0;
            // Bits are color 1, pattern 2 and original pattern 4. Color with an original pattern
            // gives 5.
            if (BackgroundEditColor) { value |= 0b00000001; }
            if (BackgroundEditPattern) { value |= 0b0000010; }
            if (BackgroundEditOriginalPattern) { value |= 0b00000100; }
            return value.ToString();
        }

        // 編集画面で使用した揃え機能の使用有無
        private string GetStandardEditValue()
        {
            var value = 0;
            // Six bits, from scale 1 up to Detile 32, so the result ranges from 0 to 63. Scale
            // with centering gives 1 + 8 = 9.
            if (StandardEditScale) { value |= 0b00000001; }
            if (StandardEditFrontBack) { value |= 0b00000010; }
            if (StandardEditRotate) { value |= 0b00000100; }
            if (StandardEditCentering) { value |= 0b00001000; }
            if (StandardEditAlignment) { value |= 0b00010000; }
            if (StandardEditDetile) { value |= 0b00100000; }
            return value.ToString();
        }
        private string GetEditTimeValue()
        {
            int value = 0;
            // A time of 3600 seconds is still sent as "3600"; anything above that collapses to
            // "3600_Over".
            if (EditTime > 3600)
            {
                return Over3600String;
            }
            // 60で切り上げ
            var tmp = (int)Math.Ceiling(EditTime / 60.0);
            // Rounds up to whole minutes, expressed in seconds: 61 gives ceil(1.02)=2, so 120; 59
            // gives 60. A time of -60 or less gives a negative result, which is clamped next.
            value = tmp * 60;
            if (value < 0)
            {
                value = 0;
            }
            return value.ToString();
        }
    }
}
