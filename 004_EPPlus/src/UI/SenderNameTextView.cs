/*
 * Lays a string out on a canvas one text element at a time, each in its own TextBlock (horizontal)
 * or Tategaki.TategakiText (vertical), inside a requested box. Every registered property has a
 * change callback that calls Rebuild, and Loaded and SizeChanged call it as well. Rebuild clears
 * the children and measures each element through GetFontSizes and GetTextSize. It then enlarges
 * the box if the content does not fit, sets Width and Height, derives a start offset and gap from
 * TextAlign, places the blocks, and records each block's rectangle in TextRects. Static helpers
 * measure a fresh block built from another block's font settings.
 */
using EPPlus.Data;
using EPPlus.Util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class SenderNameTextView : Canvas
    {
        #region プロパティ

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>
        /// Reuses the TextElement property identifier, but with metadata whose callback re-lays out
        /// the text on every change; the other font properties below follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner(typeof(SenderNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        /// <summary>
        /// Lets XAML give the size as a string with units, such as "12pt".
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public static readonly DependencyProperty FontSizeProperty = TextElement.FontSizeProperty.AddOwner(typeof(SenderNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public static readonly DependencyProperty FontStyleProperty = TextElement.FontStyleProperty.AddOwner(typeof(SenderNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public static readonly DependencyProperty FontWeightProperty = TextElement.FontWeightProperty.AddOwner(typeof(SenderNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public static readonly DependencyProperty ForegroundProperty = TextElement.ForegroundProperty.AddOwner(typeof(SenderNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public SenderNameLayoutDirection Layout
        {
            get { return (SenderNameLayoutDirection)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        /// <summary>
        /// Layout chooses between RebuildH and RebuildV and defaults to Horizontal.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register("Layout", typeof(SenderNameLayoutDirection), typeof(SenderNameTextView), new FrameworkPropertyMetadata(SenderNameLayoutDirection.Horizontal, OnFormattedTextInvalidated));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SenderNameTextView), new FrameworkPropertyMetadata(OnFormattedTextInvalidated));

        public double RequestWidth
        {
            get { return (double)GetValue(RequestWidthProperty); }
            set { SetValue(RequestWidthProperty, value); }
        }

        /// <summary>
        /// RequestWidth and RequestHeight give the minimum box; both default to 0, and while either
        /// is 0 Rebuild leaves the canvas empty.
        /// </summary>
        public static readonly DependencyProperty RequestWidthProperty = DependencyProperty.Register("RequestWidth", typeof(double), typeof(SenderNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public double RequestHeight
        {
            get { return (double)GetValue(RequestHeightProperty); }
            set { SetValue(RequestHeightProperty, value); }
        }

        public static readonly DependencyProperty RequestHeightProperty = DependencyProperty.Register("RequestHeight", typeof(double), typeof(SenderNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public SenderNameTextAlign TextAlign
        {
            get { return (SenderNameTextAlign)GetValue(TextAlignProperty); }
            set { SetValue(TextAlignProperty, value); }
        }

        /// <summary>
        /// Defaults to Justify; any value other than Justify, Right or Center places the text from
        /// the start with no gaps.
        /// </summary>
        public static readonly DependencyProperty TextAlignProperty = DependencyProperty.Register("TextAlign", typeof(SenderNameTextAlign), typeof(SenderNameTextView), new FrameworkPropertyMetadata(SenderNameTextAlign.Justify, OnFormattedTextUpdated));

        /// <summary>
        /// Copied from FontSize at the start of each rebuild and applied to every generated block.
        /// </summary>
        private double _internalFontSize = 1;

        /// <summary>
        /// One rectangle per placed element in canvas coordinates, holding the measured size
        /// without the justification gap.
        /// </summary>
        public List<Rect> TextRects { get; set; } = new List<Rect>();

        #endregion
        #region イベント

        /// <summary>
        /// Both callbacks do the same full rebuild.
        /// </summary>
        private static void OnFormattedTextUpdated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((SenderNameTextView)dependencyObject).Rebuild();
        }

        private static void OnFormattedTextInvalidated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((SenderNameTextView)dependencyObject).Rebuild();
        }

        #endregion
        #region メソッド

        public SenderNameTextView()
        {
            // Loaded gives the first layout once the control is in the tree; SizeChanged re-lays
            // it out on resize.
            Loaded += SenderNameTextView_Loaded;
            SizeChanged += SenderNameTextView_SizeChanged;
        }

        private void SenderNameTextView_Loaded(object sender, RoutedEventArgs e)
        {
            Rebuild();

            // Runs on every Loaded event, not only the first one.
            ProjectManager.GetInstance().InitUndoRedoManager();
        }

        private void SenderNameTextView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Dispatches on Layout; each branch recreates all children from scratch.
        /// </summary>
        public void Rebuild()
        {
            if (this.Layout == SenderNameLayoutDirection.Vertical)
            {
                this.RebuildV();
            }
            else
            {
                this.RebuildH();
            }
        }

        private void RebuildH()
        {
            var canvas = this;
            this._internalFontSize = this.FontSize;

            // Children are cleared before the early returns below, but TextRects is cleared only
            // later, so on a zero request or empty text it keeps the previous rectangles.
            canvas.Children.Clear();

            var requestWidth = this.RequestWidth;
            var requestheight = this.RequestHeight;
            if (requestWidth == 0 || requestheight == 0)
            {
                return;
            }
            if (string.IsNullOrEmpty(this.Text))
            {
                return;
            }

            // GetFontSizes splits with the same StringUtil helpers, so sizes[i] matches the
            // element placed at index i.
            var len = StringUtil.GetLength(this.Text);

            var sizes = this.GetFontSizes(this.Text);
            // 各文字幅の合計値
            double summs = 0;
            // The first element's height serves as the line height for vertical centring.
            double fontHeight = sizes[0].Height;
            foreach (var size in sizes)
            {
                summs += size.Width;
            }

            // The box grows to fit the content but never shrinks below the request.
            if (requestWidth < summs)
            {
                requestWidth = summs;
            }
            if (requestheight < fontHeight)
            {
                requestheight = fontHeight;
            }

            this.Width = requestWidth;
            this.Height = requestheight;

            double tx = 0;
            double margin = 0;

            // Justify spreads the spare width over the gaps. With width 100 and three elements 20
            // wide, summs is 60 and margin is 40 / 2 = 20, giving x = 0, 40, 80. A single element
            // is centred instead: (100 - 20) / 2 = 40.
            if (this.TextAlign == SenderNameTextAlign.Justify)
            {
                if (requestWidth > summs)
                {
                    if (len <= 1)
                    {
                        tx = (requestWidth - sizes[0].Width) / 2;
                    }
                    else
                    {
                        margin = (requestWidth - summs) / (len - 1);
                    }
                }
            }
            else if (this.TextAlign == SenderNameTextAlign.Right)
            {
                if (requestWidth > summs)
                {
                    // With the same numbers, the text starts at 100 - 60 = 40.
                    tx = (requestWidth - summs);
                }
            }
            else if (this.TextAlign == SenderNameTextAlign.Center)
            {
                if (requestWidth > summs)
                {
                    // With the same numbers, 50 - 30 = 20.
                    tx = (requestWidth / 2) - (summs / 2);
                }
            }

            double x = tx;
            // Centres the line vertically; a height of 30 with a font height of 20 gives y = 5.
            double y = (requestheight < fontHeight) ? requestheight : (requestheight - fontHeight) / 2;

            this.TextRects.Clear();

            for (int i = 0; i < len; i++)
            {
                // One block per element, so each character can be positioned on its own.
                var textBlock = this.CreateBaseTextBlock<TextBlock>();
                textBlock.FontSize = this._internalFontSize;
                textBlock.Text = StringUtil.Substring(this.Text, i, 1);
                textBlock.Focusable = false;

                SetLeft(textBlock, x);
                SetTop(textBlock, y);

                canvas.Children.Add(textBlock);
                this.TextRects.Add(new Rect(x, y, sizes[i].Width, sizes[i].Height));
                // Advances by the measured width plus the justification gap; the gap is 0 except
                // under Justify.
                x += sizes[i].Width + margin;
            }
        }

        /// <summary>
        /// Mirrors RebuildH with the axes swapped: heights are summed, the first element's width is
        /// the column width, and Right pushes the text to the bottom of the box.
        /// </summary>
        private void RebuildV()
        {
            var canvas = this;
            this._internalFontSize = this.FontSize;

            canvas.Children.Clear();

            var requestwidth = this.RequestWidth;
            var requestheight = this.RequestHeight;
            if (requestwidth == 0 || requestheight == 0)
            {
                return;
            }
            if (string.IsNullOrEmpty(this.Text))
            {
                return;
            }

            var len = StringUtil.GetLength(this.Text);
            var sizes = this.GetFontSizes(this.Text);
            // In vertical layout, GetFontSizes halves the height of a plain space, so spaces take
            // half a slot here.
            double fontWidth = sizes[0].Width;
            double summs = 0;
            foreach (var size in sizes)
            {
                summs += size.Height;
            }

            if (requestwidth < fontWidth)
            {
                requestwidth = fontWidth;
            }
            if (requestheight < summs)
            {
                requestheight = summs;
            }

            this.Width = requestwidth;
            this.Height = requestheight;


            double ty = 0;
            double margin = 0;

            if (this.TextAlign == SenderNameTextAlign.Justify)
            {
                if (requestheight > summs)
                {
                    if (len <= 1)
                    {
                        ty = (requestheight - sizes[0].Height) / 2;
                    }
                    else
                    {
                        // With height 100 and three elements 20 high, margin is (100 - 60) / 2 =
                        // 20, so y = 0, 40, 80.
                        margin = (requestheight - summs) / (len - 1);
                    }
                }
            }
            else if (this.TextAlign == SenderNameTextAlign.Right)
            {
                if (requestheight > summs)
                {
                    ty = (requestheight - summs);
                }
            }
            else if (this.TextAlign == SenderNameTextAlign.Center)
            {
                if (requestheight > summs)
                {
                    ty = (requestheight / 2) - (summs / 2);
                }
            }

            // Centres the column horizontally within the box.
            double x = (requestwidth < fontWidth) ? requestwidth : (requestwidth - fontWidth) / 2;
            double y = ty;

            this.TextRects.Clear();

            for (int i = 0; i < len; i++)
            {
                var textBlock = this.CreateBaseTextBlock<Tategaki.TategakiText>();
                textBlock.FontSize = this._internalFontSize;
                textBlock.Text = StringUtil.Substring(this.Text, i, 1);
                textBlock.Focusable = false;

                SetLeft(textBlock, x);
                SetTop(textBlock, y);

                canvas.Children.Add(textBlock);
                this.TextRects.Add(new Rect(x, y, sizes[i].Width, sizes[i].Height));
                y += sizes[i].Height + margin;
            }
        }

        /// <summary>
        /// Measures a string with this control's font settings and no size limit. A vertical block
        /// is hosted in a Grid and UpdateLayout is forced so that ActualWidth and ActualHeight hold
        /// values; a horizontal block is measured and arranged directly.
        /// </summary>
        public Size GetTextSize(string s)
        {
            if (this.Layout == SenderNameLayoutDirection.Vertical)
            {
                var textBlock = this.CreateBaseTextBlock<Tategaki.TategakiText>();
                if (textBlock == null)
                {
                    return Size.Empty;
                }
                textBlock.Text = s;
                textBlock.VerticalAlignment = VerticalAlignment.Top;
                textBlock.HorizontalAlignment = HorizontalAlignment.Left;

                var grid = new Grid
                {
                    Children = { textBlock },
                };
                // int.MaxValue serves as an effectively unbounded constraint, so no wrapping or
                // clipping affects the size.
                grid.Measure(new Size(int.MaxValue, int.MaxValue));
                grid.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));
                grid.UpdateLayout();

                return new Size(textBlock.ActualWidth, textBlock.ActualHeight);
            }
            else
            {
                var textBlock = this.CreateBaseTextBlock<TextBlock>();
                if (textBlock == null)
                {
                    return Size.Empty;
                }
                textBlock.Text = s;
                textBlock.VerticalAlignment = VerticalAlignment.Top;
                textBlock.HorizontalAlignment = HorizontalAlignment.Left;
                textBlock.Measure(new Size(int.MaxValue, int.MaxValue));
                textBlock.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));

                return new Size(textBlock.ActualWidth, textBlock.ActualHeight);
            }
        }

        /// <summary>
        /// Returns one Size per text element, or null for null or empty text. In vertical layout a
        /// single " " element has its height halved.
        /// </summary>
        public Size[] GetFontSizes(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            var length = StringUtil.GetLength(text);
            var sizes = new Size[length];
            if (this.Layout == SenderNameLayoutDirection.Vertical)
            {
                for (int i = 0; i < length; i++)
                {
                    var str = StringUtil.Substring(text, i, 1);
                    sizes[i] = this.GetTextSize(str);
                    if ((str.Length == 1) && (str == " "))
                    {
                        sizes[i].Height = sizes[i].Height / 2;
                    }
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                {
                    var str = StringUtil.Substring(text, i, 1);
                    sizes[i] = this.GetTextSize(str);
                }
            }

            return sizes;
        }

        /// <summary>
        /// Uses this control's current font properties.
        /// </summary>
        public T CreateBaseTextBlock<T>()
        {
            return CreateBaseTextBlock<T>(this.FontFamily, this.FontSize, this.FontStyle, this.FontWeight, this.Foreground);
        }

        /// <summary>
        /// Builds a TategakiText or TextBlock for exactly those two types of T. For any other T the
        /// result is a null cast to T, which is null for a reference type and throws for a value
        /// type.
        /// </summary>
        public static T CreateBaseTextBlock<T>(FontFamily fontFamily, double fontSize, FontStyle fontStyle, FontWeight fontWeight, Brush foreground)
        {
            object textBlock = null;
            if (typeof(T) == typeof(Tategaki.TategakiText))
            {
                textBlock = new Tategaki.TategakiText
                {
                    FontFamily = fontFamily,
                    FontSize = fontSize,
                    FontStyle = fontStyle,
                    FontWeight = fontWeight,
                    Foreground = foreground
                };
            }
            else if (typeof(T) == typeof(TextBlock))
            {
                textBlock = new TextBlock
                {
                    FontFamily = fontFamily,
                    FontSize = fontSize,
                    FontStyle = fontStyle,
                    FontWeight = fontWeight,
                    Foreground = foreground
                };
            }

            return (T)textBlock;
        }

        /// <summary>
        /// Measures a fresh copy carrying only the font settings and text, so the given block's own
        /// parent and layout are left untouched.
        /// </summary>
        public static Size GetTextSize(Tategaki.TategakiText textBlock)
        {
            var target = CreateBaseTextBlock<Tategaki.TategakiText>(
                textBlock.FontFamily,
                textBlock.FontSize,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.Foreground);

            target.Text = textBlock.Text;
            target.VerticalAlignment = VerticalAlignment.Top;
            target.HorizontalAlignment = HorizontalAlignment.Left;

            var grid = new Grid
            {
                Children = { target },
            };
            grid.Measure(new Size(int.MaxValue, int.MaxValue));
            grid.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));
            grid.UpdateLayout();

            return new Size(target.ActualWidth, target.ActualHeight);
        }

        /// <summary>
        /// Same as the TategakiText overload, but measured and arranged directly without a Grid.
        /// </summary>
        public static Size GetTextSize(TextBlock textBlock)
        {
            var target = CreateBaseTextBlock<TextBlock>(
                textBlock.FontFamily,
                textBlock.FontSize,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.Foreground);

            target.Text = textBlock.Text;
            target.VerticalAlignment = VerticalAlignment.Top;
            target.HorizontalAlignment = HorizontalAlignment.Left;
            target.Measure(new Size(int.MaxValue, int.MaxValue));
            target.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));

            return new Size(target.ActualWidth, target.ActualHeight);
        }

        #endregion
    }
}
