/*
 * Base class for an item on the edit canvas. Position is the unrotated left-top in
 * Canvas.Left/Top, and RotateAngle rotates around the centre through RenderTransform. Setting
 * IsSelected shows a CustomViewAdorner, whose thumb drag events feed the resize and rotate code. A
 * mouse drag moves the item, and ItemSelectManager applies the same deltas to the other selected
 * items. Each user action runs from OnActionStarted to OnActionFinished. At the end, the protected
 * UpdateTemplate* hooks run inside RunReserved, so this item's template writes and those of the
 * other selected items are collected as reserved undo commands. Derived classes fill the empty
 * virtual hooks to store template data and add item-specific behaviour.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// 編集キャンバスに置くアイテム(写真、スタンプ、文字、図形…)の基底クラス。
    /// 位置はキャンバス上の回転前の左上、回転は中心周り。選択中は枠とつまみ(CustomViewAdorner)を表示する
    /// </summary>
    public partial class EditViewItemBase : UserControl
    {
        #region 定数・型
        /// <summary>
        /// 編集キャンバスの解像度(dpi)
        /// </summary>
        public const double PRINT_DPI = 360;

        public enum ItemType
        {
            Unknown,
            Photo,
            Clipart,
            Shapes,
            Messages,
        }

        /// <summary>
        /// テンプレート削除時のキャッシュファイルの扱い
        /// </summary>
        public enum CacheDataOption
        {
            None,
            Remove,
        }

        /// <summary>
        /// Passed to UpdateTemplateDataScale; the calls in this class pass only UpDown.
        /// </summary>
        public enum ScaleCheckTypes
        {
            UpDown,
            Up,
            Down,
        }

        /// <summary>
        /// Carries which kind of action began or ended; OnActionStarted and OnActionFinished create
        /// one per call.
        /// </summary>
        public class ActionEventArgs : EventArgs
        {
            public enum ActionType
            {
                Move,
                MoveCenter,
                Resize,
                Rotate,
                Radius,
            }

            public ActionType Type { get; private set; }

            public ActionEventArgs(ActionType type)
            {
                Type = type;
            }
        }

        /// <summary>
        /// ドラッグ中の位置。受け手がスナップした位置を返せる
        /// </summary>
        public class DraggingEventArgs : EventArgs
        {
            /// <summary>
            /// OriginalLeftTopPoint is the left-top at mouse down, and the offset is the mouse
            /// movement since then. A handler that sets IsSnapped has SnappedLeftTopPoint used as
            /// the absolute new left-top.
            /// </summary>
            public Point OriginalLeftTopPoint { get; private set; }
            public Vector OriginalLeftTopPointOffset { get; private set; }
            public Point SnappedLeftTopPoint { get; set; }
            public bool IsSnapped { get; set; }

            public DraggingEventArgs(Point originalLeftTopPoint, Vector offset)
            {
                OriginalLeftTopPoint = originalLeftTopPoint;
                OriginalLeftTopPointOffset = offset;
            }
        }

        /// <summary>
        /// 拡大・縮小ボタンの倍率の段階
        /// </summary>
        private static readonly float[] ScaleSteps = { 0.2f, 0.25f, 0.33f, 0.5f, 0.67f, 0.75f, 1f, 1.25f, 1.5f, 2f, 3f, 4f, 5f, 6f, 8f };
        #endregion

        #region 依存関係プロパティ
        /// <summary>
        /// Each change shows or hides the adorner and raises Selected or Unselected.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(EditViewItemBase),
            new FrameworkPropertyMetadata(false, OnIsSelectedChanged));
        /// <summary>
        /// Replaces RenderTransform with a RotateTransform; the constructor's origin of (0.5, 0.5)
        /// makes it turn about the centre.
        /// </summary>
        public static readonly DependencyProperty RotateAngleProperty = DependencyProperty.Register("RotateAngle", typeof(double), typeof(EditViewItemBase),
            new FrameworkPropertyMetadata(0.0, OnRotateAngleChanged));
        public static readonly DependencyProperty ZOrderIndexProperty = DependencyProperty.Register("ZOrderIndex", typeof(int), typeof(EditViewItemBase),
            new FrameworkPropertyMetadata(0, OnZOrderIndexChanged));
        /// <summary>
        /// These three trigger RefreshAdorner, because ArrangeOverride of the adorner reads them to
        /// place and show thumbs.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusHandlePositionProperty = DependencyProperty.Register("CornerRadiusHandlePosition", typeof(double), typeof(EditViewItemBase),
            new FrameworkPropertyMetadata(0.0, OnAdornerPropertyChanged));
        public static readonly DependencyProperty RotateThumbVisibilityProperty = DependencyProperty.Register("RotateThumbVisibility", typeof(Visibility), typeof(EditViewItemBase),
            new FrameworkPropertyMetadata(Visibility.Visible, OnAdornerPropertyChanged));
        public static readonly DependencyProperty ResizeThumbVisibilityProperty = DependencyProperty.Register("ResizeThumbVisibility", typeof(Visibility), typeof(EditViewItemBase),
            new FrameworkPropertyMetadata(Visibility.Visible, OnAdornerPropertyChanged));
        /// <summary>
        /// Either change re-applies both effects through ApplyEffect.
        /// </summary>
        public static readonly DependencyProperty TransparencyProperty = DependencyProperty.Register("Transparency", typeof(int), typeof(EditViewItemBase),
            new FrameworkPropertyMetadata(0, OnEffectChanged));
        public static readonly DependencyProperty BlurProperty = DependencyProperty.Register("Blur", typeof(int), typeof(EditViewItemBase),
            new FrameworkPropertyMetadata(0, OnEffectChanged));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public double RotateAngle
        {
            get { return (double)GetValue(RotateAngleProperty); }
            set { SetValue(RotateAngleProperty, value); }
        }

        public int ZOrderIndex
        {
            get { return (int)GetValue(ZOrderIndexProperty); }
            set { SetValue(ZOrderIndexProperty, value); }
        }

        /// <summary>
        /// 角丸つまみの位置(画面単位、左端から)
        /// </summary>
        public double CornerRadiusHandlePosition
        {
            get { return (double)GetValue(CornerRadiusHandlePositionProperty); }
            set { SetValue(CornerRadiusHandlePositionProperty, value); }
        }

        public Visibility RotateThumbVisibility
        {
            get { return (Visibility)GetValue(RotateThumbVisibilityProperty); }
            set { SetValue(RotateThumbVisibilityProperty, value); }
        }

        public Visibility ResizeThumbVisibility
        {
            get { return (Visibility)GetValue(ResizeThumbVisibilityProperty); }
            set { SetValue(ResizeThumbVisibilityProperty, value); }
        }

        /// <summary>
        /// 透過率(0～100)
        /// </summary>
        public int Transparency
        {
            get { return (int)GetValue(TransparencyProperty); }
            set { SetValue(TransparencyProperty, value); }
        }

        /// <summary>
        /// ぼかし
        /// </summary>
        public int Blur
        {
            get { return (int)GetValue(BlurProperty); }
            set { SetValue(BlurProperty, value); }
        }

        private static void OnIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var item = obj as EditViewItemBase;
            if ((bool)e.NewValue)
            {
                // The adorner is added before the Selected event, so handlers can already find it.
                item.ShowAdorner();
                item.Selected?.Invoke(item, new EventArgs());
            }
            else
            {
                item.HideAdorner();
                item.Unselected?.Invoke(item, new EventArgs());
            }
            // Runs on both selection and deselection.
            ItemSelectManager.GetInstance().UpdateItemThumb();
        }

        private static void OnRotateAngleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var item = obj as EditViewItemBase;
            // The whole RenderTransform is replaced, so it carries only the rotation.
            item.RenderTransform = new RotateTransform((double)e.NewValue);
        }

        private static void OnZOrderIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var item = obj as EditViewItemBase;
            Panel.SetZIndex(item, (int)e.NewValue);
            // 作業中のテンプレートのZ順を保存済みのものに合わせる
            if (item.TemplateItem != null)
            {
                // Skipped while TemplateItem is null, as it is when only the two-argument
                // constructor has run.
                item.UpdateWorkTemplateZIndex();
            }
        }

        private static void OnAdornerPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as EditViewItemBase).RefreshAdorner();
        }

        private static void OnEffectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var item = obj as EditViewItemBase;
            // Reads both current values, so changing one keeps the other in place.
            item.ApplyEffect(item.Transparency, item.Blur);
        }
        #endregion

        #region イベント
        // 派生クラスや外部から呼び出す通知はデリゲートのフィールドとする
        public EventHandler Selected;
        /// <summary>
        /// DragMove is raised by SetPosition and MoveObjectForMultiSelect; DragResize by
        /// ResizeByThumb and DetileResize; DragRotate by SetAngle, RotateThumbForMultiSelect and
        /// RotateThumb_DragDelta.
        /// </summary>
        public EventHandler DragMove;
        public EventHandler DragResize;
        public EventHandler DragRotate;
        public EventHandler KeyMove;
        /// <summary>
        /// Raised only by SetPosition when isNotify is true.
        /// </summary>
        public EventHandler SettingPropertyChanged;
        /// <summary>
        /// Raised after ActionFinished at the end of each action.
        /// </summary>
        public EventHandler DidChange;

        public event EventHandler Unselected;
        /// <summary>
        /// Raised by SetAllowed only when a flag actually changes.
        /// </summary>
        public event EventHandler AllowedActionChanged;
        public event EventHandler<ActionEventArgs> ActionStarted;
        public event EventHandler<ActionEventArgs> ActionFinished;
        public event EventHandler<DraggingEventArgs> Dragging;
        /// <summary>
        /// Raised on every UpdateTemplateItem call, even when nothing was copied.
        /// </summary>
        public event EventHandler TemplateItemUpdated;
        #endregion

        #region 操作の可否
        private bool _canAlign;
        private bool _canChangeMovableState;
        private bool _canColorCorrection;
        private bool _canCropping;
        private bool _canDetileSetting;
        private bool _canMove;
        /// <summary>
        /// CanMoveCenter, CanMoveWorkSpace, CanMultiSelect and IsSelectable start true; the other
        /// flags start false.
        /// </summary>
        private bool _canMoveCenter = true;
        private bool _canMoveWorkSpace = true;
        private bool _canMultiSelect = true;
        private bool _canPhotoReplace;
        private bool _canRotate;
        private bool _canRoundCorner;
        private bool _canScaleDown;
        private bool _canScaleUp;
        private bool _canUniqueRemove;
        private bool _canZIndexDown;
        private bool _canZIndexUp;
        private bool _isRemovable;
        private bool _isSelectable = true;

        public bool CanAlign { get => _canAlign; set => SetAllowed(ref _canAlign, value); }
        public bool CanChangeMovableState { get => _canChangeMovableState; set => SetAllowed(ref _canChangeMovableState, value); }
        public bool CanColorCorrection { get => _canColorCorrection; set => SetAllowed(ref _canColorCorrection, value); }
        public bool CanCropping { get => _canCropping; set => SetAllowed(ref _canCropping, value); }
        public bool CanDetileSetting { get => _canDetileSetting; set => SetAllowed(ref _canDetileSetting, value); }
        public bool CanMove { get => _canMove; set => SetAllowed(ref _canMove, value); }
        public bool CanMoveCenter { get => _canMoveCenter; set => SetAllowed(ref _canMoveCenter, value); }
        public bool CanMoveWorkSpace { get => _canMoveWorkSpace; set => SetAllowed(ref _canMoveWorkSpace, value); }
        public bool CanMultiSelect { get => _canMultiSelect; set => SetAllowed(ref _canMultiSelect, value); }
        public bool CanPhotoReplace { get => _canPhotoReplace; set => SetAllowed(ref _canPhotoReplace, value); }
        public bool CanRotate { get => _canRotate; set => SetAllowed(ref _canRotate, value); }
        /// <summary>
        /// Also refreshes the adorner, whose arrange shows the round-corner thumb from this flag;
        /// the refresh happens even when the value is unchanged.
        /// </summary>
        public bool CanRoundCorner { get => _canRoundCorner; set { SetAllowed(ref _canRoundCorner, value); RefreshAdorner(); } }
        public bool CanScaleDown { get => _canScaleDown; set => SetAllowed(ref _canScaleDown, value); }
        public bool CanScaleUp { get => _canScaleUp; set => SetAllowed(ref _canScaleUp, value); }
        public bool CanUniqueRemove { get => _canUniqueRemove; set => SetAllowed(ref _canUniqueRemove, value); }
        public bool CanZIndexDown { get => _canZIndexDown; set => SetAllowed(ref _canZIndexDown, value); }
        public bool CanZIndexUp { get => _canZIndexUp; set => SetAllowed(ref _canZIndexUp, value); }
        public bool IsRemovable { get => _isRemovable; set => SetAllowed(ref _isRemovable, value); }
        public bool IsSelectable { get => _isSelectable; set => SetAllowed(ref _isSelectable, value); }

        private void SetAllowed(ref bool field, bool value)
        {
            // Assigning the current value raises no event.
            if (field == value)
            {
                return;
            }
            field = value;
            AllowedActionChanged?.Invoke(this, new EventArgs());
        }
        #endregion

        #region プロパティ
        protected TemplateDataManager TemplateDataManager { get; private set; }

        /// <summary>
        /// アイテムを置くキャンバス
        /// </summary>
        protected Canvas OutputCanvas { get; private set; }

        protected Size OutputCanvasSize
        {
            get
            {
                // An unset (NaN) Width or Height falls back to the rendered size.
                double width = double.IsNaN(OutputCanvas.Width) ? OutputCanvas.ActualWidth : OutputCanvas.Width;
                double height = double.IsNaN(OutputCanvas.Height) ? OutputCanvas.ActualHeight : OutputCanvas.Height;
                return new Size(width, height);
            }
        }

        /// <summary>
        /// 編集画面(印刷・サムネイル用のキャンバスではnull)
        /// </summary>
        protected EditViewControl ParentEditViewControl
        {
            // Searched up the visual tree on each access; nothing is cached.
            get { return VisualUtil.FindVisualParent<EditViewControl>(OutputCanvas); }
        }

        /// <summary>
        /// Changed only by the constructor and UpdateTemplateItem.
        /// </summary>
        public TemplateItemBase TemplateItem { get; private set; }

        public string ItemId { get; set; }

        public int WorkSpaceNumber { get; set; } = 1;

        /// <summary>
        /// 表示の部品。テンプレートに置くので、押下のSourceはキャンバスでアイテム自身になる
        /// </summary>
        internal DockPanel ImageDockPanel => GetTemplatePart(nameof(ImageDockPanel));
        internal DockPanel IconDockPanel => GetTemplatePart(nameof(IconDockPanel));

        private DockPanel GetTemplatePart(string name)
        {
            // Applying the template first lets the parts be found even before the control has been
            // laid out, such as from a derived constructor.
            ApplyTemplate();
            return (DockPanel)GetTemplateChild(name);
        }

        public virtual bool IsEmpty
        {
            // Empty means no content in ImageDockPanel; DateTimeEditView uses the same count to
            // decide whether to build its text.
            get { return ImageDockPanel.Children.Count == 0; }
        }

        public bool IsDragOver { get; set; }
        /// <summary>
        /// True between OnActionStarted and OnActionFinished.
        /// </summary>
        public bool IsDuringAction { get; private set; }
        public bool IsOutOfMemory { get; set; }
        public bool IsMaintainAspectRatio { get; set; }
        public bool IsUIPreview { get; set; }
        public bool IsThumbnail { get; set; }
        public bool IsFrame { get; set; }
        public bool IsLine { get; set; }
        /// <summary>
        /// Set when a resize drag starts and passed to ItemSelectManager to choose matching thumbs
        /// on other items.
        /// </summary>
        public string DraggingThumb { get; set; }

        /// <summary>
        /// 直前のクリックの前から選択されていたか
        /// </summary>
        protected bool WasSelectedBeforeClick { get; private set; }

        /// <summary>
        /// Both limits clamp ResizeByThumb and DetileResize. By default the minimum is 1×1 and the
        /// maximum is effectively unlimited.
        /// </summary>
        public Size MinItemSize { get; set; } = new Size(1, 1);
        public Size MaxItemSize { get; set; } = new Size(double.MaxValue, double.MaxValue);
        /// <summary>
        /// With both at 1 by default, GetUpScale and GetDownScale return 1 until a derived class
        /// sets them.
        /// </summary>
        public float ScaleMin { get; set; } = 1.0f;
        public float ScaleMax { get; set; } = 1.0f;

        /// <summary>
        /// 枠外に出たとみなさない、編集エリアに残すべき幅(px)
        /// </summary>
        public double ValidAreaInnerMargin
        {
            // Converted from 5 mm on each access and used by IsContainToMovableArea.
            get { return ScreenUtil.MM2PX(5); }
        }

        /// <summary>
        /// コピー・貼り付け用のキャッシュフォルダ
        /// </summary>
        public static string CopyPasteCachePath
        {
            get { return Path.Combine(CacheManager.GetInstance().CacheDirPath, "CopyPaste"); }
        }
        #endregion

        /// <summary>
        /// Non-null only while the adorner is shown; HideAdorner clears it.
        /// </summary>
        private CustomViewAdorner _adorner;
        private bool _isMouseDown;
        /// <summary>
        /// _isDragging becomes true only after the mouse passes the system drag threshold; until
        /// then a press is just a click.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Both start points are in OutputCanvas coordinates.
        /// </summary>
        private Point _dragStartPoint;
        private Point _dragStartLeftTop;
        /// <summary>
        /// The mouse vector from the centre and the angle at the start of a rotate drag; each delta
        /// is measured against these.
        /// </summary>
        private Vector _rotateStartVector;
        private double _rotateStartAngle;

        #region コンストラクタ
        private EditViewItemBase()
        {
            // The centre origin makes RotateTransform turn the item about its own middle, which
            // the geometry methods below assume.
            RenderTransformOrigin = new Point(0.5, 0.5);
        }

        public EditViewItemBase(TemplateDataManager templateDataManager, Canvas parentCanvas) : this()
        {
            TemplateDataManager = templateDataManager;
            OutputCanvas = parentCanvas;
        }

        public EditViewItemBase(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas)
            : this(templateDataManager, parentCanvas)
        {
            TemplateItem = templateItem;
        }
        #endregion

        #region テンプレート
        /// <summary>
        /// 保存するテンプレートを更新する。テンプレートデータに登録済みのものは内容を書き写す
        /// </summary>
        public void UpdateTemplateItem(TemplateItemBase item)
        {
            if (TemplateItem == null || item == null)
            {
                // With no current item, or a null argument, the reference is adopted directly; a
                // null argument clears it.
                TemplateItem = item;
            }
            else if (!ReferenceEquals(TemplateItem, item))
            {
                // A different object has its values copied into the existing one, so holders of
                // the current reference see the update. The same reference copies nothing.
                item.CopyTo(TemplateItem);
            }
            TemplateItemUpdated?.Invoke(this, new EventArgs());
        }

        public virtual void DeleteTemplate(CacheDataOption option = CacheDataOption.Remove)
        {
        }

        public virtual TemplateItemBase GetCopyTemplateItem()
        {
            return null;
        }

        public virtual void SetVisualPropertyWithoutUndo(TemplateItemBase templateItem)
        {
        }

        public virtual void RegisterUndoChange()
        {
        }

        /// <summary>
        /// アイテム固有の削除(画像枠の写真を外すなど)
        /// </summary>
        public virtual void RemoveItem()
        {
        }

        public virtual bool CanCutStatus()
        {
            // By default, cutting is allowed exactly when the item is removable.
            return IsRemovable;
        }

        public virtual void MoveToLower()
        {
        }

        public virtual void MoveToUpper()
        {
        }

        public virtual void AutoFit()
        {
        }

        public virtual void SingleClickEditView(Window ownerWindow)
        {
        }

        public virtual void DoubleClickEditView(Window ownerWindow)
        {
        }

        public virtual void UpdateViewboxScale(double scaleX, double scaleY)
        {
            // Overrides that skip base leave the thumbs at the old zoom.
            RefreshAdorner();
        }

        public virtual Size GetItemSizeForSnap()
        {
            // The unrotated size.
            return new Size(Width, Height);
        }

        public virtual void CorrectControlForResize(Size newItemSize, Size oldItemSize)
        {
        }

        /// <summary>
        /// 位置・サイズ・角度をテンプレートに反映する
        /// </summary>
        protected virtual void UpdateTemplate(bool isUndo = true)
        {
        }

        protected virtual void UpdateTemplateDataCenter()
        {
        }

        protected virtual void UpdateTemplateDataAngle()
        {
        }

        protected virtual void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
        }

        protected virtual void UpdateTemplateDataRadius()
        {
        }

        protected virtual void UpdateWorkTemplateZIndex()
        {
        }

        /// <summary>
        /// These public wrappers let ItemSelectManager and other outside code drive the protected
        /// template hooks on the other selected items.
        /// </summary>
        public void UpdateTemplateForMultiSelect(bool isUndo)
        {
            UpdateTemplate(isUndo);
        }

        public void UpdateTemplateDataCenterForMultiSelect()
        {
            UpdateTemplateDataCenter();
        }

        public void UpdateTemplateDataScaleForMultiSelect()
        {
            // Always passes UpDown.
            UpdateTemplateDataScale(ScaleCheckTypes.UpDown);
        }

        public void UpdateTemplateDataAngleForMultiSelect()
        {
            UpdateTemplateDataAngle();
        }
        #endregion

        #region 選択
        /// <summary>
        /// 選択する。isMultiSelectがfalseか複数選択できないときは他の選択を解除する
        /// </summary>
        public void SelectItem(bool isMultiSelect)
        {
            if (!IsSelectable)
            {
                // An unselectable item returns without touching the other items' selection.
                return;
            }
            if (!isMultiSelect || !ItemSelectManager.GetInstance().CanMultiSelectStatus(this))
            {
                // The others are cleared for a single selection, or when the manager refuses to
                // add this item to the current multi-selection; this item is passed to
                // UnselectAllItems.
                ItemSelectManager.GetInstance().UnselectAllItems(this);
            }
            IsSelected = true;
        }

        public static bool IsRotateThumbVisibleItem(EditViewItemBase item)
        {
            // 線は両端のつまみで回転する
            return item != null && !item.IsLine;
        }

        private void ShowAdorner()
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            // There is no adorner without an AdornerLayer above the item. An existing adorner is
            // kept, so handlers are not attached twice.
            if (layer == null || _adorner != null)
            {
                return;
            }

            // Each show builds a fresh adorner, so the handlers are attached once per adorner.
            _adorner = new CustomViewAdorner(this);
            foreach (var thumb in _adorner.ResizeThumbs)
            {
                thumb.DragStarted += ResizeThumb_DragStarted;
                thumb.DragDelta += ResizeThumb_DragDelta;
                thumb.DragCompleted += ResizeThumb_DragCompleted;
            }
            foreach (var thumb in _adorner.BothEndsThumbs)
            {
                thumb.DragStarted += BothEndsThumb_DragStarted;
                thumb.DragDelta += BothEndsThumb_DragDelta;
                thumb.DragCompleted += BothEndsThumb_DragCompleted;
            }
            _adorner.RotateThumb.DragStarted += RotateThumb_DragStarted;
            _adorner.RotateThumb.DragDelta += RotateThumb_DragDelta;
            _adorner.RotateThumb.DragCompleted += RotateThumb_DragCompleted;
            _adorner.RoundCornerThumb.DragStarted += RoundCornerThumb_DragStarted;
            _adorner.RoundCornerThumb.DragDelta += RoundCornerThumb_DragDelta;
            _adorner.RoundCornerThumb.DragCompleted += RoundCornerThumb_DragCompleted;
            layer.Add(_adorner);
        }

        private void HideAdorner()
        {
            if (_adorner == null)
            {
                return;
            }
            // The field is cleared even when no layer is found, so the next ShowAdorner builds a
            // new adorner.
            AdornerLayer.GetAdornerLayer(this)?.Remove(_adorner);
            _adorner = null;
        }

        private void RefreshAdorner()
        {
            // Both passes are invalidated so the adorner re-reads size and flags; nothing happens
            // while it is hidden.
            _adorner?.InvalidateMeasure();
            _adorner?.InvalidateArrange();
        }
        #endregion

        #region 座標
        protected double ConvertToCenterCordinateX(double x)
        {
            // false converts canvas left-top coordinates to template centre coordinates; the
            // ConvertToLeftTop* methods pass true for the reverse.
            return TemplateDataManager.ConvertCordinateX(x, false);
        }

        protected double ConvertToCenterCordinateY(double y)
        {
            return TemplateDataManager.ConvertCordinateY(y, false);
        }

        protected double ConvertToLeftTopCordinateX(double x)
        {
            return TemplateDataManager.ConvertCordinateX(x, true);
        }

        protected double ConvertToLeftTopCordinateY(double y)
        {
            return TemplateDataManager.ConvertCordinateY(y, true);
        }

        /// <summary>
        /// テンプレートの中心座標とサイズで要素を配置する
        /// </summary>
        protected void SetPositionByCenter(FrameworkElement element, double centerX, double centerY, double width, double height)
        {
            element.Width = width;
            element.Height = height;
            // The converted centre minus half the size; a centre that converts to x=300 with width
            // 100 gives Left 250.
            Canvas.SetLeft(element, ConvertToLeftTopCordinateX(centerX) - width / 2);
            Canvas.SetTop(element, ConvertToLeftTopCordinateY(centerY) - height / 2);
        }

        public Point GetTopLeftPoint()
        {
            double left = Canvas.GetLeft(this);
            double top = Canvas.GetTop(this);
            // An unset (NaN) Left or Top counts as 0.
            return new Point(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top);
        }

        public Point GetCenterPoint()
        {
            Point leftTop = GetTopLeftPoint();
            // The unrotated centre, which is also the centre after rotation because rotation is
            // about it.
            return new Point(leftTop.X + Width / 2, leftTop.Y + Height / 2);
        }

        protected Point GetCenterPointInCenterCordinate()
        {
            Point center = GetCenterPoint();
            return new Point(ConvertToCenterCordinateX(center.X), ConvertToCenterCordinateY(center.Y));
        }

        /// <summary>
        /// 新しいアイテムを置く既定の中心(キャンバスの中央)
        /// </summary>
        protected Point defaultCenter()
        {
            Size size = OutputCanvasSize;
            return new Point(size.Width / 2, size.Height / 2);
        }

        public Rect GetVisualRectNoRotate()
        {
            Point leftTop = GetTopLeftPoint();
            return new Rect(leftTop.X, leftTop.Y, Width, Height);
        }

        /// <summary>
        /// 回転後の外接矩形(キャンバス座標)
        /// </summary>
        public Rect GetVisualRect()
        {
            // A 100×50 rect at (0,0) rotated 90° about its centre (50,25) gives Rect(25, −25, 50,
            // 100).
            return GetRotatedBounds(GetVisualRectNoRotate(), RotateAngle);
        }

        /// <summary>
        /// 回転後の外接矩形(指定した要素の座標)
        /// </summary>
        public Rect GetVisualRect(Visual relativeTo)
        {
            // TransformToVisual includes RenderTransform, so the rotation and any ancestor
            // transforms are reflected.
            return TransformToVisual(relativeTo).TransformBounds(new Rect(0, 0, Width, Height));
        }

        private static Rect GetRotatedBounds(Rect rect, double angle)
        {
            var matrix = new Matrix();
            matrix.RotateAt(angle, rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            // Rect.Transform returns the axis-aligned bounds of the rotated corners.
            rect.Transform(matrix);
            return rect;
        }

        /// <summary>
        /// 画面上の表示倍率(アイテムの1pxが画面で何pxか)
        /// </summary>
        public double GetVisualScaleForAdorner()
        {
            // Measured from the item to the nearest AdornerDecorator; with none, 1 is assumed.
            var decorator = VisualUtil.FindVisualParent<AdornerDecorator>(this);
            if (decorator == null)
            {
                return 1;
            }
            GeneralTransform transform = TransformToAncestor(decorator);
            // The length of the mapped x unit is the zoom; rotation does not change it. It
            // converts thumb drag deltas from screen pixels to item units.
            Vector unit = transform.Transform(new Point(1, 0)) - transform.Transform(new Point(0, 0));
            // A zero length falls back to 1 so callers never divide by zero.
            return unit.Length > 0 ? unit.Length : 1;
        }

        /// <summary>
        /// 画面上の大きさの矩形
        /// </summary>
        public Rect GetVisualRectForAdorner()
        {
            double scale = GetVisualScaleForAdorner();
            return new Rect(0, 0, Width * scale, Height * scale);
        }

        public bool IsContainToMovableArea()
        {
            return IsContainToMovableArea(GetVisualRectNoRotate(), RotateAngle);
        }

        /// <summary>
        /// 回転後の外接矩形が、編集エリアにValidAreaInnerMargin以上かかっているか
        /// </summary>
        public virtual bool IsContainToMovableArea(Rect rect, double angle)
        {
            Rect visual = GetRotatedBounds(rect, angle);
            // The editing area is the whole OutputCanvas, starting at (0,0).
            Rect area = new Rect(OutputCanvasSize);
            area.Intersect(visual);
            // The margin never exceeds the smaller side of the visual bounds. An item 8 px tall
            // needs its full 8 px inside, but no more.
            double margin = Math.Min(ValidAreaInnerMargin, Math.Min(visual.Width, visual.Height));
            // No overlap at all counts as outside.
            return !area.IsEmpty && area.Width >= margin && area.Height >= margin;
        }

        /// <summary>
        /// 面に決まった場所の項目(宛先・差出人)にする: 選んで編集はできるが、動かす・消す・回す・大きさを変えることはできない
        /// </summary>
        protected void SetFixedArea()
        {
            IsSelectable = true;
            IsRemovable = false;
            CanMove = false;
            CanChangeMovableState = false;
            CanDetileSetting = false;
            CanAlign = false;
            CanRotate = false;
            CanMultiSelect = false;
            CanMoveWorkSpace = false;
            CanMoveCenter = false;
            RotateThumbVisibility = Visibility.Collapsed;
            ResizeThumbVisibility = Visibility.Collapsed;
        }

        protected Window GetOwnerWindow()
        {
            // Falls back to the application's main window when the item is in no window; the
            // result can still be null.
            return Window.GetWindow(this) ?? Application.Current?.MainWindow;
        }

        public static double GetDPIScaleX(Window window, double dpi)
        {
            int dpiX, dpiY;
            if (window != null)
            {
                ScreenUtil.GetScreenDpi(window, out dpiX, out dpiY);
            }
            else
            {
                ScreenUtil.GetScreenDpi(out dpiX, out dpiY);
            }
            // The target dpi over the screen dpi, e.g. PRINT_DPI 360 on a 96-dpi screen gives
            // 3.75.
            return dpi / dpiX;
        }

        public static double GetDPIScaleY(Window window, double dpi)
        {
            int dpiX, dpiY;
            if (window != null)
            {
                ScreenUtil.GetScreenDpi(window, out dpiX, out dpiY);
            }
            else
            {
                ScreenUtil.GetScreenDpi(out dpiX, out dpiY);
            }
            return dpi / dpiY;
        }
        #endregion

        #region 移動・回転・拡縮
        /// <summary>
        /// 左上の位置を設定し、テンプレートに反映する
        /// </summary>
        /// <param name="isUndo">元に戻すに登録する</param>
        /// <param name="isNotify">設定変更を通知する</param>
        public void SetPosition(double x, double y, bool isUndo, bool isNotify)
        {
            Canvas.SetLeft(this, x);
            Canvas.SetTop(this, y);
            // The template is written first, then DragMove fires. SettingPropertyChanged fires
            // only when isNotify is true.
            UpdateTemplate(isUndo);
            DragMove?.Invoke(this, new EventArgs());
            if (isNotify)
            {
                SettingPropertyChanged?.Invoke(this, new EventArgs());
            }
        }

        public void SetAngle(double angle)
        {
            // Normalized to [0, 360): −30 becomes 330 and 370 becomes 10.
            RotateAngle = NormalizeAngle(angle);
            UpdateTemplateDataAngle();
            DragRotate?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// キャンバス中央からdistanceずらした位置に中心を移す
        /// </summary>
        public void MoveToCenter(Point distance)
        {
            OnActionStarted(ActionEventArgs.ActionType.MoveCenter);
            Point center = defaultCenter();
            // The offset is from the canvas centre. On an 800×600 canvas, distance (10, 0) and a
            // 100×50 item give Left 360 and Top 275.
            SetPosition(center.X + distance.X - Width / 2, center.Y + distance.Y - Height / 2, true, false);
            OnActionFinished(ActionEventArgs.ActionType.MoveCenter);
        }

        public void MoveObjectForMultiSelect(Point movePoint)
        {
            Point leftTop = GetTopLeftPoint();
            Canvas.SetLeft(this, leftTop.X + movePoint.X);
            Canvas.SetTop(this, leftTop.Y + movePoint.Y);
            DragMove?.Invoke(this, new EventArgs());
        }

        public void RotateThumbForMultiSelect(double angleChange)
        {
            // Items that cannot rotate ignore group rotation; nothing is written to the template
            // here.
            if (!CanRotate)
            {
                return;
            }
            RotateAngle = NormalizeAngle(RotateAngle + angleChange);
            DragRotate?.Invoke(this, new EventArgs());
        }

        public void ResizeObjectForMultiSelect(string thumbName, double horizontalChange, double verticalChange)
        {
            // The deltas arrive in screen pixels from the dragged item's thumb and are converted
            // with this item's own zoom.
            double scale = GetVisualScaleForAdorner();
            ResizeByThumb(thumbName, horizontalChange / scale, verticalChange / scale);
        }

        /// <summary>
        /// 先頭アイテムの角度angleで見たつまみと、画面上で同じ向きにある自分のつまみの名前
        /// </summary>
        public string GetTargetThumbName(string thumbName, double angle)
        {
            // Counts the 45° steps between the dragged item's angle and this one. At angle 90 with
            // this item at 0, shift 2 maps "CT" (index 1) to index 3, "ResizeThumb_RC".
            int shift = (int)Math.Round((angle - RotateAngle) / 45.0);
            string direction = thumbName.Substring(thumbName.Length - 2);
            // End-thumb names share the suffix, so "BothEndsThumb_LC" finds "ResizeThumb_LC" at
            // index 7.
            int index = Array.FindIndex(CustomViewAdorner.ResizeThumbNames, name => name.EndsWith(direction));
            if (index < 0)
            {
                // An unknown suffix is returned unchanged.
                return thumbName;
            }
            int count = CustomViewAdorner.ResizeThumbNames.Length;
            // The double modulo keeps negative shifts in range: index 0 with shift −1 gives (−1 %
            // 8 + 8) % 8 = 7.
            string target = CustomViewAdorner.ResizeThumbNames[((index + shift) % count + count) % count];
            string targetDirection = target.Substring(target.Length - 2);
            if (thumbName.StartsWith("BothEndsThumb"))
            {
                // 両端つまみは左右のどちらかに置き換える
                return targetDirection[0] == 'C' ? thumbName : "BothEndsThumb_" + targetDirection[0] + "C";
            }
            return target;
        }

        /// <summary>
        /// つまみの向きにdx,dy(アイテムの座標、回転後の向き)だけ広げる。反対側の辺は動かさない
        /// </summary>
        private void ResizeByThumb(string thumbName, double dx, double dy)
        {
            string pos = thumbName.Substring(thumbName.Length - 2);
            int hx = pos[0] == 'L' ? -1 : (pos[0] == 'R' ? 1 : 0);
            // hx and hy are −1 for left/top, +1 for right/bottom and 0 for a centre axis. A left
            // thumb dragged right by 10 shrinks the width by 10.
            int hy = pos[1] == 'T' ? -1 : (pos[1] == 'B' ? 1 : 0);
            double w0 = Width;
            double h0 = Height;
            double w1 = w0 + hx * dx;
            double h1 = h0 + hy * dy;

            if (IsMaintainAspectRatio && w0 > 0 && h0 > 0)
            {
                double k;
                if (hx != 0 && hy != 0)
                {
                    // For a corner thumb, the larger relative change decides. With w0=100, h0=50,
                    // w1=130 (+30%) and h1=60 (+20%), k=1.3 gives 130×65.
                    k = Math.Abs(w1 / w0 - 1) >= Math.Abs(h1 / h0 - 1) ? w1 / w0 : h1 / h0;
                }
                else
                {
                    // An edge thumb uses only its own axis.
                    k = hx != 0 ? w1 / w0 : h1 / h0;
                }
                double kMin = Math.Max(MinItemSize.Width / w0, MinItemSize.Height / h0);
                double kMax = Math.Min(MaxItemSize.Width / w0, MaxItemSize.Height / h0);
                // k stays between the ratios that keep both sides within limits. If the minimum
                // ratio exceeds the maximum, the minimum wins because Max is applied last.
                k = Math.Max(kMin, Math.Min(kMax, k));
                w1 = w0 * k;
                h1 = h0 * k;
                // 縦横比を保つときは、動かさない軸は中央を固定する
            }
            else
            {
                // Without a fixed aspect ratio, each side is clamped independently.
                w1 = Math.Max(MinItemSize.Width, Math.Min(MaxItemSize.Width, w1));
                h1 = Math.Max(MinItemSize.Height, Math.Min(MaxItemSize.Height, h1));
            }

            // 反対側の辺(固定点)が動かないように中心をずらす
            Vector shift = new Vector(-hx * (w0 - w1) / 2, -hy * (h0 - h1) / 2);
            // The offset is computed along the item's own axes and turned by RotateAngle, because
            // the centre moves in canvas axes.
            shift = new RotateTransform(RotateAngle).Value.Transform(shift);
            Point center = GetCenterPoint() - shift;

            // Only the view changes here; the template is written when the drag completes, through
            // UpdateTemplateDataScale.
            Width = w1;
            Height = h1;
            Canvas.SetLeft(this, center.X - w1 / 2);
            Canvas.SetTop(this, center.Y - h1 / 2);
            DragResize?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// 詳細設定で入力されたサイズにする(中心は動かさない)
        /// </summary>
        public void DetileResize(double newWidth, double newHeight)
        {
            Point center = GetCenterPoint();
            // The size is clamped to the limits and the centre kept, so a 100×100 item centred at
            // (200,200) resized to 50×50 gets Left 175.
            Width = Math.Max(MinItemSize.Width, Math.Min(MaxItemSize.Width, newWidth));
            Height = Math.Max(MinItemSize.Height, Math.Min(MaxItemSize.Height, newHeight));
            Canvas.SetLeft(this, center.X - Width / 2);
            Canvas.SetTop(this, center.Y - Height / 2);
            UpdateTemplateDataScale(ScaleCheckTypes.UpDown);
            DragResize?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// 拡大・縮小の可否を現在の倍率から決める
        /// </summary>
        protected void SetCanScale(float scale, float scaleMin, float scaleMax)
        {
            // The 0.001 tolerance absorbs float error; scale 1.9995 with a maximum of 2 disables
            // scaling up.
            CanScaleUp = scale < scaleMax - 0.001f;
            CanScaleDown = scale > scaleMin + 0.001f;
        }

        /// <summary>
        /// baseWidthに対する現在の倍率より一段大きい倍率(ScaleMaxまで)
        /// </summary>
        protected float GetUpScale(float baseWidth)
        {
            float current = (float)(Width / baseWidth);
            foreach (float step in ScaleSteps)
            {
                // Width 150 over a base of 100 is 1.5; the next step is 2, capped at ScaleMax.
                // Past the last step, ScaleMax is returned.
                if (step > current + 0.001f)
                {
                    return Math.Min(step, ScaleMax);
                }
            }
            return ScaleMax;
        }

        /// <summary>
        /// baseWidthに対する現在の倍率より一段小さい倍率(ScaleMinまで)
        /// </summary>
        protected float GetDownScale(float baseWidth)
        {
            float current = (float)(Width / baseWidth);
            for (int i = ScaleSteps.Length - 1; i >= 0; i--)
            {
                // Searches the steps downward; from 1.5 it finds 1.25, floored at ScaleMin.
                if (ScaleSteps[i] < current - 0.001f)
                {
                    return Math.Max(ScaleSteps[i], ScaleMin);
                }
            }
            return ScaleMin;
        }

        public virtual void ScaleUpEditViewItem()
        {
        }

        public virtual void ScaleDownEditViewItem()
        {
        }

        private static double NormalizeAngle(double angle)
        {
            // C# % keeps the dividend's sign, so −30 stays −30 and is shifted to 330; 720 becomes
            // 0.
            angle %= 360.0;
            return angle < 0 ? angle + 360.0 : angle;
        }
        #endregion

        #region 操作の開始・終了
        public void OnActionStarted(ActionEventArgs.ActionType type)
        {
            IsDuringAction = true;
            ActionStarted?.Invoke(this, new ActionEventArgs(type));
        }

        public void OnActionFinished(ActionEventArgs.ActionType type)
        {
            IsDuringAction = false;
            ActionFinished?.Invoke(this, new ActionEventArgs(type));
            // DidChange fires after ActionFinished for each completed action, including
            // MoveCenter.
            DidChange?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// 元に戻す操作を登録する(保留中は保留中の操作に加える)。編集画面にないときは登録しない
        /// </summary>
        private protected void RegisterUndo(DelegateCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs> command, TemplateItemBase template,
            System.Collections.Generic.List<ItemZindex> zIndexList = null, string[] workFiles = null)
        {
            if (command == null)
            {
                // A null command registers nothing.
                return;
            }
            var undo = new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(command,
                new EditViewControl.UndoRedoCommonDelegateCommandArgs(ItemId, template, false, zIndexList), workFiles);
            var undoManager = ProjectManager.GetInstance().UndoManager;
            if (undoManager.IsReserving)
            {
                // While reservation is on, commands are collected into ReservingCommand instead of
                // being pushed one by one.
                undoManager.ReservingCommand.Add(undo);
            }
            else
            {
                undoManager.Push(undo);
            }
        }

        /// <summary>
        /// 選択中のアイテムのテンプレート更新を1回の「元に戻す」にまとめる
        /// </summary>
        private static void RunReserved(Action action)
        {
            var undoManager = ProjectManager.GetInstance().UndoManager;
            // Reservation is on only for the duration of the action, so every RegisterUndo call
            // inside it is collected together.
            undoManager.IsReserving = true;
            action();
            undoManager.IsReserving = false;
        }
        #endregion

        #region マウス操作(移動)
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Unselectable items, or items with no canvas, neither select nor start a drag.
            if (!IsSelectable || OutputCanvas == null)
            {
                return;
            }

            // Recorded before the selection below changes.
            WasSelectedBeforeClick = IsSelected;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (IsSelected)
                {
                    IsSelected = false;
                    // Ctrl-clicking an already selected item deselects it and starts no drag.
                    return;
                }
                SelectItem(true);
            }
            else if (!IsSelected)
            {
                // A plain click on an already selected item keeps the multi-selection, so a drag
                // moves the whole group.
                SelectItem(false);
            }

            // 選択の通知でマウスキャプチャが外れるので、選択の後にキャプチャする
            _isMouseDown = true;
            _isDragging = false;
            _dragStartPoint = e.GetPosition(OutputCanvas);
            _dragStartLeftTop = GetTopLeftPoint();
            // Capture keeps move and up events coming when the pointer leaves the item.
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // An item with CanMove false can be selected but never dragged.
            if (!_isMouseDown || e.LeftButton != MouseButtonState.Pressed || !CanMove)
            {
                return;
            }

            Vector offset = e.GetPosition(OutputCanvas) - _dragStartPoint;
            if (!_isDragging)
            {
                // Both offsets must stay under the system thresholds for the press to remain a
                // click.
                if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
                {
                    return;
                }
                _isDragging = true;
                // Started once per drag, on the first move past the threshold.
                OnActionStarted(ActionEventArgs.ActionType.Move);
            }

            // The offset is from the drag start, not the last move, so snapping works on absolute
            // positions.
            var args = new DraggingEventArgs(_dragStartLeftTop, offset);
            Dragging?.Invoke(this, args);
            // A start at (100,100) with offset (7,−3) gives (107,97) unless a Dragging handler
            // snapped it.
            Point newLeftTop = args.IsSnapped ? args.SnappedLeftTopPoint : _dragStartLeftTop + offset;

            Point leftTop = GetTopLeftPoint();
            // The delta from the current position is applied here and by the manager to the other
            // selected items, so the group keeps its layout.
            var movePoint = new Point(newLeftTop.X - leftTop.X, newLeftTop.Y - leftTop.Y);
            MoveObjectForMultiSelect(movePoint);
            ItemSelectManager.GetInstance().MoveSelectedItems(this, movePoint);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!_isMouseDown)
            {
                return;
            }
            // Cleared before ReleaseMouseCapture. The OnLostMouseCapture call that release
            // triggers sees _isDragging still true and re-enters here, then returns at the check
            // above.
            _isMouseDown = false;
            ReleaseMouseCapture();

            if (_isDragging)
            {
                _isDragging = false;
                // This item's template update and the selected items' updates form one reserved
                // batch.
                RunReserved(() =>
                {
                    UpdateTemplate(true);
                    ItemSelectManager.GetInstance().UpdateTemplateSelectedItems(this);
                });
                OnActionFinished(ActionEventArgs.ActionType.Move);
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (_isDragging)
            {
                // If capture is lost mid-drag, the drag is finished as if the button had been
                // released, so the template is written and ActionFinished still fires.
                OnMouseLeftButtonUp(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
            }
            _isMouseDown = false;
        }
        #endregion

        #region つまみ操作
        protected virtual void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            var thumb = sender as Thumb;
            DraggingThumb = thumb?.Name;
            // The thumb name lets ItemSelectManager pick the matching thumb on each other selected
            // item.
            ItemSelectManager.GetInstance().SetSelectedItemsTargetThumb(this, DraggingThumb);
            OnActionStarted(ActionEventArgs.ActionType.Resize);
        }

        protected virtual void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as Thumb;
            if (thumb == null)
            {
                return;
            }
            double scale = GetVisualScaleForAdorner();
            // Screen deltas are divided by the zoom: at zoom 0.5, 10 screen pixels become 20 item
            // pixels. The manager receives the raw screen deltas and each item converts them with
            // its own zoom.
            ResizeByThumb(thumb.Name, e.HorizontalChange / scale, e.VerticalChange / scale);
            ItemSelectManager.GetInstance().ResizeSelectedItems(this, thumb.Name, e.HorizontalChange, e.VerticalChange);
        }

        protected virtual void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            RunReserved(() =>
            {
                UpdateTemplateDataScale(ScaleCheckTypes.UpDown);
                ItemSelectManager.GetInstance().UpdateTemplateScaleSelectedItems(this);
            });
            OnActionFinished(ActionEventArgs.ActionType.Resize);
        }

        protected virtual void RotateThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            OnActionStarted(ActionEventArgs.ActionType.Rotate);
            // Rotation uses the mouse position relative to the centre in canvas coordinates, not
            // the thumb's drag deltas.
            _rotateStartVector = Mouse.GetPosition(OutputCanvas) - GetCenterPoint();
            _rotateStartAngle = RotateAngle;
        }

        protected virtual void RotateThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!CanRotate)
            {
                // A disabled rotation ignores the drag, but the start and completion handlers
                // still run.
                return;
            }
            Vector current = Mouse.GetPosition(OutputCanvas) - GetCenterPoint();
            // AngleBetween is signed. A start vector straight up (0,−50) and a current vector
            // (50,0) give +90, so a start angle of 10 becomes 100.
            double angle = NormalizeAngle(_rotateStartAngle + Vector.AngleBetween(_rotateStartVector, current));
            // Shiftを押している間は15°単位
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // Rounds to the nearest 15°: 52 gives 45 and 53 gives 60. Math.Round breaks .5
                // ties to even, so 37.5 gives 30.
                angle = NormalizeAngle(Math.Round(angle / 15.0) * 15.0);
            }
            // Other items get the incremental change. 350 to 5 is −345, and an item at 100
            // normalizes 100−345 to 115, the same as +15.
            double change = angle - RotateAngle;
            RotateAngle = angle;
            ItemSelectManager.GetInstance().RotateSelectedItems(this, change);
            DragRotate?.Invoke(this, new EventArgs());
        }

        protected virtual void RotateThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            RunReserved(() =>
            {
                UpdateTemplateDataAngle();
                ItemSelectManager.GetInstance().UpdateTemplateAngleSelectedItems(this);
            });
            OnActionFinished(ActionEventArgs.ActionType.Rotate);
        }

        /// <summary>
        /// The round-corner and end-thumb handlers do nothing here; derived classes give them
        /// behaviour.
        /// </summary>
        protected virtual void RoundCornerThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        protected virtual void RoundCornerThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
        }

        protected virtual void RoundCornerThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        protected virtual void BothEndsThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        protected virtual void BothEndsThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
        }

        protected virtual void BothEndsThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// 透過とぼかしを表示に反映する
        /// </summary>
        protected void ApplyEffect(int transparency, int blur)
        {
            // Transparency 0 gives opacity 1.0, 30 gives 0.7 and 100 gives 0. Only ImageDockPanel
            // is affected, not IconDockPanel.
            ImageDockPanel.Opacity = (100 - transparency) / 100.0;
            // The blur value is used as the radius directly; 0 or less removes the effect.
            ImageDockPanel.Effect = blur > 0 ? new BlurEffect { Radius = blur } : null;
        }
    }
}
