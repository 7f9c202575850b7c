// Stand-in for TategakiMultiline of the Tategaki package (not served here): vertical text as
// TategakiText lays it out, a column a line, with an outline of Stroke drawn StrokeThickness wide
// around each letter.
using System.Windows;
using System.Windows.Media;

namespace Tategaki
{
    public class TategakiMultiline : TategakiText
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(TategakiMultiline),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(TategakiMultiline),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// The outline goes under the fill, so the letter keeps its full shape.
        /// </summary>
        protected override void DrawLetter(DrawingContext drawingContext, FormattedText text, Point origin)
        {
            var geometry = text.BuildGeometry(origin);
            if (Stroke != null && StrokeThickness > 0)
                drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness), geometry);
            drawingContext.DrawGeometry(Foreground, null, geometry);
        }
    }
}
