/*
 * Draws a dashed grid over a WPF element as an adorner. The constructor finds the element's
 * adorner layer and attaches itself. OnRender asks the shared EditViewGridRulerManager for the
 * base point and for the interval in display units. It then draws one vertical and one horizontal
 * line through the base and steps outward in both directions until past each edge. Attach and
 * Detach add and remove the adorner from the layer, and Redraw forces a new render.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using wf = System.Windows.Forms;

namespace EPPlus.Util
{
    class GridLinesAdorner : Adorner
    {
        /// <summary>
        /// Interval in layout units, default 10. AffectsRender makes any change trigger OnRender
        /// without calling Redraw.
        /// </summary>
        public static readonly DependencyProperty GridIntervalProperty     = DependencyProperty.Register("GridInterval", typeof(int), typeof(GridLinesAdorner), new FrameworkPropertyMetadata(10, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Adorner layer found at construction. If the element has no layer yet, this stays null
        /// and Attach and Detach do nothing.
        /// </summary>
        private AdornerLayer    _layer;
        private bool            _isAttached;
        /// <summary>
        /// Shared manager supplying the base position, display ratio and interval conversion, all
        /// read on every render.
        /// </summary>
        private EditViewGridRulerManager _gridRulerManager;
        private Pen             _pen;
        public int GridInterval {
            get { return (int)this.GetValue(GridIntervalProperty);}
            set { this.SetValue(GridIntervalProperty, value); }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="adornedElement"></param>
        /// <param name="gridInterval"></param>
        public GridLinesAdorner(UIElement adornedElement, int gridInterval)
            : base(adornedElement)
        {
            this.GridInterval       = gridInterval;
            this._layer             = AdornerLayer.GetAdornerLayer(adornedElement);

            this._gridRulerManager  = EditViewGridRulerManager.GetInstance();
            // Gray pen, 0.5 wide, with 6-on/6-off dashes, built once and reused on every render.
            this._pen               = new Pen(new SolidColorBrush(Color.FromArgb(0xFF, 0xB2, 0xB2, 0xB2)), 0.5);
            this._pen.DashStyle         = new DashStyle(new double[] { (double)6, (double)6 }, (double)0);  // 破線設定
            // Attaching here means a new instance shows at once if a layer exists.
            this.Attach();
        }

        /// <summary>
        /// Rebuilds every grid line on each render from the manager's current values.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // ビューボックスの表示比率が０は不正なので無視する
            if (this._gridRulerManager.ViewboxDisplayRatio <= 0)
                return;


            // 表示上の起点となるポイントを取得
            var basePosition        = this._gridRulerManager.BasePosition;
            // グリッドの間隔
            var gridInterval    = this._gridRulerManager.GetIntervalWithDisplay(this.GridInterval);
            // This also guards the loops below: with a zero step, posX and posY never change and
            // none of the loops would stop.
            if (gridInterval <= 0)
                return;

            // All lines go into one StreamGeometry, so the whole grid is drawn with a single
            // DrawGeometry call.
            var geometry    = new StreamGeometry();
            using (var context = geometry.Open())
            {
                // 起点のXラインを描画する
                this.DrawLine(context, true, basePosition.X);
                // 起点のYラインを描画する
                this.DrawLine(context, false, basePosition.Y);

                // X軸

                var loopCount           = 1;
                // Each loop draws before checking its bound, so one line beyond the edge is added.
                // Example: base X 25, interval 10, width 100 gives lines at 15, 5 and -5 going
                // left, and at 35 through 95 and then 105 going right.
                while (true)
                {
                    // 起点から指定間隔で負の方向に進む。
                    var posX            = basePosition.X - (loopCount * gridInterval);
                    this.DrawLine(context, true, posX);
                    if (posX < 0)
                    {
                        break;
                    }
                    loopCount++;
                }

                loopCount               = 1;
                while (true)
                {
                    // 起点から指定間隔で正の方向に進む。
                    double posX         = basePosition.X + (loopCount * gridInterval);
                    this.DrawLine(context, true, posX);
                    // The bound uses the adorner's RenderSize, while DrawLine takes each line's
                    // length from the adorned element's size.
                    if (posX > this.RenderSize.Width)
                    {
                        break;
                    }
                    loopCount++;
                }
                // Y軸
                loopCount               = 1;
                while (true)
                {
                    // 起点から指定間隔で負の方向に進む。
                    var posY            = basePosition.Y - (loopCount * gridInterval);
                    this.DrawLine(context, false, posY);
                    if (posY < 0)
                    {
                        break;
                    }
                    loopCount++;
                }

                loopCount               = 1;
                while (true)
                {
                    // 起点から指定間隔で正の方向に進む。
                    var posY            = basePosition.Y + (loopCount * gridInterval);
                    this.DrawLine(context, false, posY);
                    if (posY > this.RenderSize.Height)
                    {
                        break;
                    }
                    loopCount++;
                }
            }

            // Freezing makes the geometry read-only before it is handed to the drawing context.
            geometry.Freeze();

            // ブラシは描画なし
            drawingContext.DrawGeometry(null, this._pen, geometry);
        }

        /// <summary>
        /// 線の描画
        /// </summary>
        /// <param name="context"></param>
        /// <param name="isVerticalLine"></param>
        /// <param name="startPointXorY"></param>
        private void DrawLine(StreamGeometryContext context, bool isVerticalLine, double startPointXorY)
        {
            if (isVerticalLine)
            {
                // Figures are unfilled and open, and each holds one stroked segment spanning the
                // adorned element's full height or width.
                context.BeginFigure(new Point(startPointXorY, 0), false, false);
                context.LineTo(new Point(startPointXorY, this.AdornedElement.RenderSize.Height), true, true);
            }
            else
            {
                context.BeginFigure(new Point(0, startPointXorY), false, false);
                context.LineTo(new Point(this.AdornedElement.RenderSize.Width, startPointXorY), true, true);
            }
        }

        #region - Public Method -

        /// <summary>
        /// アタッチ
        /// </summary>
        public void Attach()
        {
            // The flag keeps the same adorner from being added to the layer twice.
            if (this._layer != null && this._isAttached == false)
            {
                this._layer.Add(this);
                this._isAttached = true;
            }
        }

        /// <summary>
        /// アタッチ解除
        /// </summary>
        public void Detach()
        {
            if (this._layer != null && this._isAttached)
            {
                this._layer.Remove(this);
                this._isAttached = false;
            }
        }

        /// <summary>
        /// 再描画
        /// </summary>
        public void Redraw()
        {
            // This adorner does not subscribe to the manager, so after the manager's base position
            // or ratio changes, a caller must request the new render here.
            this.InvalidateVisual();
        }
        #endregion    // Public Method
    }
}
