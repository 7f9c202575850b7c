/*
 * A radio button that carries label text, an icon geometry, an icon scale factor and an icon brush
 * as dependency properties. Grouping and checked state come unchanged from RadioButton, and only
 * the rendering template reads these extra values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class CommonIconTextRadioButton : RadioButton
    {
        #region Dependency property

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CommonIconTextRadioButton), new FrameworkPropertyMetadata(null));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Defaults to Geometry.Empty rather than null, so a path bound to it draws nothing instead
        /// of receiving a null geometry.
        /// </summary>
        public static readonly DependencyProperty IconPathDataProperty = DependencyProperty.Register(
            "IconPathData", typeof(Geometry), typeof(CommonIconTextRadioButton), new FrameworkPropertyMetadata(Geometry.Empty));
        public Geometry IconPathData
        {
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }

        /// <summary>
        /// Scale factor for the icon, stored as a double; the default of 1.0 means the icon keeps
        /// its natural size until a different factor is set.
        /// </summary>
        public static readonly DependencyProperty IconScaleProperty = DependencyProperty.Register(
            "IconScale", typeof(double), typeof(CommonIconTextRadioButton), new FrameworkPropertyMetadata(1.0));
        public double IconScale
        {
            get { return (double)GetValue(IconScaleProperty); }
            set { SetValue(IconScaleProperty, value); }
        }

        /// <summary>
        /// Defaults to the shared black brush from Brushes, so the icon has a visible fill before
        /// any brush is assigned.
        /// </summary>
        public static readonly DependencyProperty IconFillProperty = DependencyProperty.Register(
            "IconFill", typeof(Brush), typeof(CommonIconTextRadioButton), new FrameworkPropertyMetadata(Brushes.Black));
        public Brush IconFill
        {
            get { return (Brush)GetValue(IconFillProperty); }
            set { SetValue(IconFillProperty, value); }
        }
        #endregion Dependency property
    }
}
