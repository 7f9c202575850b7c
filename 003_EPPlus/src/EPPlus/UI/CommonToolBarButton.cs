/*
 * A toolbar button that carries label text, an icon geometry and an icon scale factor as
 * dependency properties. It adds no behaviour of its own; clicks and commands come unchanged from
 * Button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class CommonToolBarButton : Button
    {
        #region Dependency property

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CommonToolBarButton), new FrameworkPropertyMetadata(null));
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
            "IconPathData", typeof(Geometry), typeof(CommonToolBarButton), new FrameworkPropertyMetadata(Geometry.Empty));
        public Geometry IconPathData
        {
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }

        /// <summary>
        /// Scale factor for the icon path; the default of 1.0 leaves it at its natural size.
        /// </summary>
        public static readonly DependencyProperty IconPathScaleProperty = DependencyProperty.Register(
            "IconPathScale", typeof(double), typeof(CommonToolBarButton), new FrameworkPropertyMetadata(1.0));
        public double IconPathScale
        {
            get { return (double)GetValue(IconPathScaleProperty); }
            set { SetValue(IconPathScaleProperty, value); }
        }


        #endregion Dependency property


    }

}
