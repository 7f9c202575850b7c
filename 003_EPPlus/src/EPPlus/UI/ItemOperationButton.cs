/*
 * A button that carries label text, an icon geometry, an icon scale factor and an icon center
 * point as dependency properties. It holds values only: the scale and the two center coordinates
 * describe a scaling of the icon that a template can apply, and Button supplies all behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class ItemOperationButton : Button
    {
        #region Dependency property

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ItemOperationButton), new FrameworkPropertyMetadata(null));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        /// <summary>
        /// Defaults to Geometry.Empty rather than null, so a path bound to it draws nothing until a
        /// geometry is supplied.
        /// </summary>
        public static readonly DependencyProperty IconPathDataProperty = DependencyProperty.Register(
            "IconPathData", typeof(Geometry), typeof(ItemOperationButton), new FrameworkPropertyMetadata(Geometry.Empty));
        public Geometry IconPathData
        {
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }

        /// <summary>
        /// Scale factor for the icon; the default of 1.0 means unscaled, so the center values have
        /// no visible effect until this changes.
        /// </summary>
        public static readonly DependencyProperty IconScaleProperty = DependencyProperty.Register(
            "IconScale", typeof(double), typeof(ItemOperationButton), new FrameworkPropertyMetadata(1.0));
        public double IconScale
        {
            get { return (double)GetValue(IconScaleProperty); }
            set { SetValue(IconScaleProperty, value); }
        }

        /// <summary>
        /// Defaults to 13.0, the same as IconCenterY, so the default center point is (13, 13); a
        /// differently sized icon needs both values changed together.
        /// </summary>
        public static readonly DependencyProperty IconCenterXProperty = DependencyProperty.Register(
            "IconCenterX", typeof(double), typeof(ItemOperationButton), new FrameworkPropertyMetadata(13.0));
        public double IconCenterX
        {
            get { return (double)GetValue(IconCenterXProperty); }
            set { SetValue(IconCenterXProperty, value); }
        }

        public static readonly DependencyProperty IconCenterYProperty = DependencyProperty.Register(
            "IconCenterY", typeof(double), typeof(ItemOperationButton), new FrameworkPropertyMetadata(13.0));
        public double IconCenterY
        {
            get { return (double)GetValue(IconCenterYProperty); }
            set { SetValue(IconCenterYProperty, value); }
        }

        #endregion Dependency property
    }

}
