/*
 * A toolbar radio button that carries label text and an icon geometry as dependency properties,
 * with grouping and checked state inherited from RadioButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class CommonToolBarRadioButton : RadioButton
    {
        #region Dependency property

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CommonToolBarRadioButton), new FrameworkPropertyMetadata(null));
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
            "IconPathData", typeof(Geometry), typeof(CommonToolBarRadioButton), new FrameworkPropertyMetadata(Geometry.Empty));
        public Geometry IconPathData
        {
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }

        #endregion Dependency property


    }

}
