/*
 * Builds a fixed-size Canvas with three parts: a background canvas that reaches past its edges, a
 * white edge border and a blue selection border. A rounded clip trims everything to the canvas
 * bounds. The constructor creates the child elements, and the DrawBorder, DrawSelectedBorder and
 * BackgroundMarginOffset setters depend on them existing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EPPlus.Util;

namespace EPPlus.Util
{
	public class WorkCanvas : Canvas
	{
		public int WorkSpaceNumber { get; set; }
		private Border Border;
		private Canvas BackgroundPatternCanvas;
		private Border SelectedBorder;

		private bool _drawSelectedBorder = false;
		public bool DrawSelectedBorder
		{
			get
			{
				return _drawSelectedBorder;
			}
			set
			{
				_drawSelectedBorder = value;
				SelectedBorder.Visibility = _drawSelectedBorder ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private bool _drawBorder = false;
		public bool DrawBorder
		{
			get
			{
				return _drawBorder;
			}
			set
			{
				_drawBorder = value;
				Border.Visibility = _drawBorder ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		/// <summary>
		/// Read only by InitBorder during construction. Setting it later, including in an object
		/// initializer, which runs after the constructor, leaves the border unchanged.
		/// </summary>
		public double BorderMargin { get; set; } = AppConfig.BorderMargin;
		/// <summary>
		/// Field initializers run before the constructor body, so UpdateBackgroundMargin already
		/// sees this offset.
		/// </summary>
		private Point _backgroundMarginOffset = new Point(AppConfig.BorderlessMargin, AppConfig.BorderlessMargin);
		public Point BackgroundMarginOffset
		{
			get
			{
				return _backgroundMarginOffset;
			}
			set
			{
				this._backgroundMarginOffset = value;
				UpdateBackgroundMargin();
			}
		}
		/// <summary>
		/// Read only by UpdateClip, so a new value takes effect only after UpdateClip is called
		/// again.
		/// </summary>
		public double cornerRadius { get; set; } = ScreenUtil.MM2PX(1);

		public WorkCanvas(double width, double height, int workSpaceNumber)
		{
			Width = width;
			Height = height;
			this.WorkSpaceNumber = workSpaceNumber;

			InitBackgroundPatternCanvas();
			InitBorder();
			UpdateClip();
			// These z-indexes keep both borders above the background and above children at the
			// default z-index 0. The selection border sits on top.
			Panel.SetZIndex(Border, 10000);
			Panel.SetZIndex(SelectedBorder, 10001);
		}
		public void SetBackground(Brush brush)
		{
			BackgroundPatternCanvas.Background = brush;
		}

		public void UpdateClip()
		{
			// Uses Width and Height as they are now, so the clip must be rebuilt if the size
			// changes.
			RectangleGeometry rect = new RectangleGeometry();
			rect.Rect = new Rect(0, 0, Width, Height);
			rect.RadiusX = cornerRadius;
			rect.RadiusY = cornerRadius;
			Clip = rect;
		}

		private void InitBackgroundPatternCanvas()
		{

			BackgroundPatternCanvas = new Canvas();
			this.Children.Add(BackgroundPatternCanvas);
			UpdateBackgroundMargin();
		}
		private void InitBorder()
		{
			int bw = 1;
			// With bw = 1 and a size of 100×50, the border is 102×52 at (-1,-1) and receives
			// BorderMargin + 1. The clip then cuts off its outer pixel.
			Border = CanvasExtensions.CreateBorder(Width + bw * 2, Height + bw * 2, BorderMargin + bw, Brushes.White);
			CanvasExtensions.SetBorderPosition(Border, bw * -1, bw * -1);
			SelectedBorder = CanvasExtensions.CreateBorder(Width, Height, 10, Brushes.DodgerBlue);

			this.Children.Add(Border);
			this.Children.Add(SelectedBorder);
		}
		private void UpdateBackgroundMargin()
		{
			// The size comes from BorderlessMargin, but the position comes from the offset. If the
			// margin were 5, a 100-wide canvas would get a 110-wide background at x = -5.
			BackgroundPatternCanvas.Width = Width + AppConfig.BorderlessMargin * 2;
			BackgroundPatternCanvas.Height = Height + AppConfig.BorderlessMargin * 2;
			Canvas.SetLeft(BackgroundPatternCanvas, -BackgroundMarginOffset.X);  //배경이미지 조정
			Canvas.SetTop(BackgroundPatternCanvas, -BackgroundMarginOffset.Y);
		}
	}
}
