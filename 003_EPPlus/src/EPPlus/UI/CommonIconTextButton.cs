/*
 * A button that carries label text, an icon geometry and an icon brush as dependency properties.
 * It adds no behaviour, so how these values are laid out is left to whatever template renders it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class CommonIconTextButton : Button
    {
        #region Dependency property

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CommonIconTextButton), new FrameworkPropertyMetadata(null));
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
            "IconPathData", typeof(Geometry), typeof(CommonIconTextButton), new FrameworkPropertyMetadata(Geometry.Empty));
        public Geometry IconPathData
        {
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }

        /// <summary>
        /// Defaults to the shared black brush from Brushes, so an icon has a visible fill before
        /// any brush is assigned.
        /// </summary>
        public static readonly DependencyProperty IconFillProperty = DependencyProperty.Register(
            "IconFill", typeof(Brush), typeof(CommonIconTextButton), new FrameworkPropertyMetadata(Brushes.Black));
        public Brush IconFill
        {
            get { return (Brush)GetValue(IconFillProperty); }
            set { SetValue(IconFillProperty, value); }
        }
        #endregion Dependency property

    }
}
