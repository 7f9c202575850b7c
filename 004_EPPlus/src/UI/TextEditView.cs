/*
 * Puts one TemplateMessage on the canvas as an item whose drawing is done by a CustomTextView or
 * CustomTextFrameView. The item keeps a working message: text formats come from the text view,
 * position, size and angle from this control, and UpdateTemplate merges both and writes them to
 * the stored TemplateItem, normally after registering the previous state for undo. Text is typed
 * in a temporary TextBox over the item. Format changes from the text view resize rectangular text
 * around its center, and settings-panel properties also update the template. Arc mode fits the
 * item to the circular label's radius.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// 文字(テキスト枠、ワードアート、宛名の文字) Viewクラス。表示はCustomTextViewに任せる
    /// </summary>
    internal class TextEditView : EditViewItemBase
    {
        /// <summary>
        /// Load places an existing message without an undo entry; Copy records an add for undo and
        /// alerts when the view cannot be built.
        /// </summary>
        public enum TemplateType
        {
            Load = 1,
            Copy = 2,
        }

        /// <summary>
        /// 文字の枠の最小の辺の長さ(px)
        /// </summary>
        public static int ItemMinSize
        {
            // 3 mm converted to pixels and rounded; the smallest allowed side, and the threshold
            // below which a new selection gets the default size.
            get { return (int)Math.Round(ScreenUtil.MM2PX(3)); }
        }

        private TemplateMessage _templateMessage;
        /// <summary>
        /// Outer radius of the circular label; arc mode sizes the item to twice this value.
        /// </summary>
        private readonly double _radius;
        /// <summary>
        /// Inner radius; rectangle mode limits the width to the outer radius minus this one.
        /// </summary>
        private readonly double _centerRadius;
        /// <summary>
        /// Non-null only while inline typing is open; BeginEditText and EndEditText test it so
        /// typing is not opened or ended twice.
        /// </summary>
        private TextBox _editTextBox;

        /// <summary>
        /// ダブルクリックされた(宛名の文字で宛先の編集を開く)
        /// </summary>
        public event EventHandler DoubleClicked;

        /// <summary>
        /// 編集中のメッセージ(保存済みのものはTemplateItem)
        /// </summary>
        public TemplateMessage TemplateMessage { get { return _templateMessage; } }

        private CustomTextView _customTextView;

        /// <summary>
        /// 最後に測った文字の大きさ(変わったら矩形の文字はアイテムをその大きさにする)
        /// </summary>
        private Size _textSize;

        /// <summary>
        /// 文字設定パネルが変える書式(変わったらテンプレートに反映する)
        /// </summary>
        private static readonly string[] SettingPropertyNames =
        {
            "FontFamily", "FontSize", "SelectedColor", "FontWeight", "FontStyle", "IsUnderLine", "IsEdge", "Stroke", "IsDropShadow",
            "Alignment", "Layout", "LineSpacing", "ShadowBlur", "ShadowOffset", "ShadowAngle", "ShadowColor",
        };

        public ICustomTextView InnerCustomTextView { get { return _customTextView; } }

        /// <summary>
        /// 文字を測った大きさ(CustomTextViewが文字に合わせたキャンバスの大きさ)
        /// </summary>
        private Size MeasuredTextSize
        {
            get { return new Size(_customTextView.OutputCanvas.Width, _customTextView.OutputCanvas.Height); }
        }

        public bool IsArcText { get { return _customTextView.IsArcText; } }
        public bool IsInvert { get { return _customTextView.IsInvert; } }
        public double StartAngle { get { return _customTextView.StartAngle; } }
        public double EndAngle { get { return _customTextView.EndAngle; } }

        /// <summary>
        /// アーク状の文字の帯の太さ(アイテムの座標)
        /// </summary>
        public double TextBlockHeight
        {
            get
            {
                double viewWidth = _customTextView.OutputCanvas.ActualWidth;
                // Maps text-view units to item units: item width 200 over a rendered canvas 100
                // wide gives rate 2, so a band 10 thick reports 20; before layout the actual width
                // is 0 and rate 1 is used.
                double rate = viewWidth > 0 ? Width / viewWidth : 1;
                return _customTextView.GetArcThickness(_customTextView.TextSize) * rate;
            }
        }

        public override bool IsEmpty
        {
            // True when the constructor failed to build the text view; the factories then return
            // null.
            get { return _customTextView == null; }
        }

        /// <summary>
        /// 範囲選択した矩形に新しい文字を置く
        /// </summary>
        public static TextEditView CreateEditView(double pixelRate, double rectPixelRate, TemplateDataManager templateDataManager, double radius, double centerRadius,
            Canvas parentCanvas, PointCollection itemLocationPoints, int workSpaceNumber)
        {
            var message = new TemplateMessage();
            message.type = TemplateMessage.Type.textframe;
            message.content = string.Empty;
            message.scale = 1f;
            message.workSpaceNumber = workSpaceNumber;
            message.fontInfo = new TemplateFontInfo
            {
                fontName = FontUtil.DefaultFontFamilyNameForEditItem,
                size = FontUtil.DefaultFontSizeValue,
                Color = Colors.Black,
            };

            // 小さすぎる範囲は既定の大きさ(50mm×15mm)にする
            Rect rect = new Rect(itemLocationPoints[0], itemLocationPoints[1]);
            // Example: a drag 2 mm wide fails the 3 mm test, so the item keeps its top-left corner
            // and becomes 50 by 15 mm.
            if (rect.Width < ItemMinSize || rect.Height < ItemMinSize)
            {
                rect = new Rect(rect.X, rect.Y, ScreenUtil.MM2PX(50), ScreenUtil.MM2PX(15));
            }
            // Sizes are truncated to whole pixels, and the center is converted to template
            // coordinates.
            message.Width = (int)rect.Width;
            message.Height = (int)rect.Height;
            message.CenterX = (float)templateDataManager.ConvertCordinateX(rect.X + rect.Width / 2, false);
            message.CenterY = (float)templateDataManager.ConvertCordinateY(rect.Y + rect.Height / 2, false);

            var view = new TextEditView(templateDataManager, null, message, radius, centerRadius, parentCanvas);
            if (view.IsEmpty)
            {
                return null;
            }
            // Stores a separate TemplateMessage as the TemplateItem, then records the add for undo
            // with no prior state.
            view.UpdateTemplateItem(new TemplateMessage(view._templateMessage));
            view.RegisterUndo(view.ParentEditViewControl?.UndoAddDelegateCommand, null);
            return view;
        }

        public static TextEditView CreateEditView(double pixelRate, double rectPixelRate, TemplateDataManager templateDataManager, TemplateMessage message,
            double radius, double centerRadius, Canvas parentCanvas, TemplateType templateType)
        {
            var view = new TextEditView(templateDataManager, message, message, radius, centerRadius, parentCanvas);
            if (view.IsEmpty)
            {
                if (templateType == TemplateType.Copy)
                {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                }
                return null;
            }
            // 読み込みは追加の取り消し対象にしない
            if (templateType == TemplateType.Copy)
            {
                view.RegisterUndo(view.ParentEditViewControl?.UndoAddDelegateCommand, null);
            }
            return view;
        }

        private TextEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, TemplateMessage message, double radius, double centerRadius, Canvas parentCanvas)
            : base(templateDataManager, templateItem, parentCanvas)
        {
            InitializeComponent();
            _radius = radius;
            _centerRadius = centerRadius;
            _templateMessage = new TemplateMessage(message);

            // Any exception while building the text view leaves _customTextView null, so IsEmpty
            // is true and the control gets no content or position.
            try
            {
                // テキスト枠と宛名の文字は文字設定パネルで編集する
                _customTextView = (_templateMessage.type == TemplateMessage.Type.wordart) ? new CustomTextView() : new CustomTextFrameView();
                _customTextView.Stretch = Stretch.Fill;
                _customTextView.TemplateMessage = _templateMessage;
                _customTextView.PropertyChanged += CustomTextView_PropertyChanged;
                // Baseline for CustomTextView_PropertyChanged: the item is resized only when a
                // later measurement differs from this one.
                _textSize = MeasuredTextSize;
            }
            catch
            {
                _customTextView = null;
                return;
            }
            ImageDockPanel.Children.Add(_customTextView);
            InitializeEditView();

            // 新しい空の文字はすぐに入力できるようにする
            Loaded += (sender, e) =>
            {
                // Only a text frame with no content, placed in an edit control, opens typing on
                // load; word art or text with content does not.
                if (string.IsNullOrEmpty(_templateMessage.content) && ParentEditViewControl != null && _templateMessage.type == TemplateMessage.Type.textframe)
                {
                    BeginEditText();
                }
            };
        }

        private void InitializeEditView()
        {
            // A non-positive scale counts as 1, and each side is at least 1 pixel.
            double scale = _templateMessage.scale > 0 ? _templateMessage.scale : 1;
            SetPositionByCenter(this, _templateMessage.CenterX, _templateMessage.CenterY, Math.Max(1, _templateMessage.Width * scale), Math.Max(1, _templateMessage.Height * scale));
            MinItemSize = new Size(ItemMinSize, ItemMinSize);
            MaxItemSize = new Size(Math.Round(ScreenUtil.MM2PX(999.9)), Math.Round(ScreenUtil.MM2PX(999.9)));
            // Scale is pinned to 1, matching UpdateTemplateMessage, which stores scale 1 with the
            // real Width and Height.
            ScaleMin = 1f;
            ScaleMax = 1f;
            RotateAngle = _templateMessage.angle;
            ZOrderIndex = _templateMessage.zindex;
            ItemId = _templateMessage.itemId;
            WorkSpaceNumber = _templateMessage.workSpaceNumber;
            SetDependencyProperty();
        }

        public void SetDependencyProperty()
        {
            // Sendee text cannot be removed or moved to another work space, and arc text cannot
            // rotate; called again after each arc or rectangle switch because CanRotate depends on
            // IsArcText.
            bool isSendee = _templateMessage.type == TemplateMessage.Type.sendee;
            IsSelectable = true;
            IsRemovable = !isSendee;
            CanMove = false;
            CanChangeMovableState = true;
            CanDetileSetting = true;
            CanAlign = true;
            CanScaleUp = false;
            CanScaleDown = false;
            CanRotate = !IsArcText;
            CanMoveWorkSpace = !isSendee;
            // The z-order flags are asked of the data manager for the stored TemplateItem.
            CanZIndexUp = TemplateDataManager.CanMoveToUpper(TemplateItem);
            CanZIndexDown = TemplateDataManager.CanMoveToLower(TemplateItem);
        }

        #region 文字の入力
        public override void SingleClickEditView(Window ownerWindow)
        {
            // 選択済みの文字をもう一度クリックしたら入力する
            if (WasSelectedBeforeClick && _templateMessage.type == TemplateMessage.Type.textframe)
            {
                BeginEditText();
            }
        }

        public override void DoubleClickEditView(Window ownerWindow)
        {
            // Only raises DoubleClicked; whatever it opens is up to the subscriber.
            DoubleClicked?.Invoke(this, new EventArgs());
        }

        private void BeginEditText()
        {
            if (_editTextBox != null || _customTextView == null)
            {
                return;
            }
            // The font is a third of the item height but never under 12: height 90 gives 30,
            // height 24 gives 12.
            _editTextBox = new TextBox
            {
                Text = _templateMessage.content ?? string.Empty,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                FontSize = Math.Max(12, Height / 3),
            };
            // Losing focus and Escape both end through EndEditText, which keeps the typed text.
            _editTextBox.LostKeyboardFocus += (sender, e) => EndEditText();
            _editTextBox.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    EndEditText();
                }
            };
            IconDockPanel.IsHitTestVisible = true;
            IconDockPanel.Children.Add(_editTextBox);
            _editTextBox.Focus();
            _editTextBox.SelectAll();
        }

        private void EndEditText()
        {
            if (_editTextBox == null)
            {
                return;
            }
            string text = _editTextBox.Text;
            // The box is removed and the field cleared before anything is applied.
            IconDockPanel.Children.Remove(_editTextBox);
            IconDockPanel.IsHitTestVisible = false;
            _editTextBox = null;

            // Unchanged text, with null content counted as empty, records no undo and writes
            // nothing.
            if (text == (_templateMessage.content ?? string.Empty))
            {
                return;
            }
            // Undo first, so the entry holds the stored item before the new text;
            // UpdateTemplate(false) then avoids a second entry.
            RegisterUndoChange();
            _customTextView.Text = text;
            UpdateTemplate(false);
            SettingPropertyChanged?.Invoke(this, new EventArgs());
        }
        #endregion

        /// <summary>
        /// 文字設定パネルでの書式の変更をテンプレートに反映する(縦横の切り替えはパネルが元に戻すに登録済み)。
        /// 矩形の文字は、測った大きさが変わったらアイテムをその大きさを印刷の倍率でキャンバスの単位にした大きさにする(中心は動かさない)
        /// </summary>
        private void CustomTextView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Size textSize = MeasuredTextSize;
            // Every notification re-measures, and arc text never resizes. Example: measured 100 by
            // 40 at a print-DPI scale of 2 becomes 200 by 80, clamped to the minimum side, with
            // the center kept.
            if (!IsArcText && textSize != _textSize)
            {
                Point center = GetCenterPoint();
                double rate = GetDPIScaleX(null, PRINT_DPI);
                Width = Math.Max(MinItemSize.Width, textSize.Width * rate);
                Height = Math.Max(MinItemSize.Height, textSize.Height * rate);
                Canvas.SetLeft(this, center.X - Width / 2);
                Canvas.SetTop(this, center.Y - Height / 2);
            }
            // Updated even for arc text, so a later switch back compares against the latest size.
            _textSize = textSize;
            // Only settings-panel properties reach the template; other changes just resize.
            if (!SettingPropertyNames.Contains(e.PropertyName))
            {
                return;
            }
            // Layout skips undo here; every other listed property records the previous state
            // first.
            UpdateTemplate(e.PropertyName != "Layout");
            SettingPropertyChanged?.Invoke(this, new EventArgs());
        }

        #region アーク状の文字
        /// <summary>
        /// アーク状の文字にする(円形ラベルの外周に沿わせる。元に戻すへの登録は切り替える前に文字設定パネルがする)
        /// </summary>
        public void UpdateArcTemplateMessage(bool isUndo)
        {
            // 選択の切り替え(アーク状の文字を選んだ)では何も変えない
            if (!isUndo)
            {
                return;
            }
            _customTextView.IsArcText = true;
            // Example: radius 150 makes a 300 by 300 item at left 0 and top 0, so it covers the
            // label circle.
            double diameter = _radius * 2;
            if (diameter > 0)
            {
                Width = diameter;
                Height = diameter;
                Canvas.SetLeft(this, _radius - diameter / 2);
                Canvas.SetTop(this, _radius - diameter / 2);
                // 外周をラベルの円にする幅(帯の太さを除く、文字の表示の単位)を持たせ、読み込みや印刷でも同じ円に描く
                diameter /= GetDPIScaleX(null, PRINT_DPI);
                // Example: 300 at a print-DPI scale of 2 becomes 150 text units, minus the band
                // thickness.
                _customTextView.TextWidth = diameter - _customTextView.GetArcThickness(_customTextView.TextSize);
            }
            // Called even when the radius is 0, with a diameter of 0.
            _customTextView.UpdateArcText(diameter);
            // Rotation is cleared and the flags refreshed before the template is written without a
            // new undo entry.
            RotateAngle = 0;
            SetDependencyProperty();
            UpdateTemplate(false);
        }

        /// <summary>
        /// 矩形の文字に戻す(元に戻すへの登録はパネルがする。アーク状の文字だけ。選択の切り替えで矩形の文字に呼ばれたときは何も変えない)
        /// </summary>
        public void UpdateRectangleTemplateMessage()
        {
            // A message without arcInfo is already rectangular and is left untouched.
            if (_templateMessage.arcInfo == null)
            {
                return;
            }
            _customTextView.IsArcText = false;
            // The ring width between the two radii caps the width: radius 150 and center radius 30
            // give 120 wide and 40 high about the current center; a narrower item keeps its size.
            double diameter = _radius - _centerRadius;
            if (diameter > 0 && Width > diameter)
            {
                Point center = GetCenterPoint();
                Width = diameter;
                Height = diameter / 3;
                Canvas.SetLeft(this, center.X - Width / 2);
                Canvas.SetTop(this, center.Y - Height / 2);
            }
            SetDependencyProperty();
            UpdateTemplate(false);
        }
        #endregion

        #region テンプレート
        /// <summary>
        /// 文字の書式を表示から、位置と大きさをこのアイテムから取ってメッセージに反映する
        /// </summary>
        private void UpdateTemplateMessage()
        {
            // Content and formats come from the text view's message; geometry comes from this
            // control.
            var style = _customTextView.TemplateMessage;
            _templateMessage.content = style.content;
            _templateMessage.layout = style.layout;
            _templateMessage.fontInfo = style.fontInfo != null ? new TemplateFontInfo(style.fontInfo) : null;
            _templateMessage.arcInfo = style.arcInfo;
            _templateMessage.horizontalAlignment = style.horizontalAlignment;
            _templateMessage.verticalAlignment = style.verticalAlignment;

            Point center = GetCenterPointInCenterCordinate();
            _templateMessage.CenterX = (float)center.X;
            _templateMessage.CenterY = (float)center.Y;
            _templateMessage.Width = (int)Width;
            _templateMessage.Height = (int)Height;
            // Scale is stored as 1 because Width and Height already hold the displayed size, and
            // both default flags are cleared.
            _templateMessage.scale = 1f;
            _templateMessage.angle = (float)RotateAngle;
            _templateMessage.sizeIsDefault = false;
            _templateMessage.centerIsDefault = false;
        }

        protected override void UpdateTemplate(bool isUndo = true)
        {
            // With isUndo the previous stored item is registered before the message is rebuilt and
            // written.
            if (isUndo)
            {
                RegisterUndoChange();
            }
            UpdateTemplateMessage();
            UpdateTemplateItem(_templateMessage);
        }

        protected override void UpdateTemplateDataCenter()
        {
            // Only the working message's center moves; no undo entry and no write to the stored
            // item happen here.
            Point center = GetCenterPointInCenterCordinate();
            _templateMessage.CenterX = (float)center.X;
            _templateMessage.CenterY = (float)center.Y;
        }

        protected override void UpdateTemplateDataAngle()
        {
            // Angle changes, like scale changes below, rebuild the whole message with undo.
            UpdateTemplate(true);
        }

        protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
            UpdateTemplate(true);
        }

        protected override void UpdateWorkTemplateZIndex()
        {
            _templateMessage.zindex = TemplateItem.zindex;
        }

        public override void DeleteTemplate(CacheDataOption option = CacheDataOption.Remove)
        {
            // Falls back to the working copy when the stored item is not a message; the snapshot
            // and the work space's z-index list are registered before deletion.
            var current = TemplateItem as TemplateMessage ?? _templateMessage;
            var zIndexList = ItemSelectManager.GetInstance().GetItemZindexInSameWorkSpace(current.workSpaceNumber);
            RegisterUndo(ParentEditViewControl?.UndoRemoveDelegateCommand, new TemplateMessage(current), zIndexList);
            TemplateDataManager.DeleteMessage(current);
        }

        public override TemplateItemBase GetCopyTemplateItem()
        {
            var message = new TemplateMessage(_templateMessage);
            // The copy is placed at the default center converted to center coordinates, not at
            // this item's position.
            message.CenterX = (float)ConvertToCenterCordinateX(defaultCenter().X);
            message.CenterY = (float)ConvertToCenterCordinateY(defaultCenter().Y);
            return message;
        }

        public override bool CanCutStatus()
        {
            // Cutting follows removability, so sendee text cannot be cut.
            return IsRemovable;
        }

        /// <summary>
        /// 変更前の状態を元に戻すに登録する
        /// </summary>
        public void RegisterUndoChange(TemplateMessage before)
        {
            // A null snapshot records nothing; otherwise a separate copy is registered.
            if (before == null)
            {
                return;
            }
            RegisterUndo(ParentEditViewControl?.UndoChangeDelegateCommand, new TemplateMessage(before));
        }

        public override void RegisterUndoChange()
        {
            RegisterUndoChange(TemplateItem as TemplateMessage);
        }

        public override void SetVisualPropertyWithoutUndo(TemplateItemBase templateItem)
        {
            var message = templateItem as TemplateMessage;
            if (message == null)
            {
                return;
            }
            // The incoming z-index is not applied directly; the current one is kept and any change
            // goes through MoveZOrder below.
            int zindex = _templateMessage.zindex;
            _templateMessage = new TemplateMessage(message);
            _templateMessage.zindex = zindex;
            // The handler is detached while the message and arc flag are swapped, so notifications
            // they raise neither resize the item nor write the template; the size baseline is
            // re-measured before reattaching.
            _customTextView.PropertyChanged -= CustomTextView_PropertyChanged;
            _customTextView.TemplateMessage = _templateMessage;
            // メッセージにアークの設定がなければ矩形の文字に戻す(TemplateMessageはアークを解かない)
            _customTextView.IsArcText = _templateMessage.arcInfo != null;
            _textSize = MeasuredTextSize;
            _customTextView.PropertyChanged += CustomTextView_PropertyChanged;

            double scale = _templateMessage.scale > 0 ? _templateMessage.scale : 1;
            SetPositionByCenter(this, _templateMessage.CenterX, _templateMessage.CenterY, _templateMessage.Width * scale, _templateMessage.Height * scale);
            RotateAngle = _templateMessage.angle;
            // When the z-order differs, the data manager moves the stored item and the resulting
            // z-index is copied back.
            if (ZOrderIndex != message.zindex)
            {
                TemplateDataManager.MoveZOrder(TemplateItem, message.zindex);
                _templateMessage.zindex = TemplateItem.zindex;
            }
            SetDependencyProperty();
            UpdateTemplateItem(_templateMessage);
        }

        public override void MoveToLower()
        {
            if (!CanZIndexDown)
            {
                return;
            }
            // Snapshot before moving; undo is registered only if the z-index actually changed.
            var before = new TemplateMessage(TemplateItem as TemplateMessage);
            TemplateDataManager.MoveToLower(TemplateItem);
            if (before.zindex != TemplateItem.zindex)
            {
                RegisterUndoChange(before);
            }
        }

        public override void MoveToUpper()
        {
            if (!CanZIndexUp)
            {
                return;
            }
            // As in MoveToLower, an undo entry is made only when the move changed the z-index.
            var before = new TemplateMessage(TemplateItem as TemplateMessage);
            TemplateDataManager.MoveToUpper(TemplateItem);
            if (before.zindex != TemplateItem.zindex)
            {
                RegisterUndoChange(before);
            }
        }
        #endregion
    }
}
