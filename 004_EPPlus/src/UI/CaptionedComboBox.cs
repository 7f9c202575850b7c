/*
 * A ComboBox that adds only four dependency properties for a caption: icon brush, icon geometry,
 * caption text, and whether the drop-down arrow is shown. The class itself never reads them; they
 * serve as binding targets for whatever template presents the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    /// <summary>
    /// キャプション付きのコンボボックス
    /// </summary>
    public sealed class CaptionedComboBox : ComboBox
    {
        /// <summary>
        /// Registered with type SolidColorBrush and a null default, so no icon colour is set until
        /// one is assigned.
        /// </summary>
        public static readonly DependencyProperty CaptionIconBrushProperty =
            DependencyProperty.Register("CaptionIconBrush", typeof(SolidColorBrush), typeof(CaptionedComboBox), new UIPropertyMetadata(null));
        /// <summary>
        /// キャプションアイコンのブラシ
        /// </summary>
        public SolidColorBrush CaptionIconBrush
        {
            get { return GetValue(CaptionIconBrushProperty) as SolidColorBrush; }
            set { SetValue(CaptionIconBrushProperty, value); }
        }

        public static readonly DependencyProperty CaptionIconPathDataProperty =
            DependencyProperty.Register("CaptionIconPathData", typeof(Geometry), typeof(CaptionedComboBox), new UIPropertyMetadata(null));
        /// <summary>
        /// Shape of the caption icon, drawn with CaptionIconBrush; null by default.
        /// </summary>
        public Geometry CaptionIconPathData
        {
            get { return GetValue(CaptionIconPathDataProperty) as Geometry; }
            set { SetValue(CaptionIconPathDataProperty, value); }
        }

        public static readonly DependencyProperty CaptionTextProperty =
            DependencyProperty.Register("CaptionText", typeof(string), typeof(CaptionedComboBox), new UIPropertyMetadata(null));
        /// <summary>
        /// キャプション文字列
        /// </summary>
        public string CaptionText
        {
            get { return GetValue(CaptionTextProperty) as string; }
            set { SetValue(CaptionTextProperty, value); }
        }

        public static readonly DependencyProperty ArrowVisibleProperty =
            DependencyProperty.Register("ArrowVisible", typeof(bool), typeof(CaptionedComboBox), new UIPropertyMetadata(true));
        /// <summary>
        /// Defaults to true, so the arrow shows unless turned off.
        /// </summary>
        public bool ArrowVisible
        {
            get { return (bool)GetValue(ArrowVisibleProperty); }
            set { SetValue(ArrowVisibleProperty, value); }
        }
    }
}
