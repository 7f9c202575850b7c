/*
 * A label that carries text, an icon geometry and an icon brush as dependency properties. It has
 * no logic of its own; its Content from Label is separate from the Text property added here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class ToolBarIconLabel : Label
    {
        #region Dependency property

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ToolBarIconLabel), new FrameworkPropertyMetadata(null));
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
            "IconPathData", typeof(Geometry), typeof(ToolBarIconLabel), new FrameworkPropertyMetadata(Geometry.Empty));
        public Geometry IconPathData
        {
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }

        /// <summary>
        /// Defaults to the shared black brush from Brushes, so the icon has a visible fill before
        /// any brush is assigned.
        /// </summary>
        public static readonly DependencyProperty IconFillProperty = DependencyProperty.Register(
            "IconFill", typeof(Brush), typeof(ToolBarIconLabel), new FrameworkPropertyMetadata(Brushes.Black));
        public Brush IconFill
        {
            get { return (Brush)GetValue(IconFillProperty); }
            set { SetValue(IconFillProperty, value); }
        }
        #endregion Dependency property

    }
}
