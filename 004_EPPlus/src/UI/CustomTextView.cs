/*
 * Renders a string as outlined text inside a Viewbox, either as plain lines or as glyphs rotated
 * around concentric rings inside outputCanvas. Plain lines use OutlinedTextBlock for horizontal
 * layout and TategakiMultiline for vertical layout. Most dependency properties share
 * OnPropertyChanged, which either patches the existing line elements or rebuilds the canvas. It
 * then refreshes scale, background brush and control size, rewrites the cached TemplateMessage and
 * raises PropertyChanged. GetInputTextArray turns Text into the lines that every drawing path
 * uses, and sizes come from elements built and laid out just for measuring. SetTemplateMessage
 * pushes a TemplateMessage into the properties, and UpdateTemplateMessage writes them back.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tategaki;

namespace EPPlus.UI
{
    public partial class CustomTextView : Viewbox, ICustomTextView
    {
        /// <summary>
        /// Arc width and height as carried by the template. A zero width means "not yet set": the
        /// first arc drawing in OnPropertyChanged then fills both from the measured text size, and
        /// until then GetArcOutDiameter falls back to measured width plus height.
        /// </summary>
        double _textWidth;
        double _textHeight;
        /// <summary>
        /// Cached template. SetTemplateMessage sets it from its argument; otherwise
        /// UpdateTemplateMessage creates it lazily with scale 1 and angle 0. ResetScale reads and
        /// resets its scale, and every OnPropertyChanged run rewrites its other fields.
        /// </summary>
        TemplateMessage _templateMessage;

        /// <summary>
        /// Raised with the dependency property's name at the end of OnPropertyChanged. It is also
        /// raised on the early return taken when IsArcText, IgnoreArcText or Layout changes in
        /// plain-text mode.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Chooses the element type for every plain line: OutlinedTextBlock when Horizontal,
        /// TategakiMultiline otherwise. The casts in the Update*Property helpers assume that
        /// existing elements match the current Layout, which is why a Layout change clears and
        /// rebuilds the canvas instead of patching it.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty
            = DependencyProperty.Register("Layout", typeof(TextLayout), typeof(CustomTextView),
                new FrameworkPropertyMetadata(TextLayout.Horizontal, OnPropertyChanged));

        public TextLayout Layout
        {
            get => (TextLayout)GetValue(LayoutProperty);
            set => SetValue(LayoutProperty, value);
        }

        /// <summary>
        /// Split into lines on Environment.NewLine by GetInputTextArray. An empty or null Text
        /// yields no lines, so UpdateArcText draws nothing for it.
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register("Text", typeof(string), typeof(CustomTextView),
                new FrameworkPropertyMetadata("", OnPropertyChanged));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Fill colour of the glyphs. When IsEdge is false it also decides, through
        /// UpdateBackgroundColor, which background brush goes into FontBorderColor.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty
            = DependencyProperty.Register("SelectedColor", typeof(System.Windows.Media.Color), typeof(CustomTextView),
                new FrameworkPropertyMetadata(System.Windows.Media.Colors.Black, OnPropertyChanged));

        public System.Windows.Media.Color SelectedColor
        {
            get => (System.Windows.Media.Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        /// <summary>
        /// Kept as a font name string; a new FontFamily object is built from it each time it is
        /// applied to an element.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty
            = DependencyProperty.Register("FontFamily", typeof(string), typeof(CustomTextView),
                new FrameworkPropertyMetadata(FontUtil.DefaultFontFamilyNameForEditItem, OnPropertyChanged));

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public static readonly DependencyProperty FontWeightProperty
            = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(CustomTextView),
                new FrameworkPropertyMetadata(FontWeights.Normal, OnPropertyChanged));

        public FontWeight FontWeight
        {
            get => (FontWeight)GetValue(FontWeightProperty);
            set => SetValue(FontWeightProperty, value);
        }

        public static readonly DependencyProperty AlignmentProperty
            = DependencyProperty.Register("Alignment", typeof(TextViewAlignment), typeof(CustomTextView),
                new FrameworkPropertyMetadata(TextViewAlignment.Left, OnPropertyChanged));

        public TextViewAlignment Alignment
        {
            get => (TextViewAlignment)GetValue(AlignmentProperty);
            set => SetValue(AlignmentProperty, value);
        }

        /// <summary>
        /// Stored as a string that must parse with int.TryParse, so values such as "12.5" or ""
        /// fail validation, and WPF rejects them with an ArgumentException. Values that pass are
        /// coerced into the FontUtil minimum and maximum, which lets UpdateTemplateMessage convert
        /// the value back with Convert.ToInt32.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty
            = DependencyProperty.Register("FontSize", typeof(string), typeof(CustomTextView),
                new FrameworkPropertyMetadata(FontUtil.DefaultFontSize, OnPropertyChanged, CoerceFontSizeProperty),
                new ValidateValueCallback(ValidateFontSizeProperty));
        public string FontSize
        {
            get => (string)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        /// <summary>
        /// When true, glyphs get an outline in the Stroke colour, with a thickness derived from the
        /// font size. UpdateBackgroundColor then judges brightness from Stroke instead of
        /// SelectedColor.
        /// </summary>
        public static readonly DependencyProperty IsEdgeProperty
            = DependencyProperty.Register("IsEdge", typeof(bool), typeof(CustomTextView),
                new FrameworkPropertyMetadata(false, OnPropertyChanged));

        public bool IsEdge
        {
            get => (bool)GetValue(IsEdgeProperty);
            set => SetValue(IsEdgeProperty, value);
        }

        public static readonly DependencyProperty StrokeProperty
            = DependencyProperty.Register("Stroke", typeof(System.Windows.Media.Color), typeof(CustomTextView),
                new FrameworkPropertyMetadata(System.Windows.Media.Colors.Black, OnPropertyChanged));

        public System.Windows.Media.Color Stroke
        {
            get => (System.Windows.Media.Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        /// <summary>
        /// Recomputed by UpdateFontSizeProperty and UpdateStrokeProperty as max(1, font size / 10)
        /// when IsEdge is set, and 0 otherwise; for example, size 36 gives 3.6 and size 8 gives 1.
        /// Assigning it from those methods re-enters OnPropertyChanged for "StrokeThickness"
        /// whenever the value actually changes.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty
            = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(CustomTextView),
                new FrameworkPropertyMetadata(1.0, OnPropertyChanged));
        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        /// <summary>
        /// Switches drawing to the ring layout of UpdateArcText. IgnoreArcText below keeps this
        /// flag and the arc settings but draws plain lines instead.
        /// </summary>
        public static readonly DependencyProperty IsArcTextProperty
            = DependencyProperty.Register("IsArcText", typeof(bool), typeof(CustomTextView),
                new FrameworkPropertyMetadata(false, OnPropertyChanged));

        public bool IsArcText
        {
            get => (bool)GetValue(IsArcTextProperty);
            set => SetValue(IsArcTextProperty, value);
        }

        /// <summary>
        /// In arc mode, reverses the order of lines on the rings, flips the direction in which
        /// glyph angles advance and turns each glyph around; with IgnoreArcText set, a change only
        /// redraws the plain text.
        /// </summary>
        public static readonly DependencyProperty IsInvertProperty
            = DependencyProperty.Register("IsInvert", typeof(bool), typeof(CustomTextView),
                new FrameworkPropertyMetadata(false, OnPropertyChanged));

        public bool IsInvert
        {
            get => (bool)GetValue(IsInvertProperty);
            set => SetValue(IsInvertProperty, value);
        }

        /// <summary>
        /// ScaleX and ScaleY have no change callback. They only enter the control's results through
        /// UpdateControlSize, which multiplies them into ScaleWidth and ScaleHeight, and through
        /// ResetScale, which divides them by the template scale.
        /// </summary>
        public static readonly DependencyProperty ScaleXProperty
            = DependencyProperty.Register("ScaleX", typeof(double), typeof(CustomTextView),
                new FrameworkPropertyMetadata(1.0));

        public double ScaleX
        {
            get => (double)GetValue(ScaleXProperty);
            set => SetValue(ScaleXProperty, value);
        }

        public static readonly DependencyProperty ScaleYProperty
            = DependencyProperty.Register("ScaleY", typeof(double), typeof(CustomTextView),
                new FrameworkPropertyMetadata(1.0));

        public double ScaleY
        {
            get => (double)GetValue(ScaleYProperty);
            set => SetValue(ScaleYProperty, value);
        }

        /// <summary>
        /// ScaleWidth and ScaleHeight are outputs: UpdateControlSize overwrites them with
        /// ActualWidth × ScaleX and ActualHeight × ScaleY.
        /// </summary>
        public static readonly DependencyProperty ScaleWidthProperty
            = DependencyProperty.Register("ScaleWidth", typeof(double), typeof(CustomTextView),
                new FrameworkPropertyMetadata(0.0));
        public double ScaleWidth
        {
            get => (double)GetValue(ScaleWidthProperty);
            set => SetValue(ScaleWidthProperty, value);
        }

        public static readonly DependencyProperty ScaleHeightProperty
            = DependencyProperty.Register("ScaleHeight", typeof(double), typeof(CustomTextView),
                new FrameworkPropertyMetadata(0.0));
        public double ScaleHeight
        {
            get => (double)GetValue(ScaleHeightProperty);
            set => SetValue(ScaleHeightProperty, value);
        }

        /// <summary>
        /// Background brush chosen by UpdateBackgroundColor from the CustomTextView_BgWhiteBrush or
        /// CustomTextView_BgGrayBrush resources; it has no change callback.
        /// </summary>
        public static readonly DependencyProperty FontBorderColorProperty
            = DependencyProperty.Register("FontBorderColor", typeof(Brush), typeof(CustomTextView),
                new FrameworkPropertyMetadata(Brushes.White));
        public Brush FontBorderColor
        {
            get => (Brush)GetValue(FontBorderColorProperty);
            set => SetValue(FontBorderColorProperty, value);
        }

        public static readonly DependencyProperty IgnoreArcTextProperty
            = DependencyProperty.Register("IgnoreArcText", typeof(bool), typeof(CustomTextView),
                new FrameworkPropertyMetadata(false, OnPropertyChanged));

        public bool IgnoreArcText
        {
            get => (bool)GetValue(IgnoreArcTextProperty);
            set => SetValue(IgnoreArcTextProperty, value);
        }

        /// <summary>
        /// Only maps to the template type (wordart or textframe); in arc mode its change redraws
        /// the text only when IgnoreArcText is set, because the canvas was just cleared.
        /// </summary>
        public static readonly DependencyProperty IsWordartProperty
            = DependencyProperty.Register("IsWordart", typeof(bool), typeof(CustomTextView),
                new FrameworkPropertyMetadata(true, OnPropertyChanged));

        public bool IsWordart
        {
            get => (bool)GetValue(IsWordartProperty);
            set => SetValue(IsWordartProperty, value);
        }

        public static double DefaultStartAngle => 270;

        public static double DefaultAngleWidth => 180;

        /// <summary>
        /// With the defaults, the centre angle is AdjustAngle(270 + 90) = AdjustAngle(360) = 0 and
        /// the end angle is AdjustAngle(450) = 90, so the default arc runs from 270 over 0 to 90.
        /// </summary>
        public static double DefaultCenterAngle => AdjustAngle(DefaultStartAngle + DefaultAngleWidth / 2);

        public static double DefaultEndAngle => AdjustAngle(DefaultStartAngle + DefaultAngleWidth);

        /// <summary>
        /// Plain fields with no change callback: setting StartAngle or EndAngle redraws nothing
        /// until UpdateArcText or a property change runs the arc drawing again.
        /// </summary>
        double _startAngle = DefaultStartAngle;

        double _endAngle = DefaultEndAngle;

        public double TextWidth
        {
            get => _textWidth;
            set => _textWidth = value;
        }

        public double TextHeight
        {
            get => _textHeight;
            set => _textHeight = value;
        }
        /// <summary>
        /// Read on every arc drawing as the start of the sweep for left-aligned text and as the
        /// lower bound for centred glyphs.
        /// </summary>
        public double StartAngle
        {
            get => _startAngle;
            set => _startAngle = value;
        }

        public double EndAngle
        {
            get => _endAngle;
            set => _endAngle = value;
        }

        /// <summary>
        /// 入力したテキスト全ての幅/高さ
        /// </summary>
        Size _textSize = new Size(0.0, 0.0);

        public double DpiX { get; set; } = 1.0;
        public double DpiY { get; set; } = 1.0;

        /// <summary>
        /// Filled by InitTextBlockSize. In horizontal layout the width is the widest line and the
        /// height is the sum of the line heights; in vertical layout the two roles are swapped.
        /// </summary>
        public Size TextSize
        {
            get => _textSize;
            set => _textSize = value;
        }

        /// <summary>
        /// 各行の幅/高さ
        /// </summary>
        Size[] _lineTextSize;
        /// <summary>
        /// One size per entry of GetInputTextArray as of the last InitTextBlockSize call.
        /// UpdateArcText pairs the entries with the lines by index, so the two arrays must come
        /// from the same text and settings.
        /// </summary>
        public Size[] LineTextSize
        {
            get => _lineTextSize;
            set => _lineTextSize = value;
        }

        /// <summary>
        /// InitializeComponent has to run first so that outputCanvas and tategaki exist before
        /// InitializeTextView adds the initial line panel.
        /// </summary>
        public CustomTextView()
        {
            InitializeComponent();

            InitializeTextView();
        }

        /// <summary>
        /// Shifts by at most one full turn, so only inputs in [-360, 720) land in [0, 360); for
        /// example -90 becomes 270 and 450 becomes 90.
        /// </summary>
        public static double AdjustAngle(double angle)
        {
            return (0 <= angle && angle < 360) ? angle : angle + ((angle < 0) ? 360 : -360);
        }

        public TemplateMessage TemplateMessage
        {
            get
            {
                // Each read rewrites the cached object from the current properties and returns
                // that same instance, not a snapshot.
                return UpdateTemplateMessage();
            }
            set
            {
                SetTemplateMessage(value);
            }
        }

        //　幅/高さ、各行の幅/高さを計算し保持する
        public void InitTextBlockSize()
        {
            // In plain horizontal mode this array holds a single joined string, so LineTextSize
            // then has one entry; arc mode and vertical layout give one entry per line.
            var lineTextArray = GetInputTextArray();

            // The Stretch of any Viewbox found here is saved, set to None for the measurement and
            // put back from the saved value afterwards, so both steps must use this same
            // reference.
            var viewbox = VisualUtil.FindVisualChild<Viewbox>(this);
            Stretch stretch = Stretch.None;
            if (viewbox!=null)
            {
                stretch = viewbox.Stretch;
                viewbox.Stretch = Stretch.None;
            }
            
            TextSize = GetMultiLineTextBlockSize(lineTextArray);
            LineTextSize = new Size[lineTextArray.Length];
            for (int i = 0; i < LineTextSize.Length; i++)
            {
                LineTextSize[i] = GetSingleLineTextBlockSize(lineTextArray[i]);
            }

            if(viewbox != null)
            {
                viewbox.Stretch = stretch;
            }

        }

        //　アーク状テキストを更新（外部から）
        public void UpdateArcText(double diameter = 0)
        {
            // Public entry that draws the rings whatever IsArcText says. A nonzero diameter
            // replaces the outer diameter that GetArcOutDiameter would compute.
            UpdateArcText(GetInputTextArray(), diameter);
        }

        //　テキスト更新
        private void UpdateTextProperty(FrameworkElement element, string text)
        {
            // The element is cast by the current Layout, and UpdateControlSize runs after each
            // element, so a multi-line update lays out once per line.
            if (Layout == TextLayout.Horizontal)
            {
                ((OutlinedTextBlock)element).Text = text;
            }
            else
            {
                ((TategakiMultiline)element).Text = text;
            }

            UpdateControlSize();
        }

        //　フォント名更新
        private void UpdateFontFamilyProperty(FrameworkElement element, string fontFamily)
        {
            if (Layout == TextLayout.Horizontal)
            {
                ((OutlinedTextBlock)element).FontFamily = new System.Windows.Media.FontFamily(fontFamily);
            }
            else
            {
                ((TategakiMultiline)element).FontFamily = new System.Windows.Media.FontFamily(fontFamily);
            }
        }

        //　フォントサイズ更新
        private void UpdateFontSizeProperty(FrameworkElement element, string fontSize)
        {
            // Thickness is set before the null check because arc mode passes a null element: there
            // the glyphs are rebuilt later from StrokeThickness, so only this value matters.
            StrokeThickness = IsEdge ? Math.Max(1, (Convert.ToDouble(fontSize, CultureInfo.InvariantCulture) / 10)) : 0;

            if (element == null)
            {
                return;
            }

            if (Layout == TextLayout.Horizontal)
            {
                ((OutlinedTextBlock)element).FontSize = Convert.ToDouble(fontSize, CultureInfo.InvariantCulture);
                ((OutlinedTextBlock)element).StrokeThickness = StrokeThickness;
            }
            else
            {
                ((TategakiMultiline)element).FontSize = Convert.ToDouble(fontSize, CultureInfo.InvariantCulture);
                ((TategakiMultiline)element).StrokeThickness = StrokeThickness;
            }
        }

        //  フォント属性更新
        private void UpdateFontWeightProperty(FrameworkElement element, FontWeight fontWeight)
        {
            if (Layout == TextLayout.Horizontal)
            {
                ((OutlinedTextBlock)element).FontWeight = fontWeight;
            }
            else
            {
                ((TategakiMultiline)element).FontWeight = fontWeight;
            }
        }

        //　文字寄せ
        private void UpdateAlignmentProperty(FrameworkElement element, TextViewAlignment alignment)
        {
            // Vertical text has no TextAlignment, so the alignment becomes a VerticalAlignment for
            // both the element and its content.
            if (Layout == TextLayout.Horizontal)
            {
                ((OutlinedTextBlock)element).TextAlignment = GetTextAlignment(alignment);
            }
            else
            {
                ((TategakiMultiline)element).VerticalAlignment = GetVerticalAlignment(alignment);
                ((TategakiMultiline)element).VerticalContentAlignment = GetVerticalAlignment(alignment);
            }
        }

        //　テキストカラー
        private void UpdateSelectedColorProperty(FrameworkElement element, System.Windows.Media.Color selectedColor)
        {
            // The outline colour is Stroke only when IsEdge is set, and the thickness is 0
            // otherwise. The fill always comes from the selectedColor argument.
            System.Windows.Media.Color color = IsEdge ? Stroke : SelectedColor;
            double thickness = IsEdge ? StrokeThickness : 0;

            if (Layout == TextLayout.Horizontal)
            {
                ((OutlinedTextBlock)element).Fill = new System.Windows.Media.SolidColorBrush(selectedColor);
                ((OutlinedTextBlock)element).Stroke = new System.Windows.Media.SolidColorBrush(color);
                ((OutlinedTextBlock)element).StrokeThickness = thickness;
            }
            else
            {
                ((TategakiMultiline)element).Foreground = new System.Windows.Media.SolidColorBrush(selectedColor);
                ((TategakiMultiline)element).Stroke = new System.Windows.Media.SolidColorBrush(color);
                ((TategakiMultiline)element).StrokeThickness = thickness;
            }
        }

        //  枠線カラー更新
        private void UpdateStrokeProperty(FrameworkElement element, System.Windows.Media.Color stroke)
        {
            // Same thickness rule as UpdateFontSizeProperty, but it reads the current FontSize
            // property, so it can also serve IsEdge and StrokeThickness changes; a null element
            // only updates the thickness.
            StrokeThickness = IsEdge ? Math.Max(1, (Convert.ToDouble(FontSize, CultureInfo.InvariantCulture) / 10)) : 0;

            if (element == null)
            {
                return;
            }

            if (Layout == TextLayout.Horizontal)
            {
                ((OutlinedTextBlock)element).Stroke = new System.Windows.Media.SolidColorBrush(stroke);
                ((OutlinedTextBlock)element).StrokeThickness = StrokeThickness;
            }
            else
            {
                ((TategakiMultiline)element).Stroke = new System.Windows.Media.SolidColorBrush(stroke);
                ((TategakiMultiline)element).StrokeThickness = StrokeThickness;
            }
        }

        private void customTextView_Loaded(object sender, RoutedEventArgs e)
        {
            // After loading, ActualWidth and ActualHeight hold real values, so ScaleWidth and
            // ScaleHeight are recomputed from them.
            UpdateControlSize();
        }

        /// <summary>
        /// 依存関係プロパティの変更通知
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Ignores objects of any other type. The shared callback for most dependency
            // properties dispatches on the property name.
            var textView = obj as CustomTextView;
            if (textView == null)
            {
                return;
            }

            // The flags collect follow-up work, so that scale, background and size are each
            // refreshed once after all line elements are patched.
            bool flagSetSize = false;
            bool flagSetFontSize = false;
            bool flagSetOutline = false;
            // Computed once from the current property values, after the new value is already in
            // place.
            var textArray = textView.GetInputTextArray();

            // Normal
            if (!textView.IsArcText)
            {
                // The canvas is sized to the measured text before any element changes, since plain
                // lines sit in a StackPanel whose size the canvas does not take on by itself.
                var size = textView.GetMultiLineTextBlockSize(textArray);
                textView.outputCanvas.Width = size.Width;
                textView.outputCanvas.Height = size.Height;

                // A mode or layout switch invalidates the existing elements (wrong type or arc
                // canvases), so they are dropped and rebuilt. The early return skips the scale,
                // background and template refresh below.
                if (e.Property.Name == "IsArcText" || e.Property.Name == "IgnoreArcText" || e.Property.Name == "Layout")
                {
                    textView.outputCanvas.Children.Clear();
                    textView.UpdateText(textArray);
                    textView.UpdateControlSize();
                    textView.PropertyChanged?.Invoke(textView, new PropertyChangedEventArgs(e.Property.Name));
                    return;
                }

                // Matches the number of line elements to the number of lines first, so that index
                // i is valid in both the elements and textArray in the loop below.
                if (e.Property.Name == "Text")
                {
                    textView.UpdateNormalTextBlocks(textArray.Length);
                }

                // Patches each existing line element with just the property that changed, instead
                // of rebuilding the panel.
                int blockCount = textView.GetNormalTextBlockCount();
                for (int i = 0; i < blockCount; i++)
                {
                    FrameworkElement el = textView.GetNormalTextBlockElement(i);
                    switch (e.Property.Name)
                    {
                        case "IsArcText":
                        case "IgnoreArcText":
                        case "Layout":
                            textView.UpdateText(textArray);
                            flagSetSize = true;
                            break;
                        case "Text":
                            textView.UpdateTextProperty(el, textArray[i]);
                            flagSetSize = true;
                            break;
                        case "FontFamily":
                            textView.UpdateFontFamilyProperty(el, textView.FontFamily);
                            flagSetSize = true;
                            break;
                        case "FontSize":
                            textView.UpdateFontSizeProperty(el, textView.FontSize);
                            flagSetFontSize = true;
                            flagSetSize = true;
                            break;
                        case "FontWeight":
                            textView.UpdateFontWeightProperty(el, textView.FontWeight);
                            flagSetSize = true;
                            break;
                        case "Alignment":
                            textView.UpdateAlignmentProperty(el, textView.Alignment);
                            flagSetSize = true;
                            break;
                        case "SelectedColor":
                            textView.UpdateSelectedColorProperty(el, textView.SelectedColor);
                            flagSetOutline = true;
                            flagSetSize = true;
                            break;
                        case "IsEdge":
                        case "Stroke":
                        case "StrokeThickness":
                            textView.UpdateStrokeProperty(el, textView.Stroke);
                            flagSetOutline = true;
                            flagSetSize = true;
                            break;
                        case "FontStyle":
                        case "IsUnderLine":
                        case "WorkLineSpacing":
                            textView.InitTextBlockElement(el, textArray[i]);
                            flagSetSize = true;
                            break;
                    }
                }
            }
            // ArcText
            else
            {
                // With IgnoreArcText set, the canvas is emptied on every change, so each case
                // below has to draw again; the cases do this through UpdateText or the
                // IgnoreArcText branch.
                if (textView.IgnoreArcText)
                {
                    textView.outputCanvas.Children.Clear();
                }

                if (e.Property.Name == "IsArcText" || e.Property.Name == "IgnoreArcText" || e.Property.Name == "Layout")
                {
                    textView.outputCanvas.Children.Clear();
                }

                switch (e.Property.Name)
                {
                    case "IsArcText":
                    case "IgnoreArcText":
                    case "Layout":
                    case "Text":
                        // With IgnoreArcText set, the text is drawn as plain lines on a canvas
                        // sized to the measured text, replacing the square ring canvas.
                        if (textView.IgnoreArcText)
                        {
                            var size = textView.GetMultiLineTextBlockSize(textArray);
                            textView.outputCanvas.Width = size.Width;
                            textView.outputCanvas.Height = size.Height;
                            textView.UpdateText(textView.GetInputTextArray());
                        }
                        else
                        {
                            // The measured size fills TextWidth and TextHeight only while
                            // TextWidth is still 0; vertical layout swaps them, so measured 40×200
                            // gives TextWidth 200 and TextHeight 40.
                            Size size = textView.UpdateArcText(textArray);
                            if (textView.TextWidth == 0)
                            {
                                textView.TextWidth = (textView.Layout == TextLayout.Horizontal) ? size.Width : size.Height;
                                textView.TextHeight = (textView.Layout == TextLayout.Horizontal) ? size.Height : size.Width;
                            }
                        }
                        flagSetSize = true;
                        break;
                    case "FontFamily":
                    case "FontWeight":
                    case "FontStyle":
                    case "Alignment":
                        textView.UpdateText(textArray);
                        flagSetSize = true;
                        break;
                    case "FontSize":
                        // A null element only recomputes StrokeThickness, which the glyphs that
                        // UpdateText rebuilds next pick up.
                        textView.UpdateFontSizeProperty(null, textView.FontSize);
                        textView.UpdateText(textArray);
                        flagSetFontSize = true;
                        flagSetSize = true;
                        break;
                    case "SelectedColor":
                        textView.UpdateText(textArray);
                        flagSetOutline = true;
                        flagSetSize = true;
                        break;
                    case "IsEdge":
                    case "Stroke":
                    case "StrokeThickness":
                        // Same pattern as FontSize: the thickness is updated first, then every
                        // glyph is rebuilt with it.
                        textView.UpdateStrokeProperty(null, textView.Stroke);
                        textView.UpdateText(textArray);
                        flagSetOutline = true;
                        flagSetSize = true;
                        break;
                    case "IsInvert":
                    case "IsWordart":
                        // These change nothing of the plain text, but the canvas cleared above
                        // is drawn again.
                        if (textView.IgnoreArcText)
                        {
                            textView.UpdateText(textArray);
                        }
                        break;
                }
            }

            // A new font size makes the template's stored scale invalid, so ResetScale divides it
            // out of ScaleX and ScaleY.
            if (flagSetFontSize)
            {
                textView.ResetScale();
            }

            // Colour and outline changes can flip the brightness test, so FontBorderColor is
            // chosen again.
            if (flagSetOutline)
            {
                textView.UpdateBackgroundColor();
            }

            if (flagSetSize)
            {
                textView.UpdateControlSize();
            }

            // Keeps the cached template in step with the properties after every change; the
            // returned object is not needed here.
            textView.UpdateTemplateMessage();

            // Raised after all the redraw work, so listeners see the updated sizes and template.
            textView.PropertyChanged?.Invoke(textView, new PropertyChangedEventArgs(e.Property.Name));
        }

        	//　（プロパティ検証用）
        private static bool ValidateFontSizeProperty(object value)
        {
            int v = 0;
            // Only the integer form is accepted: "12" passes, while "12.5", "" and null fail,
            // since int.TryParse returns false for them.
            return int.TryParse((string)value, out v);
        }

        //　（プロパティ強制変換用）
        private static object CoerceFontSizeProperty(DependencyObject d, object baseValue)
        {
            int v=0;
            // A value that fails to parse leaves v at 0, which is then raised to the minimum.
            int.TryParse((string)baseValue, out v);
            // Values outside the FontUtil range are clamped to it and returned as an
            // invariant-culture string; if the maximum were 200, "300" would be stored as "200".
            if (v < FontUtil.GetMinFontSize())
            {
                v = (int)FontUtil.GetMinFontSize();
            }else if(v > FontUtil.GetMaxFontSize())
            {
                v = (int)FontUtil.GetMaxFontSize();
            }

            return v.ToString(CultureInfo.InvariantCulture);
        }

        // Viewの初期化
        private void InitializeTextView()
        {
            // In arc mode nothing is drawn here; the first relevant property change draws the
            // rings through OnPropertyChanged.
            if (IsArcText)
            {
                return;
            }
            var textArray = GetInputTextArray();

            // 文字要素を配置するStackPanelを作成する
            StackPanel root = CreateNormalRootStackPanel();
            // One element per entry of GetInputTextArray, placed in a panel oriented for the
            // current Layout.
            foreach (string text in textArray)
            {
                FrameworkElement el = CreateTextBlockElement(text);
                root.Children.Add(el);
            }

            // viewboxに表示するコンテンツ（Canvas）を設定する
            outputCanvas.Children.Add(root);
        }

        //　Viewの更新
        private void UpdateText(string[] textArray)
        {
            // Plain drawing is used both outside arc mode and when arc mode is overridden by
            // IgnoreArcText.
            if (!IsArcText || IgnoreArcText)	// 標準テキスト
            {
                if (IgnoreArcText)
                {
                    // With IgnoreArcText, the canvas may still carry the square diameter size from
                    // an earlier arc drawing, so it is resized to the text first.
                    var size = GetMultiLineTextBlockSize(textArray);
                    outputCanvas.Width = size.Width;
                    outputCanvas.Height = size.Height;
                }

                // UpdateNormalText appends a new panel without clearing, and only the canvas's
                // first child is read back by GetNormalTextBlockElement and
                // GetNormalTextBlockCount, so the canvas must be cleared beforehand.
                UpdateNormalText(textArray);
            }
            else	// アーク状テキスト
            {
                UpdateArcText(textArray);
            }
        }

        // TextBlockを設定する
        protected virtual FrameworkElement InitTextBlockElement(FrameworkElement element, string lineText)
        {
            // The element must match the current Layout, or the as-casts yield null. Every current
            // property is applied, and an empty FontSize falls back to FontUtil.DefaultFontSize.
            if (Layout == TextLayout.Horizontal)
            {
                (element as OutlinedTextBlock).TextWrapping = TextWrapping.Wrap;
                (element as OutlinedTextBlock).HorizontalAlignment = HorizontalAlignment.Left;
                (element as OutlinedTextBlock).VerticalAlignment = VerticalAlignment.Top;
                (element as OutlinedTextBlock).Text = lineText;
                (element as OutlinedTextBlock).Fill = new System.Windows.Media.SolidColorBrush(SelectedColor);
                (element as OutlinedTextBlock).FontFamily = new System.Windows.Media.FontFamily(FontFamily);
                var tb = element as OutlinedTextBlock;
                (element as OutlinedTextBlock).FontSize
                    = Convert.ToDouble(string.IsNullOrEmpty(FontSize) ? FontUtil.DefaultFontSize : FontSize, CultureInfo.InvariantCulture);
                tb.FontWeight = FontWeight;
                tb.Stroke = new System.Windows.Media.SolidColorBrush(Stroke);
                tb.StrokeThickness = StrokeThickness;
                tb.TextAlignment = GetTextAlignment(Alignment);
                return tb;
            }
            else
            {
                (element as TategakiMultiline).HorizontalAlignment = HorizontalAlignment.Right;
                (element as TategakiMultiline).VerticalAlignment = VerticalAlignment.Top;
                (element as TategakiMultiline).Text = lineText;
                (element as TategakiMultiline).Foreground = new System.Windows.Media.SolidColorBrush(SelectedColor);
                (element as TategakiMultiline).FontFamily = new System.Windows.Media.FontFamily(FontFamily);
                var tb = element as TategakiMultiline;
                (element as TategakiMultiline).FontSize
                    = Convert.ToDouble(string.IsNullOrEmpty(FontSize) ? FontUtil.DefaultFontSize : FontSize, CultureInfo.InvariantCulture);
                tb.FontWeight = FontWeight;
                tb.Stroke = new System.Windows.Media.SolidColorBrush(Stroke);
                tb.StrokeThickness = StrokeThickness;
                tb.VerticalAlignment = GetVerticalAlignment(Alignment);
                return tb;
            }
        }

        private FrameworkElement GetCalcSizeTextBlockElement(string lineText = "")
        {
            // 空文字列の場合は1文字分のサイズを取得できないため、空白を設定する
            string text = (lineText.Length == 0) ? " " : lineText;

            if (Layout == TextLayout.Horizontal)
            {
                // Horizontal measurement uses a fresh element that is never displayed. Measuring
                // and arranging it against Int32.MaxValue gives it its unconstrained size in
                // ActualWidth and ActualHeight.
                var result = new OutlinedTextBlock();
                InitTextBlockElement(result, text);
                result.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
                result.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));
                return result;
            }
            else
            {
                // Vertical measurement reuses the named tategaki element, so each measurement
                // overwrites its Text and font settings with the measured line.
                TategakiMultiline result = this.tategaki;
                InitTextBlockElement(result, text);
                result.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
                result.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));
                return result;
            }
        }

        // 1行の幅/高さを取得する
        private Size GetSingleLineTextBlockSize(string lineText)
        {
            Size result = new Size();
            FrameworkElement tmpElement = null;
            tmpElement = GetCalcSizeTextBlockElement(lineText);
            // The sizes are read only after Measure and Arrange have run inside
            // GetCalcSizeTextBlockElement, so they reflect the text.
            result.Width = tmpElement.ActualWidth;
            result.Height = tmpElement.ActualHeight;
            tmpElement = null;
            return result;
        }

        //　複数行の幅/高さを取得する
        private Size GetMultiLineTextBlockSize(string[] textArray)
        {
            // An empty array gives 0×0, which UpdateArcText treats as "measure again".
            Size result = new Size();
            foreach (var tmpString in textArray)
            {
                var tmpSize = GetSingleLineTextBlockSize(tmpString);
                // Horizontal lines stack downward (width is the maximum, height the sum); vertical
                // columns stand side by side (height is the maximum, width the sum). For example,
                // columns 20×100 and 20×60 give 40×100.
                if (Layout == TextLayout.Horizontal)
                {
                    if (result.Width < tmpSize.Width)
                    {
                        result.Width = tmpSize.Width;
                    }
                    result.Height += tmpSize.Height;
                }
                else
                {
                    if (result.Height < tmpSize.Height)
                    {
                        result.Height = tmpSize.Height;
                    }
                    result.Width += tmpSize.Width;
                }
            }
            return result;
        }

        //　（標準テキスト用）行ブロックにあたる要素を作る
        private FrameworkElement CreateTextBlockElement(string lineText = "")
        {
            // Builds a new element of the type the current Layout requires, already carrying all
            // current properties.
            if (Layout == TextLayout.Horizontal)
            {
                var result = new OutlinedTextBlock();
                InitTextBlockElement(result, lineText);
                return result;
            }
            else
            {
                var result = new TategakiMultiline();
                InitTextBlockElement(result, lineText);
                return result;
            }
        }

        //　目盛りをリセットする
        private void ResetScale()
        {
            // Does nothing before the control is loaded or while no template is cached.
            if (_templateMessage == null || !IsLoaded)
            {
                return;
            }

            // Undoes the template's scale: ScaleX 2 with template scale 2 becomes 1, and the
            // stored scale is reset to 1 so the division is not applied twice.
            ScaleX /= _templateMessage.scale;
            ScaleY /= _templateMessage.scale;
            _templateMessage.scale = 1f;
        }

        //　コントロールサイズを更新する
        private void UpdateControlSize()
        {
            // UpdateLayout forces a layout pass now, so ActualWidth and ActualHeight already
            // include the new content; for example, ActualWidth 120 with ScaleX 1.5 gives
            // ScaleWidth 180.
            UpdateLayout();
            ScaleWidth = ActualWidth * ScaleX;
            ScaleHeight = ActualHeight * ScaleY;
        }

        //　フォントカラーから背景色を決める
        public void UpdateBackgroundColor()
        {
            System.Windows.Media.Color color = IsEdge ? Stroke : SelectedColor;
            // Weighted brightness from 0 to 1 with weights 30, 59 and 11 per hundred for red,
            // green and blue. Black gives 0, which selects the white brush; white gives 1.0, which
            // is above 0.8 and selects the gray brush.
            float averageBright = ((30 * color.R) + (59 * color.G) + (11 * color.B)) / 255f / 100f;
            // Setting the brush to null first means the following assignment always counts as a
            // change, even when the same resource is chosen again.
            FontBorderColor = null;
            FontBorderColor = averageBright <= 0.8f ? FindResource("CustomTextView_BgWhiteBrush") as Brush : FindResource("CustomTextView_BgGrayBrush") as Brush;
        }

        private string[] GetInputTextArray()
        {
            // Splits only on Environment.NewLine, which on Windows is "\r\n", so a lone "\n" stays
            // inside its line. A null Text gives an empty array.
            string[] lineText = Text?.Split(new[] { Environment.NewLine }, StringSplitOptions.None)
                ?? new string[0];

            var lineList = new List<string>();
            foreach (var tmpString in lineText)
            {
                lineList.Add(tmpString);
            }

            // 最後の空行を削除する
            for (int i = lineList.Count - 1; i >= 0; i--)
            {
                if (lineList.ElementAt(i).TrimEnd().Length != 0)
                {
                    break;
                }
                lineList.RemoveAt(i);
            }

            // For plain vertical text the lines are reversed. The horizontal StackPanel places
            // children from left to right, so the first input line ends up as the rightmost
            // column.
            if (!IsArcText || IgnoreArcText)
            {
                if (Layout == TextLayout.Vertical)
                {
                    lineList.Reverse();
                }
            }
            string[] result = new string[lineList.Count];
            int cnt = 0;
            foreach (var tmpString in lineList)
            {
                // Empty interior lines become a single space so that they still take up a line's
                // size.
                result[cnt++] = (tmpString.Length == 0) ? " " : tmpString;
            }

            // Plain horizontal text is joined back into one entry, so it is drawn as a single
            // multi-line OutlinedTextBlock; arc mode and vertical layout keep one entry per line.
            if (!(IsArcText && !IgnoreArcText) && Layout == TextLayout.Horizontal)
            {
                return GetMultiLineText(result);
            }

            return result;
        }

        private string[] GetMultiLineText(string[] textArray)
        {
            // Lines are rejoined with Environment.NewLine: ["a","b"] becomes one entry "a" +
            // NewLine + "b". An empty array gives one empty string, which still creates a line
            // element.
            string allText = "";
            for (int i = 0; i < textArray.Length; i++)
            {
                allText += textArray[i];
                if (i < (textArray.Length - 1))
                {
                    allText += Environment.NewLine;
                }
            }
            return new string[] { allText };
        }

        // TextAlignment列挙型に変換する
        private TextAlignment GetTextAlignment(TextViewAlignment alignment)
        {
            // Any alignment value not listed below maps to Left.
            TextAlignment ret = TextAlignment.Left;
            switch (alignment)
            {
                case TextViewAlignment.Left:
                    ret = TextAlignment.Left;
                    break;
                case TextViewAlignment.Center:
                    ret = TextAlignment.Center;
                    break;
                case TextViewAlignment.Right:
                    ret = TextAlignment.Right;
                    break;
                default:
                    break;
            }
            return ret;
        }

        // VerticalAlignment列挙型に変換する
        private VerticalAlignment GetVerticalAlignment(TextViewAlignment alignment)
        {
            // Maps the horizontal alignment onto the vertical axis: Left becomes Top, Center stays
            // Center and Right becomes Bottom. Unlisted values map to Top.
            VerticalAlignment ret = VerticalAlignment.Top;
            switch (alignment)
            {
                case TextViewAlignment.Left:
                    ret = VerticalAlignment.Top;
                    break;
                case TextViewAlignment.Center:
                    ret = VerticalAlignment.Center;
                    break;
                case TextViewAlignment.Right:
                    ret = VerticalAlignment.Bottom;
                    break;
            }
            return ret;
        }

        //　Viewの更新（標準テキスト用）
        private void UpdateNormalText(string[] textArray)
        {
            // 文字要素を配置するStackPanelを作成する
            StackPanel root = CreateNormalRootStackPanel();
            // Same construction as InitializeTextView; the caller decides when the canvas is
            // cleared.
            foreach (string text in textArray)
            {
                FrameworkElement el = CreateTextBlockElement(text);
                root.Children.Add(el);
            }

            // viewboxに表示するコンテンツ（Canvas）を設定する
            outputCanvas.Children.Add(root);

        }

        // 標準テキスト文字列の根元になる要素を作る
        private StackPanel CreateNormalRootStackPanel()
        {
            StackPanel outputPanel = new StackPanel();
            outputPanel.Name = "outputPanel";
            // Horizontal layout stacks lines downward from the top left, while vertical layout
            // sets columns side by side from the top right.
            if (Layout == TextLayout.Horizontal)
            {
                outputPanel.Orientation = Orientation.Vertical;
                outputPanel.VerticalAlignment = VerticalAlignment.Top;
                outputPanel.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                outputPanel.Orientation = Orientation.Horizontal;
                outputPanel.VerticalAlignment = VerticalAlignment.Top;
                outputPanel.HorizontalAlignment = HorizontalAlignment.Right;
            }
            return outputPanel;
        }

        /// <summary>
        /// （標準テキスト用）
        /// 文字列ブロックの要素を返す 
        /// </summary>
        /// <param name="index">要素番号</param>
        private FrameworkElement GetNormalTextBlockElement(int index)
        {
            // Returns null when the canvas is empty, when its first child is not a StackPanel (for
            // example a ring canvas from arc mode), or when index is past the last line element.
            var root = (outputCanvas.Children.Count > 0) ? outputCanvas.Children[0] as StackPanel : null;
            if (root == null || root.Children.Count <= index)
            {
                return null;
            }
            return (FrameworkElement)root.Children[index];
        }

        /// <summary>
        /// （標準テキスト用）
        /// 文字列ブロックの数を調整
        /// </summary>
        private bool UpdateNormalTextBlocks(int needBlockCount)
        {
            // Returns false and changes nothing when no line panel exists yet.
            var root = (outputCanvas.Children.Count > 0) ? outputCanvas.Children[0] as StackPanel : null;
            if (root == null)
            {
                return false;
            }

            int curBlockCount = GetNormalTextBlockCount();
            // Extra elements are removed from the tail by repeatedly removing at needBlockCount.
            // With 5 elements and 2 needed, index 2 is removed three times.
            if (curBlockCount > needBlockCount)
            {
                for (int i = needBlockCount; i < curBlockCount; i++)
                {
                    root.Children.RemoveAt(needBlockCount);
                }
            }
            else if (curBlockCount < needBlockCount)
            {
                // Missing elements are added as empty lines of the current Layout;
                // OnPropertyChanged fills in their text right afterwards.
                for (int i = 0; i < (needBlockCount - curBlockCount); i++)
                {
                    root.Children.Add(CreateTextBlockElement(""));
                }
            }
            return true;
        }

        /// <summary>
        /// （標準テキスト用）
        /// 文字列ブロックの数を取得
        /// </summary>
        private int GetNormalTextBlockCount()
        {
            if (outputCanvas.Children.Count == 0)
            {
                return 0;
            }
            // The hard cast expects the first canvas child to be the line panel built by the
            // plain-text path.
            return VisualTreeHelper.GetChildrenCount((StackPanel)outputCanvas.Children[0]);
        }

        /// <summary>
        /// アーク状テキストの設定
        /// outputCanvas内にアーク状テキストを表示する
        /// </summary>
        private Size UpdateArcText(string[] textArray, double diameter = 0)
        {
            // Old rings are removed and all sizes are measured again, so the geometry below uses
            // the current text and font.
            outputCanvas.Children.Clear();
            // The text and line sizes are measured again, so the arc follows the current text and font.
            InitTextBlockSize();

            // 描画する文字要素の幅/高さ
            var textSize = TextSize;
            // Falls back to measuring textArray directly when InitTextBlockSize left a zero size.
            if (textSize.Width == 0 && textSize.Height == 0)
            {
                textSize = GetMultiLineTextBlockSize(textArray);
            }

            // Empty text ends here with an empty canvas, after the clear above.
            if (string.IsNullOrEmpty(Text))
            {
                return textSize;
            }


            // The canvas is a square of the outer diameter, with the ring centre at its middle.
            double outSideDiameter = (diameter != 0) ? diameter : GetArcOutDiameter(textSize);

            // canvasのサイズを円の外径と同じにする
            outputCanvas.Width = outSideDiameter;
            outputCanvas.Height = outSideDiameter;

            // 文字要素の幅/高さ群?
            string[] lines = textArray;
            Size[] lineSize = LineTextSize;

            if (lineSize == null)
            {
                return textSize;
            }

            // Works on a copy so that reversing it for IsInvert leaves LineTextSize in its stored
            // order.
            var lineSizeArray = new Size[lineSize.Length];
            System.Array.Copy(lineSize, lineSizeArray, lineSize.Length);

            if (lineSizeArray == null)
            {
                return textSize;
            }

            // Sizes and lines are reversed together so they stay paired. Since line index 0 is
            // drawn on the outermost ring, inverting puts the last line outside.
            if (IsInvert)
            {
                System.Array.Reverse(lineSizeArray);
            }

            // iterator walks the sizes in step with the lines. offset is the distance from the
            // canvas top to the current ring, and the centre stays fixed at the canvas middle.
            int iterator = 0;
            var lineCenterLocation = new Point(outSideDiameter / 2, outSideDiameter / 2);
            double offset = 0;
            var canvasBasicSize = new Size(outSideDiameter, outSideDiameter);

            var linesList = IsInvert ? lines.Reverse() : lines;

            foreach (var tmpLineString in linesList)
            {
                // The line's circle runs through the middle of its ring. For example, outer
                // diameter 300 and thickness 30 give lineDiameter 270, which is radius 135 around
                // (150, 150).
                double arcThickness = GetArcThickness(lineSizeArray[iterator++]);
                double lineDiameter = outSideDiameter - arcThickness;
                System.Windows.Point basisPoint = lineCenterLocation;
                double[] basisCircleInfo = { basisPoint.X, basisPoint.Y, lineDiameter / 2 };

                // Stops when the ring would be thinner than the line itself; for example, an outer
                // diameter of 50 with thickness 30 gives 20 < 30, and no later line is drawn.
                if (lineDiameter < arcThickness)
                {
                    break;
                }

                // Each line is drawn on its own full-size canvas layered into outputCanvas, so all
                // rings share one centre.
                var tmpCanvas = new Canvas();
                tmpCanvas.Width = canvasBasicSize.Width;
                tmpCanvas.Height = canvasBasicSize.Height;

                var startLoc = GetArcStartPoint(offset, arcThickness, basisPoint);
                var centerLoc = GetArcCenterPoint(offset, arcThickness, basisPoint);
                var endLoc = GetArcEndPoint(offset, arcThickness, basisPoint);

                // The sweep available to a line is 360 minus the gap between the two angles: start
                // 270 and end 90 give 360 − 180 = 180, and start 300 with end 60 gives 120.
                // IsInvert replaces it with its complement.
                double adjustedEndAngle = AdjustAngle(EndAngle);

                double deltaAngle = 360 - ((StartAngle <= adjustedEndAngle) ?
                    (adjustedEndAngle - StartAngle) : (StartAngle - adjustedEndAngle)
                );
                if (IsInvert)
                {
                    deltaAngle = 360 - deltaAngle;
                }

                double angleIterator = 0;

                // Rotation is clockwise from the top of the ring, so the default start of 270 lies
                // on the left and the default end of 90 on the right, passing over the top.
                switch (Alignment)
                {
                    case TextViewAlignment.Left:
                        {
                            // Left alignment starts at StartAngle and advances glyph by glyph in
                            // reading order.
                            var currentLoc = startLoc;
                            double baseAngle = StartAngle;
                            for (int i = 0; i < StringUtil.GetLength(tmpLineString); i++)
                            {
                                double width;
                                double thickness;
                                FrameworkElement textNode = CreateArcOneTextBlock(StringUtil.Substring(tmpLineString, i, 1), out width, out thickness);
                                double[] tmpCircle = { currentLoc.X, currentLoc.Y, width };
                                var intersectionPoint = Math2D.GetIntersectionPointOfTwoCircles(basisCircleInfo, tmpCircle);
                                // Angle that one glyph takes up on its circle: 2·atan((width / 2)
                                // / (radius − thickness / 2)). For example, width 20, radius 135
                                // and thickness 30 give 2·atan(10/120) ≈ 9.53°.
                                double tmpAngle = Math2D.R2D(Math.Atan(width / 2 / (lineDiameter / 2 - thickness / 2))) * 2;

                                // The glyph sits centred on the canvas's vertical centre line,
                                // with its top at the ring's top edge. Its rotation origin lies
                                // outer radius / thickness of its heights below that top, which is
                                // the canvas centre: outer 300 with thickness 30 gives 150/30 = 5
                                // heights, or 150 px.
                                var diffSetUpPoint = new Point(basisPoint.X - width / 2, offset);
                                var transOriginPoint = new Point();
                                if (Layout == TextLayout.Horizontal)
                                {
                                    transOriginPoint = new Point(0.5, (outSideDiameter * 0.5) / thickness);
                                }
                                else
                                {
                                    // Vertical glyphs are turned a quarter turn by
                                    // CreateArcOneTextBlock, so the origin is expressed with width
                                    // and thickness in exchanged roles.
                                    transOriginPoint = new Point(0.5 * (width / thickness), (outSideDiameter * 0.5) / width);
                                }

                                // Glyphs that would reach the end of the sweep are dropped, along
                                // with all later ones: with a 180° sweep and 9.53° per glyph, 18
                                // glyphs fit (171.5°), and the 19th would reach 181°.
                                if (angleIterator + tmpAngle >= deltaAngle)
                                {
                                    break;
                                }
                                Canvas.SetLeft(textNode, diffSetUpPoint.X);
                                Canvas.SetTop(textNode, diffSetUpPoint.Y);
                                textNode.RenderTransformOrigin = transOriginPoint;
                                // Each glyph is rotated to the middle of its slot: the current
                                // base angle plus half its own angle, or minus half when inverted.
                                textNode.RenderTransform = new RotateTransform(baseAngle + (IsInvert ? -(tmpAngle / 2) : (tmpAngle / 2)));
                                tmpCanvas.Children.Add(textNode);

                                currentLoc = intersectionPoint;
                                // The base angle moves one glyph's angle on, backwards when
                                // inverted, and angleIterator keeps the total sweep used so far.
                                baseAngle += IsInvert ? -tmpAngle : tmpAngle;
                                angleIterator += tmpAngle;
                            }
                        }
                        break;

                    case TextViewAlignment.Center:
                        {
                            // Centre alignment first lays all glyphs out from DefaultCenterAngle
                            // (0, or 180 when inverted) and only decides rotation and visibility
                            // once the total sweep is known.
                            var currentLoc = centerLoc;
                            double baseAngle = IsInvert ? DefaultCenterAngle + 180 : DefaultCenterAngle;
                            int strLength = StringUtil.GetLength(tmpLineString);
                            double[] angle = new double[strLength];
                            double[] tmpAngleArray = new double[strLength];
                            FrameworkElement[] textNodeArray = new FrameworkElement[strLength];

                            for (int i = 0; i < strLength; i++)
                            {
                                double width;
                                double thickness;
                                FrameworkElement textNode = CreateArcOneTextBlock(StringUtil.Substring(tmpLineString, i, 1), out width, out thickness);
                                double[] tmpCircle = { currentLoc.X, currentLoc.Y, width };
                                var intersectionPoint =Math2D.GetIntersectionPointOfTwoCircles(basisCircleInfo, tmpCircle);
                                double tmpAngle = Math2D.R2D(Math.Atan(width / 2 / (lineDiameter / 2 - thickness / 2))) * 2;

                                var diffSetUpPoint = new Point(basisPoint.X - width / 2, offset);
                                var transOriginPoint = new Point();
                                if (Layout == TextLayout.Horizontal)
                                {
                                    transOriginPoint = new Point(0.5, (outSideDiameter * 0.5) / thickness);
                                }
                                else
                                {
                                    transOriginPoint = new Point(0.5 * (width / thickness), (outSideDiameter * 0.5) / width);
                                }

                                Canvas.SetLeft(textNode, diffSetUpPoint.X);
                                Canvas.SetTop(textNode, diffSetUpPoint.Y);
                                textNode.RenderTransformOrigin = transOriginPoint;

                                textNodeArray[i] = textNode;

                                // The angles stored here are provisional; the loop below shifts
                                // every one of them by half the total sweep.
                                angle[i] = baseAngle + (IsInvert ? -(tmpAngle / 2) : (tmpAngle / 2));
                                tmpAngleArray[i] = tmpAngle;
                                currentLoc = intersectionPoint;
                                baseAngle += IsInvert ? -tmpAngle : tmpAngle;
                                angleIterator += tmpAngle;
                            }

                            // Shifting by half the total centres the line on the centre angle. For
                            // example, three 10° glyphs at 5, 15 and 25 with a total of 30 move to
                            // −10, 0 and 10. Glyphs whose slot leaves the allowed range are left
                            // out instead of stopping the loop.
                            for (int i = 0; i < angle.Length; i++)
                            {
                                double adjustedStartAngle = 0;
                                if (!IsInvert)
                                {
                                    // A start above 180 is moved into negative degrees so that it
                                    // compares correctly with centred angles near 0; 270 becomes
                                    // −90, and the default arc keeps slots between −90 and 90.
                                    adjustedStartAngle = StartAngle > 180 ?
                                                StartAngle - 360 : StartAngle;
                                    var tmpAngle = angle[i] - (angleIterator / 2);
                                    if ((tmpAngle - (tmpAngleArray[i] / 2)) >= adjustedStartAngle &&
                                        (tmpAngle + (tmpAngleArray[i] / 2)) <= adjustedEndAngle)
                                    {
                                        textNodeArray[i].RenderTransform = new RotateTransform(tmpAngle);
                                        tmpCanvas.Children.Add(textNodeArray[i]);
                                    }
                                }
                                else // IsInvert true
                                {
                                    // Inverted glyphs run downward from 180, so a slot must lie
                                    // between adjustedEndAngle below and StartAngle above; three
                                    // 10° glyphs end up at 190, 180 and 170.
                                    adjustedStartAngle = (StartAngle);
                                    var tmpAngle = angle[i] + (angleIterator / 2);
                                    if ((tmpAngle + (tmpAngleArray[i] / 2)) <= adjustedStartAngle &&
                                        (tmpAngle - (tmpAngleArray[i] / 2)) >= adjustedEndAngle)
                                    {
                                        textNodeArray[i].RenderTransform = new RotateTransform(tmpAngle);
                                        tmpCanvas.Children.Add(textNodeArray[i]);
                                    }
                                }
                            }
                        }
                        break;

                    case TextViewAlignment.Right:
                        {
                            // Right alignment starts at the end angle and walks the line from its
                            // last character backwards, so glyphs that do not fit are dropped from
                            // the start of the line.
                            var currentLoc = endLoc;
                            double baseAngle = adjustedEndAngle;
                            for (int i = StringUtil.GetLength(tmpLineString) - 1; i >= 0; i--)
                            {
                                double width;
                                double thickness;
                                FrameworkElement textNode = CreateArcOneTextBlock(StringUtil.Substring(tmpLineString, i, 1), out width, out thickness);
                                double[] tmpCircle = { currentLoc.X, currentLoc.Y, width };
                                var intersectionPoint = Math2D.GetIntersectionPointOfTwoCircles(basisCircleInfo, tmpCircle);
                                double tmpAngle = Math2D.R2D(Math.Atan(width / 2 / (lineDiameter / 2 - thickness / 2))) * 2;

                                var diffSetUpPoint = new Point(basisPoint.X - width / 2, offset);
                                var transOriginPoint = new Point();
                                if (Layout == TextLayout.Horizontal)
                                {
                                    transOriginPoint = new Point(0.5, (outSideDiameter * 0.5) / thickness);
                                }
                                else
                                {
                                    transOriginPoint = new Point(0.5 * (width / thickness), (outSideDiameter * 0.5) / width);
                                }

                                if (angleIterator + tmpAngle >= deltaAngle)
                                {
                                    break;
                                }
                                Canvas.SetLeft(textNode, diffSetUpPoint.X);
                                Canvas.SetTop(textNode, diffSetUpPoint.Y);
                                textNode.RenderTransformOrigin = transOriginPoint;
                                // Mirror of the left case: the glyph is centred half its angle
                                // before the base angle, and the base angle moves backwards, or
                                // forwards when inverted. With end 90, a last glyph of 10° is
                                // rotated to 85 and the next one starts at 80.
                                textNode.RenderTransform = new RotateTransform(baseAngle + (IsInvert ? (tmpAngle / 2) : -(tmpAngle / 2)));

                                tmpCanvas.Children.Add(textNode);

                                currentLoc = intersectionPoint;
                                baseAngle -= IsInvert ? -tmpAngle : tmpAngle;
                                angleIterator += tmpAngle;
                            }
                        }
                        break;
                }

                outputCanvas.Children.Add(tmpCanvas);

                // The next line moves one thickness inward: outer 300 with thickness 30 leaves 240
                // and offset 30 for the following ring.
                outSideDiameter -= arcThickness * 2;
                offset += arcThickness;
            }

            // Returns the measured text size, not the canvas size; OnPropertyChanged uses it to
            // fill TextWidth and TextHeight.
            return textSize;
        }

        // TextBlockを設定する（アーク状テキ用）
        /// <summary>
        /// ここ重い (GetNormalTextBlock > CreateTextBlockElement > arrange)
        /// </summary>
        private FrameworkElement CreateArcOneTextBlock(string text, out double textWidth, out double thickness)
        {
            // Each glyph is a full line element holding one character, laid out at once so that
            // its actual size is available.
            FrameworkElement result = CreateTextBlockElement(text);

            result.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
            result.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));

            if (Layout == TextLayout.Horizontal)
            {
                // Inverted horizontal glyphs are turned upside down with a LayoutTransform; their
                // width along the arc and their thickness come straight from the laid-out element.
                if (IsInvert)
                {
                    result.RenderTransformOrigin = new Point(0.5, 0.5);
                    result.LayoutTransform = new RotateTransform(180);
                }
                textWidth = result.ActualWidth;
                thickness = result.ActualHeight;
                return result;
            }
            else
            {
                result.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
                result.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));
                result.RenderTransformOrigin = new Point(0.5, 1);
                // Vertical glyphs get a quarter turn, −90 or +90 when inverted. Their sizes come
                // from measuring the same character through the tategaki element, with measured
                // height as the width along the arc and measured width as the thickness.
                result.LayoutTransform = new RotateTransform(IsInvert ? 90 : -90);

                var singleTextSize = GetSingleLineTextBlockSize(text);

                textWidth = singleTextSize.Height;
                thickness = singleTextSize.Width;
                return result;
            }
        }

        private double GetArcOutDiameter(Size textSize)
        {
            double result = 0;
            // With no stored TextWidth, the diameter is text width plus height, so text measuring
            // 200×30 gives 230. Otherwise it is TextWidth plus the line thickness for the layout
            // (height when horizontal, width when vertical).
            if (TextWidth == 0)
            {
                result = textSize.Width + textSize.Height;
            }
            else
            {
                result = TextWidth +
                    ((Layout == TextLayout.Horizontal) ? textSize.Height : textSize.Width);
            }

            return result;
        }

        public double GetArcThickness(Size textSize)
        {
            // Thickness across the ring: height for horizontal text, width for vertical columns.
            if (Layout == TextLayout.Horizontal)
            {
                return textSize.Height;
            }
            else
            {
                return textSize.Width;
            }
        }

        public double GetArcBaseStartAngle()
        {
            // Returns the default start (270), not the current StartAngle.
            return DefaultStartAngle;
        }

        public double GetArcBaseEndAngle()
        {
            // Returns the default end (90), not the current EndAngle.
            return DefaultEndAngle;
        }

        // 中心円の中心座標
        private Point GetArcCenterPoint(double offset, double arcThickness, Point blockCenter)
        {
            double inStartAngle = DefaultStartAngle;
            // The radius points at the middle of the current ring: centre x 150, offset 0 and
            // thickness 30 give 135. GetArcStartPoint and GetArcEndPoint use the same radius.
            double inRadius = blockCenter.X - offset - arcThickness / 2;

            return Math2D.GetIntersectionPointOfCircleAndLine(blockCenter, inRadius, (inStartAngle + (EndAngle - StartAngle) / 2));
        }

        // 先頭文字の中心座標
        private Point GetArcStartPoint(double offset, double arcThickness, Point blockCenter)
        {
            double inStartAngle = DefaultStartAngle;
            double inRadius = blockCenter.X - offset - arcThickness / 2;

            return Math2D.GetIntersectionPointOfCircleAndLine(blockCenter, inRadius, inStartAngle);
        }

        // 終端文字の中心座標
        private Point GetArcEndPoint(double offset, double arcThickness, Point blockCenter)
        {
            double inRadius = blockCenter.X - offset - arcThickness / 2;

            return Math2D.GetIntersectionPointOfCircleAndLine(blockCenter, inRadius, (EndAngle - StartAngle) / 2);
        }

        public double GetArcTextWidth()
        {
            var wh = TextSize;
            // Inverse of GetArcOutDiameter: the laid-out canvas width minus one line thickness, so
            // a canvas of 230 with a thickness of 30 gives 200. It needs outputCanvas to have been
            // laid out.
            return outputCanvas.ActualWidth - ((Layout == TextLayout.Horizontal) ? wh.Height : wh.Width);
        }

        public double GetArcTextHeight()
        {
            var wh = TextSize;
            // Line thickness for the layout, read from TextSize: height when horizontal, width
            // when vertical.
            if (Layout == TextLayout.Horizontal)
            {
                return wh.Height;
            }
            return wh.Width;
        }

        public virtual void SetTemplateMessage(TemplateMessage templateMessage)
        {
            // A null template is ignored and leaves the current state unchanged.
            if (templateMessage == null)
            {
                return;
            }

            // Assigned before any property is set, because each property change below runs
            // OnPropertyChanged and rewrites the cached template. Values are read from the
            // argument instead, since for example, while IsArcText is still false,
            // UpdateTemplateMessage sets the cached arcInfo to null.
            _templateMessage = new TemplateMessage(templateMessage);

            Layout = (templateMessage.layout == TemplateMessage.Layout.horizontal ? TextLayout.Horizontal : TextLayout.Vertical);
            Text = templateMessage.content;

            IsWordart = (templateMessage.type == TemplateMessage.Type.wordart);

            if (templateMessage.fontInfo != null)
            {
                if (!string.IsNullOrEmpty(templateMessage.fontInfo.fontName))
                {
                    FontFamily = templateMessage.fontInfo.fontName;
                }

                // The integer size passes FontSize validation and is then clamped by coercion. The
                // thickness follows the same rule as elsewhere: size 36 with outline gives 3.6,
                // and without outline 0.
                FontSize = templateMessage.fontInfo.size.ToString(CultureInfo.InvariantCulture);
                SelectedColor = templateMessage.fontInfo.Color;
                FontWeight = templateMessage.fontInfo.bold ? FontWeights.Bold : FontWeights.Normal;
                IsEdge = templateMessage.fontInfo.outline;
                Stroke = templateMessage.fontInfo.OutlineColor;
                StrokeThickness = (templateMessage.fontInfo.outline ? Math.Max(1, (templateMessage.fontInfo.size / 10.0f)) : 0);

            }

            if (templateMessage.arcInfo != null)
            {
                // Width, height and the plain angle fields are set before IsArcText turns true, so
                // the drawing triggered by that change already uses them.
                TextWidth = templateMessage.arcInfo.Width;
                TextHeight = templateMessage.arcInfo.Height;
                StartAngle = templateMessage.arcInfo.startAngle;
                EndAngle = templateMessage.arcInfo.endAngle;
                IsInvert = templateMessage.arcInfo.invert;
                IsArcText = true;
            }

            // Horizontal templates use the horizontal position and vertical templates the vertical
            // one; top, center and bottom map to Left, Center and Right. An unlisted value leaves
            // Alignment unchanged.
            if (Layout == TextLayout.Horizontal)
            {
                switch (templateMessage.horizontalAlignment)
                {
                    case TemplateMessage.HorizontalPosition.left:
                        Alignment = TextViewAlignment.Left;
                        break;
                    case TemplateMessage.HorizontalPosition.center:
                        Alignment = TextViewAlignment.Center;
                        break;
                    case TemplateMessage.HorizontalPosition.right:
                        Alignment = TextViewAlignment.Right;
                        break;
                }
            }
            else
            {
                switch (templateMessage.verticalAlignment)
                {
                    case TemplateMessage.VerticalPotision.top:
                        Alignment = TextViewAlignment.Left;
                        break;
                    case TemplateMessage.VerticalPotision.center:
                        Alignment = TextViewAlignment.Center;
                        break;
                    case TemplateMessage.VerticalPotision.bottom:
                        Alignment = TextViewAlignment.Right;
                        break;
                }
            }

            // Measuring and arranging against Int32.MaxValue lays the control out at once, so
            // actual sizes are available even before it is shown.
            Measure(new Size(Int32.MaxValue, Int32.MaxValue));
            Arrange(new Rect(new Size(Int32.MaxValue, Int32.MaxValue)));
        }

        /// <summary>
        /// プロパティを元にテンプレートメッセージを返す
        /// </summary>
        /// <returns>テンプレートメッセージ</returns>
        public virtual TemplateMessage UpdateTemplateMessage()
        {

            // Scale and angle are set only when the object is created; later calls keep them,
            // while every other field is overwritten from the properties.
            if (_templateMessage == null)
            {
                _templateMessage = new TemplateMessage();

                _templateMessage.scale = 1.0f;
                _templateMessage.angle = 0.0f;
            }

            _templateMessage.layout = (Layout == TextLayout.Horizontal) ? TemplateMessage.Layout.horizontal : TemplateMessage.Layout.vertical;
            _templateMessage.content = Text;

            _templateMessage.type = (IsWordart ? TemplateMessage.Type.wordart : TemplateMessage.Type.textframe);

            if (_templateMessage.fontInfo == null)
            {
                _templateMessage.fontInfo = new TemplateFontInfo();
            }
            _templateMessage.fontInfo.fontName = FontFamily;
            // Safe to convert to an integer, because coercion keeps FontSize as an integer string.
            _templateMessage.fontInfo.size = Convert.ToInt32(FontSize, CultureInfo.InvariantCulture);
            _templateMessage.fontInfo.Color = SelectedColor;
            _templateMessage.fontInfo.bold = (FontWeight == FontWeights.Bold);
            _templateMessage.fontInfo.outline = IsEdge;
            _templateMessage.fontInfo.OutlineColor = Stroke;

            // Outside arc mode arcInfo is removed, so a later switch to arc mode builds a fresh
            // one from TextWidth, TextHeight and the angle fields.
            if (IsArcText)
            {
                if (_templateMessage.arcInfo == null)
                {
                    _templateMessage.arcInfo = new TemplateArcInfo();
                }
                _templateMessage.arcInfo.Width = (float)TextWidth;
                _templateMessage.arcInfo.Height = (float)TextHeight;

                _templateMessage.arcInfo.startAngle = StartAngle;
                _templateMessage.arcInfo.endAngle = EndAngle;
                _templateMessage.arcInfo.invert = IsInvert;
            }
            else
            {
                _templateMessage.arcInfo = null;
            }

            // Both axes are written whatever the layout: Left maps to left and top, Center to
            // center and center, Right to right and bottom. SetTemplateMessage reads back just the
            // axis for its layout.
            switch (customTextView.Alignment)
            {
                case TextViewAlignment.Left:
                    {
                        _templateMessage.horizontalAlignment = TemplateMessage.HorizontalPosition.left;
                        _templateMessage.verticalAlignment = TemplateMessage.VerticalPotision.top;
                    }
                    break;
                case TextViewAlignment.Center:
                    {
                        _templateMessage.horizontalAlignment = TemplateMessage.HorizontalPosition.center;
                        _templateMessage.verticalAlignment = TemplateMessage.VerticalPotision.center;
                    }
                    break;
                case TextViewAlignment.Right:
                    {
                        _templateMessage.horizontalAlignment = TemplateMessage.HorizontalPosition.right;
                        _templateMessage.verticalAlignment = TemplateMessage.VerticalPotision.bottom;
                    }
                    break;
            }

            return _templateMessage;
        }
        public double ContentScale
        {
            get
            {
                // Viewboxの場合は拡大されてるのでそのスケールを返す。
                return ActualWidth / outputPanel.ActualWidth;
            }
        }

        /// <summary>
        /// Holds either the plain line panel as its first child or one canvas per arc line.
        /// </summary>
        public FrameworkElement OutputCanvas => outputCanvas;
    }
}
