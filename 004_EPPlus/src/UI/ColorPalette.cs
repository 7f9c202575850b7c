/*
 * Drop-down of colour swatches whose selection is kept in step with the SelectedColor property in
 * both directions. Setting SelectedColor selects the matching brush, adding one if the colour is
 * new, and picking a brush writes its colour back. The round trip stops because WPF calls the
 * change callback only when the value really changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EPPlus.UI
{
    /// <summary>
    /// 色を選ぶドロップダウンのパレット
    /// </summary>
    public class ColorPalette : ComboBox
    {
        /// <summary>
        /// パレットに並べる色
        /// </summary>
        private static readonly Color[] PaletteColors =
        {
            Colors.Black, Colors.DimGray, Colors.Gray, Colors.Silver, Colors.White,
            Colors.Red, Colors.Orange, Colors.Gold, Colors.Yellow, Colors.YellowGreen,
            Colors.Green, Colors.Teal, Colors.SkyBlue, Colors.Blue, Colors.Navy,
            Colors.Purple, Colors.Magenta, Colors.Pink, Colors.Brown, Colors.Beige,
        };

        /// <summary>
        /// Binds two-way by default, so a plain binding writes the user's pick back to the source.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(ColorPalette),
                new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// パレットにない色が設定されたときは末尾に加えるので、インスタンスごとに持つ
        /// </summary>
        private readonly ObservableCollection<SolidColorBrush> _brushes =
            new ObservableCollection<SolidColorBrush>(PaletteColors.Select(color => new SolidColorBrush(color)));

        public ColorPalette()
        {
            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(WidthProperty, 16.0);
            swatch.SetValue(HeightProperty, 16.0);
            swatch.SetValue(Shape.StrokeProperty, Brushes.Gray);
            // A Binding without a path uses the item itself, so each swatch is filled with its
            // brush.
            swatch.SetBinding(Shape.FillProperty, new Binding());
            ItemTemplate = new DataTemplate { VisualTree = swatch };

            ItemsSource = _brushes;
            // The default Black raises no change callback, so the first selection is made here.
            SelectColor(SelectedColor);
        }

        private static void OnSelectedColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPalette)obj).SelectColor((Color)e.NewValue);
        }

        private void SelectColor(Color color)
        {
            // Matched by Color equality; a colour with no match gets a new brush at the end of the
            // list.
            var brush = _brushes.FirstOrDefault(item => item.Color == color);
            if (brush == null)
            {
                brush = new SolidColorBrush(color);
                _brushes.Add(brush);
            }
            SelectedItem = brush;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (SelectedItem is SolidColorBrush brush)
            {
                SelectedColor = brush.Color;
            }
        }
    }
}
