/*
 * Draws text as geometry so that it can carry an outline: OnRender draws the geometry with the
 * Stroke pen first and then fills the same geometry with Fill on top. Every setting is a
 * dependency property. Settings that change the text's size re-run measure and render, while Fill,
 * Stroke and TextDecorations only re-render. MeasureOverride and OnRender each build their own
 * FormattedText through CreateFormattedText. Measure passes the available width and render passes
 * the arranged width, so both lay the text out the same way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace EPPlus.UI
{
    /// <summary>
    /// 縁取りのある文字。縁(Stroke)を先に描き、その上を塗り(Fill)で描く
    /// </summary>
    public class OutlinedTextBlock : FrameworkElement
    {
        /// <summary>
        /// Shorthand for settings that change the glyph size or the line breaks. A change re-runs
        /// MeasureOverride and then OnRender.
        /// </summary>
        private const FrameworkPropertyMetadataOptions Affects = FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(string.Empty, Affects));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(SystemFonts.MessageFontFamily, Affects));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(SystemFonts.MessageFontSize, Affects));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(FontWeights.Normal, Affects));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(FontStyles.Normal, Affects));
        /// <summary>
        /// Only re-renders, because colour does not change the size.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Null by default, and OnRender draws no outline while it stays null.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Changes the measure as well, because MeasureOverride adds the full thickness to both the
        /// width and the height.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(0.0, Affects));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(TextAlignment.Left, Affects));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(TextWrapping.NoWrap, Affects));
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// NaN means "not set". CreateFormattedText then leaves FormattedText's own line height in
        /// place.
        /// </summary>
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(OutlinedTextBlock),
            new FrameworkPropertyMetadata(double.NaN, Affects));

        /// <summary>
        /// Plain CLR wrappers. XAML and bindings set the dependency properties directly, so these
        /// wrappers must do nothing beyond GetValue and SetValue.
        /// </summary>
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        public Brush Stroke { get { return (Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get { return (double)GetValue(StrokeThicknessProperty); } set { SetValue(StrokeThicknessProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextDecorationCollection TextDecorations { get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); } set { SetValue(TextDecorationsProperty, value); } }
        /// <summary>
        /// 行の高さ(NaNはフォントの行間のまま)
        /// </summary>
        public double LineHeight { get { return (double)GetValue(LineHeightProperty); } set { SetValue(LineHeightProperty, value); } }

        /// <summary>
        /// Builds the text from the current property values. maxWidth only matters when wrapping is
        /// on.
        /// </summary>
        private FormattedText CreateFormattedText(double maxWidth)
        {
            // A null Text becomes an empty string and a null Fill falls back to black. The
            // element's own PixelsPerDip makes glyph sizes follow the monitor's scaling. Flow
            // direction is fixed to left-to-right.
            var text = new FormattedText(Text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretches.Normal), FontSize, Fill ?? Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            text.TextAlignment = TextAlignment;
            if (TextDecorations != null)
            {
                text.SetTextDecorations(TextDecorations);
            }
            if (!double.IsNaN(LineHeight))
            {
                text.LineHeight = LineHeight;
            }
            // A wrap width is set only when wrapping is requested and the width is finite and
            // positive. Measure can receive an infinite width, so text in that case, or with
            // NoWrap, breaks only at explicit line breaks.
            if (TextWrapping != TextWrapping.NoWrap && !double.IsInfinity(maxWidth) && maxWidth > 0)
            {
                text.MaxTextWidth = maxWidth;
            }
            return text;
        }

        /// <summary>
        /// The desired size is the text size plus one full StrokeThickness. Example: text of 100×20
        /// with thickness 4 gives 104×24, because the pen straddles the outline and sticks out 2 on
        /// every side.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var text = CreateFormattedText(availableSize.Width);
            // 縁の太さの半分だけ外にはみ出す
            return new Size(text.WidthIncludingTrailingWhitespace + StrokeThickness, text.Height + StrokeThickness);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Rebuilt at the arranged width, so the wrapping follows the final size rather than
            // the measure input.
            var text = CreateFormattedText(RenderSize.Width);
            // Starts at half the pen width so the left and top halves of the stroke fall inside
            // the space that MeasureOverride reserved.
            double x = StrokeThickness / 2;
            // Without a wrap width, the alignment is anchored at this x. With width 200 and
            // thickness 4, Left gives 2, Center gives 100 and Right gives 198.
            if (TextAlignment == TextAlignment.Center)
            {
                x = RenderSize.Width / 2;
            }
            else if (TextAlignment == TextAlignment.Right)
            {
                x = RenderSize.Width - StrokeThickness / 2;
            }
            // Once a wrap width is set, FormattedText aligns inside that width itself, so the
            // origin returns to the half-pen offset.
            if (text.MaxTextWidth > 0 && TextAlignment != TextAlignment.Left)
            {
                x = StrokeThickness / 2;
            }

            // One geometry serves both passes, so the outline and the fill line up exactly.
            Geometry geometry = text.BuildGeometry(new Point(x, StrokeThickness / 2));
            // The outline is drawn only with a brush and a positive thickness, and round joins
            // avoid spikes at sharp corners. Drawing it first lets the fill cover the inner half
            // of the pen, so only the outer half shows.
            if (Stroke != null && StrokeThickness > 0)
            {
                drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness) { LineJoin = PenLineJoin.Round }, geometry);
            }
            drawingContext.DrawGeometry(Fill, null, geometry);
        }
    }
}
