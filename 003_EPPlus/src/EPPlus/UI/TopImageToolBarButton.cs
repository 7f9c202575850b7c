/*
 * An internal toolbar button whose icon is a bitmap or other ImageSource rather than a vector
 * geometry. Its text and image are dependency properties, and it has no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    internal class TopImageToolBarButton : Button
    {
        #region Dependency property

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(TopImageToolBarButton), new FrameworkPropertyMetadata(null));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        /// <summary>
        /// Although the name matches the geometry properties of the other buttons, this holds an
        /// ImageSource and defaults to null, so no image appears until one is set.
        /// </summary>
        public static readonly DependencyProperty IconPathDataProperty = DependencyProperty.Register(
            "IconPathData", typeof(ImageSource), typeof(TopImageToolBarButton), new FrameworkPropertyMetadata(null));
        public ImageSource IconPathData
        {
            get { return (ImageSource)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }
        #endregion Dependency property

    }
}
