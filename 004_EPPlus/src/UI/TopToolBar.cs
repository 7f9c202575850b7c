/*
 * Declares WPF toolbar controls whose only additions are dependency properties for text and icon
 * data. They have no drawing or event logic of their own. These properties are registered with
 * WPF, so XAML can set, style, bind or animate them, and a template decides how they look.
 * TopToolBarButton carries the fullest set: geometry, scale and center. ItemOperationButton
 * inherits that set unchanged.
 */
using EPPlus.Util;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
	/// <summary>
	/// Adds no members, so its only use is as a distinct type, for example one an implicit style
	/// can target apart from plain TextBlocks.
	/// </summary>
	public class ToolBarButtonTextBlock : TextBlock
	{
		public ToolBarButtonTextBlock() : base()
		{

		}
	}

    public class ToolBarIconLabel : Label
    {

		/// <summary>
		/// No DefaultValue is given, so Text is null until it is set.
		/// </summary>
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(ToolBarIconLabel), new FrameworkPropertyMetadata { });
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Defaults to Geometry.Empty rather than null, so an unset icon is an empty shape.
		/// </summary>
		public static readonly DependencyProperty IconPathDataProperty =
			DependencyProperty.Register("IconPathData", typeof(Geometry), typeof(ToolBarIconLabel), new FrameworkPropertyMetadata { DefaultValue = System.Windows.Media.Geometry.Empty });
		public Geometry IconPathData
		{
			get { return (Geometry)GetValue(IconPathDataProperty); }
			set { SetValue(IconPathDataProperty, value); }
		}

		public static readonly DependencyProperty IconFillProperty =
			DependencyProperty.Register("IconFill", typeof(Brush), typeof(ToolBarIconLabel), new FrameworkPropertyMetadata { DefaultValue = Brushes.Black });
		public Brush IconFill
		{
			get { return (Brush)GetValue(IconFillProperty); }
			set { SetValue(IconFillProperty, value); }
		}

		public ToolBarIconLabel()
        {

        }
    }

    /// <summary>
    /// Has no access modifier, so it is internal, unlike the other controls here. Its IconPathData
    /// holds an ImageSource rather than a Geometry. WPF allows this because each owner type
    /// registers its own property under the shared name.
    /// </summary>
    class TopImageToolBarButton : Button
    {
        /// <summary>
        /// Without a DefaultValue, Text starts as null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TopImageToolBarButton), new FrameworkPropertyMetadata { });
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty IconPathDataProperty =
            DependencyProperty.Register("IconPathData", typeof(ImageSource), typeof(TopImageToolBarButton), new FrameworkPropertyMetadata { });
        public ImageSource IconPathData
        {
            get { return (ImageSource)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }
    }

    /// <summary>
    /// Inherits every dependency property and default of TopToolBarButton and adds nothing. C#
    /// permits declaring it before its base class.
    /// </summary>
    public class ItemOperationButton : TopToolBarButton
    {
        public ItemOperationButton(): base()
        {

        }
    }
	public class TopToolBarButton : Button
	{
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(TopToolBarButton), new FrameworkPropertyMetadata { });
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty IconPathDataProperty =
			DependencyProperty.Register("IconPathData", typeof(Geometry), typeof(TopToolBarButton), new FrameworkPropertyMetadata { DefaultValue = System.Windows.Media.Geometry.Empty });
		public Geometry IconPathData
		{
			get { return (Geometry)GetValue(IconPathDataProperty); }
			set { SetValue(IconPathDataProperty, value); }
		}

		/// <summary>
		/// The default must be a double literal such as 1.0. WPF throws at registration when the
		/// default value does not match the property type.
		/// </summary>
		public static readonly DependencyProperty IconScaleProperty =
			DependencyProperty.Register("IconScale", typeof(double), typeof(TopToolBarButton), new FrameworkPropertyMetadata { DefaultValue = 1.0 });
		public double IconScale
		{
			get { return (double)GetValue(IconScaleProperty); }
			set { SetValue(IconScaleProperty, value); }
		}


		/// <summary>
		/// IconCenterX and IconCenterY each default to 13.0 on their own, so setting one leaves the
		/// other at its default.
		/// </summary>
		public static readonly DependencyProperty IconCenterXProperty =
			DependencyProperty.Register("IconCenterX", typeof(double), typeof(TopToolBarButton), new FrameworkPropertyMetadata { DefaultValue = 13.0 });
		public double IconCenterX
		{
			get { return (double)GetValue(IconCenterXProperty); }
			set { SetValue(IconCenterXProperty, value); }
		}

		public static readonly DependencyProperty IconCenterYProperty =
			DependencyProperty.Register("IconCenterY", typeof(double), typeof(TopToolBarButton), new FrameworkPropertyMetadata { DefaultValue = 13.0 });
		public double IconCenterY
		{
			get { return (double)GetValue(IconCenterYProperty); }
			set { SetValue(IconCenterYProperty, value); }
		}
		public TopToolBarButton()
        {

		}
	}

}
