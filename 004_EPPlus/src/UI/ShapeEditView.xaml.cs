/*
 * Edits one shape item on the canvas: a rectangle, rounded rectangle, ellipse or line. The item's
 * data is held in a working TemplateShape, and its WPF Shape is the first child of ImageDockPanel.
 * The static CreateEditView factories build items from a canvas drag, or load or copy them from
 * existing template data; each constructor builds the template, draws the shape and runs
 * InitializeEditView, which fills the dependency properties from the template. Changes to those
 * properties go through OnPropertyChanged into the working template and the visual. Unless
 * _isPropertyChangeWithoutUndo is set, they also go into the undo history and the stored template
 * item. Resize, corner-radius and line end-point drags change the view live and commit size,
 * center, angle or radius to the template, with one undo entry, when the drag completes.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EPPlus.UI
{
    internal partial class ShapeEditView : EditViewItemBase
    {
        /// <summary>
        /// When true, the property callbacks still update the working template and the visual but
        /// skip the undo entry and UpdateTemplateItem. InitializeEditView and
        /// SetVisualPropertyWithoutUndo set it around their bulk assignments and clear it
        /// afterwards.
        /// </summary>
        private bool _isPropertyChangeWithoutUndo;
        /// <summary>
        /// Fixed end of a line during an end-point drag, in left-top canvas coordinates.
        /// SetResizeLinePoint sets it and LineDragFinish clears it.
        /// </summary>
        private Point _resizeLineBasePoint;
        /// <summary>
        /// Moving end of a line during an end-point drag. ResizeLine offsets it by each mouse delta
        /// and stores the corrected point back for the next event.
        /// </summary>
        private Point _resizeLineTargetPoint;
        /// <summary>
        /// Mouse position at the previous end-point drag event, so each DragDelta works on the
        /// increment since the last event rather than since the drag began.
        /// </summary>
        private Point previousPosition;

        /// <summary>
        /// Shape kind, copied from the template in InitializeEditView. It has no change callback,
        /// so setting it does not alter the drawn shape.
        /// </summary>
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register("Kind", typeof(TemplateShape.Kind), typeof(ShapeSettingsControl), new FrameworkPropertyMetadata(TemplateShape.Kind.square));

        public TemplateShape.Kind Kind { get { return (TemplateShape.Kind)GetValue(KindProperty); } set { SetValue(KindProperty, value); } }
        #region propcharacteristic
        /// <summary>
        /// Each appearance property below is written back to the working template by its callback.
        /// WPF raises a callback only when the value actually changes, so assigning a value equal
        /// to the current one never reaches OnPropertyChanged. For that reason CreateShape sets
        /// stroke, thickness and fill directly on the new shape.
        /// </summary>
        public static readonly DependencyProperty LineTypeProperty = DependencyProperty.Register("LineType", typeof(TemplateShape.LineType),
            typeof(ShapeEditView), new FrameworkPropertyMetadata(TemplateShape.LineType.single, new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty LineWidthProperty = DependencyProperty.Register("LineWidth", typeof(double),
            typeof(ShapeEditView), new FrameworkPropertyMetadata(0.5, new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty LineWidthSelectedColorProperty = DependencyProperty.Register("LineWidthSelectedColor", typeof(Color),
            typeof(ShapeEditView), new FrameworkPropertyMetadata(DefaultOutlineColor, new PropertyChangedCallback(OnPropertyChanged)));
        /// <summary>
        /// The corner radii use a callback that only redraws the rectangle. They reach the template
        /// only through UpdateTemplateDataRadius, when a corner drag completes or the size is
        /// committed.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusXProperty = DependencyProperty.Register("CornerRadiusX", typeof(double),
            typeof(ShapeEditView), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnCornerRadiusPropertyChanged)));
        public static readonly DependencyProperty CornerRadiusYProperty = DependencyProperty.Register("CornerRadiusY", typeof(double),
            typeof(ShapeEditView), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnCornerRadiusPropertyChanged)));
        public static readonly DependencyProperty FillTypeProperty = DependencyProperty.Register("FillType", typeof(TemplateShape.FillType),
            typeof(ShapeEditView), new FrameworkPropertyMetadata(TemplateShape.FillType.color, new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty FillSelectedColorProperty = DependencyProperty.Register("FillSelectedColor", typeof(Color),
            typeof(ShapeEditView), new FrameworkPropertyMetadata(DefaultFillColor, new PropertyChangedCallback(OnPropertyChanged)));
        /// <summary>
        /// Transparency as a percentage, where 0 is opaque and 100 fully transparent; it is turned
        /// into alpha as 2.55 * (100 - value). Values outside 0..100 make Convert.ToByte throw
        /// OverflowException.
        /// </summary>
        public static readonly DependencyProperty FillTransparencyProperty = DependencyProperty.Register("FillTransparency", typeof(int),
            typeof(ShapeEditView), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnPropertyChanged)));
        /// <summary>
        /// Preview copy of FillTransparency. Changing it only repaints the fill brush of the
        /// displayed shape, without touching the template or the undo history. Each change of
        /// FillTransparency pushes its value here.
        /// </summary>
        public static readonly DependencyProperty WorkFillTransparencyProperty = DependencyProperty.Register("WorkFillTransparency", typeof(int),
            typeof(ShapeEditView), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnWorkFillTransparencyPropertyChanged)));
        #endregion

        #region LineType

        public TemplateShape.LineType LineType { get { return (TemplateShape.LineType)GetValue(LineTypeProperty); } set { SetValue(LineTypeProperty, value);} }
        public double LineWidth { get { return (double)GetValue(LineWidthProperty); } set { SetValue(LineWidthProperty, value); } }
        public System.Windows.Media.Color LineWidthSelectedColor { get { return (System.Windows.Media.Color)GetValue(LineWidthSelectedColorProperty); } set { SetValue(LineWidthSelectedColorProperty, value); } }
        public double CornerRadiusX { get { return (double)GetValue(CornerRadiusXProperty); } set { SetValue(CornerRadiusXProperty, value); } }
        public double CornerRadiusY { get { return (double)GetValue(CornerRadiusYProperty); } set { SetValue(CornerRadiusYProperty, value); } }
        public TemplateShape.FillType FillType { get { return (TemplateShape.FillType)GetValue(FillTypeProperty); } set { SetValue(FillTypeProperty, value); } }
        public System.Windows.Media.Color FillSelectedColor { get { return (System.Windows.Media.Color)GetValue(FillSelectedColorProperty); } set { SetValue(FillSelectedColorProperty, value); } }
        public int FillTransparency { get { return (int)GetValue(FillTransparencyProperty); } set { SetValue(FillTransparencyProperty, value); } }
        public int WorkFillTransparency { get { return (int)GetValue(WorkFillTransparencyProperty); } set { SetValue(WorkFillTransparencyProperty, value); } }

        /// <summary>
        /// Shared callback for the appearance properties. It stores the new value in the working
        /// template, optionally records undo and publishes the template, then redraws through
        /// UpdateShape. Property names with no case here are only passed on to UpdateShape.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var shapeEditView = obj as ShapeEditView;
            if (shapeEditView == null) { return; }

            var isRegisterUndo = false;

            switch (e.Property.Name)
            {
                case "LineType":
                    shapeEditView.TemplateShape.lineType = (TemplateShape.LineType)e.NewValue;
                    isRegisterUndo = true;
                    break;
                case "LineWidth":
                    // The dependency property is a double but the template stores a float, so the
                    // width is narrowed here.
                    shapeEditView.TemplateShape.lineWidth = (float)((double)e.NewValue);
                    if (shapeEditView.IsLine)
                    {
                        // A line's template Height follows its stroke thickness in pixels,
                        // rounded. GetItemSizeForSnap reads this value instead of the control
                        // height, which UpdateLineShapeAid may enlarge.
                        shapeEditView.TemplateShape.Height = (int)Math2D.Round(ScreenUtil.PT2PX(shapeEditView.TemplateShape.lineWidth));
                    }
                    isRegisterUndo = true;
                    break;
                case "LineWidthSelectedColor":
                    shapeEditView.TemplateShape.OutlineColor = (System.Windows.Media.Color)e.NewValue;
                    isRegisterUndo = true;
                    break;
                case "FillType":
                    shapeEditView.TemplateShape.fillType = (TemplateShape.FillType)e.NewValue;
                    isRegisterUndo = true;
                    break;
                case "FillSelectedColor":
                    shapeEditView.TemplateShape.FillColor = (System.Windows.Media.Color)e.NewValue;
                    isRegisterUndo = true;
                    break;
                case "FillTransparency":
                    shapeEditView.TemplateShape.fillTransparency = (int)e.NewValue;
                    // Keeps the preview value equal to the committed one, so the work-transparency
                    // callback repaints the fill with it.
                    shapeEditView.WorkFillTransparency = shapeEditView.FillTransparency;
                    isRegisterUndo = true;
                    break;
            }

            // ViewModelに直接紐付けすると変更時にUndo登録してしまうので
            // ここで手動でテンプレート変更した場合のみ履歴登録
            if (isRegisterUndo && !shapeEditView._isPropertyChangeWithoutUndo)
            {
                // The stored item is passed to RegisterUndoChange before UpdateTemplateItem
                // publishes the working template, so the undo entry holds the state from before
                // this change.
                shapeEditView.RegisterUndoChange(shapeEditView.TemplateItem as TemplateShape);
                shapeEditView.UpdateTemplateItem(shapeEditView._templateShape);
            }
            // The visual is redrawn even while undo is suppressed, so bulk loads still update the
            // displayed shape.
            shapeEditView.UpdateShape(e);
        }

        private static void OnWorkFillTransparencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var shapeEditView = obj as ShapeEditView;
            if (shapeEditView == null) { return; }
            Color fillColor = new Color();
            // Alpha from the percentage: 0 gives 255, 40 gives 2.55 * 60 = 153, and 100 gives 0.
            // Only the alpha comes from the preview value; red, green and blue are the currently
            // selected fill color.
            fillColor.A = Convert.ToByte(2.55 * (100 - (int)e.NewValue));
            fillColor.R = shapeEditView.FillSelectedColor.R;
            fillColor.G = shapeEditView.FillSelectedColor.G;
            fillColor.B = shapeEditView.FillSelectedColor.B;
            ((shapeEditView.ImageDockPanel.Children[0]) as System.Windows.Shapes.Shape).Fill = new SolidColorBrush(fillColor); ;
        }
        #endregion

        /// <summary>
        /// Radius changes only redraw the shape. The template radius is written later by
        /// UpdateTemplateDataRadius, so the steps of a corner drag do not each add an undo entry.
        /// </summary>
        private static void OnCornerRadiusPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var shapeEditView = obj as ShapeEditView;
            if (shapeEditView == null) { return; }
            shapeEditView.UpdateShape(e);
        }

        #region 追加サイズ

        /// <summary>
        /// Smallest size accepted for a new shape: 3 mm converted to pixels and rounded, the same
        /// for width and height. Drags below it fall back to the default size, and line resizing
        /// clamps to its width.
        /// </summary>
        private Size GetMinAddItemSize()
        {
            double val = Math.Round(ScreenUtil.MM2PX(3));
            Size size = new Size(val, val);
            return size;
        }

        /// <summary>
        /// Largest size: 999.9 mm in pixels, rounded. Larger drags fall back to the default size,
        /// and line resizing clamps to its width.
        /// </summary>
        private Size GetMaxAddItemSize()
        {
            double val = Math.Round(ScreenUtil.MM2PX(999.9));
            Size size = new Size(val, val);
            return size;
        }

        /// <summary>
        /// 追加時のデフォルトサイズを取得.
        /// </summary>
        /// <returns>デフォルトサイズ.</returns>
        private Size GetDefaultAddItemSize()
        {
            // A 50 mm square. It is used when a drag is a plain click or its size falls outside
            // the min/max range.
            double x = Math2D.Round(ScreenUtil.MM2PX(50));
            double y = Math2D.Round(ScreenUtil.MM2PX(50));
            Size size = new Size(x, y);
            return size;
        }

        /// <summary>
        /// Minimum displayed height of a line item's area. UpdateLineShapeAid divides it by the
        /// adorner scale to turn it into item units.
        /// </summary>
        private double LineShapeAidVisualHeight { get { return 6.0; } }

        /// <summary>
        /// Working shape data that all edits write to. UpdateTemplateItem publishes it as the
        /// stored item, while TemplateItem is read as the previous state for undo entries.
        /// </summary>
        TemplateShape _templateShape;
        public TemplateShape TemplateShape { get { return _templateShape; } set { _templateShape = value; } }
        /// <summary>
        /// Default outline and fill colors, used both by new templates and as the property
        /// defaults.
        /// </summary>
        private static Color DefaultOutlineColor { get { return Color.FromRgb(16, 33, 139); } }
        private static Color DefaultFillColor { get { return Color.FromRgb(120, 215, 255); } }
        #endregion


        #region new item

        /// <summary>
        /// Tells the third factory whether to load an item as it is, or to create a copy that is
        /// recorded as an addition in the undo history.
        /// </summary>
        internal enum TemplateType
        {
            Load = 1,
            Copy = 2
        }
        /// <summary>
        /// Creates a shape from a canvas drag. When the view comes out empty, an alert is shown and
        /// null is returned, so callers must check for null.
        /// </summary>
        public static ShapeEditView CreateEditView(TemplateDataManager templateDataManager, Canvas parentCanvas, PointCollection itemLocationPoints, SelectShapesPopupControl.ShapeType shapeType)
        {
            var item = new ShapeEditView(templateDataManager, parentCanvas, itemLocationPoints, shapeType);
            if (item.IsEmpty)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
            }
            return (!item.IsEmpty) ? item : null;
        }
        /// <summary>
        /// Same as the drag factory above, but also assigns the new item to the given work space.
        /// </summary>
        public static ShapeEditView CreateEditView(TemplateDataManager templateDataManager, Canvas parentCanvas, PointCollection itemLocationPoints, int workSpaceNumber, SelectShapesPopupControl.ShapeType shapeType)
        {
            var item = new ShapeEditView(templateDataManager, parentCanvas, itemLocationPoints, workSpaceNumber, shapeType);
            if (item.IsEmpty)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
            }
            return (!item.IsEmpty) ? item : null;
        }

        /// <summary>
        /// Load builds the view silently and returns null when it is empty. Copy shows the same
        /// alert as the drag factories, and its constructor records an add undo entry. Any other
        /// TemplateType returns null.
        /// </summary>
        public static ShapeEditView CreateEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas, TemplateType templateType)
        {
            if (templateType == TemplateType.Load)
            {
                var result = new ShapeEditView(templateDataManager, templateItem, parentCanvas, templateType);

                return (!result.IsEmpty) ? result : null;
            }
            else if (templateType == TemplateType.Copy)
            {
                var tmplShape = templateItem as TemplateShape;

                var item = new ShapeEditView(templateDataManager, tmplShape, parentCanvas, templateType);
                if (item.IsEmpty)
                {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                }
                return (!item.IsEmpty) ? item : null;
            }
            return null;
        }

        /// <summary>
        /// 追加用コンストラクタ
        /// </summary>
        /// <param name="templateDataManager">TemplateDataManager</param>
        /// <param name="parentCanvas">親コントローラのキャンパス</param>
        /// <param name="itemLocationPoints">itemLocationPoints</param>
        /// <param name="shapeType">図形の種類</param>
        public ShapeEditView(TemplateDataManager templateDataManager, Canvas parentCanvas, PointCollection itemLocationPoints, SelectShapesPopupControl.ShapeType shapeType) : base(templateDataManager, parentCanvas)
        {
            // InitializeComponent runs first so that ImageDockPanel exists before
            // InitializeEditView adds the shape to it.
            InitializeComponent();

            // A placeholder; CreateShape replaces it with the template built from the drag points.
            _templateShape = new TemplateShape();

            // The parent canvas's actual size is used only as a fallback: a new shape that would
            // leave the movable area is centered on the canvas.
            InitializeEditView(CreateShape(new Size(parentCanvas.ActualWidth, parentCanvas.ActualHeight), shapeType, itemLocationPoints));

            // A new TemplateShape built from the working one becomes the stored item, so the
            // working template and the stored item are separate objects.
            UpdateTemplateItem(new TemplateShape(_templateShape));

            RegisterUndoAdd();
        }

        /// <summary>
        /// 追加用コンストラクタ
        /// </summary>
        /// <param name="templateDataManager">TemplateDataManager</param>
        /// <param name="parentCanvas">親コントローラのキャンパス</param>
        /// <param name="itemLocationPoints">itemLocationPoints</param>
        /// <param name="workSpaceNumber">作業用番号</param>
        /// <param name="shapeType">図形の種類</param>
        public ShapeEditView(TemplateDataManager templateDataManager, Canvas parentCanvas, PointCollection itemLocationPoints, int workSpaceNumber, SelectShapesPopupControl.ShapeType shapeType) : base(templateDataManager, parentCanvas)
        {
            InitializeComponent();

            _templateShape = new TemplateShape();

            InitializeEditView(CreateShape(new Size(parentCanvas.ActualWidth, parentCanvas.ActualHeight), shapeType, itemLocationPoints));

            // Set after InitializeEditView, which has already copied the template's work space
            // number into WorkSpaceNumber, so both are overwritten here before publishing.
            _templateShape.workSpaceNumber = workSpaceNumber;
            WorkSpaceNumber = workSpaceNumber;

            UpdateTemplateItem(new TemplateShape(_templateShape));

            RegisterUndoAdd();
        }

        /// <summary>
        /// 通常用コンストラクタ
        /// </summary>
        /// <param name="templateDataManager">TemplateDataManager</param>
        /// <param name="templateItem">テンプレートデータ</param>
        /// <param name="parentCanvas">親コントローラのキャンパス</param>
        public ShapeEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas, TemplateType templateType) : base(templateDataManager, templateItem, parentCanvas)
        {
            InitializeComponent();
            // The view edits a new TemplateShape built from the given item, not the caller's
            // object.
            _templateShape = new TemplateShape(templateItem as TemplateShape);
            InitializeEditView(CreateShape());

            // Only a copy counts as a new item for undo; loading existing data records nothing.
            if (templateType == TemplateType.Copy && !IsEmpty)
            {
                RegisterUndoAdd();
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="shape"></param>
        private void InitializeEditView(Shape shape)
        {
            // The panel is cleared first, so a null shape leaves the view with no visual at all.
            ImageDockPanel.Children.Clear();
            if (shape == null) { return; }

            // Suppresses undo while the properties below are filled in from the template.
            // Callbacks still fire for values that differ from the current ones, and they redraw
            // the shape.
            _isPropertyChangeWithoutUndo = true;

            Kind = _templateShape.type;
            // Scaled template size; for example, a 100 x 60 template at scale 1.5 is placed as 150
            // x 90.
            double setWidth = _templateShape.Width * _templateShape.scale;
            double setHeight = _templateShape.Height * _templateShape.scale;
            if (shape is Polyline) // 面白いけど独自拡大
            {
                // A line's displayed height is its stroke thickness in pixels, not a scaled
                // template height.
                setHeight = ScreenUtil.PT2PX(_templateShape.lineWidth);
            }
            SetPositionByCenter(this, (double)_templateShape.CenterX, (double)_templateShape.CenterY, setWidth, setHeight);
            ImageDockPanel.Children.Add(shape);

            MinItemSize = GetMinAddItemSize();
            MaxItemSize = GetMaxAddItemSize();
            // Min and max scale are both 1, so the item has no free scaling. Size changes are
            // stored as a new Width and Height, with the scale reset to 1.
            ScaleMin = 1.0f;
            ScaleMax = 1.0f;
            RotateAngle = _templateShape.Angle;
            ZOrderIndex = _templateShape.zindex;
            ItemId = _templateShape.itemId;
            LineType = TemplateShape.lineType;
            LineWidth = TemplateShape.lineWidth;
            LineWidthSelectedColor = TemplateShape.OutlineColor;
            FillType = TemplateShape.fillType;
            FillSelectedColor = TemplateShape.FillColor;
            CornerRadiusX = TemplateShape.CornerRadiusX * _templateShape.scale;
            CornerRadiusY = TemplateShape.CornerRadiusY * _templateShape.scale;
            // Both are set, so the preview and the committed transparency start equal.
            FillTransparency = WorkFillTransparency = TemplateShape.fillTransparency;

            // ハンドル
            double scaleXY = GetVisualScaleForAdorner();
            // The handle sits at the radius as displayed: the template radius times the template
            // scale times the adorner's visual scale.
            CornerRadiusHandlePosition = TemplateShape.CornerRadiusX * scaleXY * _templateShape.scale;

            WorkSpaceNumber = _templateShape.workSpaceNumber;

            // Runs last, so the z-order flags are worked out against the stored item and the line
            // aid uses the final size.
            SetDependencyProperty();

            _isPropertyChangeWithoutUndo = false;
        }

        /// <summary>
        /// Property更新Event
        /// </summary>
        /// <param name="e"></param>
        private void UpdateShape(DependencyPropertyChangedEventArgs e)
        {
            // Expects the shape to be the panel's first child, where InitializeEditView places it.
            var shape = ImageDockPanel.Children[0] as System.Windows.Shapes.Shape;

            switch (e.Property.Name)
            {
                case "LineType":
                    // Each line type sets stroke, dash pattern and caps together, so switching
                    // types replaces any previous pattern. Dash lengths are in multiples of the
                    // stroke thickness. Rounddot uses zero-length dashes with round caps, which
                    // draw as dots spaced 1.5 thicknesses apart.
                    switch (TemplateShape.lineType)
                    {
                        case TemplateShape.LineType.none:
                            shape.Stroke = null;
                            shape.StrokeDashArray = null;
                            shape.StrokeDashCap = System.Windows.Media.PenLineCap.Flat;
                            shape.StrokeStartLineCap = System.Windows.Media.PenLineCap.Flat;
                            break;
                        case TemplateShape.LineType.single:
                            shape.Stroke = new SolidColorBrush(TemplateShape.OutlineColor);
                            shape.StrokeDashArray = null;
                            shape.StrokeDashCap = System.Windows.Media.PenLineCap.Flat;
                            shape.StrokeStartLineCap = System.Windows.Media.PenLineCap.Flat;
                            break;
                        case TemplateShape.LineType.rectdot:
                            shape.Stroke = new SolidColorBrush(TemplateShape.OutlineColor);
                            shape.StrokeDashArray = new DoubleCollection(new double[] { 3, 3 });
                            shape.StrokeDashCap = System.Windows.Media.PenLineCap.Flat;
                            shape.StrokeStartLineCap = System.Windows.Media.PenLineCap.Flat;
                            break;
                        case TemplateShape.LineType.rounddot:
                            shape.Stroke = new SolidColorBrush(TemplateShape.OutlineColor);
                            shape.StrokeDashArray = new DoubleCollection(new double[] { 0, 1.5 });
                            shape.StrokeDashCap = System.Windows.Media.PenLineCap.Round;
                            shape.StrokeStartLineCap = System.Windows.Media.PenLineCap.Round;
                            break;
                    }
                    break;
                case "LineWidth":
                    // The template stores stroke width in points; it is converted to pixels here.
                    var ptLineWidth = ScreenUtil.PT2PX(TemplateShape.lineWidth);
                    shape.StrokeThickness = ptLineWidth;
                    // For a line, the control height follows the stroke and the control is
                    // re-placed around the template center. UpdateLineShapeAid may then raise the
                    // height to the minimum.
                    if (shape is Polyline)
                    {
                        double y = ptLineWidth;
                        double x = _templateShape.Width * _templateShape.scale;
                        SetPositionByCenter(this, (double)_templateShape.CenterX, (double)_templateShape.CenterY, x, y);
                        this.Height = y;
                        UpdateLineShapeAid();
                    }
                    break;
                case "LineWidthSelectedColor":
                    // A color change keeps a line type of none without a stroke.
                    shape.Stroke = TemplateShape.lineType == TemplateShape.LineType.none ? null : new SolidColorBrush(TemplateShape.OutlineColor);
                    break;
                case "FillType":
                case "FillSelectedColor":
                case "FillTransparency":
                    // All three fill properties rebuild the brush from the template. Any fill type
                    // other than color removes the fill.
                    shape.Fill = TemplateShape.fillType == TemplateShape.FillType.color ? GetFillBrush() : null;
                    break;
                case "CornerRadiusX":
                    (shape as System.Windows.Shapes.Rectangle).RadiusX = CornerRadiusX;
                    break;
                case "CornerRadiusY":
                    (shape as System.Windows.Shapes.Rectangle).RadiusY = CornerRadiusY;
                    break;
                default:
                    break;
            }
        }

        // 塗りつぶしの色つきブラシ取得
        // FillTransparencyが0の時も反映しないとペイントツールで透明度変更反映できなくなる
        private System.Windows.Media.SolidColorBrush GetFillBrush()
        {
            // Alpha from the transparency percentage; for example, 25 gives 2.55 * 75 = 191.25,
            // which Convert.ToByte rounds to 191.
            System.Windows.Media.Color fillColor = new System.Windows.Media.Color()
            {
                A = Convert.ToByte(2.55 * (100 - TemplateShape.fillTransparency)),
                R = TemplateShape.FillColor.R,
                G = TemplateShape.FillColor.G,
                B = TemplateShape.FillColor.B,
            };
            return new SolidColorBrush(fillColor);
        }

        // 線図形のとき指示線の高さ更新する
        private void UpdateLineShapeAid()
        {
            // Only line shapes have the enlarged area.
            if (_templateShape.type != TemplateShape.Kind.line)
            {
                return;
            }

            var ptLineWidth = ScreenUtil.PT2PX(_templateShape.lineWidth);

            // Minimum height in item units: 6 divided by the adorner scale. For example, at scale
            // 0.5 it is 12, so the area stays 6 units tall as displayed.
            var visualHeight = LineShapeAidVisualHeight * (1.0 / GetVisualScaleForAdorner());
            // A stroke thicker than the minimum keeps its own height.
            var height = ptLineWidth < visualHeight ? visualHeight : ptLineWidth;

            // 高さを更新する場合は画面の中央情報を更新する
            if (Height != height)
            {
                // Changing the height moves the top edge, so the item is re-placed around the
                // stored center to keep the line where it was.
                Height = height;
                double x = _templateShape.Width * _templateShape.scale;
                SetPositionByCenter(this, (double)_templateShape.CenterX, (double)_templateShape.CenterY, x, height);
            }

            // 描画位置の調整
            var visualShape = ImageDockPanel.Children[0] as System.Windows.Shapes.Shape;
            if (visualShape != null)
            {
                // The polyline is drawn at y = 0 and shifted down by half the control height, so
                // it runs along the vertical middle of the enlarged area.
                var trans = visualShape.RenderTransform as TranslateTransform;
                if (trans != null)
                {
                    trans.Y = this.Height / 2;
                }
            }
        }

        /// <summary>
        /// Sets which editing actions this item offers. Free scaling and plain moving are off,
        /// while rotation, alignment and detail setting are on. Resize thumbs are hidden for lines,
        /// which are resized by their end thumbs instead.
        /// </summary>
        public void SetDependencyProperty()
        {

            IsSelectable = true;
            IsRemovable = true;
            CanDetileSetting = true;
            CanAlign = true;
            CanMove = false;
            CanChangeMovableState = true;
            CanScaleUp = false;
            CanScaleDown = false;
            CanRotate = true;

            // The z-order buttons are enabled according to whether the data manager can move the
            // stored item up or down.
            CanZIndexUp = TemplateDataManager.CanMoveToUpper(TemplateItem);

            CanZIndexDown = TemplateDataManager.CanMoveToLower(TemplateItem);

            //角丸を指定できるのは角丸の四角形のみとする
            CanRoundCorner = _templateShape.type == TemplateShape.Kind.roundsquare ? true : false;

            // IsLine is also read by OnPropertyChanged and GetItemSizeForSnap.
            IsLine = _templateShape.type == TemplateShape.Kind.line ? true : false;
            ResizeThumbVisibility = _templateShape.type == TemplateShape.Kind.line ? Visibility.Collapsed : Visibility.Visible;

            UpdateLineShapeAid();
        }

        /// <summary>
        /// Builds a new template from the canvas drag points and returns its visual. On success it
        /// replaces _templateShape. It returns null for an unknown shape type, for a line with
        /// fewer than two points, or when any exception is thrown along the way.
        /// </summary>
        private Shape CreateShape(Size canvasSize, SelectShapesPopupControl.ShapeType shapeType, PointCollection itemLocationPoints)
        {
            try
            {
                TemplateShape.Kind addTemplate;
                switch (shapeType)
                {
                    case SelectShapesPopupControl.ShapeType.Square:
                        addTemplate = TemplateShape.Kind.square;
                        break;
                    case SelectShapesPopupControl.ShapeType.RoundSquare:
                        addTemplate = TemplateShape.Kind.roundsquare;
                        break;
                    case SelectShapesPopupControl.ShapeType.Circle:
                        addTemplate = TemplateShape.Kind.circle;
                        break;
                    case SelectShapesPopupControl.ShapeType.Line:
                        // A line needs both its press and release points. The other kinds read two
                        // points in GetAddItemSize; with a shorter collection that throws, and the
                        // catch below returns null.
                        if (itemLocationPoints.Count < 2) { return null; }
                        addTemplate = TemplateShape.Kind.line;
                        break;
                    default:
                        return null;
                }

                Size itemSize = new Size();
                Point centerPoint = new Point();
                float radius = 0;
                if (addTemplate == TemplateShape.Kind.line)
                {
                    var clickPoint = itemLocationPoints[0];
                    var releasePoint = itemLocationPoints[1];
                    // The view's LineWidth still holds its default here, because
                    // InitializeEditView has not run yet.
                    var lineWidth = ScreenUtil.PT2PX(LineWidth);

                    // The line length is the rounded distance between the press and release
                    // points; its height is the stroke thickness.
                    itemSize.Width = Math2D.Round(Math2D.GetDistance(clickPoint, releasePoint));
                    itemSize.Height = lineWidth;
                    Size defaultItemSize = GetDefaultAddItemSize();
                    // 0の時は新規登録モードでボタンを押しただけとみなしてデフォルトサイズにする
                    if (itemSize.Width <= 0)
                    {
                        // A zero length means a click without a drag. The line gets the default
                        // width and is laid out horizontally to the right of the click point.
                        itemSize.Width = defaultItemSize.Width;
                        itemSize.Height = lineWidth;
                        releasePoint = new Point(clickPoint.X + itemSize.Width, clickPoint.Y);
                    }

                    // 最小より小さい場合はデフォルトにする
                    Size minItemSize = GetMinAddItemSize();
                    // A length that is too short or too long falls back to the default width. The
                    // release point is not moved, so the center stays midway between press and
                    // release.
                    if (itemSize.Width < minItemSize.Width)
                    {
                        itemSize.Width = defaultItemSize.Width;
                    }
                    // 最大より大きい場合はデフォルトにする
                    Size maxItemSize = GetMaxAddItemSize();
                    if (itemSize.Width > maxItemSize.Width)
                    {
                        itemSize.Width = defaultItemSize.Width;
                    }

                    centerPoint = (new Point((clickPoint.X + releasePoint.X) / 2, (clickPoint.Y + releasePoint.Y) / 2));
                    // Angle from press to release in degrees, rounded and brought into 0..360: -90
                    // becomes (360 - 90) % 360 = 270, while 45 stays 45. It becomes the template
                    // Angle.
                    var angle = Math2D.R2D(Math2D.GetRadian(clickPoint, releasePoint));
                    angle = Math2D.Round(angle);
                    angle = (360 + angle) % 360;
                    radius = (float)angle;

                    // 12:040899 新規線図形の左上位置をデフォルトリセットされた値ではなく、配置方法に定義されている座標でチェックする
                    var toCheck = new Rect(centerPoint.X - (itemSize.Width / 2), centerPoint.Y - (itemSize.Height / 2), itemSize.Width, itemSize.Height);
                    // The check is made on the line's box at the intended place, together with its
                    // angle. If the line would leave the movable area, it is centered on the
                    // canvas instead.
                    if (!IsContainToMovableArea(toCheck, radius))
                    {
                        centerPoint.X = (canvasSize.Width / 2);
                        centerPoint.Y = (canvasSize.Height / 2);
                    }
                }
                else
                {
                    GetAddItemSize(itemLocationPoints, canvasSize, ref itemSize, ref centerPoint);
                }

                // 丸角
                // 角丸四角形のときは追加サイズに基づき半径を決める
                float defaultCornerRadius = 0;
                // The default corner radius is a quarter of half the shorter side; for example,
                // 200 x 100 gives 100 / 2 / 4 = 12.5.
                if (shapeType == SelectShapesPopupControl.ShapeType.RoundSquare)
                {
                    defaultCornerRadius = (float)Math.Min(itemSize.Width, itemSize.Height) / 2f;
                    defaultCornerRadius /= 4f;
                }

                // 図形生成
                _templateShape = new TemplateShape();
                // The center is converted from left-top canvas coordinates into the center-origin
                // coordinates that the template stores.
                _templateShape.CenterX = (float)ConvertToCenterCordinateX(centerPoint.X);
                _templateShape.CenterY = (float)ConvertToCenterCordinateY(centerPoint.Y);
                _templateShape.type = addTemplate;
                // Width is truncated to an int; height is rounded first.
                _templateShape.Width = (int)itemSize.Width;
                _templateShape.Height = (int)Math2D.Round(itemSize.Height);
                _templateShape.CornerRadiusX = addTemplate == TemplateShape.Kind.roundsquare ? defaultCornerRadius : 0f;
                _templateShape.CornerRadiusY = addTemplate == TemplateShape.Kind.roundsquare ? defaultCornerRadius : 0f;
                _templateShape.lineType = TemplateShape.LineType.single;
                _templateShape.lineWidth = 0.5f;
                _templateShape.OutlineColor = DefaultOutlineColor;
                // A line gets no fill; the other kinds get the default color fill.
                _templateShape.fillType = addTemplate == TemplateShape.Kind.line ? TemplateShape.FillType.none : TemplateShape.FillType.color;
                _templateShape.FillColor = DefaultFillColor;// 色設定
                _templateShape.Angle = radius;
                _templateShape.scale = 1;
                return CreateShape(_templateShape);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Works out the size and center of a non-line shape from two opposite corners. For
        /// example, press (100, 100) and release (40, 60) give a 60 x 40 box with its left-top at
        /// (40, 60) and its center at (70, 80).
        /// </summary>
        private void GetAddItemSize(PointCollection itemLocationPoints, Size canvasSize, ref Size itemSize, ref Point centerPoint)
        {
            Point clickPoint = itemLocationPoints[0];
            Point releasePoint = itemLocationPoints[1];
            double minX = (clickPoint.X < releasePoint.X) ? (clickPoint.X) : (releasePoint.X);
            double minY = (clickPoint.Y < releasePoint.Y) ? (clickPoint.Y) : (releasePoint.Y);
            itemSize.Width = (Math.Abs(releasePoint.X - clickPoint.X));
            itemSize.Height = (Math.Abs(releasePoint.Y - clickPoint.Y));
            bool isDefaultSizeSet = false;
            Size defaultItemSize = GetDefaultAddItemSize();
            // 0の時は新規登録モードでボタンを押しただけとみなしてデフォルトサイズにする
            if (itemSize.Width <= 0 || itemSize.Height <= 0)
            {
                // A click, or a drag along one axis only, gives the default square.
                itemSize = defaultItemSize;
                isDefaultSizeSet = true;
            }
            else
            {
                // 最小より小さい場合はデフォルトにする
                Size minItemSize = GetMinAddItemSize();
                // Width and height are checked separately, so only the side that is out of range
                // is replaced.
                if (itemSize.Width < minItemSize.Width)
                {
                    itemSize.Width = defaultItemSize.Width;
                    isDefaultSizeSet = true;
                }
                if (itemSize.Height < minItemSize.Height)
                {
                    itemSize.Height = defaultItemSize.Height;
                    isDefaultSizeSet = true;
                }
                // 最大より大きい場合はデフォルトにする
                Size maxItemSize = GetMaxAddItemSize();
                if (itemSize.Width > maxItemSize.Width)
                {
                    itemSize.Width = defaultItemSize.Width;
                    isDefaultSizeSet = true;
                }
                if (itemSize.Height > maxItemSize.Height)
                {
                    itemSize.Height = defaultItemSize.Height;
                    isDefaultSizeSet = true;
                }
            }

            // When a default size was used, the box is anchored at the press point and grows in
            // the drag direction. Dragging left from x = 300 with default width D puts the left
            // edge at 300 - D; dragging right keeps the smaller x.
            if (isDefaultSizeSet)
            {
                minX = (clickPoint.X > releasePoint.X) ? (clickPoint.X - itemSize.Width) : (minX);
                minY = (clickPoint.Y > releasePoint.Y) ? (clickPoint.Y - itemSize.Height) : (minY);
            }

            centerPoint.X = (minX + itemSize.Width / 2);
            centerPoint.Y = (minY + itemSize.Height / 2);

            // 12:040899 新規図形の左上位置をデフォルトリセットされた値ではなく、配置方法に定義されている座標でチェックする
            var toCheck = new Rect(centerPoint.X - (itemSize.Width / 2), centerPoint.Y - (itemSize.Height / 2), itemSize.Width, itemSize.Height);
            // The unrotated box is checked; if it lies outside the movable area, the shape is
            // centered on the canvas.
            if (!IsContainToMovableArea(toCheck, 0))
            {
                centerPoint.X = (canvasSize.Width / 2);
                centerPoint.Y = (canvasSize.Height / 2);
            }
        }

        /// <summary>
        /// Rebuilds the visual from the existing working template. Its size is the template size
        /// times the scale, except that a line's height is its stroke in pixels. Returns null on
        /// any exception.
        /// </summary>
        private Shape CreateShape()
        {
            var tmpl = _templateShape;

            try
            {
                var pt = ScreenUtil.PT2PX(tmpl.lineWidth);

                var shape = CreateShape(tmpl);

                shape.Width = tmpl.Width * tmpl.scale;
                shape.Height = tmpl.type == TemplateShape.Kind.line ? pt : tmpl.Height * tmpl.scale;
                return shape;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Maps the template kind to a WPF shape and applies stroke, fill and size. Both square
        /// kinds become a Rectangle, and only roundsquare gets radii. Returns null for an unknown
        /// kind or on any exception.
        /// </summary>
        private Shape CreateShape(TemplateShape tmpl)
        {
            try
            {
                Shape shape;
                switch (tmpl.type)
                {
                    case TemplateShape.Kind.square:
                    case TemplateShape.Kind.roundsquare:
                        shape = new System.Windows.Shapes.Rectangle();
                        break;
                    case TemplateShape.Kind.circle:
                        shape = new System.Windows.Shapes.Ellipse();
                        break;
                    case TemplateShape.Kind.line:
                        shape = new System.Windows.Shapes.Polyline();
                        break;
                    default:
                        return null;
                }

                // サイズ変更時にリアルタイムにしたいためBindingを作成
                shape.SetBinding(System.Windows.Shapes.Shape.WidthProperty, new System.Windows.Data.Binding
                {
                    Source = this,
                    Mode = System.Windows.Data.BindingMode.TwoWay,
                    Path = new PropertyPath("Width"),
                });

                // Height is bound the same way as Width above, so resizing the view resizes the
                // shape as it happens.
                shape.SetBinding(System.Windows.Shapes.Shape.HeightProperty, new System.Windows.Data.Binding
                {
                    Source = this,
                    Mode = System.Windows.Data.BindingMode.TwoWay,
                    Path = new PropertyPath("Height"),
                });

                // An empty dash array draws a solid stroke until UpdateShape applies the line
                // type.
                shape.StrokeDashArray = new DoubleCollection();
                shape.StrokeThickness = ScreenUtil.PT2PX(tmpl.lineWidth);
                shape.Stroke = new SolidColorBrush(tmpl.OutlineColor);
                // The brush uses the raw fill color with no transparency; alpha is applied when
                // the fill properties change, through GetFillBrush or the work-transparency
                // callback.
                shape.Fill = new SolidColorBrush(tmpl.FillColor);
                shape.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                shape.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                if (tmpl.type == TemplateShape.Kind.roundsquare)
                {
                    (shape as System.Windows.Shapes.Rectangle).RadiusX = tmpl.CornerRadiusX;
                    (shape as System.Windows.Shapes.Rectangle).RadiusY = tmpl.CornerRadiusY;
                }
                shape.Width = tmpl.Width;
                shape.Height = tmpl.Height;

                // 線図形のとき指示線と関連Propertyの設定
                if (tmpl.type == TemplateShape.Kind.line)
                {
                    // A line is a two-point polyline from (0, 0) to (Width, 0). It is anchored at
                    // the top and shifted down by half its height, so it sits on the vertical
                    // middle.
                    shape.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    (shape as System.Windows.Shapes.Polyline).Points = new System.Windows.Media.PointCollection();
                    var polylineShape = shape as System.Windows.Shapes.Polyline;
                    polylineShape.Points.Add(new System.Windows.Point(0, 0));
                    polylineShape.Points.Add(new System.Windows.Point(shape.Width, 0));
                    polylineShape.RenderTransformOrigin = new System.Windows.Point(0, 0);
                    polylineShape.RenderTransform = new TranslateTransform(0, shape.Height / 2);
                }

                return shape;
            }
            catch
            {
                return null;
            }
        }
        #endregion


        #region updating

        /// <summary>
        /// テンプレート削除
        /// </summary>
        public override void DeleteTemplate(CacheDataOption option)
        {
            // Deletes the stored item, or the working template when TemplateItem is not a shape.
            // The removal is recorded for undo before the data manager deletes the item.
            var templateShape = TemplateItem as TemplateShape;

            if (templateShape == null)
            {
                templateShape = _templateShape;
            }

            if (templateShape != null)
            {
                RegisterUndoRemove(templateShape);
                TemplateDataManager.DeleteShape(templateShape);
            }
        }

        /// <summary>
        /// テンプレートデータのUpdate
        /// </summary>
        /// <param name="isUndo">Undoに登録する場合はtrue</param>
        protected override void UpdateTemplate(bool isUndo = true)
        {
            // The center is read from the view into the working template before publishing. The
            // undo snapshot, when requested, is taken from the stored item before this update.
            UpdateTemplateDataCenter();
            if (isUndo)
            {
                RegisterUndoChange(TemplateItem as TemplateShape);
            }
            UpdateTemplateItem(_templateShape);
        }

        protected override void UpdateTemplateDataCenter()
        {
            Point templatePos = GetCenterPointInCenterCordinate();
            _templateShape.CenterX = (float)templatePos.X;
            _templateShape.CenterY = (float)templatePos.Y;
        }

        protected override void UpdateTemplateDataAngle()
        {
            // An angle change is recorded for undo and published at once.
            _templateShape.Angle = (float)RotateAngle;
            RegisterUndoChange(TemplateItem as TemplateShape);
            UpdateTemplateItem(_templateShape);
        }


        public override TemplateItemBase GetCopyTemplateItem()
        {
            // The result is a new TemplateShape built from the working template and placed at the
            // view's default center, converted to center-origin coordinates.
            var val = new TemplateShape(_templateShape);
            val.CenterX = (float)ConvertToCenterCordinateX(defaultCenter().X);
            val.CenterY = (float)ConvertToCenterCordinateY(defaultCenter().Y);
            return val;
        }
        #endregion


        #region update visual
        // AreaView_IF interface
        public override void SetVisualPropertyWithoutUndo(TemplateItemBase templateItem)
        {
            // Applies a whole template to this view without adding undo entries. It writes the
            // fields into the working template and sets the dependency properties while undo is
            // suppressed. It then matches the z-order and scale, publishes the template and, for
            // lines, corrects the polyline and its area.
            if (templateItem == null) { return; }

            var templateShape = templateItem as TemplateShape;

            var template = _templateShape;

            template.CenterX = templateShape.CenterX;
            template.CenterY = templateShape.CenterY;
            template.scale = templateShape.scale;
            template.angle = templateShape.angle;
            template.zindex = templateShape.zindex;
            template.Width = templateShape.Width;
            template.Height = templateShape.Height;

            // ShapeEditView
            template.lineType = templateShape.lineType;
            template.lineWidth = templateShape.lineWidth;
            template.OutlineColor = templateShape.OutlineColor;
            template.fillType = templateShape.fillType;
            template.FillColor = templateShape.FillColor;
            // The kind is not copied. The corner radii are kept only when the source is a rounded
            // rectangle, and set to zero otherwise.
            template.CornerRadiusX = templateShape.type == TemplateShape.Kind.roundsquare ? templateShape.CornerRadiusX : 0;
            template.CornerRadiusY = templateShape.type == TemplateShape.Kind.roundsquare ? templateShape.CornerRadiusY : 0;
            template.fillTransparency = templateShape.fillTransparency;

            // Property change event exec
            _isPropertyChangeWithoutUndo = true;

            // プロパティ部
            this.Width = (template.Width * template.scale);
            // A line's height is not scaled, because it is its stroke thickness.
            this.Height = (templateShape.type != TemplateShape.Kind.line ? template.Height * template.scale : template.Height);
            LineType = template.lineType;
            LineWidth = template.lineWidth;
            LineWidthSelectedColor = template.OutlineColor;
            FillType = template.fillType;
            CornerRadiusX = template.CornerRadiusX;
            CornerRadiusY = template.CornerRadiusY;
            // ハンドル位置更新
            CornerRadiusHandlePosition = template.CornerRadiusX * GetVisualScaleForAdorner();
            FillSelectedColor = template.FillColor;
            FillTransparency = template.fillTransparency;

            // Placed after Width and Height are set, so the position is computed from the final
            // size.
            SetPositionByCenter(this, template.CenterX, template.CenterY, this.Width, this.Height);
            RotateAngle = template.Angle;

            _isPropertyChangeWithoutUndo = false;

            // 作業用登録
            if (ZOrderIndex != template.zindex)
            {
                // When the stored z-order differs from the view's, the data manager moves the item
                // and the working template takes the resulting z index.
                TemplateDataManager.MoveZOrder(TemplateItem, template.zindex);
                template.zindex = TemplateItem.zindex;
            }

            // scale
            template.scale = (float)(this.Width / _templateShape.Width);
            // The scale is recomputed as the displayed width divided by the template width. Since
            // Width was just set to Width times scale, this normally gives back the same scale.
            SetCanScale(template.scale, ScaleMin, ScaleMax);
            UpdateTemplateItem(template);

            // 線データ情報
            if (template.type == TemplateShape.Kind.line)
            {
                // 右側のPoint情報が入れ替わるのを修正する（Runtime runtimeの拡大縮小改めの座標計算に影響する）
                var visualShape = ImageDockPanel.Children[0] as System.Windows.Shapes.Polyline;
                // The polyline's second point is replaced when its x differs from the template's
                // EndPointX, so the drawn end matches the template.
                if (visualShape != null)
                {
                    if (visualShape.Points != null && visualShape.Points.Count == 2)
                    {
                        if (visualShape.Points.ElementAt(1).X != template.EndPointX)
                        {
                            visualShape.Points.RemoveAt(1);
                            visualShape.Points.Add(new System.Windows.Point(template.EndPointX, 0));
                        }
                    }
                }

                UpdateLineShapeAid();
            }

            InvalidateVisual();
        }

        protected override void UpdateWorkTemplateZIndex()
        {
            // Keeps the working template's z index equal to the stored item's.
            _templateShape.zindex = TemplateItem.zindex;
        }

        // AreaView_IF interface
        public override void MoveToLower()
        {
            // The snapshot is taken before the move and registered only if the z index actually
            // changed. An item that does not move therefore adds no undo entry.
            if (!CanZIndexDown) { return; }

            // アンドゥ用データ保持
            var prev = new TemplateShape(TemplateItem as TemplateShape);
            if (prev == null) { return; }

            TemplateDataManager.MoveToLower(TemplateItem);

            // アンドゥ登録
            if (prev.zindex != TemplateItem.zindex)
            {
                RegisterUndoChange(prev);
            }
        }

        // AreaView_IF interface
        public override void MoveToUpper()
        {
            // Same as MoveToLower, in the upward direction.
            if (!CanZIndexUp) { return; }

            // アンドゥ用データ保持
            var prev = new TemplateShape(TemplateItem as TemplateShape);
            if (prev == null) { return; }

            TemplateDataManager.MoveToUpper(TemplateItem);

            // アンドゥ登録
            if (prev.zindex != TemplateItem.zindex)
            {
                RegisterUndoChange(prev);
            }
        }

        /// <summary>
        /// テンプレートデータのUpdate
        /// Undo
        /// </summary>
        public override void RegisterUndoChange() {
            // Records the stored item's current state as an undo entry, for callers outside this
            // class.
            var prev = new TemplateShape(TemplateItem as TemplateShape);

            if (prev == null) { return; }
            RegisterUndoChange(prev);
        }
        #endregion


        #region helper
        /// <summary>
        /// get size canvased
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public Size GetItemSize(Size size)
        {
            // Converts a size in millimetres to pixels: mm * dpi / 25.4 gives pixels at the screen
            // dpi, and the owner window's scale for PRINT_DPI is then applied. For example, 10 mm
            // at 96 dpi is about 37.8 pixels before that scale.
            int dpiX, dpiY;
            ScreenUtil.GetScreenDpi(out dpiX, out dpiY);
            return new Size()
            {
                Width = (size.Width * dpiX / 25.4 * GetDPIScaleX(GetOwnerWindow(), PRINT_DPI)),
                Height = (size.Height * dpiY / 25.4 * GetDPIScaleY(GetOwnerWindow(), PRINT_DPI)),
            };
        }
        #endregion

        // アイテム拡縮、回転後の処理
        #region Resize


        protected override void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as Thumb;
            if (thumb == null) { return; }
            FrameworkElement designerItem = null;

            designerItem = CustomViewAdorner.GetAdornedElementFromTemplateChild(thumb) as FrameworkElement;

            if (designerItem == null) { return; }
            var visualRect = GetVisualRectForAdorner();
            // rect is a value copy taken before the base resize, so currentSize is read from the
            // item again after it.
            Rect rect = new Rect(Canvas.GetLeft(designerItem), Canvas.GetTop(designerItem), designerItem.Width, designerItem.Height);
            Size beginSize = rect.Size;

            base.ResizeThumb_DragDelta(sender, e);

            Size currentSize = new Size(designerItem.Width, designerItem.Height);

            // Clamps the corner radius to the new size after the base class has resized the item.
            CorrectControlForResize(currentSize, beginSize);

            // designerItemの設定が終わったりするのでイベントから抜けて終了させる。
            e.Handled = true;
        }

        protected override void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (!IsEmpty)
            {
                // Commits the new size with the scale reset to 1, adds an undo entry, then applies
                // the scale to the other selected items.
                UpdateTemplateDataScale(ScaleCheckTypes.UpDown);
                // 他の選択中も拡大させる
                ItemSelectManager.GetInstance().UpdateTemplateScaleSelectedItems(this);

                OnActionFinished(ActionEventArgs.ActionType.Resize);
            }
        }

        public void DetileFinish()
        {
            // The same commit as a completed resize drag: size into the template with scale 1,
            // then center, undo entry and publish.
            ResetTemplateDataScale();
            UpdateTemplateDataCenter();
            RegisterUndoChange(TemplateItem as TemplateShape);
            UpdateTemplateItem(_templateShape);
        }

        public override void UpdateViewboxScale(double scaleX, double scaleY)
        {
            // Keeps the corner handle and the line area's minimum height in step with the new
            // zoom.
            CornerRadiusHandlePosition = CornerRadiusX * scaleX;
            UpdateLineShapeAid();
        }

        public override System.Windows.Size GetItemSizeForSnap()
        {
            // For lines, the snap size uses the template height, which is the stroke thickness,
            // rather than the control height that the line area may have enlarged.
            if (IsLine)
            {
                int height = _templateShape.Height;
                return new System.Windows.Size(this.Width, height);
            }

            return base.GetItemSizeForSnap();
        }

        protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
            // The check type is not used; every call commits size, center and undo in the same
            // way.
            ResetTemplateDataScale();
            UpdateTemplateDataCenter();
            RegisterUndoChange(TemplateItem as TemplateShape);
            UpdateTemplateItem(_templateShape);
        }

        // 角丸を変更する
        protected override void RoundCornerThumb_DragStarted(object sender, DragStartedEventArgs e) {
            if (!IsEmpty)
            {
                OnActionStarted(ActionEventArgs.ActionType.Radius);
            }
        }

        protected override void RoundCornerThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as Thumb;
            if (thumb == null) { return; }

            ResizeCornerRadius(thumb, e);
            e.Handled = true;
        }

        /// <summary>
        /// 角丸位置を変更する
        /// RoundCornerThumb_DragDelta 用
        /// </summary>
        /// <param name="thumb"></param>
        /// <param name="e">オブジェクトの形状を変更するアクションを提供するイベントのデータ</param>
        private bool ResizeCornerRadius(Thumb thumb, DragDeltaEventArgs e) {
            // Returns false, without changing anything, when the view is empty, the thumb is
            // missing, or the thumb is not the corner thumb.
            if (this != null && IsEmpty) { return false; }
            if (thumb == null) { return false; }
            if (thumb.Name != "RoundCornerThumb") { return false; }

            var designerItem = CustomViewAdorner.GetAdornedElementFromTemplateChild(thumb) as FrameworkElement;
            if (designerItem == null) { return false; }
            var visualRect = GetVisualRectForAdorner();
            Rect rect = new Rect(Canvas.GetLeft(designerItem), Canvas.GetTop(designerItem), designerItem.Width, designerItem.Height);

            // rate turns handle movement as displayed into item units. An item 200 wide shown 100
            // wide gives a rate of 2, so dragging 5 px to the right adds 10 to the radius.
            double rate = rect.Width / visualRect.Width;
            double cornerRadius = CornerRadiusX + e.HorizontalChange * rate;

            // 変形の適用
            double limit = Math.Min(rect.Width / 2, rect.Height / 2);
            // 短辺の半分以上は設定不可とする
            CornerRadiusY = CornerRadiusX = cornerRadius < 0 ? 0 : limit < cornerRadius ? limit : cornerRadius;
            // The handle position is the radius converted back to displayed units; a radius of 10
            // at rate 2 puts the handle at 5.
            CornerRadiusHandlePosition = CornerRadiusX / rate;
            return true;
        }

        protected override void RoundCornerThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (!IsEmpty)
            {
                // On release, the radius is written to the template, recorded for undo and
                // published. The intermediate drag steps only redrew the shape.
                UpdateTemplateDataRadius();
                RegisterUndoChange(TemplateItem as TemplateShape);
                UpdateTemplateItem(_templateShape);

                OnActionFinished(ActionEventArgs.ActionType.Radius);
            }
        }

        protected override void UpdateTemplateDataRadius()
        {
            // Both template radii take the X radius, so the corners stay circular.
            _templateShape.CornerRadiusY = _templateShape.CornerRadiusX = (float)CornerRadiusX;
        }

        /// <summary>
        /// UpdateTemplateDataScale, DetileFinish用
        /// </summary>
        protected void ResetTemplateDataScale()
        {
            // Stores the displayed size in the template as whole pixels, truncating (120.7 becomes
            // 120), so the scale can return to 1.
            _templateShape.Width = (int)this.Width;
            _templateShape.Height = (int)this.Height;

            if (_templateShape.type == TemplateShape.Kind.roundsquare)
            {
                UpdateTemplateDataRadius();
            }

            _templateShape.scale = 1.0f;
        }

        #endregion


        #region BothEnds
        /// <summary>
        /// Starts an end-point drag on a line. It records the mouse position, works out the fixed
        /// and moving ends, and lets the selection manager prepare the other selected items for the
        /// same drag.
        /// </summary>
        protected override void BothEndsThumb_DragStarted(object sender, DragStartedEventArgs e) {
            var thumb = sender as Thumb;
            if (thumb == null) { return; }
            if (IsEmpty) { return; }

            OnActionStarted(ActionEventArgs.ActionType.Resize);
            previousPosition = Mouse.GetPosition(null); // 前回移動時のポイントを保存
            SetResizeLinePoint(thumb.Name);
            // 線図形リサイズ時の選択オブジェクトのリサイズ終点情報を保存する
            ItemSelectManager.GetInstance().PreparingForLineResizing(this, thumb.Name);
        }

        protected override void BothEndsThumb_DragDelta(object sender, DragDeltaEventArgs e) {
            var thumb = sender as Thumb;
            if (thumb == null) { return; }
            if (IsEmpty) { return; }
            Point moveCursorPoint = Mouse.GetPosition(null); // 現在のマウスポインタを保存
            // Delta since the previous event. previousPosition is moved forward after use, so each
            // move is applied once.
            double dx = moveCursorPoint.X - previousPosition.X;
            double dy = moveCursorPoint.Y - previousPosition.Y;
            Point movePoint = new Point(dx, dy);

            ResizeLine(movePoint, thumb.Name, this);

            // The same delta is applied to the other selected items through the selection manager.
            ItemSelectManager.GetInstance().ResizeSelectedItemsForLine(this, movePoint);

            previousPosition = moveCursorPoint;

            e.Handled = true;
            if (DragResize != null)
            {
                DragResize(this, new EventArgs());
            }
        }

        protected override void BothEndsThumb_DragCompleted(object sender, DragCompletedEventArgs e) {
            if (IsEmpty) { return; }
            // Commits this line first, then lets the selection manager finish the others.
            LineDragFinish();

            ItemSelectManager.GetInstance().FinishLineResizing(this);

            OnActionFinished(ActionEventArgs.ActionType.Resize);
        }

        /// <summary>
        /// 線図形リサイズ終了時の処理を行う
        /// 線図形BothEnds_DragCompletedのDetileFinish部分をコピー.位置とサイズを記憶させる意味がある
        /// </summary>
        public void LineDragFinish()
        {
            // The end points are cleared, so the next drag starts again from SetResizeLinePoint.
            _resizeLineBasePoint = new Point();
            _resizeLineTargetPoint = new Point();
            _templateShape.Angle = (float)RotateAngle;
            // The center comes from the control's left, top and size, converted to center-origin
            // coordinates. Only Width is stored, because a line's height stays its stroke
            // thickness.
            Point centerPoint = new Point(System.Windows.Controls.Canvas.GetLeft(this) + this.Width / 2, System.Windows.Controls.Canvas.GetTop(this) + this.Height / 2);
            _templateShape.CenterX = (float)ConvertToCenterCordinateX(centerPoint.X);
            _templateShape.CenterY = (float)ConvertToCenterCordinateY(centerPoint.Y);
            _templateShape.Width = (int)this.Width;

            RegisterUndoChange(TemplateItem as TemplateShape);
            UpdateTemplateItem(_templateShape);
        }

        /// <summary>
        /// Puts the two ends of the line on a circle of radius Width / 2 around the template
        /// center, in the directions (RotateAngle + 270) % 360 and that angle plus 180. For an
        /// unrotated line these are 270 and 90. The left-center thumb swaps which of the two points
        /// stays fixed and which one moves.
        /// </summary>
        public void SetResizeLinePoint(string thumbName) {
            bool isLeftCenter = thumbName == "BothEndsThumb_LC";
            int visualWidth = _templateShape.Width;
            Point center = new Point(ConvertToLeftTopCordinateX(_templateShape.CenterX), ConvertToLeftTopCordinateY(_templateShape.CenterY));
            double tmpA = (RotateAngle + 270) % 360;
            Point basePoint = Math2D.GetIntersectionPointOfCircleAndLine(center, visualWidth / 2.0, tmpA);
            tmpA = (tmpA + 180) % 360;
            Point targetPoint = Math2D.GetIntersectionPointOfCircleAndLine(center, visualWidth / 2.0, tmpA);
            _resizeLineBasePoint = isLeftCenter ? targetPoint : basePoint;
            _resizeLineTargetPoint = isLeftCenter ? basePoint : targetPoint;
        }

        // ResizeLine指定線図形のサイズ変更
        // 必要な変更情報に関する保管は行わない
        public void ResizeLine(Point movePoint, string thumbName, EditViewItemBase item) {
            ShapeEditView lineItem = this;

            if (lineItem == null) { return; }

            // calc scale
            var viewboxScaleX = GetVisualScaleForAdorner();

            // Mouse deltas are divided by the adorner scale to get item units; at scale 0.5, a 10
            // px move shifts the end by 20.
            var unit = 1d / viewboxScaleX;
            double dx = movePoint.X * unit;
            double dy = movePoint.Y * unit;


            // 位置がずれないように図形左上部位の位置座標を調整する。
            bool isLeftCenter = thumbName == "BothEndsThumb_LC";
            // moveしたら線の太さで端が大きくなるのを修正
            Point targetPoint = new Point(_resizeLineTargetPoint.X, _resizeLineTargetPoint.Y);
            targetPoint.Offset(dx, dy);
            // New angle from the fixed end to the moved end, normalized to 0..360. For the left
            // thumb the fixed end lies on the other side, so 180 is added to keep the line's own
            // direction.
            double angle = Math2D.R2D(Math2D.GetRadian(_resizeLineBasePoint, targetPoint));
            angle = (360 + angle) % 360;
            RotateAngle = isLeftCenter ? (angle + 180) % 360 : angle;

            // 距離を再計算
            double dist = Math2D.GetDistance(_resizeLineBasePoint, targetPoint);
            dist = Math2D.Round(dist);
            // The length is rounded and clamped to the min and max item width.
            if (dist < MinItemSize.Width) {
                dist = MinItemSize.Width;
            }
            if (dist > MaxItemSize.Width) {
                dist = MaxItemSize.Width;
            }

            // その距離でまっすぐ進むように終点を補正したい。100mmでまっすぐ進んだらどこに来るか。
            angle = (360 - angle) % 360;
            double offsetX = dist * Math.Cos(Math2D.D2R(angle));
            double offsetY = (dist * Math.Sin(Math2D.D2R(angle))) * -1;
            targetPoint.X = _resizeLineBasePoint.X + offsetX;
            targetPoint.Y = _resizeLineBasePoint.Y + offsetY;

            // 図形表示位置を再計算
            Point lineCenter = new Point((_resizeLineBasePoint.X + targetPoint.X) / 2, (_resizeLineBasePoint.Y + targetPoint.Y) / 2);

            // 図形領域をリサイズしたことにより基準点と目標点の下の方向に漂わないように調整する
            Point targetLeftTop = new Point(lineCenter.X - dist / 2, lineCenter.Y);
            // The unrotated box is centered on the midpoint of the two ends: left is the midpoint
            // minus half the length, and top is the midpoint minus half the height.
            Canvas.SetLeft(lineItem, targetLeftTop.X);
            Canvas.SetTop(lineItem, targetLeftTop.Y - (lineItem.Height / 2));

            // 図形左部位の最左位置座標を一時保持する
            lineItem.Width = dist;

            // ここまで.(上下の幅を補正)

            // リサイズ終点を次に備えて保持する
            _resizeLineTargetPoint = targetPoint;

            // 線図形赤線の長さの調整
            var visualShape = VisualUtil.FindVisualChild<System.Windows.Shapes.Polyline>(lineItem);
            if (visualShape == null) { return; }

            // The polyline's end point is moved to match the new width; its start point stays
            // unchanged.
            System.Windows.Point start = visualShape.Points[0];
            System.Windows.Point end = new System.Windows.Point(start.X + lineItem.Width, start.Y);
            visualShape.Points.RemoveAt(1);
            visualShape.Points.Add(end);

            lineItem.InvalidateMeasure();
            lineItem.InvalidateVisual();
        }

        /// <summary>
        /// Sets a line's length from a typed width. The fixed end is taken in the direction
        /// (RotateAngle + 270) % 360 from the template center. The width is clamped, then rounded,
        /// and the other end is placed along the current angle. The layout then follows ResizeLine,
        /// and LineDragFinish commits the result with an undo entry.
        /// </summary>
        public void DetileResizeForLine(double newWidth) {
            int visualWidth = _templateShape.Width;
            Point center = new Point(ConvertToLeftTopCordinateX(_templateShape.CenterX), ConvertToLeftTopCordinateY(_templateShape.CenterY));
            double tmpA = (RotateAngle + 270) % 360;
            Point basePoint = Math2D.GetIntersectionPointOfCircleAndLine(center, visualWidth / 2.0, tmpA);
            if (newWidth < MinItemSize.Width) {
                newWidth = MinItemSize.Width;
            }
            if (newWidth > MaxItemSize.Width) {
                newWidth = MaxItemSize.Width;
            }

            // その距離でまっすぐ進むように終点を補正したい。100mmでまっすぐ進んだらどこに来るか。
            double dist = Math2D.Round(newWidth);
            double angle = (360 - RotateAngle) % 360;
            double offsetX = dist * Math.Cos(Math2D.D2R(angle));
            double offsetY = (dist * Math.Sin(Math2D.D2R(angle))) * -1;
            Point targetPoint = new Point();
            targetPoint.X = basePoint.X + offsetX;
            targetPoint.Y = basePoint.Y + offsetY;

            // 図形表示位置を再計算
            Point lineCenter = new Point((basePoint.X + targetPoint.X) / 2, (basePoint.Y + targetPoint.Y) / 2);

            // 図形領域をリサイズしたことにより基準点と目標点の下の方向に漂わないように調整する
            Point targetLeftTop = new Point(lineCenter.X - dist / 2, lineCenter.Y);
            Canvas.SetLeft(this, targetLeftTop.X);
            Canvas.SetTop(this, targetLeftTop.Y - (this.Height / 2));

            // 図形左部位の最左位置座標を一時保持する
            this.Width = dist;

            // 線図形赤線の長さの調整
            var visualShape = VisualUtil.FindVisualChild<System.Windows.Shapes.Polyline>(this);
            if (visualShape == null) { return; }

            System.Windows.Point start = visualShape.Points[0];
            System.Windows.Point end = new System.Windows.Point(start.X + this.Width, start.Y);
            visualShape.Points.RemoveAt(1);
            visualShape.Points.Add(end);

            InvalidateMeasure();
            InvalidateVisual();
            UpdateLayout();

            // ここまでの処理は、ドラッグ終了していないのでドラッグ途中で行ってた処理をここで行う
            // リサイズ終点を次に備えて保持
            LineDragFinish();
        }
        #endregion


        #region Correct


        /// <summary>
        /// For rounded rectangles, clamps both radii to half the new shorter side after a resize;
        /// for example, a radius of 30 drops to 20 when the item shrinks to 100 x 40. The handle is
        /// moved using the scale of the old size.
        /// </summary>
        public override void CorrectControlForResize(Size newItemSize, Size oldItemSize)
        {
            // 角丸四角形については、リサイズで半径が四角形のサイズを越えないように調整する
            if (_templateShape.type == TemplateShape.Kind.roundsquare)
            {
                var visualRect = GetVisualRectForAdorner();
                var visualScaleX = (oldItemSize.Width / visualRect.Width);
                float max = (float)Math.Min(newItemSize.Width / 2, newItemSize.Height / 2);

                if (CornerRadiusX > max || CornerRadiusY > max)
                {
                    CornerRadiusX = max;
                    CornerRadiusY = max;
                    CornerRadiusHandlePosition = CornerRadiusX / visualScaleX;
                }
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
        #endregion


        #region AddUndoETC

        /// <summary>
        /// アンドゥ登録（追加）
        /// </summary>
        private void RegisterUndoAdd()
        {
            // Records this item as added. While the undo manager is reserving, the command is
            // appended to ReservingCommand instead of being pushed as its own step.
            if (ParentEditViewControl == null) { return; }

            if (ProjectManager.GetInstance().UndoManager.IsReserving)
            {
                ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(
                new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoAddDelegateCommand,
                    new EditViewControl.UndoRedoCommonDelegateCommandArgs(ItemId, null, false)
                ));
            }
            else
            {
                ProjectManager.GetInstance().UndoManager.Push(
                    new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                        ParentEditViewControl.UndoAddDelegateCommand,
                        new EditViewControl.UndoRedoCommonDelegateCommandArgs(ItemId, null, false)
                    )
                );
            }
        }
        /// <summary>
        /// アンドゥ登録（パラメータ変更）
        /// </summary>
        /// <param name="before"></param>
        private void RegisterUndoChange(TemplateShape before)
        {
            if (ParentEditViewControl == null) { return; }
            if (before == null) { return; }

            // The command carries a new TemplateShape built from the given pre-change state,
            // stored under this ItemId. Reserving and pushing follow the same rule as
            // RegisterUndoAdd.
            var afterTemplate = new TemplateShape(before);

            if (ProjectManager.GetInstance().UndoManager.IsReserving)
            {
                ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(
                    new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                        ParentEditViewControl.UndoChangeDelegateCommand,
                        new EditViewControl.UndoRedoCommonDelegateCommandArgs(ItemId, new TemplateShape(afterTemplate), false)
                    )
                );
            }
            else
            {
                ProjectManager.GetInstance().UndoManager.Push(
                    new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                        ParentEditViewControl.UndoChangeDelegateCommand,
                        new EditViewControl.UndoRedoCommonDelegateCommandArgs(ItemId, new TemplateShape(afterTemplate), false)
                    )
                );
            }
        }
        /// <summary>
        /// アンドゥ登録（削除）
        /// </summary>
        private void RegisterUndoRemove(TemplateShape current)
        {
            if (ParentEditViewControl == null) { return; }
            if (current == null) { return; }

            // Both the item's template and the z index returned for its work space are stored in
            // the remove command.
            var template = new TemplateShape(current);
            var z = ItemSelectManager.GetInstance().GetItemZindexInSameWorkSpace(template.workSpaceNumber);

            if (ProjectManager.GetInstance().UndoManager.IsReserving)
            {
                ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(
                new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoRemoveDelegateCommand,
                    new EditViewControl.UndoRedoCommonDelegateCommandArgs(ItemId, new TemplateShape(template), false, z)
                ));
            }
            else
            {
                ProjectManager.GetInstance().UndoManager.Push(
                    new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(
                        ParentEditViewControl.UndoRemoveDelegateCommand,
                        new EditViewControl.UndoRedoCommonDelegateCommandArgs(ItemId, new TemplateShape(template), false, z)
                    )
                );
            }
        }
        #endregion
    }
}
