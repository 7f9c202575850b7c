/*
 * Runs the editing surface: a root canvas laid out from a shared rect-info object, an output
 * canvas that holds the editable item views, and card-sized work canvases kept in EditCanvasList.
 * The constructor wires mouse handlers on several canvases, builds the undo and redo commands,
 * resets state through Initialize and sets up the grid and ruler. Loaded subscribes to
 * configuration change events and passes EditCanvasList to the selection manager, and Unloaded
 * removes those same subscriptions. Adding a photo or clipart checks the per-type item limit,
 * builds a view through AddEditViewItem, registers its template item with _templateDataManager and
 * selects it. For ID card printing, card canvases are placed from configured margins and, for
 * borderless output, enlarged and shifted outward.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using WpfCursors = System.Windows.Input.Cursors;
using System.Windows.Media;
using EPPlus.Util;
using static EPPlus.Util.AppConfig;
using EPPlus.Dialog;
using EPPlus.Data;
using System.Windows.Documents;
using static EPPlus.Data.TemplateDataManager;
using static EPPlus.Data.TemplateFile;
using System.Windows.Shapes;
using System.Windows.Controls;
using Canvas = System.Windows.Controls.Canvas;
using Control = System.Windows.Controls.Control;
using Size = System.Windows.Size;

namespace EPPlus.UI
{
	public partial class EditViewControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Set through SetTemplateDataManagerForPrint; every add method below reads its Data, so it
		/// must be assigned before any of them is called.
		/// </summary>
		private TemplateDataManager _templateDataManager;
		private EditViewCanvasRectInfo _canvasRectInfo = new EditViewCanvasRectInfo();

		private bool _isRootCanvasDrag = false;
		private Point _rootCanvasDragBasePoint;
		private Rect _rootCanvasMovableRange;

		private LogUtil _logUtil = LogUtil.GetInstance();
		private GridLinesAdorner _gridLinesAdorner;
		private EditViewGridRulerManager _editViewGridRulerManager;

		private RangeSelectionPurposes _rangeSelectionPurpose = RangeSelectionPurposes.None;
		private bool _isRangeSelectionState = false;
		private bool _isRangeSelectionDrag = false;
		private TemplateItemBase _copyTemplateItem;
		private bool _wasSelected = false;
		private bool _isRangeSelectionValid = false;

		/// <summary>
		/// Static, so every instance shares it; each constructor overwrites it with its own
		/// resource lookup, and `as` leaves it null if the resource is not a SolidColorBrush.
		/// </summary>
		private static SolidColorBrush _editBgColor;
		public bool FromToolButtonFlag;
		private Point _rangeSelectionStartPoint;
		private Point _rangeSelectionEndPoint;

		/// <summary>
		/// The undo commands and the redo commands below pair up one to one, with the same argument
		/// type for each kind of change.
		/// </summary>
		internal DelegateCommand<UndoRedoCommonDelegateCommandArgs> UndoAddDelegateCommand;
		internal DelegateCommand<UndoRedoCommonDelegateCommandArgs> UndoRemoveDelegateCommand;
		internal DelegateCommand<UndoRedoCommonDelegateCommandArgs> UndoChangeDelegateCommand;
		internal DelegateCommand<UndoRedoReplaceImageDelegateCommandArgs> UndoReplaceImageDelegateCommand;
		internal DelegateCommand<UndoRedoCommonDelegateCommandArgs> UndoApfDelegateCommand;
		internal DelegateCommand<UndoRedoDragDelegateCommandArgs> UndoDragAddDelegateCommand;
		internal DelegateCommand<UndoRedoDragDelegateCommandArgs> UndoDragRemoveDelegateCommand;
		internal DelegateCommand<UndoRedoDragReplaceImageDelegateCommandArgs> UndoDragReplaceImageDelegateCommand;
		internal DelegateCommand<UndoRedoBackgroundChangeCommandArgs> UndoBackgroundChangeCommand;
		internal DelegateCommand<UndoRedoSelectChangeCommandArgs> UndoSelectChangeCommand;
		internal DelegateCommand<UndoRedoCommonDelegateCommandArgs> RedoAddDelegateCommand;
		internal DelegateCommand<UndoRedoCommonDelegateCommandArgs> RedoRemoveDelegateCommand;
		internal DelegateCommand<UndoRedoCommonDelegateCommandArgs> RedoChangeDelegateCommand;
		internal DelegateCommand<UndoRedoReplaceImageDelegateCommandArgs> RedoReplaceImageDelegateCommand;
		internal DelegateCommand<UndoRedoCommonDelegateCommandArgs> RedoApfDelegateCommand;
		internal DelegateCommand<UndoRedoDragDelegateCommandArgs> RedoDragAddDelegateCommand;
		internal DelegateCommand<UndoRedoDragDelegateCommandArgs> RedoDragRemoveDelegateCommand;
		internal DelegateCommand<UndoRedoDragReplaceImageDelegateCommandArgs> RedoDragReplaceImageDelegateCommand;
		internal DelegateCommand<UndoRedoBackgroundChangeCommandArgs> RedoBackgroundChangeCommand;
		internal DelegateCommand<UndoRedoSelectChangeCommandArgs> RedoSelectChangeCommand;

		internal event EditViewItemClickedHandler OnEditViewItemClicked;
		internal event EventHandler<SelectChangedEventArgs> SelectChanged;
		internal event EventHandler<AllowedActionChangedEventArgs> AllowedActionChanged;
		internal event EventHandler<ItemAddedEventArgs> ItemAdded;
		internal event EventHandler<RangeSelectionStatusChangedEventArgs> RangeSelectionStatusChanged;
		internal event EventHandler<EventArgs> UndoRedoItemChange;
		internal event EventHandler<EventArgs> BackgroundChange;

		public readonly List<Canvas> EditCanvasList;

		#region DependencyPropery
		public bool CanCopy
		{
			get { return (bool)GetValue(CanCopyProperty); }
			set { SetValue(CanCopyProperty, value); }
		}

		public bool CanCut
		{
			get { return (bool)GetValue(CanCutProperty); }
			set { SetValue(CanCutProperty, value); }
		}

		public bool CanPaste
		{
			get { return (bool)GetValue(CanPasteProperty); }
			set { SetValue(CanPasteProperty, value); }
		}

		public bool CanUndo
		{
			get { return (bool)GetValue(CanUndoProperty); }
			set { SetValue(CanUndoProperty, value); }
		}

		public bool CanRedo
		{
			get { return (bool)GetValue(CanRedoProperty); }
			set { SetValue(CanRedoProperty, value); }
		}

		public bool ShowDateTimeView
		{
			get { return (bool)GetValue(ShowDateTimeViewProperty); }
			set { SetValue(ShowDateTimeViewProperty, value); }
		}
		/// <summary>
		/// When the flag turns off, each DateTimeEditView on OutputCanvas is deselected and made
		/// unselectable and invisible to hit testing, but it is not removed. When the flag turns
		/// on, the views are rebuilt through UpdateShowDateTimeView. Both paths store the new value
		/// in AppConfig and set the thumbnail reload flag, so page thumbnails are redrawn with or
		/// without dates.
		/// </summary>
		private static void OnShowDateTimeViewPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			LogUtil logUtil = LogUtil.GetInstance();
			logUtil.I("S");
			EditViewControl target = obj as EditViewControl;


			EditViewItemBase itemBase = null;
			bool newValue = (bool)e.NewValue;
			if (newValue == false)
			{
				foreach(object child in target.OutputCanvas.Children)
				{
					itemBase = child as EditViewItemBase;
					if (itemBase != null)
					{
						if (itemBase is DateTimeEditView)
						{
							if (itemBase.IsSelected)
							{
								itemBase.IsSelected = false;
							}

							itemBase.IsSelectable = false;
							itemBase.IsHitTestVisible = false;
						}
					}
				}
				AppConfig.GetInstance().IsShowPhotoFrameDateTime = newValue;
				ProjectManager.GetInstance().AllPageThumbnailLoadFlag = true;
				logUtil.I("E");
				return;
			}

			target.UpdateShowDateTimeView(shouldResetViewSize: true);

			AppConfig.GetInstance().IsShowPhotoFrameDateTime = newValue;
			ProjectManager.GetInstance().AllPageThumbnailLoadFlag = true;
			logUtil.I("E");
		}
		/// <summary>
		/// Searches this control's whole visual tree for ImageEditView descendants, not just
		/// OutputCanvas children, and refreshes the date view only for those that have a
		/// TemplatePhoto; a null search result ends the call with nothing done.
		/// </summary>
		public void UpdateShowDateTimeView(bool shouldResetViewSize)
		{
			List<ImageEditView> tmpList = VisualUtil.FindVisualChilds<ImageEditView>(this);

			if (tmpList == null)
			{
				return;
			}

			foreach (ImageEditView imgEditView in tmpList)
			{
				if (imgEditView.TemplatePhoto != null)
				{
					RefreshDateTimeView(OutputCanvas, imgEditView, shouldResetViewSize);
				}
			}

		}

		public bool IsGridVisible
		{
			get { return (bool)GetValue(IsGridVisibleProperty); }
			set { SetValue(IsGridVisibleProperty, value); }
		}

		public bool IsRulerVisible
		{
			get { return (bool)GetValue(IsRulerVisibleProperty); }
			set { SetValue(IsRulerVisibleProperty, value); }
		}

		#endregion DependencyProperty

		/// <summary>
		/// Recounted on every read by scanning OutputCanvas; children that are not EditViewItemBase
		/// are ignored, so the result is 0 for an empty canvas.
		/// </summary>
		public int SelectedCount
		{
			get
			{
				int cnt = 0;
				foreach (object item in OutputCanvas.Children)
				{
					EditViewItemBase itemBase = item as EditViewItemBase;
					if (itemBase != null)
					{
						if (itemBase.IsSelected)
						{
							cnt++;
						}
					}
				}
				return cnt;
			}
		}

		public bool IsRangeSelectionState
		{
			get
			{
				return _isRangeSelectionState;
			}
		}
		public EditViewCanvasRectInfo CanvasRectInfo
		{
			get
			{
				return _canvasRectInfo;
			}
		}

		/// <summary>
		/// These pass-through properties read _canvasRectInfo on every call, so they always reflect
		/// its current values rather than a snapshot.
		/// </summary>
		public bool IsDiskLabel
		{
			get
			{
				return _canvasRectInfo.IsDiskLabel;
			}
		}

		public Point Center
		{
			get
			{
				return _canvasRectInfo.Center;
			}
		}

		public double Radius
		{
			get
			{
				return _canvasRectInfo.Radius;
			}
		}

		public double CenterRadius
		{
			get
			{
				return _canvasRectInfo.CenterRadius;
			}
		}

		public Rect BaseRect
		{
			get
			{
				return _canvasRectInfo.BaseRect;
			}
		}

		public Rect DiskBaseRect
		{
			get
			{
				return _canvasRectInfo.DiskBaseRect;
			}
		}

		public bool IsRangeSelectionValid
		{
			get
			{
				return _isRangeSelectionValid;
			}
		}

		private Point CurrentMouseCursolPoint { get; set; } = default(Point);

		private bool FocusFlag { get; set; } = false;

		public EditViewControl()
		{
			_logUtil.I("S");
			// InitializeComponent must run first, because every named element used below
			// (RootCanvas, OutputCanvas, RangeSelectionView and so on) is created by it.
			InitializeComponent();

			// 初期化
			RootCanvas.DataContext = this._canvasRectInfo;
			DiskCenterCanvas.DataContext = this._canvasRectInfo;

			EditCanvasList = new List<Canvas>();

			// UserControlLoaded(Unload)時のタイミングでイベントを更新する
			Loaded += EditViewControl_Loaded;
			Unloaded += EditViewControl_Unloaded;

			MouseDown += EditViewControl_MouseDown;

			// EditViewEvent追加
			OutputCanvas.MouseLeftButtonDown += OutputCanvas_MouseLeftButtonDown;
			OutputCanvas.MouseLeftButtonUp += OutputCanvas_MouseLeftButtonUp;
			OutputCanvas.MouseMove += OutputCanvas_MouseMove;

			RootCanvas.MouseLeftButtonDown += RootCanvas_MouseLeftButtonDown;
			RootCanvas.MouseLeftButtonUp += RootCanvas_MouseLeftButtonUp;
			RootCanvas.MouseMove += RootCanvas_MouseMove;

			RangeSelectionView.PreviewMouseLeftButtonDown += RangeSelectionView_PreviewMouseLeftButtonDown;
			RangeSelectionView.MouseLeftButtonUp += RangeSelectionView_MouseLeftButtonUp;
			RangeSelectionView.MouseMove += RangeSelectionView_MouseMove;
			DiskCenterCanvas.MouseLeftButtonDown += DiskCenterCanvas_MouseLeftButtonDown;


			// Undo/Redo処理用デリゲートコマンド生成
			CreateUndoDelegateCommand();
			CreateRedoDelegateCommand();

			// UndoRedo処理
			CanvasRectInfo.ScaleChanged += new EventHandler<EventArgs>(CanvasRectInfo_ScaleChanged);
			CanvasRectInfo.PositionChanged += new EventHandler<EventArgs>(CanvasRectInfo_PositionChanged);

			// MouseMove
			this.MouseMove += EditViewControl_MouseMove;
			this.MouseLeave += EditViewControl_MouseLeave;

			// Runs after all handlers are attached, so any state change it triggers goes through
			// the same handlers as later user actions.
			Initialize();

			// The adorner starts at the configured grid interval; later interval changes arrive
			// through GridIntervalPropertyChanged, which is subscribed in Loaded.
			_gridLinesAdorner = new GridLinesAdorner(GridLinesLayerElement, AppConfig.GetInstance().GridInterval);
			IsRulerVisible = AppConfig.GetInstance().IsRulerVisible;

			InitializeGridRulerManager();

			// 背景(マウスカーソルの無いエディットエリア)の色を取得
			_editBgColor = this.FindResource("EditView_BgBrush") as SolidColorBrush;

			_logUtil.I("E");
		}
		/// <summary>
		/// カードサイズの白紙キャンバスを追加
		/// </summary>
		/// <param name="paperCanvas">親のキャンバス</param>
		private void AddIdCardCanvas(Canvas paperCanvas, TemplateDataManager tdm, bool isPrint, bool isTestPrinting)
		{
			// One card canvas is created per enabled workspace id, in list order. The margin
			// offset is skipped only for real borderless printing, where ChangePrintingCanvasSize
			// sets it afterwards, and the border is drawn only when printing is not borderless.
			foreach (int id in tdm.EnableWorkSpaces)
			{
				var cardView = CreateCardCanvas((IdCardName)id, tdm, isPrint);
				if (!isPrint || isTestPrinting || !PrintManager.GetInstance().IsBorderless)
				{
					cardView.BackgroundMarginOffset = new Point(BorderlessMargin, BorderlessMargin);
				}
				cardView.DrawBorder = PrintManager.GetInstance().IsBorderless ? false : true;
				paperCanvas.Children.Add(cardView);
				EditCanvasList.Add(cardView);
			}
		}

		/// <summary>
		/// 縁無し印刷時の調整
		/// </summary>
		private void ChangePrintingCanvasSize(bool isPrint, bool isTestPrinting, bool isVertical)
		{
			// Takes effect only for real borderless printing, not for preview or test prints, and
			// must run after AddIdCardCanvas has filled EditCanvasList. Each card grows by twice
			// the margin on each axis and moves left and up by one margin, so it bleeds equally on
			// all sides; e.g. a margin of 10 turns a 200-wide card at left 50 into a 220-wide card
			// at left 40. The background offset shrinks by the same amount so the artwork stays
			// where it was on paper. The foreach cast throws unless every list entry is a
			// WorkCanvas.
			if (isPrint && !isTestPrinting && PrintManager.GetInstance().IsBorderless)
			{
				Point borderlessMargin = GetCardBorderlessMargins(isVertical);
				double leftMraginPX = borderlessMargin.X;
				double topMarginPX = borderlessMargin.Y;

				foreach (WorkCanvas cardView in EditCanvasList)
				{
					cardView.Width += leftMraginPX * 2;
					cardView.Height += topMarginPX * 2;
					cardView.UpdateClip();
					double left = Canvas.GetLeft(cardView) - leftMraginPX;
					double top = Canvas.GetTop(cardView) - topMarginPX;
					Canvas.SetLeft(cardView, left);
					Canvas.SetTop(cardView, top);
					cardView.BackgroundMarginOffset = new Point(BorderlessMargin - leftMraginPX, BorderlessMargin - topMarginPX);
				}
			}
		}
		/// <summary>
		/// 角丸解除した用紙の設定
		/// </summary>
		private void MultiWorkSpaceSetting()
		{
			DropShadow.Visibility = Visibility.Collapsed;
			RootCanvas.Background = _editBgColor;
		}


		/// <summary>
		/// カードキャンバスを作成する
		/// </summary>
		/// <param name="isPrint">印刷時ならtrue、印刷プレビューならfalse</param>
		private WorkCanvas CreateCardCanvas(IdCardName idCardName, TemplateDataManager tdm, bool isPrint)
		{
			// Paper dimensions are swapped when the template is not vertical, so the card canvas
			// is rotated into landscape or portrait to match the page.
			bool isVertical = tdm.IsVertical;
			double Width = isVertical ? AppConfig.IdCardPaperSize.Width : AppConfig.IdCardPaperSize.Height;
			double Height = isVertical ? AppConfig.IdCardPaperSize.Height : AppConfig.IdCardPaperSize.Width;
			WorkCanvas card = new WorkCanvas(Width, Height, (int)idCardName);

			Point pos = GetIdCardCanvasLeftTopPosition(idCardName, tdm, isPrint);
			Canvas.SetLeft(card, pos.X);
			Canvas.SetTop(card, pos.Y);

			return card;
		}

		/// <summary>
		/// 表面カードの配置ガイド画像を挿入する
		/// </summary>
		private void SetIdCardGuideImage(Canvas targetCanavs, TemplateDataManager tdm)
		{
			// The guide image is loaded from an application pack resource; for horizontal
			// templates it is turned 90 degrees about its own center (0.5, 0.5 relative), so it
			// fits the swapped card dimensions.
			ImageBrush imageBrush = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/back_idcard_guide.png")));
			if (!tdm.IsVertical)
			{
				imageBrush.RelativeTransform = new RotateTransform(90, 0.5, 0.5);
			}
			targetCanavs.Background = imageBrush;
		}
		/// <summary>
		/// カード印刷プレビュー時の"カード印刷用ではありません"画像を挿入する
		/// </summary>
		private void SetIdCardNotPrintImage(Canvas targetCanvas, IdCardName idCardName, TemplateDataManager tdm)
		{
			Path mark = new Path();
			mark.Fill = this.FindResource("IcoIdCardNotprintFillBrush") as Brush;
			mark.Data = this.FindResource("IconPath_IcoIdcardNotPrint") as Geometry;

			targetCanvas.Children.Add(mark);
			// Forces a measure pass so RenderSize holds the geometry's real size; before layout it
			// is zero, and the scale divisions below would then divide by zero.
			mark.UpdateLayout();
			var sizeOrg = mark.RenderSize;
			Size sizeScaled = new Size(0, 0);

			bool vertical = tdm.IsVertical;

			// The mark is scaled to 30% of the card's short side while keeping its aspect ratio.
			// In vertical mode that side runs horizontally, so width is fixed and height follows;
			// e.g. a card width of 300 gives a mark width of 90, and an original width of 45 gives
			// a scale of 2. In horizontal mode the same length constrains the height instead.
			if (vertical)
			{
				sizeScaled.Width = AppConfig.IdCardPaperSize.Width * 0.3;
				double scale = sizeScaled.Width / sizeOrg.Width;
				sizeScaled.Height = sizeOrg.Height * scale;
			}
			else
			{
				sizeScaled.Height = AppConfig.IdCardPaperSize.Width * 0.3;
				double scale = sizeScaled.Height / sizeOrg.Height;
				sizeScaled.Width = sizeOrg.Width * scale;
			}


			TransformGroup tg = new TransformGroup();
			tg.Children.Add(new ScaleTransform(sizeScaled.Width / sizeOrg.Width, sizeScaled.Height / sizeOrg.Height));

			Point leftTop = default(Point);
			var pos = GetIdCardCanvasLeftTopPosition(idCardName, tdm);
			// Margins center the mark on the card; for horizontal templates the x and y margins
			// are swapped to match the rotated card. A small negative offset, proportional to the
			// scaled size, is then added before translating.
			double marginLeft = (AppConfig.IdCardPaperSize.Width - sizeScaled.Width) / 2;
			double marginTop = (AppConfig.IdCardPaperSize.Height - sizeScaled.Height) / 2;
			double xTransform = vertical ? marginLeft : marginTop;
			double yTransform = vertical ? marginTop : marginLeft;

			Point absTransform = new Point(sizeScaled.Width * -0.04, sizeScaled.Height * -0.026);
			leftTop = new Point(pos.X + xTransform + absTransform.X, pos.Y + yTransform + absTransform.Y);

			tg.Children.Add(new TranslateTransform(leftTop.X, leftTop.Y));

			mark.RenderTransform = tg;
		}

		/// <summary>
		/// The returned point is built as (yPos, xPos), so yPos becomes X. Vertical: X is
		/// marginLeft, plus one card width plus absY for card 2, and Y is marginTop. Horizontal: X
		/// is page height minus marginTop minus card height, and Y is marginLeft, plus card width
		/// plus absY for card 2. Names other than CardNo1 and CardNo2 give (0, 0).
		/// </summary>
		private Point GetIdCardCanvasLeftTopPosition(IdCardName idCardName, TemplateDataManager tdm, bool isPrint = false)
		{
			double marginLeft = 0;
			double marginTop = 0;
			if (isPrint)
			{
				marginLeft = AppConfig.IdCardLeftMarginPrint;
				marginTop = AppConfig.IdCardTopMarginPrint;
			}
			else
			{
				marginLeft = AppConfig.IdCardLeftMarginPreview;
				marginTop = AppConfig.IdCardTopMarginPreview;
			}
			double absY = isPrint ? AppConfig.IdCardCenterMarginPrint : AppConfig.IdCardCenterMarginPreview; // マイナスの値が入る前提


			bool vertical = tdm.IsVertical;
			double yPos = 0;
			double xPos = 0;
			if (vertical)
			{
				// 用紙が縦長(カードサイズが横長)
				// 下の余白は0にする前提
				if (idCardName == IdCardName.CardNo1)
				{
					yPos = marginLeft;
					xPos = marginTop;
				}
				else if (idCardName == IdCardName.CardNo2)
				{
					// With marginLeft 10, card width 300 and absY -5, card 2 starts at 305, which
					// is 5 units before card 1's far edge at 310.
					yPos = marginLeft + AppConfig.IdCardPaperSize.Width + absY;
					xPos = marginTop;
				}
			}
			else
			{
				// 用紙が横長(カードサイズが縦長)
				// 左の余白は0にする前提
				if (idCardName == IdCardName.CardNo1)
				{
					yPos = AppConfig.CardPageSize.Height - marginTop - AppConfig.IdCardPaperSize.Height;
					xPos = marginLeft;
				}
				else if (idCardName == IdCardName.CardNo2)
				{
					yPos = AppConfig.CardPageSize.Height - marginTop - AppConfig.IdCardPaperSize.Height;
					xPos = marginLeft + AppConfig.IdCardPaperSize.Width + absY;
				}
			}
			return new Point(yPos, xPos);
		}

		#region 印刷時の縁なし調整
		/// <summary>
		/// Configured millimetre adjustments are converted to pixels. The long-side value goes to X
		/// when the template is vertical and to Y otherwise, and the short-side value goes to the
		/// other axis.
		/// </summary>
		private Point GetCardBorderlessMargins(bool isVertical)
		{
			double cardLongSideAdjustmentPX = ScreenUtil.MM2PX(AppConfig.GetCardLongSideAdjustment());
			double cardShortSideAdjustmentPX = ScreenUtil.MM2PX(AppConfig.GetCardShortSideAdjustment());
			double leftMraginPX = isVertical ? cardLongSideAdjustmentPX : cardShortSideAdjustmentPX;
			double topMarginPX = isVertical ? cardShortSideAdjustmentPX : cardLongSideAdjustmentPX;
			return new Point(leftMraginPX, topMarginPX);
		}

		#endregion

		/// <summary>
		/// 既定のワークスペース番号を取得する
		/// </summary>
		private int GetDefaultWorkSpaceNumber()
		{
			// Reads the workspaces from ProjectManager's current TemplateDataManager rather than
			// _templateDataManager; returns the first enabled workspace, or 1 if the list is null
			// or empty.
			List<int> workSpaces = ProjectManager.GetInstance().TemplateDataManager.EnableWorkSpaces;
			if (workSpaces != null && workSpaces.Count > 0)
			{
				return workSpaces[0];
			}
			return 1;
		}

		internal void SetTemplateDataManagerForPrint(TemplateDataManager tdm)
		{
			_logUtil.I("S");

			_templateDataManager = tdm;

			_logUtil.I("E");
		}

		#region UserControl Events
		/// <summary>
		/// UserControlLoaded時のタイミングでイベントを更新する
		/// </summary>
		private void EditViewControl_Loaded(object sender, RoutedEventArgs e)
		{
			_logUtil.I("S");
			// Every subscription here is undone in Unloaded. Loaded and Unloaded can fire more
			// than once in WPF, and keeping them paired prevents duplicate handlers and stops the
			// AppConfig singleton from keeping a reference to an unloaded control.
			_canvasRectInfo.PropertyChanged += CanvasRectInfo_PropertyChanged;
			// 表示中の編集画面のキャンバスを選択管理に渡す
			ItemSelectManager.GetInstance().InitItemSelectManager(EditCanvasList);
			AppConfig.GetInstance().DateTimePropertyChanged += DateTime_PropertyChanged;
			AppConfig.GetInstance().DateTimeForIndexPropertyChanged += DateTimeForIndex_PropertyChanged;
			// Brings the dependency property in line with the stored setting so the date views
			// match the configuration when the control appears.
			ShowDateTimeView = AppConfig.GetInstance().IsShowPhotoFrameDateTime; // 開始時に設定と同じ値にする
			AppConfig.GetInstance().IsRulerVisiblePropertyChanged += IsRulerVisible_PropertyChanged;
			AppConfig.GetInstance().GridIntervalPropertyChanged += GridInterval_PropertyChanged;


			// The undo/redo manager is reset on both load and unload, so history never carries
			// over between showings of the control.
			ProjectManager.GetInstance().InitUndoRedoManager();
			_logUtil.I("E");
		}
		/// <summary>
		/// UserControlUnloaded時のタイミングでイベントを更新する
		/// </summary>
		private void EditViewControl_Unloaded(object sender, RoutedEventArgs e)
		{
			_logUtil.I("S");
			_canvasRectInfo.PropertyChanged -= CanvasRectInfo_PropertyChanged;
			AppConfig.GetInstance().DateTimePropertyChanged -= DateTime_PropertyChanged;
			AppConfig.GetInstance().DateTimeForIndexPropertyChanged -= DateTimeForIndex_PropertyChanged;
			AppConfig.GetInstance().IsRulerVisiblePropertyChanged -= IsRulerVisible_PropertyChanged;
			AppConfig.GetInstance().GridIntervalPropertyChanged -= GridInterval_PropertyChanged;

			ProjectManager.GetInstance().InitUndoRedoManager();
			_logUtil.I("E");
		}
		#endregion
		#region initialize
		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			_logUtil.I("S");

			// Ongoing operations are cancelled and items deselected before any item is removed,
			// and RootGrid is left hidden afterwards.
			CancelOperation();
			UnselectAllItems();

			OutputCanvas.UpdateLayout();
			RemoveAllEditViewItem();
			RootGrid.Visibility = Visibility.Hidden;

			_logUtil.I("E");
		}
		#endregion
		public void ClearEditCanvasList(){
			EditCanvasList.Clear();
		}
		#region Draw Items
		/// <summary>
		/// 写真追加
		/// </summary>
		public void AddPhotoView()
		{
			_logUtil.I("S");
			if (_templateDataManager.Data == null)
			{
				_logUtil.I("(_templateDataManager.Data == null) 【 return 】");
				return;
			}

			if (!CheckCanAddItem(EditViewItemBase.ItemType.Photo))
			{
				ItemExceededMaxMessage(EditViewItemBase.ItemType.Photo);
				return;
			}

			// A null or empty view leaves the template data unchanged; only a non-empty view is
			// registered with the data manager and then selected.
			PhotoEditView view = AddEditViewItem<TemplatePhoto>(OutputCanvas, null) as PhotoEditView;
			if (view != null && !view.IsEmpty)
			{
				_templateDataManager.AddPhoto(view.TemplateItem as TemplatePhoto);
				view.SelectItem(false);
			}
			_logUtil.I("E");
		}

		/// <summary>
		/// イラスト追加
		/// </summary>
		public void AddIllustrationView(Window owner)
		{
			_logUtil.I("S");
			if (_templateDataManager.Data == null)
			{
				_logUtil.I("(_templateDataManager.Data == null) 【 return 】");
				return;
			}

			if (!CheckCanAddItem(EditViewItemBase.ItemType.Clipart))
			{
				ItemExceededMaxMessage(EditViewItemBase.ItemType.Clipart);
				return;
			}

			ClipartEditView view = AddEditViewItem<TemplateClipart>(OutputCanvas, null) as ClipartEditView;
			if (view != null && !view.IsEmpty)
			{
				_templateDataManager.AddClipart(view.TemplateItem as TemplateClipart);
				view.SelectItem(false);
			}
			_logUtil.I("E");
		}


		// スタンプ選択ダイアログ
		private StampDialog _stampDialog = null;
		/// <summary>
		/// スタンプ選択(クリップアート追加)ダイアログを閉じる
		/// </summary>
		public void CloseStampDialog()
		{
			// The Closed handler also nulls the field; assigning null here covers both the case
			// where no dialog was open and the one where Close was just called.
			if (_stampDialog != null)
			{
				_stampDialog.Close();
			}
			_stampDialog = null;
		}

		/// <summary>
		/// イラスト追加
		/// </summary>
		public void AddMultiIllustrationView(Window owner)
		{
			_logUtil.I("S");

			// Only one stamp dialog exists at a time; while it is open, further calls only log,
			// and the Data check applies only when a new dialog is being created.
			if (_stampDialog == null)
			{
				if (_templateDataManager.Data == null)
				{
					_logUtil.I("(_templateDataManager.Data == null) 【 return 】");
					return;
				}

				_stampDialog = new StampDialog();
				_stampDialog.Owner = owner;

				Point pt_logicial = owner.PointToScreen(new Point());
				// The dialog lines up with the owner's top edge, and its right edge sits 10 units
				// inside the owner's right edge.
				_stampDialog.Left = pt_logicial.X + owner.ActualWidth - _stampDialog.Width - 10;
				_stampDialog.Top = pt_logicial.Y;

				_stampDialog.Closed += (sender, args) =>
				{
					_stampDialog = null;
				};
				_stampDialog.OnSelected = () =>
				{
					// The selected stamp is copied into the template's resources first, and the
					// returned resource name is what the new clipart view refers to.
					string filePath = _stampDialog.SelectedFile.StampFilePath;

					string resourceFileName = _templateDataManager.AddResourceFile(filePath, false);

					//可視範囲内に配置を行うため、基本処理を使用する
					ClipartEditView view = new ClipartEditView(_templateDataManager, GetSelectedCanvas(GetDefaultWorkSpaceNumber()), resourceFileName);

					if (view.IsEmpty)
					{
						MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
					}

					// The limit is checked after the resource file has been added and the
					// temporary view built, so hitting the limit returns after those steps have
					// already run.
					if (!CheckCanAddItem(EditViewItemBase.ItemType.Clipart))
					{
						ItemExceededMaxMessage(EditViewItemBase.ItemType.Clipart);
						return;
					}

					ClipartEditView colorChangeView = AddEditViewItem<TemplateClipart>(OutputCanvas, view.TemplateItem as TemplateClipart, ClipartEditView.TemplateType.Load) as ClipartEditView;

					if (colorChangeView != null && !colorChangeView.IsEmpty)
					{
						_templateDataManager.AddClipart(colorChangeView.TemplateItem as TemplateClipart);
						colorChangeView.SelectItem(false);
					}
				};

				_stampDialog.Show();
			}
			_logUtil.I("E");
		}

		///<summary>
		///ファイルインポートからのスタンプ追加
		///</summary>
		public void AddStamp(string stampFilePath)
		{
			// A missing file ends the call silently. Otherwise it follows the same resource-copy,
			// temporary-view and Load steps as the stamp dialog, but the added view is not
			// selected afterwards.
			if (!System.IO.File.Exists(stampFilePath))
			{
				return;
			}

			string filePath = stampFilePath;

			string resourceFileName = _templateDataManager.AddResourceFile(filePath, false);

			//可視範囲内に配置を行うため、基本処理を使用する
			ClipartEditView view = new ClipartEditView(_templateDataManager, GetSelectedCanvas(GetDefaultWorkSpaceNumber()), resourceFileName);

			if (view.IsEmpty)
			{
				MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
			}

			if (!CheckCanAddItem(EditViewItemBase.ItemType.Clipart))
			{
				ItemExceededMaxMessage(EditViewItemBase.ItemType.Clipart);
				return;
			}

			ClipartEditView colorChangeView = AddEditViewItem<TemplateClipart>(OutputCanvas, view.TemplateClipart, ClipartEditView.TemplateType.Load) as ClipartEditView;

			if (colorChangeView != null && !colorChangeView.IsEmpty)
			{
				_templateDataManager.AddClipart(colorChangeView.TemplateItem as TemplateClipart);
			}

		}
		#endregion
	}
}
