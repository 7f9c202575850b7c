/*
 * Lays out a string one character at a time on a Canvas, either as horizontal TextBlocks or
 * vertical TategakiText elements, fitting them into a requested box with left, right, centre or
 * justified spacing. Each change of font, text, layout, requested size or alignment, and each
 * Loaded or SizeChanged event, calls Rebuild, which clears the children and picks RebuildH or
 * RebuildV by Layout. Both measure every character through GetFontSizes, which measures throwaway
 * elements built by CreateBaseTextBlock with the current font settings. They then place one
 * element per character and record its rectangle in TextRects. Two converters map
 * SendeeTextDirection and SendeeTextAlignment values onto Layout and TextAlign.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Util;
using Tategaki;

namespace EPPlus.UI
{
	public class SendeeNameTextView : Canvas
	{
		/// <summary>
		/// The font properties reuse TextElement's property identifiers with this type added as an
		/// owner; any change calls Rebuild, so glyphs and measurements always use the current font.
		/// </summary>
		public static readonly DependencyProperty FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner(typeof(SendeeNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

		public FontFamily FontFamily
		{
			get
			{
				return (FontFamily)GetValue(FontFamilyProperty);
			}
			set
			{
				SetValue(FontFamilyProperty, value);
			}
		}


		public static readonly DependencyProperty FontSizeProperty = TextElement.FontSizeProperty.AddOwner(typeof(SendeeNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));
		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize
		{
			get
			{
				return (double)GetValue(FontSizeProperty);
			}
			set
			{
				SetValue(FontSizeProperty, value);
			}
		}

		public static readonly DependencyProperty FontStyleProperty = TextElement.FontStyleProperty.AddOwner(typeof(SendeeNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));
		public FontStyle FontStyle
		{
			get
			{
				return (FontStyle)GetValue(FontStyleProperty);
			}
			set
			{
				SetValue(FontStyleProperty, value);
			}
		}

		public static readonly DependencyProperty FontWeightProperty = TextElement.FontWeightProperty.AddOwner(typeof(SendeeNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));
		public FontWeight FontWeight
		{
			get
			{
				return (FontWeight)GetValue(FontWeightProperty);
			}
			set
			{
				SetValue(FontWeightProperty, value);
			}
		}

		public static readonly DependencyProperty ForegroundProperty = TextElement.ForegroundProperty.AddOwner(typeof(SendeeNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));
		public Brush Foreground
		{
			get
			{
				return (Brush)GetValue(ForegroundProperty);
			}
			set
			{
				SetValue(ForegroundProperty, value);
			}
		}

		/// <summary>
		/// Defaults to Horizontal; a change triggers an immediate Rebuild that switches between
		/// RebuildH and RebuildV.
		/// </summary>
		public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register("Layout", typeof(SendeeNameLayoutDirection), typeof(SendeeNameTextView), new FrameworkPropertyMetadata(SendeeNameLayoutDirection.Horizontal, OnFormattedTextInvalidated));
		public SendeeNameLayoutDirection Layout
		{
			get
			{
				return (SendeeNameLayoutDirection)GetValue(LayoutProperty);
			}
			set
			{
				SetValue(LayoutProperty, value);
			}
		}

		/// <summary>
		/// Null or empty text makes Rebuild clear the canvas and stop.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SendeeNameTextView), new FrameworkPropertyMetadata(OnFormattedTextInvalidated));
		public string Text
		{
			get
			{
				return (string)GetValue(TextProperty);
			}
			set
			{
				SetValue(TextProperty, value);
			}
		}

		/// <summary>
		/// RequestWidth and RequestHeight both default to 0, and while either is 0 Rebuild only
		/// clears the children, so nothing shows until both are set.
		/// </summary>
		public static readonly DependencyProperty RequestWidthProperty = DependencyProperty.Register("RequestWidth", typeof(double), typeof(SendeeNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));
		public double RequestWidth
		{
			get
			{
				return (double)GetValue(RequestWidthProperty);
			}
			set
			{
				SetValue(RequestWidthProperty, value);
			}
		}

		public static readonly DependencyProperty RequestHeightProperty = DependencyProperty.Register("RequestHeight", typeof(double), typeof(SendeeNameTextView), new FrameworkPropertyMetadata(OnFormattedTextUpdated));
		public double RequestHeight
		{
			get
			{
				return (double)GetValue(RequestHeightProperty);
			}
			set
			{
				SetValue(RequestHeightProperty, value);
			}
		}

		/// <summary>
		/// Defaults to Justify. Left has no branch in the layout code, so it keeps a zero offset
		/// and zero spacing.
		/// </summary>
		public static readonly DependencyProperty TextAlignProperty = DependencyProperty.Register("TextAlign", typeof(SendeeNameTextAlign), typeof(SendeeNameTextView), new FrameworkPropertyMetadata(SendeeNameTextAlign.Justify, OnFormattedTextUpdated));
		public SendeeNameTextAlign TextAlign
		{
			get
			{
				return (SendeeNameTextAlign)GetValue(TextAlignProperty);
			}
			set
			{
				SetValue(TextAlignProperty, value);
			}
		}

		/// <summary>
		/// One rectangle per character in canvas coordinates, in text order. Only a full layout
		/// clears and refills it; the early returns in the rebuild methods leave the previous
		/// rectangles in place.
		/// </summary>
		public List<Rect> TextRects { get; set; } = new List<Rect>();

		public SendeeNameTextView()
		{
			// The layout is redone when the control enters the tree and whenever its rendered size
			// changes.
			Loaded += new RoutedEventHandler(SendeeNameTextView_Loaded);
			SizeChanged += new SizeChangedEventHandler(SendeeNameTextView_SizeChanged);
		}

		private void SendeeNameTextView_Loaded(object sender, RoutedEventArgs e)
		{
			Rebuild();

			// Runs after the first layout each time any instance is loaded.
			EPPlus.Data.ProjectManager.GetInstance().InitUndoRedoManager();

		}

		private void SendeeNameTextView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Rebuild();
		}

		/// <summary>
		/// Both property callbacks cast the changed object back to this view and rebuild it.
		/// </summary>
		private static void OnFormattedTextUpdated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			((SendeeNameTextView)dependencyObject).Rebuild();
		}

		private static void OnFormattedTextInvalidated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			((SendeeNameTextView)dependencyObject).Rebuild();
		}

		/// <summary>
		/// Copied from FontSize at the start of each rebuild and applied to every glyph element
		/// created.
		/// </summary>
		private double _internalFontSize = 1.0;

		/// <summary>
		/// Entry point for all re-layout; each branch clears Children first, so repeated calls
		/// replace the elements instead of adding to them.
		/// </summary>
		public void Rebuild()
		{
			if (Layout == SendeeNameLayoutDirection.Vertical)
				RebuildV();
			else
				RebuildH();
		}

		private void RebuildH()
		{
			this.Children.Clear();
			_internalFontSize = FontSize;

			{
				double requestWidth = RequestWidth;
				double requestHeight = RequestHeight;
				if (requestWidth == 0 || requestHeight == 0)
					return;
				if (String.IsNullOrEmpty(Text))
					return;
				// Length and per-character slicing both go through StringUtil, so textSizes, the
				// loop count and the created elements stay index-aligned.
				int textLength = StringUtil.GetLength(Text);
				Size[] textSizes = GetFontSizes(Text);
				double wholeTextWidth = 0;
				// The line height is taken from the first character only.
				double textHeight = textSizes[0].Height;
				foreach (Size ts in textSizes)
				{
					wholeTextWidth += ts.Width;
				}
				// The box grows to the text's natural size instead of shrinking characters, so the
				// control can end up larger than RequestWidth or RequestHeight.
				if (requestWidth < wholeTextWidth)
					requestWidth = wholeTextWidth;
				if (requestHeight < textHeight)
					requestHeight = textHeight;

				// Setting Width and Height can raise SizeChanged and run Rebuild again; that pass
				// reads the same inputs and computes the same sizes.
				Width = requestWidth;
				Height = requestHeight;

				double offsetX = 0;
				double space = 0;

				if (TextAlign == SendeeNameTextAlign.Justify)
				{
					// 均等割り付け
					if (requestWidth > wholeTextWidth)      //書き込みボックスのほうが大きい場合のみ字間を調整
					{
						if (textLength <= 1)    // 1文字だけの場合はセンター
						{
							offsetX = (requestWidth - textSizes[0].Width) / 2;
						}
						else
						{
							// Spreads the spare width over the gaps between characters. Example:
							// requestWidth 100 and three characters 20 wide give a total of 60, so
							// space = 40 / 2 = 20 and the characters start at 0, 40 and 80, the
							// last ending at 100.
							space = (requestWidth - wholeTextWidth) / ((float)textLength - 1);
						}
					}
				}
				else if (TextAlign == SendeeNameTextAlign.Right)
				{
					// 右揃え
					if (requestWidth > wholeTextWidth)
						offsetX = requestWidth - wholeTextWidth;
				}
				else if (TextAlign == SendeeNameTextAlign.Center)
				{
					// 中央揃え
					if (requestWidth > wholeTextWidth)
						offsetX = requestWidth / 2 - wholeTextWidth / 2;
				}

				// With the same 100 and 60, Right gives offsetX 40 and Center gives 50 - 30 = 20;
				// Left, and Justify with several characters, start at 0.
				double correctX = offsetX;
				// Centres the row vertically, e.g. requestHeight 30 and textHeight 20 give a top
				// of 5.
				double correctY = (requestHeight < textHeight) ? requestHeight : (requestHeight - textHeight) / 2;

				TextRects.Clear();

				for (int i = 0; i < textLength; i++)
				{
					TextBlock tb = CreateBaseTextBlock<TextBlock>();
					tb.FontSize = _internalFontSize;
					tb.Text = StringUtil.Substring(Text, i, 1);
					Canvas.SetLeft(tb, correctX);
					Canvas.SetTop(tb, correctY);

					this.Children.Add(tb);
					// The rectangle holds the measured glyph size only; the justify spacing is not
					// included in it.
					TextRects.Add(new Rect(correctX, correctY, textSizes[i].Width, textSizes[i].Height));
					correctX += textSizes[i].Width + space;
				}

			}
		}

		/// <summary>
		/// Mirrors RebuildH with the axes swapped: heights are summed down the column, the first
		/// character's width sets the column width, and TategakiText replaces TextBlock. Right and
		/// Center offsets move the column down within the box.
		/// </summary>
		private void RebuildV()
		{
			this.Children.Clear();
			_internalFontSize = FontSize;

			{
				double requestWidth = RequestWidth;
				double requestHeight = RequestHeight;
				if (requestWidth == 0 || requestHeight == 0)
					return;
				if (String.IsNullOrEmpty(Text))
					return;
				int textLength = StringUtil.GetLength(Text);
				Size[] textSizes = GetFontSizes(Text);
				double textWidth = textSizes[0].Width;
				double wholeTextHeight = 0;
				foreach (Size ts in textSizes)
				{
					wholeTextHeight += ts.Height;
				}
				if (requestWidth < textWidth)
					requestWidth = textWidth;
				if (requestHeight < wholeTextHeight)
					requestHeight = wholeTextHeight;

				this.Width = requestWidth;
				this.Height = requestHeight;

				double offsetY = 0;
				double space = 0;

				if (TextAlign == SendeeNameTextAlign.Justify)
				{
					// 均等割り付け
					if (requestHeight > wholeTextHeight)      //書き込みボックスのほうが大きい場合のみ字間を調整
					{
						if (textLength <= 1)    // 1文字だけの場合はセンター
						{
							offsetY = (requestHeight - textSizes[0].Height) / 2;
						}
						else
						{
							// Example: requestHeight 90 and two characters 30 tall give space = 30
							// / 1 = 30, so the tops fall at 0 and 60.
							space = (requestHeight - wholeTextHeight) / ((float)textLength - 1);
						}
					}
				}
				else if (TextAlign == SendeeNameTextAlign.Right)
				{
					// 右揃え
					if (requestHeight > wholeTextHeight)
						offsetY = requestHeight - wholeTextHeight;
				}
				else if (TextAlign == SendeeNameTextAlign.Center)
				{
					// 中央揃え
					if (requestHeight > wholeTextHeight)
						offsetY = requestHeight / 2 - wholeTextHeight / 2;
				}

				// Centres the column horizontally within the box.
				double correctX = (requestWidth < textWidth) ? requestWidth : (requestWidth - textWidth) / 2;
				double correctY = offsetY;

				TextRects.Clear();

				for (int i = 0; i < textLength; i++)
				{
					TategakiText tb = CreateBaseTextBlock<TategakiText>();
					tb.FontSize = _internalFontSize;
					tb.Text = StringUtil.Substring(Text, i, 1);
					Canvas.SetLeft(tb, correctX);
					Canvas.SetTop(tb, correctY);

					this.Children.Add(tb);
					TextRects.Add(new Rect(correctX, correctY, textSizes[i].Width, textSizes[i].Height));
					correctY += textSizes[i].Height + space;
				}
			}
		}

		/// <summary>
		/// Measures a string with the current font settings on a throwaway element that is never
		/// added to this canvas. Vertical text is hosted in a Grid and forced through UpdateLayout
		/// before its actual size is read; horizontal text measures and arranges the TextBlock
		/// directly. The Int32.MaxValue sizes leave the text unconstrained.
		/// </summary>
		public Size GetTextSize(string s)
		{
			if (Layout == SendeeNameLayoutDirection.Vertical)
			{
				var tb = CreateBaseTextBlock<TategakiText>();
				if (tb == null)
					return Size.Empty;
				tb.Text = s;
				tb.VerticalAlignment = VerticalAlignment.Top;
				tb.HorizontalAlignment = HorizontalAlignment.Left;

				var grid = new Grid();
				grid.Children.Add(tb);
				grid.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
				grid.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));
				grid.UpdateLayout();

				return new Size(tb.ActualWidth, tb.ActualHeight);
			}
			else
			{
				var tb = CreateBaseTextBlock<TextBlock>();
				if (tb == null)
					return Size.Empty;
				tb.Text = s;
				tb.VerticalAlignment = VerticalAlignment.Top;
				tb.HorizontalAlignment = HorizontalAlignment.Left;

				// サイズ取得
				tb.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
				tb.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));

				// DesiredSize とサイズ自体は違うので、Width, Heightを参照しなければならない
				return new Size(tb.ActualWidth, tb.ActualHeight);
			}
		}

		/// <summary>
		/// Returns one size per StringUtil character, or null for null or empty text; both rebuild
		/// methods return on empty text before calling this.
		/// </summary>
		public Size[] GetFontSizes(string text)
		{
			if (String.IsNullOrEmpty(text))
				return null;

			int length = StringUtil.GetLength(text);
			Size[] result = new Size[length];

			if (Layout == SendeeNameLayoutDirection.Vertical)
			{
				// 文字ごとの座標の計算
				for (int i = 0; i < length; i++)
				{
					string s = StringUtil.Substring(text, i, 1);
					result[i] = GetTextSize(s);
					if (s.Length == 1 && s == " ")
						result[i].Height /= 2;  // 半角の/2、全角空白との調整のため。
				}
			}
			else
			{
				// 文字ごとの座標の計算
				for (int i = 0; i < length; i++)
				{
					string s = StringUtil.Substring(text, i, 1);
					result[i] = GetTextSize(s);
				}
			}
			return result;
		}

		/// <summary>
		/// Instance overload that passes this view's current font properties.
		/// </summary>
		public T CreateBaseTextBlock<T>()
		{
			return CreateBaseTextBlock<T>(FontFamily, FontSize, FontStyle, FontWeight, Foreground);
		}

		/// <summary>
		/// Uses dynamic so one method can return either element type; for any other type argument
		/// no element is created.
		/// </summary>
		public static T CreateBaseTextBlock<T>(FontFamily fontFamily, double fontSize, FontStyle fontStyle, FontWeight fontWeight, Brush foreground)
		{
			dynamic tb = null;
			if (typeof(T) == typeof(TategakiText))
			{
				tb = new TategakiText()
				{
					FontFamily = fontFamily,
					FontSize = fontSize,
					FontStyle = fontStyle,
					FontWeight = fontWeight,
					Foreground = foreground,
				};
			}
			else if (typeof(T) == typeof(TextBlock))
			{
				tb = new TextBlock()
				{
					FontFamily = fontFamily,
					FontSize = fontSize,
					FontStyle = fontStyle,
					FontWeight = fontWeight,
					Foreground = foreground,
				};
			}

			return tb;
		}

		/// <summary>
		/// The static overloads measure a fresh copy carrying another element's text and font
		/// settings, leaving that element itself unchanged.
		/// </summary>
		public static Size GetTextSize(TategakiText textBlock)
		{
			var tb = CreateBaseTextBlock<TategakiText>(textBlock.FontFamily, textBlock.FontSize, textBlock.FontStyle, textBlock.FontWeight, textBlock.Foreground);
			tb.Text = textBlock.Text;
			tb.VerticalAlignment = VerticalAlignment.Top;
			tb.HorizontalAlignment = HorizontalAlignment.Left;

			var grid = new Grid();
			grid.Children.Add(tb);
			grid.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
			grid.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));
			grid.UpdateLayout();

			return new Size(tb.ActualWidth, tb.ActualHeight);
		}

		public static Size GetTextSize(TextBlock textBlock)
		{
			var tb = CreateBaseTextBlock<TextBlock>(textBlock.FontFamily, textBlock.FontSize, textBlock.FontStyle, textBlock.FontWeight, textBlock.Foreground);
			tb.Text = textBlock.Text;
			tb.VerticalAlignment = VerticalAlignment.Top;
			tb.HorizontalAlignment = HorizontalAlignment.Left;

			// サイズ取得
			tb.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
			tb.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));

			// DesiredSize とサイズ自体は違うので、Width, Heightを参照しなければならない
			return new Size(tb.ActualWidth, tb.ActualHeight);
		}
	}

	/// <summary>
	/// Any value other than Vertical maps to Horizontal. ConvertBack throws, so this converter only
	/// works in one-way bindings.
	/// </summary>
	internal class SendeeNameDirectionConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (((SendeeTextDirection)value) == SendeeTextDirection.Vertical ? SendeeNameLayoutDirection.Vertical : SendeeNameLayoutDirection.Horizontal);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Top maps like Left and Bottom like Right, matching RebuildV, where Right places the column
	/// at the bottom of the box. Unlisted values fall back to Left, and this converter never yields
	/// Center.
	/// </summary>
	internal class SendeeNameAlignmentConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			SendeeTextAlignment alignment = (SendeeTextAlignment)value;
			switch (alignment)
			{
				case SendeeTextAlignment.Left:
				case SendeeTextAlignment.Top:
					return SendeeNameTextAlign.Left;
				case SendeeTextAlignment.Right:
				case SendeeTextAlignment.Bottom:
					return SendeeNameTextAlign.Right;
				case SendeeTextAlignment.Justify:
					return SendeeNameTextAlign.Justify;
			}
			return SendeeNameTextAlign.Left;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
