/*
 * A toolbar toggle button that carries label text, an icon geometry and an icon scale factor as
 * dependency properties. Its checked state and toggling come from ToggleButton, and it has no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class CommonToolBarToggleButton : ToggleButton
    {
        #region Dependency property

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CommonToolBarToggleButton), new FrameworkPropertyMetadata(null));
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
            "IconPathData", typeof(Geometry), typeof(CommonToolBarToggleButton), new FrameworkPropertyMetadata(Geometry.Empty));
        public Geometry IconPathData
        {
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }

        /// <summary>
        /// Scale factor for the icon path; the default of 1.0 leaves the icon at its natural size.
        /// </summary>
        public static readonly DependencyProperty IconPathScaleProperty = DependencyProperty.Register(
            "IconPathScale", typeof(double), typeof(CommonToolBarToggleButton), new FrameworkPropertyMetadata(1.0));
        public double IconPathScale
        {
            get { return (double)GetValue(IconPathScaleProperty); }
            set { SetValue(IconPathScaleProperty, value); }
        }


        #endregion Dependency property


    }

}
