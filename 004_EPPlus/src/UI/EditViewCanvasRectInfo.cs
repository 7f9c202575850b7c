/*
 * Holds the layout and clip geometry for an edit canvas that shows either a rectangular sheet or a
 * round disc label, along with the canvas pan offset and zoom. Setters change the underlying
 * rects, rebuild the WPF geometries inside long-lived GeometryGroup objects, and raise
 * PropertyChanged for every dependent property name so bindings re-read them. IsDiskLabel chooses
 * which rect set the size, scale-centre and clip getters read; ClipEdge also looks at
 * multi-workspace editing and borderless printing. Disc sizes are millimetre values from AppConfig
 * converted to pixels with ScreenUtil.MM2PX, and all circles share one centre fixed in the
 * constructor. Position and scale changes also raise their own plain events.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class EditViewCanvasRectInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region 메소드

        /// <summary>
        /// Bindings match by the name string, so every name passed here must equal a property name
        /// exactly; a misspelt name raises an event that nothing reacts to.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raised only by the Scale setter, while PositionChanged comes from the PosX and PosY
        /// setters, so ResetScale fires PositionChanged two or three times before its single
        /// ScaleChanged.
        /// </summary>
        public event EventHandler<EventArgs> ScaleChanged;
        public event EventHandler<EventArgs> PositionChanged;
        #endregion

        #region 외부 인터페이스
        /// <summary>
        /// Setting BaseRect or ClipRect only stores the rect: no notification is raised and the
        /// rectangle geometries keep their old bounds until the Width or Height setter rebuilds
        /// them.
        /// </summary>
        public Rect BaseRect
        {
            get { return _baseRect; }
            set { _baseRect = value; }
        }

        public Rect ClipRect
        {
            get { return _clipRect; }
            set { _clipRect = value; }
        }

        /// <summary>
        /// Starts as a square whose side is the pixel size of the original outside diameter; only
        /// the Width and Height setters change it, and only in disk mode.
        /// </summary>
        public Rect DiskBaseRect
        {
            get { return _diskBaseRect; }

        }

        public bool IsDiskLabel
        {
            get => _isDiskLabel;
            set
            {
                // Every property whose getter branches on _isDiskLabel is re-announced below; no
                // geometry is rebuilt, because both the rect and disc geometries already exist
                // from the constructor.
                _isDiskLabel = value;
                NotifyPropertyChanged("IsDiskLabel");
                NotifyPropertyChanged("ClipRootCanvas");
                NotifyPropertyChanged("ClipDiskCenterCanvas");
                NotifyPropertyChanged("ClipEdge");
                NotifyPropertyChanged("Width");
                NotifyPropertyChanged("Height");
                NotifyPropertyChanged("ScaleCenterX");
                NotifyPropertyChanged("ScaleCenterY");
            }
        }

        #endregion 외부 인터페이스

        #region 항목

        /// <summary>
        /// 디스크 라벨 여부
        /// </summary>
        private bool _isDiskLabel;

        /// <summary>
        /// 좌표원점(증감을 위한 표준)
        /// </summary>
        private Point _position = new Point(0.0, 0.0);

        /// <summary>
        /// 원반의 기본배경 Rect
        /// </summary>
        private Rect _diskBaseRect = new Rect(0, 0,
            ScreenUtil.MM2PX(AppConfig.DiscOutsideDiameter_OriginalSize),
            ScreenUtil.MM2PX(AppConfig.DiscOutsideDiameter_OriginalSize));

        /// <summary>
        /// 원반이 안쪽 원 Rect
        /// </summary>
        private Rect _diskCenterBaseRect = new Rect(0, 0,
            ScreenUtil.MM2PX(AppConfig.DiscInsideDiameter_OriginalSize),
            ScreenUtil.MM2PX(AppConfig.DiscInsideDiameter_OriginalSize));

        /// <summary>
        /// 원반영역클립 Rect
        /// </summary>
        private Rect _diskClipRect = new Rect((ScreenUtil.MM2PX(AppConfig.DiscOutsideDiameter_OriginalSize) - ScreenUtil.MM2PX(AppConfig.GetDiscOutsideDiameter()))/2.0,
            (ScreenUtil.MM2PX(AppConfig.DiscOutsideDiameter_OriginalSize) - ScreenUtil.MM2PX(AppConfig.GetDiscOutsideDiameter()))/2.0,
            ScreenUtil.MM2PX(AppConfig.GetDiscOutsideDiameter()),
            ScreenUtil.MM2PX(AppConfig.GetDiscOutsideDiameter()));

        /// <summary>
        /// 원반영역클립 중매
        /// </summary>
        private Rect _diskCenterClipRect = new Rect(0, 0,
            ScreenUtil.MM2PX(AppConfig.GetDiscInsideDiameter()),
            ScreenUtil.MM2PX(AppConfig.GetDiscInsideDiameter()));

        /// <summary>
        /// 원반배경 Rect
        /// </summary>
        public Rect _baseRect = new Rect(0, 0, 1417, 2098);

        /// <summary>
        /// 원반 작업영역 사각형
        /// </summary>
        private Rect _clipRect = new Rect(42, 42, 1333, 2014);

        /// <summary>
        ///  원반배경 엣지레스
        /// </summary>
        private RectangleGeometry _rectGeometry;

        /// <summary>
        /// 원반배경  Group
        /// </summary>
        private GeometryGroup _rectGeometryGroup = new GeometryGroup();

        /// <summary>
        /// 원 Geometry
        /// </summary>
        private EllipseGeometry _diskEllipseGeometry;

        /// <summary>
        /// 중매 Geometry
        /// </summary>
        private EllipseGeometry _diskCenterEllipseGeometry;

        /// <summary>
        /// 원반 그룹 Geometry
        /// </summary>
        private GeometryGroup _diskGeometryGroup = new GeometryGroup();

        /// <summary>
        /// 원반배경 엣지 Rect Geometry
        /// </summary>
        private RectangleGeometry _rectEdgeGeometry;

        /// <summary>
        /// 원반배경 엣지 Rect Group
        /// </summary>
        private GeometryGroup _rectEdgeGeometryGroup = new GeometryGroup();

        /// <summary>
        /// 원 Geometry
        /// </summary>
        private EllipseGeometry _diskEdgeEllipseGeometry;

        /// <summary>
        /// 중매 Geometry
        /// </summary>
        private EllipseGeometry _diskCenterEdgeEllipseGeometry;

        /// <summary>
        /// 원반 그룹 Geometry
        /// </summary>
        private GeometryGroup _diskEdgeGeometryGroup = new GeometryGroup();

        /// <summary>
        /// 보정 스케일
        /// </summary>
        private double _scale = 1.0;

        /// <summary>
        /// 원반 중점
        /// </summary>
        private Point _center;
        #endregion 항목

        /// <summary>
        /// The order matters: _center must be set first because every ellipse built below uses
        /// Center.
        /// </summary>
        public EditViewCanvasRectInfo()
        {
            // The centre is half the disc square's size from its top-left at 0,0; for example, an
            // outside diameter of 600 px gives (300, 300).
            _center = new Point((_diskBaseRect.Right - _diskBaseRect.Left)/2.0, (_diskBaseRect.Bottom - _diskBaseRect.Top) / 2.0);

            //원 클립 생성
            _diskEllipseGeometry = new EllipseGeometry(Center, Radius, Radius);

            //원 클립 생성
            _diskCenterEllipseGeometry = new EllipseGeometry(Center, CenterRadius, CenterRadius);

            // GeometryGroup uses the EvenOdd fill rule by default, so the inner circle overlapping
            // the outer one becomes a hole when this group is used as a clip.
            _diskGeometryGroup.Children.Add(_diskEllipseGeometry);
            _diskGeometryGroup.Children.Add(_diskCenterEllipseGeometry);

            //원재배경 Rect 클립 생성
            _rectGeometry = new RectangleGeometry(_baseRect);
            _rectGeometryGroup.Children.Add(_rectGeometry);

            //원반 원 엣지 Geometry
            double radius = ScreenUtil.MM2PX(AppConfig.GetDiscOutsideDiameter() / 2.0);

            //원 클립 생성
            _diskEdgeEllipseGeometry = new EllipseGeometry(Center, radius, radius);

            // The edge circles use the current GetDisc...Diameter values instead of the original
            // size, so they can differ from the base circles while sharing the same centre.
            double centerRadius = ScreenUtil.MM2PX(AppConfig.GetDiscInsideDiameter() / 2.0);
            //원 클립 생성
            _diskCenterEdgeEllipseGeometry = new EllipseGeometry(Center, centerRadius, centerRadius);

            _diskEdgeGeometryGroup.Children.Add(_diskEdgeEllipseGeometry);
            _diskEdgeGeometryGroup.Children.Add(_diskCenterEdgeEllipseGeometry);

            //원재배경 Rect Edge 클립 생성
            _rectEdgeGeometry = new RectangleGeometry(_clipRect);
            // _clipRect is the inset work area; with the default values the margin is 42 px on
            // each side, since 1417 - 2*42 = 1333 and 2098 - 2*42 = 2014.
            _rectEdgeGeometryGroup.Children.Add(_rectEdgeGeometry);

        }

        public GeometryGroup ClipRootCanvas
        {
            get
            {                                         
                // In rect mode a null clip leaves the root canvas unclipped; in disk mode it is
                // always the full-size disc with its hole, whatever the borderless setting.
                if (!IsDiskLabel)
                    return null;
                return _diskGeometryGroup;
            }
        }

        public Geometry ClipDiskCenterCanvas
        {
            get
            {
                if (!IsDiskLabel)
                    return null;

                // IsEdgeless is false whenever IsDiskLabel is true, so in disk mode this returns
                // the hole sized from the current inside diameter.
                if (!IsEdgeless)
                    return _diskCenterEdgeEllipseGeometry;

                return _diskCenterEllipseGeometry;
            }
        }

        public double Radius
        {
            // Derived from _diskBaseRect, so it follows a disk-mode Height change, but the
            // ellipses already built with the old value are not rebuilt here.
            get { return (_diskBaseRect.Bottom - _diskBaseRect.Top) / 2.0; }

        }

        public double CenterRadius
        {
            get { return (_diskCenterBaseRect.Bottom - _diskCenterBaseRect.Top) / 2.0; }

        }

        public Point Center
        {
            // Set once in the constructor; later Width or Height changes do not move it.
            get { return _center; }
        }

        /// <summary>
        /// 원반 Edge 반경
        /// </summary>
        private double EdgeRadius
        {
            get { return (_diskClipRect.Bottom - _diskClipRect.Top) / 2.0; }
            set
            {
                // The clip rect keeps its Left and Top and only grows or shrinks; for example,
                // value 300 gives a 600 x 600 rect. The ellipse is built after the resize so
                // EdgeRadius reads the new value.
                _diskClipRect.Width = value * 2;
                _diskClipRect.Height = value * 2;
                _diskEdgeEllipseGeometry = new System.Windows.Media.EllipseGeometry(Center, EdgeRadius, EdgeRadius);

                // The group is refilled as outer circle, then hole, so the EvenOdd hole stays in
                // place.
                _diskEdgeGeometryGroup.Children.Clear();
                _diskEdgeGeometryGroup.Children.Add(_diskEdgeEllipseGeometry);
                _diskEdgeGeometryGroup.Children.Add(_diskCenterEdgeEllipseGeometry);
                NotifyPropertyChanged("EdgeRadius");
                NotifyPropertyChanged("ScaleCenterX");
                NotifyPropertyChanged("ScaleCenterY");
                NotifyPropertyChanged("ClipEdge");
            }
        }

        private double EdgeCenterRadius
        {
            get { return (_diskCenterClipRect.Bottom - _diskCenterClipRect.Top) / 2.0; }
            set
            {
                // Same approach as EdgeRadius but for the hole; the group is refilled with the
                // existing outer edge circle first, then the new hole.
                _diskCenterClipRect.Width = value * 2;
                _diskCenterClipRect.Height = value * 2;
                _diskCenterEdgeEllipseGeometry = new System.Windows.Media.EllipseGeometry(Center, EdgeCenterRadius, EdgeCenterRadius);

                _diskEdgeGeometryGroup.Children.Clear();
                _diskEdgeGeometryGroup.Children.Add(_diskEdgeEllipseGeometry);
                _diskEdgeGeometryGroup.Children.Add(_diskCenterEdgeEllipseGeometry);
                NotifyPropertyChanged("EdgeCenterRadius");
                NotifyPropertyChanged("ScaleCenterX");
                NotifyPropertyChanged("ScaleCenterY");
                NotifyPropertyChanged("ClipEdge");
                NotifyPropertyChanged("ClipDiskCenterCanvas");
            }
        }

        public GeometryGroup ClipEdge
        {
            get
            {
                // If TemplateDataManager is null, the ?? makes this false. Multi-workspace editing
                // always gets the whole sheet rectangle.
                var mwm = ProjectManager.GetInstance().TemplateDataManager?.IsMultiWorkspaseEdit() ?? false;
                if (mwm)
                    return _rectGeometryGroup;

                // Borderless applies only in rect mode, so this branch gives the full sheet;
                // otherwise rect mode gets the inset work area and disk mode gets the edge-sized
                // disc.
                if (IsEdgeless)
                {                    
                    if (!_isDiskLabel) return _rectGeometryGroup;
                    return _diskGeometryGroup;
                }
              
                if (!_isDiskLabel) return _rectEdgeGeometryGroup;
                return _diskEdgeGeometryGroup;
            }
            set
            {
                // After this, both fields point to one shared group, so a later Width or Height
                // set that clears and refills _rectEdgeGeometryGroup also changes what
                // ClipRootCanvas returns.
                _diskGeometryGroup = value;
                _rectEdgeGeometryGroup = value;
                NotifyPropertyChanged("ClipEdge");
                NotifyPropertyChanged("Radius");
                NotifyPropertyChanged("CenterRadius");
                NotifyPropertyChanged("Center");
            }
        }

        public double PosX
        {
            get
            { return _position.X; }
            set
            {
                // Every set notifies and raises PositionChanged, even when the value does not
                // change.
                _position.X = value;
                NotifyPropertyChanged("PosX");
                NotifyPropertyChanged("ScaleCenterX");
                PositionChanged?.Invoke(this, new EventArgs());
            }
        }

        public double PosY
        {
            get { return _position.Y; }
            set
            {
                _position.Y = value;
                NotifyPropertyChanged("PosY");
                NotifyPropertyChanged("ScaleCenterY");
                PositionChanged?.Invoke(this, new EventArgs());
            }
        }
        public double Width
        {
            get {
                if (!_isDiskLabel) return _baseRect.Width;
                return _diskBaseRect.Width;
            }
            set
            {
                // In disk mode the clip width keeps a margin equal to its Left on both sides; in
                // rect mode, for example, value 1500 with Left 42 gives a clip width of 1416.
                if (_isDiskLabel)
                {
                    _diskBaseRect.Width = value;
                    // Rect.Width throws on a negative value, so a width smaller than twice the
                    // margin (for example, 80 against 2*42) fails here after the base rect has
                    // already changed and before any notification.
                    _diskClipRect.Width = _diskBaseRect.Width - _diskClipRect.Left * 2;
                } else
                {
                    _baseRect.Width = value;
                    _clipRect.Width = _baseRect.Width - _clipRect.Left * 2;
                }

                // Both rectangle geometries are rebuilt from _baseRect and _clipRect in either
                // mode; the disc ellipses are not touched.
                _rectGeometry = new RectangleGeometry(_baseRect);

                _rectGeometryGroup.Children.Clear();
                _rectGeometryGroup.Children.Add(_rectGeometry);

                _rectEdgeGeometry = new RectangleGeometry(_clipRect);

                _rectEdgeGeometryGroup.Children.Clear();
                _rectEdgeGeometryGroup.Children.Add(_rectEdgeGeometry);

                NotifyPropertyChanged("Width");
                NotifyPropertyChanged("BaseRect");
                NotifyPropertyChanged("ClipEdge");
                NotifyPropertyChanged("ScaleCenterX");
            }
        }
        public double Height
        {
            get {
                if (!_isDiskLabel) return _baseRect.Height;
                return _diskBaseRect.Height;
            }
            set
            {
                // Mirrors Width: with the default 2098 and Top 42, the clip height becomes 2098 -
                // 84 = 2014. A height below twice Top makes Rect.Height throw.
                if (_isDiskLabel)
                {
                    _diskBaseRect.Height = value;
                    _diskClipRect.Height = _diskBaseRect.Height - _diskClipRect.Top * 2;
                }
                else
                {
                    _baseRect.Height = value;
                    _clipRect.Height = _baseRect.Height - _clipRect.Top * 2;
                }

                _rectGeometry = new RectangleGeometry(_baseRect);

                _rectGeometryGroup.Children.Clear();
                _rectGeometryGroup.Children.Add(_rectGeometry);

                _rectEdgeGeometry = new RectangleGeometry(_clipRect);

                _rectEdgeGeometryGroup.Children.Clear();
                _rectEdgeGeometryGroup.Children.Add(_rectEdgeGeometry);

                NotifyPropertyChanged("Height");
                NotifyPropertyChanged("BaseRect");
                NotifyPropertyChanged("ClipEdge");
                NotifyPropertyChanged("ScaleCenterY");
            }
        }

        public bool IsEdgeless
        {
            get
            {
                // Computed on each read from the print settings and never true in disk mode.
                return !_isDiskLabel && PrintManager.GetInstance().IsBorderless;
            }
            set
            {
                // The assigned value is ignored; assigning anything just prompts bindings to
                // re-read the clip properties that depend on the borderless setting.
                NotifyPropertyChanged("ClipEdge");
                NotifyPropertyChanged("IsEdgeless");
                NotifyPropertyChanged("ClipDiskCenterCanvas");

            }
        }

        public double Scale
        {
            get { return _scale; }
            set
            {
                // Scale is not validated; zero or negative values are stored and passed on as they
                // are.
                _scale = value;
                NotifyPropertyChanged("Scale");
                ScaleChanged?.Invoke(this, new EventArgs());
            }
        }

        public double ScaleCenterX
        {
            get {
                // Half the active size, which is the zoom pivot; with the default sheet it is 1417
                // / 2 = 708.5.
                if (!_isDiskLabel) return _baseRect.Width / 2;
                return _diskBaseRect.Width / 2;
            }
        }
        public double ScaleCenterY
        {
            get {
                if (!_isDiskLabel) return _baseRect.Height / 2;
                return _diskBaseRect.Height / 2;
            }
        }

        public void ResetScale()
        {
            // The manager is dereferenced without a null check here, so it must exist before this
            // is called.
            TemplateDataManager manager = ProjectManager.GetInstance().TemplateDataManager;
            double scale = 1.0;
            // The position is reset before the scale, so PositionChanged handlers run while the
            // old scale is still in effect.
            this.PosX = 0;
            this.PosY = 0;

            if (manager.IsIDCardFunction())
            {
                // Orientation 0 is treated as portrait, which gives scale 1.25 with PosY 125;
                // landscape and all other templates get scale 1 at (0, 0).
                bool isPortret = manager.Data.orientation == 0;
                scale = isPortret ? 1.25 : 1;
                this.PosY = isPortret ? 125 : 0;
            }

            this.Scale = scale;
        }

        public void UpdateDiscDiameter()
        {
            // Only the disc edge geometry depends on the configured diameters, so rect mode has
            // nothing to update.
            if (!IsDiskLabel)
                return;

            //원 엣지 Geometry
            _diskEdgeGeometryGroup.Children.Clear();
            // The configured diameters are read again and halved before conversion to pixels; the
            // circles stay on the fixed Center, and _diskClipRect is left unchanged.
            double radius = ScreenUtil.MM2PX(AppConfig.GetDiscOutsideDiameter() / 2.0);

            //원 클립 생성
            _diskEdgeEllipseGeometry = new EllipseGeometry(Center, radius, radius);

            double centerRadius = ScreenUtil.MM2PX(AppConfig.GetDiscInsideDiameter() / 2.0);
            //원 클립 생성
            _diskCenterEdgeEllipseGeometry = new EllipseGeometry(Center, centerRadius, centerRadius);

            // The outer circle is added before the hole, matching the constructor's order.
            _diskEdgeGeometryGroup.Children.Add(_diskEdgeEllipseGeometry);
            _diskEdgeGeometryGroup.Children.Add(_diskCenterEdgeEllipseGeometry);

            NotifyPropertyChanged("ClipDiskCenterCanvas");
        }

        //디스크 라벨 크기
        public static Rect DiskLabelRect = new Rect(0, 0, ScreenUtil.MM2PX(AppConfig.DiscOutsideDiameter_OriginalSize), ScreenUtil.MM2PX(AppConfig.DiscOutsideDiameter_OriginalSize));

        //디스크 자켓 크기
        public static Rect DiskJacketRect = new Rect(0, 0, ScreenUtil.MM2PX(AppConfig.DiscOutsideDiameter_OriginalSize), ScreenUtil.MM2PX(AppConfig.DiscOutsideDiameter_OriginalSize));

        //2P 자켓 크기
        public static Rect DiskJacket2PRect = new Rect(0, 0, ScreenUtil.MM2PX(2 * AppConfig.DiscOutsideDiameter_OriginalSize), ScreenUtil.MM2PX(AppConfig.DiscOutsideDiameter_OriginalSize));
    }
}
