/*
 * Draws a selection overlay on top of one EditViewItemBase: a dashed frame, eight resize thumbs,
 * two line-end thumbs, a rotate thumb with a connector line, and a round-corner thumb. All of
 * these sit on one Canvas, which is the adorner's only visual child. GetDesiredTransform removes
 * the layout scale from the transform WPF supplies and stores that scale. MeasureOverride and
 * ArrangeOverride then multiply the item's Width and Height by the stored scale, so the frame
 * matches the item on screen while the thumbs keep a fixed pixel size. ArrangeOverride reads the
 * item's size, IsLine, thumb visibilities and corner-handle position on every pass.
 * EditViewItemBase creates the adorner in ShowAdorner and subscribes to each thumb's drag events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EPPlus.UI
{
    /// <summary>
    /// 選択中の編集アイテムに重ねる枠とつまみ。
    /// 表示倍率を打ち消して画面の大きさで描くので、つまみの座標・移動量は画面単位になる
    /// </summary>
    public class CustomViewAdorner : Adorner
    {
        /// <summary>
        /// Side length of each thumb in screen pixels, because the adorner cancels the zoom; it is
        /// also the vertical offset of the round-corner thumb below the top edge.
        /// </summary>
        private const double THUMB_SIZE = 10;
        /// <summary>
        /// How far above the top edge, in screen pixels, the rotate thumb's centre sits.
        /// </summary>
        private const double ROTATE_THUMB_DISTANCE = 24;

        /// <summary>
        /// リサイズつまみの名前。末尾は位置(L/C/R + T/C/B)で、時計回りに並ぶ
        /// </summary>
        internal static readonly string[] ResizeThumbNames =
        {
            "ResizeThumb_LT", "ResizeThumb_CT", "ResizeThumb_RT", "ResizeThumb_RC",
            "ResizeThumb_RB", "ResizeThumb_CB", "ResizeThumb_LB", "ResizeThumb_LC",
        };

        /// <summary>
        /// The adorned item; its size and flags are read on every arrange.
        /// </summary>
        private readonly EditViewItemBase _item;
        /// <summary>
        /// Holds the frame, the rotate line and all thumbs. Children added later draw on top, so
        /// the frame and line, added first, stay beneath the thumbs.
        /// </summary>
        private readonly Canvas _canvas = new Canvas();
        private readonly Rectangle _frame;
        private readonly Line _rotateLine;

        /// <summary>
        /// Index i corresponds to ResizeThumbNames[i]; ArrangeOverride relies on that pairing to
        /// place each thumb.
        /// </summary>
        public List<Thumb> ResizeThumbs { get; } = new List<Thumb>();
        /// <summary>
        /// Index 0 is the left end and index 1 the right end, as placed in ArrangeOverride.
        /// </summary>
        public List<Thumb> BothEndsThumbs { get; } = new List<Thumb>();
        public Thumb RotateThumb { get; }
        public Thumb RoundCornerThumb { get; }

        /// <summary>
        /// Scale found in the last GetDesiredTransform call. It starts at 1, so before the first
        /// transform the frame equals the item size.
        /// </summary>
        private double _scaleX = 1;
        private double _scaleY = 1;

        public CustomViewAdorner(EditViewItemBase item) : base(item)
        {
            _item = item;

            _frame = new Rectangle
            {
                Stroke = new SolidColorBrush(Color.FromRgb(0x00, 0x78, 0xD7)),
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection(new double[] { 4, 2 }),
                IsHitTestVisible = false,
            };
            // Not hit-testable, so clicks on the dashed frame do not land on the adorner.
            _canvas.Children.Add(_frame);

            _rotateLine = new Line { Stroke = _frame.Stroke, StrokeThickness = 1, IsHitTestVisible = false };
            _canvas.Children.Add(_rotateLine);

            foreach (var name in ResizeThumbNames)
            {
                // Adding in name order keeps ResizeThumbs aligned with ResizeThumbNames.
                ResizeThumbs.Add(CreateThumb(name, false));
            }
            BothEndsThumbs.Add(CreateThumb("BothEndsThumb_LC", false));
            BothEndsThumbs.Add(CreateThumb("BothEndsThumb_RC", false));
            RotateThumb = CreateThumb("RotateThumb", true);
            RoundCornerThumb = CreateThumb("RoundCornerThumb", true);
            // The template binds Fill to Background, so this overrides the white set in
            // CreateThumb.
            RoundCornerThumb.Background = Brushes.Yellow;

            // Together with VisualChildrenCount and GetVisualChild, this puts the canvas into the
            // adorner's visual tree so it renders and can be hit-tested.
            AddVisualChild(_canvas);
        }

        private Thumb CreateThumb(string name, bool isRound)
        {
            // The template root is an Ellipse for round thumbs and a Rectangle otherwise.
            var factory = isRound ? new FrameworkElementFactory(typeof(Ellipse)) : new FrameworkElementFactory(typeof(Rectangle));
            // Fill is template-bound to Thumb.Background, so a later Background change recolours
            // the thumb.
            factory.SetValue(Shape.FillProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            factory.SetValue(Shape.StrokeProperty, _frame.Stroke);
            factory.SetValue(Shape.StrokeThicknessProperty, 1.0);

            var thumb = new Thumb
            {
                Name = name,
                Width = THUMB_SIZE,
                Height = THUMB_SIZE,
                Background = Brushes.White,
                Template = new ControlTemplate(typeof(Thumb)) { VisualTree = factory },
            };
            // The thumb joins the canvas here, so construction order decides which thumbs draw on
            // top.
            _canvas.Children.Add(thumb);
            return thumb;
        }

        /// <summary>
        /// つまみ(テンプレートの子要素)から装飾対象の編集アイテムを取得する
        /// </summary>
        public static UIElement GetAdornedElementFromTemplateChild(DependencyObject child)
        {
            // Walks up the visual parents from a thumb or template part until it meets a
            // CustomViewAdorner, and returns null if none is found.
            for (var d = child; d != null; d = VisualTreeHelper.GetParent(d))
            {
                if (d is CustomViewAdorner adorner)
                {
                    return adorner.AdornedElement;
                }
            }
            return null;
        }

        /// <summary>
        /// 表示倍率を打ち消す。回転と位置は装飾対象に合わせる
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // A null transform passes through unchanged.
            if (transform == null)
            {
                return null;
            }

            // 3点の写像から変換行列を求める(アフィン変換)
            Point origin = transform.Transform(new Point(0, 0));
            Vector unitX = transform.Transform(new Point(1, 0)) - origin;
            Vector unitY = transform.Transform(new Point(0, 1)) - origin;
            // The columns are the images of the unit axes. At zoom 2 with no rotation, unitX=(2,0)
            // and unitY=(0,2). At zoom 2 rotated 90°, unitX=(0,2) and unitY=(-2,0).
            var m = new Matrix(unitX.X, unitX.Y, unitY.X, unitY.Y, origin.X, origin.Y);
            // Each scale is the length of a mapped unit vector, so rotation does not change it;
            // both examples give scaleX=scaleY=2.
            double scaleX = Math.Sqrt(m.M11 * m.M11 + m.M12 * m.M12);
            double scaleY = Math.Sqrt(m.M21 * m.M21 + m.M22 * m.M22);
            // A degenerate zero scale would divide by zero below, so the original transform is
            // returned.
            if (scaleX <= 0 || scaleY <= 0)
            {
                return transform;
            }
            // Arrange is invalidated only when the zoom changes. Without this, the frame would
            // keep its old screen size after zooming.
            if (scaleX != _scaleX || scaleY != _scaleY)
            {
                _scaleX = scaleX;
                _scaleY = scaleY;
                InvalidateArrange();
            }
            // Prepending applies the inverse scale in the adorner's own space, before rotation and
            // translation. In the zoom-2 example this leaves a pure rotation plus translation, so
            // content drawn at item size × scale lands exactly on the item.
            m.ScalePrepend(1 / scaleX, 1 / scaleY);
            return new MatrixTransform(m);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _canvas;

        protected override Size MeasureOverride(Size constraint)
        {
            _canvas.Measure(constraint);
            // The canvas is measured for its thumbs, but the reported size is the item size in
            // screen pixels.
            return new Size(_item.Width * _scaleX, _item.Height * _scaleY);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The frame size in screen pixels; with Width 100 and a stored scale of 0.5 it is 50.
            double w = _item.Width * _scaleX;
            double h = _item.Height * _scaleY;
            // NaN means the item's Width or Height is unset. The thumbs then keep their previous
            // positions.
            if (double.IsNaN(w) || double.IsNaN(h))
            {
                return finalSize;
            }

            _frame.Width = w;
            _frame.Height = h;

            bool isLine = _item.IsLine;
            // Lines never show resize thumbs; they use the two end thumbs instead.
            var resizeVisibility = (!isLine && _item.ResizeThumbVisibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
            for (int i = 0; i < ResizeThumbs.Count; i++)
            {
                // The last two characters give the position. "ResizeThumb_RB" gives "RB", so x=w
                // and y=h; "ResizeThumb_CT" gives x=w/2 and y=0.
                string pos = ResizeThumbNames[i].Substring(ResizeThumbNames[i].Length - 2);
                double x = pos[0] == 'L' ? 0 : (pos[0] == 'C' ? w / 2 : w);
                double y = pos[1] == 'T' ? 0 : (pos[1] == 'C' ? h / 2 : h);
                SetCenter(ResizeThumbs[i], x, y);
                ResizeThumbs[i].Visibility = resizeVisibility;
            }

            // The end thumbs sit at the vertical middle of the left and right edges.
            SetCenter(BothEndsThumbs[0], 0, h / 2);
            SetCenter(BothEndsThumbs[1], w, h / 2);
            foreach (var thumb in BothEndsThumbs)
            {
                thumb.Visibility = isLine ? Visibility.Visible : Visibility.Collapsed;
            }

            // The rotate thumb sits above the top-centre at a negative y, outside the frame.
            // Canvas does not clip by default, so it still shows.
            SetCenter(RotateThumb, w / 2, -ROTATE_THUMB_DISTANCE);
            RotateThumb.Visibility = _item.RotateThumbVisibility;
            _rotateLine.X1 = _rotateLine.X2 = w / 2;
            _rotateLine.Y1 = 0;
            _rotateLine.Y2 = -ROTATE_THUMB_DISTANCE;
            _rotateLine.Visibility = _item.RotateThumbVisibility;

            // CornerRadiusHandlePosition is in screen pixels from the left edge; the thumb's
            // centre sits THUMB_SIZE below the top.
            SetCenter(RoundCornerThumb, _item.CornerRadiusHandlePosition, THUMB_SIZE);
            RoundCornerThumb.Visibility = _item.CanRoundCorner ? Visibility.Visible : Visibility.Collapsed;

            // The canvas gets the item's screen size; children may still sit at negative or
            // outside coordinates.
            _canvas.Arrange(new Rect(0, 0, w, h));
            return finalSize;
        }

        private static void SetCenter(FrameworkElement element, double x, double y)
        {
            // Centres the element on (x, y) using its own size; a 10-pixel thumb at x=0 gets Left
            // −5.
            Canvas.SetLeft(element, x - element.Width / 2);
            Canvas.SetTop(element, y - element.Height / 2);
        }
    }
}
