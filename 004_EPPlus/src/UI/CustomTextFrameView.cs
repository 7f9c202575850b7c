/*
 * Extends the text view with italic, underline, drop shadow and line spacing, reading them from
 * and writing them to the fontInfo of a TemplateMessage. Every dependency property change goes
 * through OnPropertyChanged, which copies committed values into their Work counterparts and
 * rebuilds the shadow effect when a value it depends on changes. Rendering uses the Work values,
 * while UpdateTemplateMessage saves only the committed ones, so a value that is previewed but not
 * committed is never saved.
 */
using EPPlus.Data;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Tategaki;

namespace EPPlus.UI
{
    /// <summary>
    /// 文字設定パネルで編集するテキストView。斜体、下線、影、行間を加える
    /// Work～はスライダー操作中の表示用の値で、確定した値だけがテンプレートメッセージに入る
    /// </summary>
    public class CustomTextFrameView : CustomTextView
    {
        public static readonly DependencyProperty FontStyleProperty
            = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(FontStyles.Normal, OnPropertyChanged));

        public FontStyle FontStyle
        {
            get => (FontStyle)GetValue(FontStyleProperty);
            set => SetValue(FontStyleProperty, value);
        }

        public static readonly DependencyProperty IsUnderLineProperty
            = DependencyProperty.Register("IsUnderLine", typeof(bool), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(false, OnPropertyChanged));

        public bool IsUnderLine
        {
            get => (bool)GetValue(IsUnderLineProperty);
            set => SetValue(IsUnderLineProperty, value);
        }

        public static readonly DependencyProperty IsDropShadowProperty
            = DependencyProperty.Register("IsDropShadow", typeof(bool), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(false, OnPropertyChanged));

        public bool IsDropShadow
        {
            get => (bool)GetValue(IsDropShadowProperty);
            set => SetValue(IsDropShadowProperty, value);
        }

        /// <summary>
        /// Line spacing in steps; each step adds a tenth of the font size, and 0 means no change.
        /// </summary>
        public static readonly DependencyProperty WorkLineSpacingProperty
            = DependencyProperty.Register("WorkLineSpacing", typeof(int), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(0, OnPropertyChanged));

        public int WorkLineSpacing
        {
            get => (int)GetValue(WorkLineSpacingProperty);
            set => SetValue(WorkLineSpacingProperty, value);
        }

        public static readonly DependencyProperty LineSpacingProperty
            = DependencyProperty.Register("LineSpacing", typeof(int), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(0, OnPropertyChanged));

        public int LineSpacing
        {
            get => (int)GetValue(LineSpacingProperty);
            set => SetValue(LineSpacingProperty, value);
        }

        /// <summary>
        /// Defaults come from a fresh TemplateShadowInfo, so a view matches a message that carries
        /// no shadow data.
        /// </summary>
        public static readonly DependencyProperty WorkShadowBlurProperty
            = DependencyProperty.Register("WorkShadowBlur", typeof(int), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(new TemplateShadowInfo().blur, OnPropertyChanged));

        public int WorkShadowBlur
        {
            get => (int)GetValue(WorkShadowBlurProperty);
            set => SetValue(WorkShadowBlurProperty, value);
        }

        public static readonly DependencyProperty ShadowBlurProperty
            = DependencyProperty.Register("ShadowBlur", typeof(int), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(new TemplateShadowInfo().blur, OnPropertyChanged));

        public int ShadowBlur
        {
            get => (int)GetValue(ShadowBlurProperty);
            set => SetValue(ShadowBlurProperty, value);
        }

        public static readonly DependencyProperty WorkShadowOffsetProperty
            = DependencyProperty.Register("WorkShadowOffset", typeof(int), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(new TemplateShadowInfo().offset, OnPropertyChanged));

        public int WorkShadowOffset
        {
            get => (int)GetValue(WorkShadowOffsetProperty);
            set => SetValue(WorkShadowOffsetProperty, value);
        }

        public static readonly DependencyProperty ShadowOffsetProperty
            = DependencyProperty.Register("ShadowOffset", typeof(int), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(new TemplateShadowInfo().offset, OnPropertyChanged));

        public int ShadowOffset
        {
            get => (int)GetValue(ShadowOffsetProperty);
            set => SetValue(ShadowOffsetProperty, value);
        }

        /// <summary>
        /// 影の方向(度)。真上から時計回りで、135は右下
        /// </summary>
        public static readonly DependencyProperty ShadowAngleProperty
            = DependencyProperty.Register("ShadowAngle", typeof(double), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata((double)new TemplateShadowInfo().angle, OnPropertyChanged));

        public double ShadowAngle
        {
            get => (double)GetValue(ShadowAngleProperty);
            set => SetValue(ShadowAngleProperty, value);
        }

        public static readonly DependencyProperty ShadowColorProperty
            = DependencyProperty.Register("ShadowColor", typeof(Color), typeof(CustomTextFrameView),
                new FrameworkPropertyMetadata(new TemplateShadowInfo().ShadowColor, OnPropertyChanged));

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }

        /// <summary>
        /// 下線と行間は横書きの矩形の文字だけ(アーク状は1文字ずつ、縦書きは列で並べるため)
        /// </summary>
        public bool CanUnderLine => Layout == TextLayout.Horizontal && !IsArcText;

        public bool CanLineSpacing => Layout == TextLayout.Horizontal && !IsArcText;

        /// <summary>
        /// Runs for every property change on this object. Setting a committed value copies it to
        /// its Work value; when that differs, this method runs again, and a changed WorkShadowBlur
        /// or WorkShadowOffset then rebuilds the effect. WorkLineSpacing leaves the effect alone
        /// and is read when the text elements are initialized.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // 確定した値は作業中の値にもする
            if (e.Property == LineSpacingProperty)
            {
                WorkLineSpacing = LineSpacing;
            }
            else if (e.Property == ShadowBlurProperty)
            {
                WorkShadowBlur = ShadowBlur;
            }
            else if (e.Property == ShadowOffsetProperty)
            {
                WorkShadowOffset = ShadowOffset;
            }
            else if (e.Property == IsDropShadowProperty || e.Property == WorkShadowBlurProperty || e.Property == WorkShadowOffsetProperty
                || e.Property == ShadowAngleProperty || e.Property == ShadowColorProperty || e.Property == FontSizeProperty)
            {
                // FontSize is included because the shadow's offset and blur are scaled by it.
                UpdateShadowEffect();
            }
        }

        //　影を付ける（ずれとぼかしはフォントサイズの2倍に対する%）
        private void UpdateShadowEffect()
        {
            // Turning the shadow off removes the effect entirely.
            if (!IsDropShadow)
            {
                outputCanvas.Effect = null;
                return;
            }
            // Example: FontSize 40 gives unit 0.8, so offset 10 becomes a depth of 8 and blur 20 a
            // radius of 16.
            double unit = Convert.ToDouble(FontSize, CultureInfo.InvariantCulture) * 2 / 100;
            // The effect sits on outputCanvas, so the whole text shares one shadow. For direction,
            // ShadowAngle 0 (straight up) gives 90, which is also up in the effect's convention;
            // 135 gives -45, which is passed through AdjustAngle.
            outputCanvas.Effect = new DropShadowEffect
            {
                Color = ShadowColor,
                ShadowDepth = WorkShadowOffset * unit,
                BlurRadius = WorkShadowBlur * unit,
                // DropShadowEffectは右から反時計回り
                Direction = AdjustAngle(90 - ShadowAngle),
            };
        }

        protected override FrameworkElement InitTextBlockElement(FrameworkElement element, string lineText)
        {
            // The base sets up the element first and the styles are layered on top; an element
            // that isn't an OutlinedTextBlock is cast to TategakiMultiline and gets only the font
            // style.
            base.InitTextBlockElement(element, lineText);
            // Example for spacing: FontSize 20, a family LineSpacing of 1.2 and WorkLineSpacing 3
            // give 20 × (1.2 + 0.3) = 30; a zero step, or a layout without spacing, sets NaN.
            if (element is OutlinedTextBlock tb)
            {
                tb.FontStyle = FontStyle;
                // Underline is applied only where CanUnderLine holds, even when IsUnderLine is
                // set.
                tb.TextDecorations = (IsUnderLine && CanUnderLine) ? TextDecorations.Underline : null;
                // 行間は1段階でフォントサイズの1/10を足す
                tb.LineHeight = (WorkLineSpacing != 0 && CanLineSpacing)
                    ? tb.FontSize * (tb.FontFamily.LineSpacing + WorkLineSpacing / 10.0) : double.NaN;
            }
            else
            {
                ((TategakiMultiline)element).FontStyle = FontStyle;
            }
            return element;
        }

        public override void SetTemplateMessage(TemplateMessage templateMessage)
        {
            base.SetTemplateMessage(templateMessage);
            // With no message or no fontInfo, only the base settings are applied.
            if (templateMessage?.fontInfo == null)
            {
                return;
            }

            var fontInfo = templateMessage.fontInfo;
            // A missing shadowInfo falls back to the defaults.
            var shadowInfo = fontInfo.shadowInfo ?? new TemplateShadowInfo();
            FontStyle = fontInfo.italic ? FontStyles.Italic : FontStyles.Normal;
            IsUnderLine = fontInfo.underline;
            // Setting LineSpacing also resets WorkLineSpacing, dropping any previewed value; blur
            // and offset below behave the same way.
            LineSpacing = fontInfo.lineSpacing;
            ShadowBlur = shadowInfo.blur;
            ShadowOffset = shadowInfo.offset;
            ShadowAngle = shadowInfo.angle;
            ShadowColor = shadowInfo.ShadowColor;
            // Set after the other shadow values, so when this flag turns the shadow on, the effect
            // is built from the loaded blur, offset, angle and colour.
            IsDropShadow = fontInfo.shadow;
        }

        public override TemplateMessage UpdateTemplateMessage()
        {
            var message = base.UpdateTemplateMessage();
            var fontInfo = message.fontInfo;
            // Committed values are saved; the Work values are for display only.
            fontInfo.italic = (FontStyle == FontStyles.Italic);
            fontInfo.underline = IsUnderLine;
            fontInfo.lineSpacing = LineSpacing;
            fontInfo.shadow = IsDropShadow;
            // The shadow details are stored even when the shadow is off, so they survive switching
            // it off and on.
            if (fontInfo.shadowInfo == null)
            {
                fontInfo.shadowInfo = new TemplateShadowInfo();
            }
            fontInfo.shadowInfo.blur = ShadowBlur;
            fontInfo.shadowInfo.offset = ShadowOffset;
            // The message holds the angle as a float.
            fontInfo.shadowInfo.angle = (float)ShadowAngle;
            fontInfo.shadowInfo.ShadowColor = ShadowColor;
            return message;
        }
    }
}
