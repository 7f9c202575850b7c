/*
 * A combo box that adds caption settings as dependency properties: a brush and a path geometry for
 * an icon, caption text, and a flag for the drop-down arrow. It has no logic of its own and only
 * holds these values. Because they are dependency properties, they can be set in XAML, styled or
 * bound, and the template that renders the control decides how each is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    public sealed class CaptionedComboBox : ComboBox
    {
        #region Dependency property
        /// <summary>
        /// Defaults to null, so no icon brush is set until one is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty CaptionIconBrushProperty = DependencyProperty.Register(
            "CaptionIconBrush", typeof(SolidColorBrush), typeof(CaptionedComboBox), new UIPropertyMetadata(null));

        public SolidColorBrush CaptionIconBrush
        {
            get { return this.GetValue(CaptionIconBrushProperty) as SolidColorBrush; }
            set { this.SetValue(CaptionIconBrushProperty, value); }
        }

        public static readonly DependencyProperty CaptionIconPathDataProperty = DependencyProperty.Register(
            "CaptionIconPathData", typeof(Geometry), typeof(CaptionedComboBox), new UIPropertyMetadata(null));

        public Geometry CaptionIconPathData
        {
            get { return this.GetValue(CaptionIconPathDataProperty) as Geometry; }
            set { this.SetValue(CaptionIconPathDataProperty, value); }
        }

        public static readonly DependencyProperty CaptionTextProperty = DependencyProperty.Register(
                "CaptionText", typeof(string), typeof(CaptionedComboBox), new UIPropertyMetadata(null));

        public string CaptionText
        {
            get { return this.GetValue(CaptionTextProperty) as string; }
            set { this.SetValue(CaptionTextProperty, value); }
        }

        /// <summary>
        /// Unlike the other three, this defaults to true, so the arrow is on unless it is turned
        /// off; the getter casts directly because a bool value is never null.
        /// </summary>
        public static readonly DependencyProperty ArrowVisibleProperty = DependencyProperty.Register(
                "ArrowVisible", typeof(bool), typeof(CaptionedComboBox), new UIPropertyMetadata(true));
        public bool ArrowVisible
        {
            get { return (bool)GetValue(ArrowVisibleProperty); }
            set { SetValue(ArrowVisibleProperty, value); }
        }
        #endregion Dependency property
    }
}
