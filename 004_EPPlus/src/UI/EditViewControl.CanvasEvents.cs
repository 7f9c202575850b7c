/*
 * Handles the edit view's canvas interaction: changing the template background with an undo entry,
 * clearing focus and selection, routing mouse clicks on the output canvas to items, dragging the
 * root canvas within a computed range, and drag-based range selection. Disk labels get special hit
 * testing, where a click is resolved to an item by distance and angle from the item's centre, and
 * arc text is matched against its angular span and ring band. Range selection shares the flags
 * _isRangeSelectionState and _isRangeSelectionDrag, the start and end points and
 * _rangeSelectionPurpose. It starts from RequestAddItemWithRangeSelection or from a preview
 * mouse-down off any item, grows on mouse move, and on mouse-up either multi-selects items or adds
 * one text or shape item. It then ends and reports its outcome through
 * RangeSelectionStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using EPPlus.Data;
using EPPlus.UI;
using EPPlus.Util;
using EPPlus.Views;
using System.Runtime.CompilerServices;

namespace EPPlus.UI
{
    /// <summary>
    /// EditViewControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EditViewControl
    {

        #region Methods
        /// <summary>
        /// Records the current background for undo, clears the data field that belongs to the old
        /// pattern type, and writes the new type and its data before redrawing. A null argument
        /// returns to the default background. Any other argument applies only when template data
        /// exists and CanSpecifyBackgroundColor is true. Type codes used here are "C" for a colour,
        /// "D" for a bundled pattern and "O" for a user image.
        /// </summary>
        public void ChangeBackgroundPattern(BackgroundPatternBase background)
        {
            // 同一の背景色を指定された場合は処理しない
            if (this.CheckSameBackgroud(background))
            {
                // Returning before UndoRegistrationForBackground means re-selecting the current
                // background adds no undo entry.
                return;
            }

            // Null when no template data manager is set.
            TemplateData templateData = this._templateDataManager?.Data;

            // (ユーザ設定)背景色を解除
            if (background == null)
            {
                // Undo must be recorded before patternColor and type are overwritten, because
                // UndoRegistrationForBackground rebuilds the previous background from exactly
                // these fields.
                this.UndoRegistrationForBackground(templateData);
                templateData.backgroundData.backgroundPattern.patternColor = null;
                // The cleared state is type "C" with no pattern colour; CheckSameBackgroud then
                // treats a later null request as a repeat when a canvas brush already equals
                // DEFAULT_BACKGROUND_COLOR.
                templateData.backgroundData.backgroundPattern.type = "C";
                foreach (var canvas in this.EditCanvasList)
                {
                    // Each edit canvas loses its own brush, so only what UpdateBackgroundPattern
                    // draws on OutputCanvas remains visible.
                    canvas.Background = null;
                }

                // The null path leaves the Redo history untouched; only the non-null path below
                // clears it.
                UpdateBackgroundPattern(OutputCanvas, _templateDataManager);
                return;
            }

            // Templates that do not allow a background are left unchanged, and no undo entry is
            // added.
            if (templateData == null || !(templateData.CanSpecifyBackgroundColor))
            {
                return;
            }

            // The missing containers are created first, because UndoRegistrationForBackground and
            // the assignments below dereference both levels without null checks.
            if (templateData.backgroundData == null)
            {
                templateData.backgroundData = new TemplateBackgndData();
            }

            if (templateData.backgroundData.backgroundPattern == null)
            {
                templateData.backgroundData.backgroundPattern = new TemplateBackgndPattern();
            }

            foreach (var canvas in this.EditCanvasList)
            {
                 canvas.Background = null;
            }

            // The old type is read before undo registration and before the new type is written, so
            // that only the field belonging to the previous kind is cleared. originalImagePath is
            // not cleared here; only the two image branches write it.
            string beforeType = templateData.backgroundData.backgroundPattern.type;
            this.UndoRegistrationForBackground(templateData);
            // A null or unrecognised old type matches no case, and nothing is cleared.
            switch (beforeType)
            {
                case "C":
                    {
                        templateData.backgroundData.backgroundPattern.patternColor = null;
                        break;
                    }
                case "D":
                    {
                        templateData.backgroundData.backgroundPattern.patternName = null;
                        break;
                    }
                case "O":
                    {
                        templateData.backgroundData.backgroundPattern.customImage = null;
                        break;
                    }
            }

            // SolidColorBackgroundPattern and UserColor both produce type "C" and store their
            // colour through the BackgroundColor property. Any other subclass matches no branch,
            // so the old type's field stays cleared and the type is unchanged.
            if (background is SolidColorBackgroundPattern)
            {
                // (ユーザ設定)背景色
                SolidColorBackgroundPattern colorBackground = background as SolidColorBackgroundPattern;
                if (colorBackground != null)
                {
                    templateData.backgroundData.backgroundPattern.type = "C";
                    templateData.BackgroundColor = colorBackground.Color;
                }
            }
            else if (background is UserColor)
            {
                // ユーザ色
                UserColor colorBackground = background as UserColor;
                if (colorBackground != null)
                {
                    templateData.backgroundData.backgroundPattern.type = "C";
                    templateData.BackgroundColor = colorBackground.Color;
                }
            }
            else if (background is BackgroundPattern)
            {
                // デフォルト背景
                BackgroundPattern colorBackground = background as BackgroundPattern;
                if (colorBackground != null)
                {
                    // The full path is kept for later comparison and undo, while patternName keeps
                    // only the file name; for example, "bg\Flowers\rose.png" stores patternName
                    // "rose.png".
                    templateData.backgroundData.backgroundPattern.originalImagePath = colorBackground.BgPatternFilePath;
                    string patternName = System.IO.Path.GetFileName(colorBackground.BgPatternFilePath);
                    templateData.backgroundData.backgroundPattern.type = "D";
                    templateData.backgroundData.backgroundPattern.patternName = patternName;
                }
            }
            else if (background is OriginalBackgroundPattern)
            {
                // オリジナル背景
                OriginalBackgroundPattern colorBackground = background as OriginalBackgroundPattern;
                if (colorBackground != null)
                {
                    templateData.backgroundData.backgroundPattern.originalImagePath = colorBackground.BgPatternFilePath;
                    // For a user image, customImage records only the file name, and the full path
                    // stays in originalImagePath.
                    templateData.backgroundData.backgroundPattern.type = "O";

                    string patternName = System.IO.Path.GetFileName(colorBackground.BgPatternFilePath);
                    templateData.backgroundData.backgroundPattern.customImage = new TemplatePhoto()
                    {
                        imageName = patternName,
                    };
                }
            }

            //背景の操作は Redo の対象ではない
            ProjectManager.GetInstance().RedoManager.Clear();

            // 画面の背景を変更
            UpdateBackgroundPattern(OutputCanvas, _templateDataManager);
        }

        /// <summary>
        /// 同じ背景を禁止する
        /// </summary>
        private bool CheckSameBackgroud(BackgroundPatternBase background)
        {
            // 背景が存在していないのはデフォルトの背景色が適用されるので
            // デフォルトの背景色と同じにした場合は処理しない
            if (background == null)
            {
                // A null request counts as a repeat when an edit canvas already shows the default
                // colour. Otherwise it is a repeat only when the stored type matches the requested
                // kind and the colour or file path is equal. A type mismatch or an unknown
                // subclass yields false, so the change goes ahead.
                return this.IsDefaultBackGroundEditCanvas();
            }

            bool isSame = false;
            // This is null when the data, the background data or the pattern is missing; then none
            // of the type tests match and the result is false.
            string currentType = _templateDataManager?.Data.backgroundData?.backgroundPattern?.type;
            if (background is SolidColorBackgroundPattern)
            {
                if (currentType == "C")
                {
                    SolidColorBackgroundPattern solidColorBackground = background as SolidColorBackgroundPattern;
                    // The colour is compared with templateData.BackgroundColor rather than with
                    // the stored patternColor directly.
                    isSame = this.IsSameBackgroundColor(solidColorBackground.Color);
                }
            }
            else if (background is UserColor)
            {
                if (currentType == "C")
                {
                    UserColor colorBackground = background as UserColor;
                    isSame = this.IsSameBackgroundColor(colorBackground.Color);
                }
            }
            else if (background is BackgroundPattern)
            {
                if (currentType == "D")
                {
                    BackgroundPattern patternBackground = background as BackgroundPattern;
                    // Both image kinds compare the full path stored in originalImagePath, not
                    // patternName or customImage.
                    isSame = this.IsSameBackgroundImagePath(patternBackground.BgPatternFilePath);
                }
            }
            else if (background is OriginalBackgroundPattern)
            {
                if (currentType == "O")
                {
                    OriginalBackgroundPattern patternBackground = background as OriginalBackgroundPattern;
                    isSame = this.IsSameBackgroundImagePath(patternBackground.BgPatternFilePath);
                }
            }

            return isSame;
        }

        /// <summary>
        /// 編集画面の背景が、デフォルトの背景カラーと同色かを判断する
        /// </summary>
        /// <returns></returns>
        private bool IsDefaultBackGroundEditCanvas()
        {
            // Returns true as soon as any canvas has a SolidColorBrush of exactly
            // DEFAULT_BACKGROUND_COLOR. Null or non-solid brushes are skipped, and an empty canvas
            // list gives false.
            foreach (var canvas in this.EditCanvasList)
            {
                SolidColorBrush brush = canvas.Background as SolidColorBrush;
                if (brush != null && TemplateData.DEFAULT_BACKGROUND_COLOR == brush.Color)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// False when there is no template data or BackgroundColor is null; otherwise the result is
        /// plain Color equality with the requested colour.
        /// </summary>
        private bool IsSameBackgroundColor(Color color)
        {
            TemplateData templateData = this._templateDataManager?.Data;

            Color? currentColor = templateData?.BackgroundColor;
            if (!currentColor.HasValue)
            {
                return false;
            }

            if (!(color == currentColor.GetValueOrDefault()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty requested path or an empty stored path never counts as a match. string.Equals
        /// is ordinal and case-sensitive, so "rose.png" and "ROSE.png" differ.
        /// </summary>
        private bool IsSameBackgroundImagePath(string backgroundImagePath)
        {
            if (string.IsNullOrEmpty(backgroundImagePath))
            {
                return false;
            }

            TemplateData templateData = this._templateDataManager?.Data;

            string currentPath = templateData.backgroundData?.backgroundPattern?.originalImagePath;
            if (string.IsNullOrEmpty(currentPath))
            {
                return false;
            }

            if (!backgroundImagePath.Equals(currentPath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pushes an undo entry that re-applies the background currently stored, rebuilt as the
        /// matching BackgroundPatternBase subclass for UndoBackgroundChangeCommand. A null or
        /// unknown type registers nothing. backgroundData and backgroundPattern must already be
        /// non-null.
        /// </summary>
        private void UndoRegistrationForBackground(TemplateData templateData)
        {
            string beforeType = templateData.backgroundData.backgroundPattern.type;
            switch (beforeType)
            {
                case "C":
                    {
                        // For a colour, the entry is built from BackgroundColor, the value that
                        // IsSameBackgroundColor also reads.
                        SolidColorBackgroundPattern solidColorBackground = new SolidColorBackgroundPattern(templateData.BackgroundColor);
                        ProjectManager.GetInstance().UndoManager.UndoRegistration<UndoRedoBackgroundChangeCommandArgs>(UndoBackgroundChangeCommand, new UndoRedoBackgroundChangeCommandArgs(solidColorBackground));
                        return;
                    }
                case "D":
                    {
                        // A bundled pattern is rebuilt with its category, taken from the name of
                        // the folder that holds the file.
                        BackgroundPattern patternBackground = new BackgroundPattern(templateData.backgroundData.backgroundPattern.originalImagePath, GetBackgroundPatternCategoryId(templateData.backgroundData.backgroundPattern.originalImagePath));
                        ProjectManager.GetInstance().UndoManager.UndoRegistration<UndoRedoBackgroundChangeCommandArgs>(UndoBackgroundChangeCommand, new UndoRedoBackgroundChangeCommandArgs(patternBackground));
                        return;
                    }
                case "O":
                    {
                        OriginalBackgroundPattern patternBackground = new OriginalBackgroundPattern(templateData.backgroundData.backgroundPattern.originalImagePath);
                        ProjectManager.GetInstance().UndoManager.UndoRegistration<UndoRedoBackgroundChangeCommandArgs>(UndoBackgroundChangeCommand, new UndoRedoBackgroundChangeCommandArgs(patternBackground));
                        return;
                    }
            }
        }

        /// <summary>
        /// 絵柄のカテゴリ(絵柄ファイルのあるフォルダ名)
        /// </summary>
        private static string GetBackgroundPatternCategoryId(string bgPatternFilePath)
        {
            // For "bg\Flowers\rose.png", the directory is "bg\Flowers" and the result is
            // "Flowers".
            return System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(bgPatternFilePath));
        }

        /// <summary>
        /// Focus is moved off the control before items are unselected.
        /// </summary>
        public void ClearItemSelection()
        {
            // フォーカスを編集画面から外す
            GetFocus();

            // アイテムの選択を全て解除
            UnselectAllItems();
        }

        // 編集画面のフォーカスを外す関数
        private void GetFocus()
        {
            // "S" and "E" mark entry and exit in the log.
            _logUtil.I("S");

            // The enclosing page handles focus itself when there is one. Otherwise, clearing the
            // window's focused element and giving keyboard focus to the window moves focus off any
            // element inside this control.
            PageBase parentPage = VisualUtil.FindVisualParent<PageBase>(this);
            if (parentPage != null)
            {
                parentPage.GetFocus();
            }
            else
            {
                Window w = VisualUtil.FindVisualParent<Window>(this);
                if (w != null)
                {
                    FocusManager.SetFocusedElement(w, null);
                    Keyboard.Focus(w);
                }
            }
            _logUtil.I("E");
        }

        #endregion

        #region Events

        /// <summary>
        /// The check compares the exact runtime type, so clicks that originate on a plain Canvas
        /// keep the selection, while clicks on anything else, including Canvas subclasses, clear
        /// it.
        /// </summary>
        private void EditViewControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource.GetType() != typeof(Canvas))
            {
                //全ての選択を解除する
                this.ClearItemSelection();
            }
        }

        /// <summary>
        /// An element counts as an item when e.Source is named "editViewItemBase". A click
        /// elsewhere clears the selection and returns before the exit log line. A click on an item
        /// hands the click count to the item's single- and double-click handlers.
        /// </summary>
        private void OutputCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _logUtil.I("S");

            //フォーカスを画面から外す
            GetFocus();

            //全ての選択を解除する
            FrameworkElement fe = (e.Source as FrameworkElement);
            if (fe.Name != "editViewItemBase")
            {
                this.UnselectAllItems();
                return;
            }
            else
            {
                //選択したItemの処理を呼び出す
                EditViewItemBase item = e.Source as EditViewItemBase;

                //マウスのクリックが中心座標から行われた場合はそのアイテムのIFを呼ばない
                if (!(e is DiskCenterCanvasMouseButtonEventArgs)
                    && item is TextEditView
                    && (item as TextEditView).IsArcText
                    )
                {
                    // A real click on arc text is resolved again by the disk hit test, which may
                    // pick a different item under the cursor. The synthesized
                    // DiskCenterCanvasMouseButtonEventArgs it raises fails this check and so comes
                    // through to the normal path without looping.
                    this.DiskCenterCanvas_MouseLeftButtonDown(sender, e);
                    return;
                }

                // The selection state before this click is kept for MouseLeftButtonUp, which
                // passes it to OnEditViewItemClicked.
                this._wasSelected = item.IsSelected;

                //シングルクリックで文字を修正可能にする
                if (e.ClickCount == 1)
                {
                    // Every press with ClickCount 1 enters single-click editing, including the
                    // first press of a double-click.
                    item.SingleClickEditView(this.GetOwnerWindow());
                }

                //最初にシングルクリック、その後ダブルクリックが起こる
                if (e.ClickCount == 2 && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                {
                    // A double-click with Ctrl held does not open double-click editing.
                    item.DoubleClickEditView(this.GetOwnerWindow());
                }

                // Marking the event handled stops handlers further along the route from acting on
                // the same click.
                e.Handled = true;
            }

            _logUtil.I("E");
        }

        private void OutputCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is EditViewItemBase)
            {
                EditViewItemBase item = e.Source as EditViewItemBase;
                // Listeners receive the item and whether it was already selected when the button
                // went down, not its state after the click.
                this.OnEditViewItemClicked?.Invoke(item, this._wasSelected);
            }
        }

        /// <summary>マウスカーソルの位置を保存</summary>
        private void OutputCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // The position is in OutputCanvas coordinates, the same space used by the range
            // selection points.
            this.CurrentMouseCursolPoint = e.GetPosition(this.OutputCanvas);
        }

        /// <summary>
        /// Finds the topmost item under a click on a disk label. Only direct visual children of
        /// OutputCanvas that are EditViewItemBase are tested, from the last child to the first.
        /// Each candidate is tested by taking the click's distance and angle from the item's
        /// centre, undoing the item's rotation, and checking the item's rectangle. Arc text must
        /// also fall inside its angular span and text ring. A match receives a synthesized
        /// mouse-down, and the original event is marked handled.
        /// </summary>
        private void DiskCenterCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _logUtil.I("S");

            //中心部分がクリックされた場合のみ処理
            if (!IsDiskLabel)
            {
                // Non-disk labels are ignored here.
                _logUtil.I("(!IsDiskLabel) 【 return 】");
                return;
            }

            // The clicked point in OutputCanvas coordinates; the name center refers to the point
            // from which distances and angles are measured.
            Point center = e.GetPosition(OutputCanvas);

            //キャンバス内の部品を全て取得
            Canvas c = OutputCanvas;
            var query = new List<EditViewItemBase>();
            // Direct children only; items nested deeper inside OutputCanvas are not considered.
            var children = VisualTreeHelper.GetChildrenCount(c);
            for (var i = 0; i < children; i++)
            {
                var child = VisualTreeHelper.GetChild(c, i);
                if (child != null && child is EditViewItemBase)
                {
                    query.Add(child as EditViewItemBase);
                }
            }
            // Z順 高いものが手前なので降順に 
            query.Reverse();

            // Stays null when no item contains the click, and then the event is left unhandled.
            EditViewItemBase selectControl = null;
            foreach (var item in query)
            {
                //アイテムのRectを取得
                Point topLeft = item.GetTopLeftPoint();
                // Built from the item's top-left corner and its unrotated Width and Height.
                Rect itemRect = new Rect(topLeft.X, topLeft.Y,
                    item.Width,
                    item.Height
                    );

                Point itemCenter = item.GetCenterPoint();

                // Distance from the click to the item's centre, reused for the rotated point and
                // for the arc-text ring test.
                double cursolDistance = Math2D.GetDistance(center, itemCenter);

                //アイテムの回転角度
                double itemAngle = item.RotateAngle % 360d;

                //円グラフの中心座標からマウスカーソルへの角度を求める
                //Math.Atan2はx=0の場合に値をとらない、そのため、90度(Radian:Pi/2)を加えて対処する
                double cursolAngle = (Math2D.R2D(Math2D.GetRadian(center, itemCenter)) - 90d);
                // The angle is normalised upwards by 360, so for example -45 becomes 315.
                cursolAngle = cursolAngle >= 0 ? cursolAngle : cursolAngle + 360d;

                //中心座標から円外周部の座標(アイテムの座標)を求める
                Point point = new Point(cursolDistance * Math.Cos(Math2D.D2R((cursolAngle + 270) % 360))
                    * Math.Cos(Math2D.D2R(-itemAngle))
                    - cursolDistance * Math.Sin(Math2D.D2R((cursolAngle + 270) % 360))
                    * Math.Sin(Math2D.D2R(-itemAngle))
                    + itemCenter.X
                    , cursolDistance * Math.Cos(Math2D.D2R((cursolAngle + 270) % 360))
                    * Math.Sin(Math2D.D2R(-itemAngle))
                    + cursolDistance * Math.Sin(Math2D.D2R((cursolAngle + 270) % 360))
                    * Math.Cos(Math2D.D2R(-itemAngle))
                    + itemCenter.Y
                    );

                if (itemRect.Contains(point))
                {
                    if (item is TextEditView && (item as TextEditView).IsArcText)
                    {
                        TextEditView exControl = (TextEditView)item;
                        // The visible span is 360 minus the gap between StartAngle and EndAngle,
                        // and is inverted text takes the gap itself. For example, Start 30 and End
                        // 120 give a gap of 90, so the span is 270, or 90 when inverted.
                        double displayAngle = ((360d - (exControl.StartAngle <= exControl.EndAngle
                            ? exControl.EndAngle - exControl.StartAngle
                            : exControl.StartAngle - exControl.EndAngle)));
                        if (exControl.IsInvert)
                        {
                            displayAngle = (360d - displayAngle);
                        }

                        if (!exControl.IsInvert)
                        {
                            // The span starts at StartAngle plus the item rotation, modulo 360.
                            // For example, Start 300, span 330 and rotation 0 give 300 to 630; a
                            // cursor at 10 is moved to 370 and so falls inside.
                            double startAngle = ((exControl.StartAngle + itemAngle) % 360);
                            double endAngle = (startAngle + displayAngle);

                            if (endAngle >= 360 && cursolAngle < startAngle)
                            {
                                cursolAngle += 360;
                            }

                            if (startAngle <= cursolAngle && cursolAngle <= endAngle)
                            {
                                //位置情報から含まれているかを確認
                                if (exControl.Width / 2 >= cursolDistance
                                    && cursolDistance >= exControl.Width / 2 - exControl.TextBlockHeight)
                                {
                                    selectControl = item;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Inverted text measures its span from EndAngle instead of StartAngle,
                            // using the same wrap-around rule.
                            double startAngle = ((exControl.EndAngle + itemAngle) % 360);
                            double endAngle = (startAngle + displayAngle);

                            if (startAngle + displayAngle >= 360 && cursolAngle < startAngle)
                            {
                                cursolAngle += 360;
                            }

                            if (endAngle >= cursolAngle && cursolAngle >= startAngle)
                            {
                                //位置情報から含まれているかを確認
                                if (exControl.Width / 2 >= cursolDistance
                                    && cursolDistance >= exControl.Width / 2 - exControl.TextBlockHeight)
                                {
                                    selectControl = item;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-arc items match on the rectangle test alone, and the first match in
                        // topmost-first order wins.
                        selectControl = item;
                        break;
                    }
                }
            }

            if (selectControl != null)
            {
                // 丸を中心としてクリックしたら、最初のテキストにクリックした事として扱う
                // e.Handled = false はタイミングが後なのでもう一度発生させたほうが良さそう
                MouseButtonEventArgs ea = new DiskCenterCanvasMouseButtonEventArgs(Mouse.PrimaryDevice, e.Timestamp, MouseButton.Left);
                ea.RoutedEvent = Mouse.MouseDownEvent;

                //アイテム選択を処理する
                selectControl.RaiseEvent(ea);

                //ダブルクリックで文字を修正可能にする
                if (e.ClickCount == 2)
                {
                    // Double-click editing is opened here from the original event's click count.
                    selectControl.DoubleClickEditView(this.GetOwnerWindow());
                }

                // Marking it handled keeps the original click from also acting on whatever lay
                // under it.
                e.Handled = true;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// ルートキャンパスのマウス左クリック処理
        /// </summary>
        /// <param name="sender">イベント生起源</param>
        /// <param name="e">イベント</param>
        private void RootCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts dragging the root canvas when no range selection is active. It records the
            // press point relative to the sender, captures the mouse so moves and release still
            // arrive outside it, and computes the bounds within which the canvas may be moved.
            _logUtil.I("S");

            UIElement el = sender as UIElement;
            if (el != null)
            {
                _logUtil.I("(el != null)");

                if (!this._isRangeSelectionState)
                {
                    // ドラッグ範囲選択中はドラッグストップ
                    this._isRootCanvasDrag = true;
                    this._rootCanvasDragBasePoint = e.GetPosition(el);
                    el.CaptureMouse();

                    //ドラッグ移動可能領域を取得
                    this._rootCanvasMovableRange = this.GetRootCanvasMovableRange();
                }
            }

            _logUtil.I("E");
        }

        //ルートキャンバスのマウス左離し処理
        private void RootCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _logUtil.I("S");

            UIElement el = sender as UIElement;
            // Capture is released only when a drag was started, which is when it was taken.
            if (this._isRootCanvasDrag)
            {
                el.ReleaseMouseCapture();
                this._isRootCanvasDrag = false;
            }

            _logUtil.I("E");
        }

        //ルートキャンバスのマウス動き処理
        private void RootCanvas_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Copies each item's template zindex onto its ZOrderIndex on every edit canvas. Children
        /// that are not EditViewItemBase, and items with no TemplateItem, keep their current order.
        /// </summary>
        private void TemplateDataManager_ZIndexChanged(object sender, EventArgs e)
        {
            _logUtil.I("S");

            //Z順が変更されたのでキャンバス内のアイテムの順を変更する
            foreach (var canvas in this.EditCanvasList)
            {
                foreach (var item in canvas.Children)
                {
                    EditViewItemBase editItem = item as EditViewItemBase;
                    if (editItem != null && editItem.TemplateItem != null)
                    {
                        editItem.ZOrderIndex = editItem.TemplateItem.zindex;
                    }
                }
            }

            _logUtil.I("E");
        }

        #endregion
        /// <summary>
        /// Returns the first item, over canvases and children in order, whose ItemId equals the
        /// argument ordinally. Items with a null ItemId never match, and null is returned when
        /// nothing matches or there are no canvases.
        /// </summary>
        public EditViewItemBase GetEditViewItem(string ItemId)
        {
            //ビューに表示している部品がない場合は
            if (EditCanvasList == null || EditCanvasList.Count == 0)
                return null;
            
            _logUtil.I("S");

            //キャンバスからIdがテンプレートと同じ部品を探す
            foreach (var canvas in this.EditCanvasList)
            {
                foreach (var item in canvas.Children)
                {
                    EditViewItemBase editItem = item as EditViewItemBase;
                    if (editItem != null
                        && editItem.ItemId!= null
                        && editItem.ItemId.Equals(ItemId))
                    {
                        _logUtil.I("【 return 】");
                        return editItem;
                    }
                }
            }

            _logUtil.I("E");
            return null;
        }

        /// <summary>
        /// ルートキャンバスの移動可能領域を計算
        /// </summary>
        /// <returns></returns>
        private Rect GetRootCanvasMovableRange()
        {
            // Computes how far the root canvas may be offset in each direction, based on how much
            // the scaled canvas plus a 20-pixel margin on each side exceeds RootGrid. The overflow
            // is converted to canvas units by locationAdjust. Example: RootGrid width 800, viewbox
            // width 500, Scale 2 and canvas width 1000 give 1040 on screen and locationAdjust 2,
            // so X is -240 and Width is 480. A dimension that fits stays at 0, meaning no
            // movement.
            _logUtil.I("S");

            Rect movableRange = new Rect(0, 0, 0, 0);

            double parentWidth = RootGrid.ActualWidth;
            double parentHeight = RootGrid.ActualHeight;
            double canvasActualWidth = EditViewbox.ActualWidth * this._canvasRectInfo.Scale;
            double canvasActualHeight = EditViewbox.ActualHeight * this._canvasRectInfo.Scale;

            double locationAdjust = _canvasRectInfo.Width / EditViewbox.ActualWidth;

            // 4辺、 20 px  づつ、ゆとりを持たせる
            double edgeAllowance = 20;

            canvasActualWidth += (edgeAllowance * 2);
            canvasActualHeight += (edgeAllowance * 2);

            if (parentWidth < canvasActualWidth)
            {
                movableRange.X = (canvasActualWidth - parentWidth) / 2 * locationAdjust * -1;
                movableRange.Width = (canvasActualWidth - parentWidth) * locationAdjust;
            }

            if (parentHeight < canvasActualHeight)
            {
                movableRange.Y = (canvasActualHeight - parentHeight) / 2 * locationAdjust * -1;
                movableRange.Height = (canvasActualHeight - parentHeight) * locationAdjust;
            }

            _logUtil.I("S");
            return movableRange;
        }

        /// <summary>
        /// Any active range selection is cancelled first, with a Canceled notice, and then the
        /// stamp dialog is closed.
        /// </summary>
        internal void CancelOperation()
        {
            _logUtil.I("S");

            // 範囲選択中なら中止
            this.AbortRangeSelection();

            // スタンプボード（ダイアログ）がオープン中なら中止
            this.CloseStampDialog();

            _logUtil.I("E");
        }

        /// <summary>
        /// The purpose is stored before the selection starts because mouse-up reads it to decide
        /// between multi-select and adding an item. Only ShapeLine draws a line guide; every other
        /// purpose draws the rectangle.
        /// </summary>
        internal void RequestAddItemWithRangeSelection(RangeSelectionPurposes purpose)
        {
            this._rangeSelectionPurpose = purpose;

            bool isLine = (this._rangeSelectionPurpose == RangeSelectionPurposes.ShapeLine);
            this.StartRangeSelection(isLine);

            if (this.RangeSelectionStatusChanged != null)
            {
                this.RangeSelectionStatusChanged.Invoke(this, new RangeSelectionStatusChangedEventArgs(this._rangeSelectionPurpose, RangeSelectionStatusChangedEventArgs.Statuses.Started));
            }
        }

        /// <summary>
        /// Enters selection mode with an empty guide: the rectangle size is zeroed and the line
        /// points cleared, so the mouse-up check for fewer than two points can tell whether any
        /// move was drawn. Copy, cut, paste and undo are disabled until EndRangeSelection. The drag
        /// flag is not touched here, so a drag already begun by the caller survives.
        /// </summary>
        private void StartRangeSelection(bool isLine = false)
        {
            this.RangeSelectionView.Cursor = Cursors.Cross;
            this._isRangeSelectionValid = false;
            this._isRangeSelectionState = true;

            this.RangeSelectionRect.Width = 0.0;
            this.RangeSelectionRect.Height = 0.0;

            this.RangeSelectionLine.Points.Clear();

            this.RangeSelectionRect.Visibility = (!isLine ? Visibility.Visible : Visibility.Collapsed);
            this.RangeSelectionLine.Visibility = (isLine ? Visibility.Visible : Visibility.Collapsed);

            this.CanCopy = false;
            this.CanCut = false;
            this.CanPaste = false;
            this.CanUndo = false;
        }

        /// <summary>
        /// Leaves selection mode and hides both guides. Mouse capture on RangeSelectionView is
        /// released only while a drag is still flagged. All four edit commands are set back to
        /// enabled, whatever they were before the selection started.
        /// </summary>
        private void EndRangeSelection()
        {
            this.RangeSelectionView.Cursor = Cursors.Arrow;
            this._isRangeSelectionValid = false;
            this._isRangeSelectionState = false;

            if (this._isRangeSelectionDrag)
            {
                this._isRangeSelectionDrag = false;

                if (this.RangeSelectionView.IsMouseCaptured)
                {
                    this.RangeSelectionView.ReleaseMouseCapture();
                }
            }

            this.RangeSelectionRect.Visibility = Visibility.Collapsed;
            this.RangeSelectionLine.Visibility = Visibility.Collapsed;

            this.CanCopy = true;
            this.CanCut = true;
            this.CanPaste = true;
            this.CanUndo = true;
        }

        /// <summary>
        /// Does nothing outside selection mode. Otherwise it ends the selection and reports
        /// Canceled with the purpose that was active.
        /// </summary>
        private void AbortRangeSelection()
        {
            if (this._isRangeSelectionState)
            {
                this.EndRangeSelection();
                if (this.RangeSelectionStatusChanged != null)
                {
                    this.RangeSelectionStatusChanged.Invoke(this, new RangeSelectionStatusChangedEventArgs(this._rangeSelectionPurpose, RangeSelectionStatusChangedEventArgs.Statuses.Canceled));
                }
            }
        }

        /// <summary>
        /// Three cases apply. In selection mode without a drag, the drag begins at the press point.
        /// During a drag, the press is swallowed. Outside selection mode, a press on anything not
        /// named "editViewItemBase" starts a multi-select. Presses on items are left unhandled, so
        /// the item handlers still receive them.
        /// </summary>
        private void RangeSelectionView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _logUtil.I("S");

            UIElement el = sender as UIElement;

            // The drag starts in OutputCanvas coordinates with the mouse captured by the sender,
            // so later moves and the release still arrive here.
            Action InitRangeSelectionVisual = () =>
             {
                 this._isRangeSelectionDrag = true;
                 this._rangeSelectionStartPoint = e.GetPosition(this.OutputCanvas);
                 el.CaptureMouse();

                 this.RangeSelectionRect.Width = 0;
                 this.RangeSelectionRect.Height = 0;
             };

            if (el != null)
            {
                _logUtil.I("(el != null)");

                FrameworkElement fe = e.Source as FrameworkElement;
                if (this._isRangeSelectionState && !this._isRangeSelectionDrag)
                {
                    InitRangeSelectionVisual();
                }
                else if (this._isRangeSelectionState && this._isRangeSelectionDrag)
                {
                    //Nothing to do
                    e.Handled = true;
                }
                else if (fe != null && fe.Name != "editViewItemBase")
                {
                    //部品以外の場所から範囲選択による複数選択を開始する
                    this._rangeSelectionPurpose = RangeSelectionPurposes.MultiSelect;

                    // The visuals are initialised before StartRangeSelection; the selection resets
                    // the guide sizes again but keeps the drag flag set here.
                    InitRangeSelectionVisual();

                    this.StartRangeSelection();
                }
            }

            _logUtil.I("E");
        }

        private void RangeSelectionView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _logUtil.I("S");

            UIElement el = sender as UIElement;
            if (el == null)
            {
                _logUtil.I("E");
                return;
            }

            if (this._isRangeSelectionState)
            {
                // Fewer than two line points means no move was drawn, so the end point collapses
                // to the start and a zero-size guide is drawn. This must happen before the drag
                // flag is cleared below, because RedrawRangeSelectionElement returns early when no
                // drag is active.
                if (this.RangeSelectionLine.Points.Count < 2)
                {
                    this._rangeSelectionEndPoint = this._rangeSelectionStartPoint;
                    this.RedrawRangeSelectionElement(true);
                }

                this._isRangeSelectionDrag = false;

                bool completed = false;
                if (this._rangeSelectionPurpose == RangeSelectionPurposes.MultiSelect)
                {
                    // Rect built from two corners normalises them, so dragging up or to the left
                    // gives the same rectangle.
                    var items = this.GetItemInRect(this.OutputCanvas, new Rect(this._rangeSelectionStartPoint, this._rangeSelectionEndPoint));
                    if (items != null
                        && items.Count > 0
                        )
                    {
                        //範囲内に存在しているアイテムを選択する
                        var selectItems = new List<EditViewItemBase>();
                        foreach (var item in items)
                        {
                            // Items that are not selectable, or that refuse multi-selection, are
                            // left out even when they lie inside the range.
                            if (!item.IsSelectable || !item.CanMultiSelect)
                            {
                                continue;
                            }

                            selectItems.Add(item);
                        }

                        if (selectItems != null
                            && selectItems.Count > 0
                            )
                        {
                            // Only items in the lowest workspace number are selected. For example,
                            // items in workspaces 2, 1 and 1 select just the two in workspace 1.
                            int firstSelectWorkSpace = selectItems.OrderBy(num => num.WorkSpaceNumber).First().WorkSpaceNumber;

                            //ワークスペース番号が最も小さいアイテムだけを選択する
                            foreach (var selectItem in selectItems)
                            {
                                if (firstSelectWorkSpace == selectItem.WorkSpaceNumber)
                                {
                                    selectItem.SelectItem(true);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only the add-item purposes can report an added item. A multi-select always
                    // reports none, even when it selected items.
                    completed = this.AddItemForAfterRangeSelection();
                }

                // The drag flag is already cleared, so EndRangeSelection would not release
                // capture; it is released here instead.
                if (el.IsMouseCaptured)
                {
                    el.ReleaseMouseCapture();
                }

                this.EndRangeSelection();

                if (this.RangeSelectionStatusChanged != null)
                {
                    // AddedItemAndEnded is reported only when an item was actually added; every
                    // other outcome reports NoAddedItemAndEnded.
                    RangeSelectionStatusChangedEventArgs.Statuses status = (completed) ? RangeSelectionStatusChangedEventArgs.Statuses.AddedItemAndEnded : RangeSelectionStatusChangedEventArgs.Statuses.NoAddedItemAndEnded;
                    this.RangeSelectionStatusChanged.Invoke(this, new RangeSelectionStatusChangedEventArgs(this._rangeSelectionPurpose, status));
                }
            }

            _logUtil.I("E");
        }

        private void RangeSelectionView_MouseMove(object sender, MouseEventArgs e)
        {
            // The end point is tracked only while a drag is active, read from the current mouse
            // position in OutputCanvas coordinates.
            if (this._isRangeSelectionDrag)
            {
                this._rangeSelectionEndPoint = Mouse.GetPosition(this.OutputCanvas);
                this.RedrawRangeSelectionElement(true);
            }
        }

        /// <summary>
        /// Draws both guides from the start and end points; the caller's visibility settings decide
        /// which one shows. Nothing is drawn without an active drag. Without force, the guides are
        /// redrawn only when the line already has points.
        /// </summary>
        private void RedrawRangeSelectionElement(bool force = false)
        {
            if (this._isRangeSelectionDrag == false)
            {
                return;
            }

            if (!force && this.RangeSelectionLine.Points.Count <= 0)
            {
                return;
            }

            Point startingPoint = this._rangeSelectionStartPoint;
            Point endingPoint = this._rangeSelectionEndPoint;

            // 描画領域の座標を算出
            double left = (startingPoint.X < endingPoint.X ? startingPoint.X : endingPoint.X);
            double top = (startingPoint.Y < endingPoint.Y ? startingPoint.Y : endingPoint.Y);

            double width = Math.Abs(endingPoint.X - startingPoint.X);
            double height = Math.Abs(endingPoint.Y - startingPoint.Y);

            // 描画する際の画面上の座標に変換
            Point position = this.OutputCanvas.TranslatePoint(new Point(left, top), this.RangeSelectionView);

            // 座標の倍率を求める（元画像の座標 → 編集画面のコントロール 上での座標）
            double dif = (this.EditViewbox.ActualWidth / this._canvasRectInfo.Width) * this.GetScale();

            double w = width * dif;
            double h = height * dif;

            // 補助矩形形状を描画
            this.RangeSelectionRect.Width = w;
            this.RangeSelectionRect.Height = h;
            Canvas.SetLeft(this.RangeSelectionRect, position.X);
            Canvas.SetTop(this.RangeSelectionRect, position.Y);

            // 補助線形状を描画
            Point p1 = this.OutputCanvas.TranslatePoint(this._rangeSelectionStartPoint, this.RangeSelectionView);
            Point p2 = this.OutputCanvas.TranslatePoint(endingPoint, this.RangeSelectionView);

            // A new collection of exactly two points replaces the old one, so after any redraw the
            // mouse-up check sees Points.Count equal to 2.
            this.RangeSelectionLine.Points = new PointCollection();
            this.RangeSelectionLine.Points.Add(p1);
            this.RangeSelectionLine.Points.Add(p2);
        }

        /// <summary>
        /// Adds the text or shape item chosen by the purpose, but only when the dragged rectangle
        /// or line touches the label area. ItemAdded is raised and true returned only when a
        /// non-null item results. MultiSelect and unknown purposes add nothing and return false.
        /// </summary>
        private bool AddItemForAfterRangeSelection()
        {
            EditViewItemBase item = null;
            switch (this._rangeSelectionPurpose)
            {
                case RangeSelectionPurposes.Text:
                    if (this.IsContainsRect(new Rect(this._rangeSelectionStartPoint, this._rangeSelectionEndPoint)))
                    {
                        item = this.AddTextView();
                    }
                    break;
                case RangeSelectionPurposes.ShapeRect:
                    if (this.IsContainsRect(new Rect(this._rangeSelectionStartPoint, this._rangeSelectionEndPoint)))
                    {
                        item = this.AddShapeView(SelectShapesPopupControl.ShapeType.Square);
                    }
                    break;
                case RangeSelectionPurposes.ShapeRoundRect:
                    if (this.IsContainsRect(new Rect(this._rangeSelectionStartPoint, this._rangeSelectionEndPoint)))
                    {
                        item = this.AddShapeView(SelectShapesPopupControl.ShapeType.RoundSquare);
                    }
                    break;
                case RangeSelectionPurposes.ShapeEllipse:
                    if (this.IsContainsRect(new Rect(this._rangeSelectionStartPoint, this._rangeSelectionEndPoint)))
                    {
                        item = this.AddShapeView(SelectShapesPopupControl.ShapeType.Circle);
                    }
                    break;
                case RangeSelectionPurposes.ShapeLine:
                    if (this.IsContainsLine(this._rangeSelectionStartPoint, this._rangeSelectionEndPoint))
                    {
                        item = this.AddShapeView(SelectShapesPopupControl.ShapeType.Line);
                    }
                    break;
                case RangeSelectionPurposes.MultiSelect:
                    //Nothing to do
                    break;
                default:
                    // Nothing to do
                    break;
            }

            if (item != null)
            {
                if (this.ItemAdded != null)
                {
                    this.ItemAdded.Invoke(this, new ItemAddedEventArgs(item));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// For a disk label, the rectangle counts when any corner lies within the radius, or else
        /// when any edge or either diagonal intersects the circle. For other labels, the test is
        /// intersection with the label rectangle from the origin to the label's width and height.
        /// For example, a disk of width 400 uses radius 200 around CanvasRectInfo.Center.
        /// </summary>
        private bool IsContainsRect(Rect targetRect)
        {
            bool result = false;
            if (this.IsDiskLabel)
            {
                // 円型ラベルの場合
                Point center = this.CanvasRectInfo.Center;
                double radius = this.CanvasRectInfo.Width / 2;

                Point[] rectAngle = new Point[4]
                {
                        targetRect.TopLeft,
                        targetRect.TopRight,
                        targetRect.BottomRight,
                        targetRect.BottomLeft
                };

                //矩形の4つの角が円内に入っているかを確認
                foreach (var angle in rectAngle)
                {
                    if (Math2D.GetDistance(center, angle) <= radius)
                    {
                        result = true;
                        break;
                    }
                }

                if (!result)
                {
                    //矩形と円が触れていないかを確認
                    for (int i = 0; i < 4; i++)
                    {
                        // Each i pairs a corner with the next one, wrapping from BottomLeft back
                        // to TopLeft, giving the four edges.
                        if (Math2D.IsCircleLineIntersection(center, radius, rectAngle[i], rectAngle[(i + 1) % 4]))
                        {
                            result = true;
                            break;
                        }
                    }
                }

                //矩形を含んでいないかを確認
                if (!result)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // i = 0 tests TopLeft to BottomRight and i = 1 tests TopRight to
                        // BottomLeft, the two diagonals.
                        if (Math2D.IsCircleLineIntersection(center, radius, rectAngle[i], rectAngle[i + 2]))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                Rect labelRect = new Rect(0, 0, this.CanvasRectInfo.Width, this.CanvasRectInfo.Height);

                // Rect.IntersectsWith also counts rectangles that only share an edge.
                result = labelRect.IntersectsWith(targetRect);
            }

            return result;
        }

        /// <summary>
        /// Uses the same label shapes as IsContainsRect. The line counts when either endpoint is
        /// inside the label, or else when the segment intersects the circle or one of the label's
        /// edges. The intersection tests run only for distinct endpoints, so a zero-length line
        /// counts only if its single point is inside.
        /// </summary>
        private bool IsContainsLine(Point p1, Point p2)
        {
            bool result = false;
            Point[] p = new Point[] { p1, p2 };

            //直線の端点がどちらかが含まれているかを確認
            if (this.IsDiskLabel)
            {
                Point center = this.CanvasRectInfo.Center;
                double radius = this.CanvasRectInfo.Width / 2;

                foreach (Point point in p)
                {
                    if (Math2D.GetDistance(center, point) <= radius)
                    {
                        result = true;
                        break;
                    }
                }

                if (!result
                    && p1 != p2
                    && Math2D.IsCircleLineIntersection(center, radius, p[0], p[1])
                    )
                {
                    result = true;
                }
            }
            else
            {
                Rect labelRect = new Rect(0, 0, this.CanvasRectInfo.Width, this.CanvasRectInfo.Height);

                foreach (Point point in p)
                {
                    // Rect.Contains includes points lying exactly on the label's border.
                    if (labelRect.Contains(point))
                    {
                        result = true;
                        break;
                    }
                }

                if (!result && p1 != p2)
                {
                    Point[] rectAngle = new Point[4]
                    {
                        labelRect.TopLeft,
                        labelRect.TopRight,
                        labelRect.BottomRight,
                        labelRect.BottomLeft
                    };

                    for (int i = 0; i < 4; i++)
                    {
                        if (Math2D.IntersectionPoint(p[0], p[1], rectAngle[i], rectAngle[(i + 1) % 4]).HasValue)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        #region Utilities

        /// <summary>
        /// DependencyObjectの中に含まれているアイテムを検索し、そのリストを取得する
        /// </summary>
        private List<EditViewItemBase> GetItemInRect(Visual visual, Rect selectRange)
        {
            // Collects the EditViewItemBase descendants of visual whose bounds, in OutputCanvas
            // coordinates, lie wholly inside selectRange; items only partly inside are skipped. If
            // any exception occurs while measuring, the result is emptied, so nothing is selected.
            var list = new List<EditViewItemBase>();

            //該当のアイテムを探す
            var childsList = VisualUtil.FindVisualChilds<EditViewItemBase>(visual);

            if (childsList == null)
            {
                return list;
            }

            try
            {
                foreach (var child in childsList)
                {
                    var childRect = child.GetVisualRect(this.OutputCanvas);

                    //指定した範囲に入っているかを確認
                    if (selectRange.Contains(childRect))
                    {
                        list.Add(child);
                    }
                }
            }
            catch
            {
                //おそらく、文章編集中は実施できない
                list.Clear();
                return list;
            }
            return list;
        }

        #endregion

    }
}
