/*
 * Builds and refreshes the visual edit items that this part of EditViewControl places on
 * OutputCanvas and its work-space canvases. One generic AddEditViewItem chooses a factory from the
 * template data type: a photo with or without a frame, photo details, clipart, shape, text,
 * sender, sendee or date/time. It then picks the target work-space canvas, adds the view and hooks
 * its events. Image views built on OutputCanvas raise added and removed events, which create,
 * reposition or remove their date/time overlays. Changes to date/time properties run the same
 * refresh. Sendee views are expanded into auto-laid-out text messages, which can be overlaid with
 * previously saved edits paired by position and are recorded in the template data.
 */
namespace EPPlus.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using EPPlus.Data;
    using EPPlus.Util;
    using static EPPlus.Util.AppConfig;
    using System.IO;

    /// <summary>
    /// EditView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditViewControl
    {
        #region DateTime

        /// <summary>
        /// Places or re-places the date/time overlay of one image view. When the view has no
        /// overlay yet, the work goes to AddDateTimeView and the method stops there. Otherwise it
        /// updates the photo date and re-measures the text block. When shouldResetViewSize is true
        /// it also resets the scale and moves the overlay to the default bottom-right corner.
        /// Finally it writes the new size into the frame's DateInfo and re-initialises the overlay.
        /// Nothing happens when no template is loaded, the view is null or the frame has no
        /// DateInfo.
        /// </summary>
        internal void RefreshDateTimeView(Canvas canvas, ImageEditView imageEditView, bool shouldResetViewSize)
        {
            this._logUtil.I("S");
            if (this._templateDataManager.Data == null) { return; }
            if (imageEditView == null) { return; }

            // EditViewItemBaseが追加された時に既にDateTimeEditViewが追加されていたら編集状態を更新する
            var dateTimeEditView = imageEditView.DateTimeEditView;
            if (dateTimeEditView == null)
            {
                this.AddDateTimeView(canvas, imageEditView);
                return;
            }

            // view生成
            var imageFrame = imageEditView.TemplateImage;
            var templateImageDateTime = imageFrame.DateInfo;
            if (templateImageDateTime == null) { return; }

            dateTimeEditView.PhotoDateTime = imageEditView.GetPhotoDateTime();
            if (shouldResetViewSize)
            {
                // The scale goes back to 1 before CreateTextBlock, so the size measured next,
                // which is used for placement below, is the unscaled size.
                templateImageDateTime.scale = 1f;
            }
            var textBlockSize = dateTimeEditView.CreateTextBlock(templateImageDateTime);

            if (shouldResetViewSize)
            {
                // Edgeless layouts anchor to BaseRect and others to ClipRect. The overlay is then
                // kept inside the part of the image frame that overlaps that rectangle.
                var baseRect = this._canvasRectInfo.IsEdgeless ? this._canvasRectInfo.BaseRect : this._canvasRectInfo.ClipRect;

                var clipRect = new Rect(imageFrame.Left, imageFrame.Top, imageFrame.Width, imageFrame.Height);
                // If the frame and the base rectangle do not overlap, Rect.Intersect yields
                // Rect.Empty, whose infinite coordinates make the computed center NaN.
                var intersect = Rect.Intersect(baseRect, clipRect);

                // These are the margins from the overlap's right and bottom edges: 40 by 30 when
                // edgeless, 5 by 5 otherwise.
                var horizontalDistance = this._canvasRectInfo.IsEdgeless ? 40 : 5;
                var verticalDistance = this._canvasRectInfo.IsEdgeless ? 30 : 5;

                // A traced example: an overlap at (100, 50) sized 300x200, text 80x20 and a layout
                // that is not edgeless give X = 100 + 300 - 5 - 40 = 355 and Y = 50 + 200 - 5 - 10
                // = 235, so the text block's bottom-right corner sits 5 units inside the overlap.
                var defaultTextBlockCenter = new Point(intersect.Left + intersect.Width - horizontalDistance - textBlockSize.Width / 2, intersect.Top + intersect.Height - verticalDistance - textBlockSize.Height / 2);
                // The center is computed in canvas coordinates and converted to template
                // coordinates before it is stored in the template data.
                var adaptDefaultCenter = new Point(this._templateDataManager.ConvertCordinateX(defaultTextBlockCenter.X), this._templateDataManager.ConvertCordinateY(defaultTextBlockCenter.Y));

                templateImageDateTime.center = new float[] { (float)adaptDefaultCenter.X, (float)adaptDefaultCenter.Y };
            }

            // 編集情報更新
            templateImageDateTime.size = new int[] { (int)textBlockSize.Width, (int)textBlockSize.Height };
            // The size stored just above is truncated to whole units. The overlay is then
            // re-initialised from the same DateInfo object that now holds the updated center, size
            // and scale.
            dateTimeEditView.InitializeEditView(templateImageDateTime);
            imageEditView.DateTimeEditView = dateTimeEditView;

            this._logUtil.I("E");
        }

        /// <summary>
        /// Refreshes the overlay of every ImageEditView among this control's visual descendants
        /// that holds a photo, always with a reset. Any moved or scaled overlay therefore goes back
        /// to the default corner at scale 1.
        /// </summary>
        internal void RefreshAllDateTimeView()
        {
            var imageEditViewList = VisualUtil.FindVisualChilds<ImageEditView>(this);
            if (imageEditViewList == null) { return; }
            foreach (var imageEditView in imageEditViewList)
            {
                // Empty frames are skipped, so they get no date/time overlay here.
                if (imageEditView.TemplatePhoto == null) continue;
                this.RefreshDateTimeView(this.OutputCanvas, imageEditView, true);
            }
        }

        /// <summary>
        /// The overlay is looked up and removed in OutputCanvas only, and the image view's
        /// reference to it is then dropped.
        /// </summary>
        internal void RemoveDateTimeView(Canvas canvas, ImageEditView imageEditView)
        {
            this._logUtil.I("S");
            if (this._templateDataManager.Data == null) { return; }

            if (this.OutputCanvas.Children.Contains(imageEditView.DateTimeEditView))
            {
                this.OutputCanvas.Children.Remove(imageEditView.DateTimeEditView);
            }
            // The reference is cleared even when the overlay was not a child of OutputCanvas. A
            // later RefreshDateTimeView on this view then takes the AddDateTimeView path.
            imageEditView.DateTimeEditView = null;
            this._logUtil.I("E");
        }

        /// <summary>
        /// This handler is attached in AddEditViewItem to image views built on OutputCanvas. It
        /// rebuilds the overlay with a reset only when the template type supports image date/time.
        /// A sender that is not an ImageEditView casts to null, and RefreshDateTimeView then
        /// returns early.
        /// </summary>
        private void ImageEditView_Added(object sender, RoutedEventArgs e)
        {
            this._logUtil.I("S");
            // 日時が表示可能なタイプだったら
            if (this._templateDataManager.Data.IsImageDateTimeSupported)
            {
                this.RefreshDateTimeView(this.OutputCanvas, sender as ImageEditView, true);
            }
            this._logUtil.I("E");
        }

        /// <summary>
        /// The counterpart of ImageEditView_Added. It removes the overlay whether or not the
        /// template supports date/time.
        /// </summary>
        private void ImageEditView_Removed(object sender, RoutedEventArgs e)
        {
            this._logUtil.I("S");
            this.RemoveDateTimeView(this.OutputCanvas, sender as ImageEditView);
            this._logUtil.I("E");
        }

        /// <summary>
        /// Acts only when the template has no photoDetails; DateTimeForIndex_PropertyChanged
        /// handles the other case. For each image view that already has an overlay, the text block
        /// is rebuilt and its size is compared with LastSize. Only a changed size resets the
        /// overlay to the default corner, so a content change that keeps the same size leaves the
        /// current placement and scale as they are.
        /// </summary>
        private void DateTime_PropertyChanged(object sender, DateTimePropertyChangedEventArgs e)
        {
            this._logUtil.I("S");
            if (this._templateDataManager.Data?.photoDetails == null)
            {
                EditViewItemBase itemBase = null;
                // Only the direct children of OutputCanvas are scanned here, unlike
                // RefreshAllDateTimeView, which walks the whole visual tree.
                foreach (var item in this.OutputCanvas.Children)
                {
                    itemBase = item as EditViewItemBase;
                    if (itemBase != null && itemBase is ImageEditView)
                    {
                        var imageEditView = itemBase as ImageEditView;

                        var dateTimeEditView = imageEditView.DateTimeEditView;
                        if (dateTimeEditView != null)
                        {
                            var newSize = dateTimeEditView.CreateTextBlock();
                            var oldSize = dateTimeEditView.LastSize;
                            // Both sizes are compared as floats in width and height. For example,
                            // 120x18 against 120x18 keeps the current center and scale, while
                            // 120x18 against 134x18 triggers a reset.
                            var shouldResetViewSize = ((float)oldSize.Width != (float)newSize.Width || ((float)oldSize.Height != (float)newSize.Height));
                            this.RefreshDateTimeView(this.OutputCanvas, imageEditView, shouldResetViewSize);
                        }
                    }
                }
            }
            this._logUtil.I("E");
        }

        /// <summary>
        /// When photoDetails exist, the whole template is reloaded through LoadTemplateData instead
        /// of each overlay being updated.
        /// </summary>
        private void DateTimeForIndex_PropertyChanged(object sender, DateTimeForIndexPropertyChangedEventArgs e)
        {
            this._logUtil.I("S");
            if (this._templateDataManager.Data?.photoDetails != null)
            {
                this.LoadTemplateData(this._templateDataManager);
            }
            this._logUtil.I("E");
        }
        #endregion
        #region add/relace TemplateData

        /// <summary>
        /// The shorter overloads all forward to the four-argument form, passing null for the
        /// missing dependItem and arg. The dependency type is widened to object.
        /// </summary>
        private EditViewItemBase AddEditViewItem<T>(Canvas canvas, T item) where T : class
        {
            return this.AddEditViewItem<T, object>(canvas, item, null, null);
        }

        private EditViewItemBase AddEditViewItem<T, V>(Canvas canvas, T item, V dependItem) where T : class
        {
            return this.AddEditViewItem<T, object>(canvas, item, dependItem, null);
        }

        /// <summary>
        /// With T = TemplatePhoto, this overload leaves dependItem null, so the call reaches the
        /// free PhotoEditView branch rather than the framed ImageEditView branch.
        /// </summary>
        private EditViewItemBase AddEditViewItem<T>(Canvas canvas, T item, object arg) where T : class
        {
            return this.AddEditViewItem<T, object>(canvas, item, null, arg);
        }

        /// <summary>
        /// Creates the edit view for one template item and adds it to a canvas. The branch is
        /// chosen by the exact static type T, so a derived type argument reaches the
        /// ArgumentException at the end. For TemplatePhoto, a TemplateImageFrame dependItem selects
        /// a framed ImageEditView and a null dependItem a free PhotoEditView; any other dependItem
        /// also ends in the exception. A null item means a newly created element and a non-null
        /// item rebuilds a stored one. Returns the view, or null when nothing was created.
        /// </summary>
        private EditViewItemBase AddEditViewItem<T, V>(Canvas canvas, T item, V dependItem, object arg) where T : class
        {
            // Finds the WorkCanvas child with the given number. When none matches, it returns the
            // passed canvas itself, so layouts without work canvases add directly to that canvas.
            Canvas GetSelectedWorkSpace(int workSpaceNum)
            {
                foreach (var child in canvas.Children)
                {
                    if (child is WorkCanvas && (child as WorkCanvas).WorkSpaceNumber == workSpaceNum)
                    {
                        return child as Canvas;
                    }
                }
                return canvas;
            }

            this._logUtil.I("S");
            // Image views subscribe to the added and removed events only when built on
            // OutputCanvas, and this flag is also passed to the image and photo factories.
            var isOutputCanvas = canvas == this.OutputCanvas;
            EditViewItemBase editViewItem = null;
            // This is the default target. In multi-workspace editing, most branches below replace
            // it with the item's own workSpaceNumber or with the work space under the range
            // selection.
            var workSpaceNum = this.GetDefaultWorkSpaceNumber();
            var workSpaceCanvas = GetSelectedWorkSpace(workSpaceNum);
            if(workSpaceCanvas == null)
            {
                return null;
            }
            // 写真
            if (typeof(T) == typeof(TemplatePhoto) && dependItem is TemplateImageFrame)
            {
                var imageFrame = dependItem as TemplateImageFrame;
                if (IsMultiWorkspaseEdit())
                {
                    workSpaceNum = imageFrame.workSpaceNumber;
                    workSpaceCanvas = GetSelectedWorkSpace(workSpaceNum);
                    if (workSpaceCanvas == null)
                    {
                        return null;
                    }
                }
                // Without a photo the frame is shown empty. The same happens when the photo has no
                // CachePath.
                if (item == null)
                {
                    editViewItem = ImageEditView.CreateEditView(this._templateDataManager, workSpaceCanvas, imageFrame, isOutputCanvas);
                }
                else
                {
                    var photo = item as TemplatePhoto;
                    if (photo.CachePath != null)
                    {
                        editViewItem = ImageEditView.CreateEditView(this._templateDataManager, photo, workSpaceCanvas, imageFrame, isOutputCanvas);
                        // If building the view with the photo fails, an empty frame view is built
                        // so that the frame still appears. Only a successful photo view gets a
                        // date/time overlay here.
                        if (editViewItem == null)
                        {
                            editViewItem = ImageEditView.CreateEditView(this._templateDataManager, workSpaceCanvas, imageFrame, isOutputCanvas);
                        }
                        else
                        {
                            this.AddDateTimeView(workSpaceCanvas, editViewItem as ImageEditView);
                        }
                    }
                    else
                    {
                        editViewItem = ImageEditView.CreateEditView(this._templateDataManager, workSpaceCanvas, imageFrame, isOutputCanvas);
                    }
                }

                if (editViewItem != null && isOutputCanvas)
                {
                    (editViewItem as ImageEditView).ImageAdded += this.ImageEditView_Added;
                    (editViewItem as ImageEditView).ImageRemoved += this.ImageEditView_Removed;
                }
            }
            // イメージフレーム
            else if (typeof(T) == typeof(TemplatePhoto) && dependItem == null)
            {
                if (item == null)
                {
                    editViewItem = PhotoEditView.CreateEditView(this._templateDataManager, workSpaceCanvas, isOutputCanvas);

                    if (editViewItem != null)
                    {
                        var photoEditView = editViewItem as PhotoEditView;
                        // A false result from TrimPhoto(true) is treated as a cancel. The view is
                        // dropped, so it never reaches the canvas or gets events. The latest undo
                        // entry is removed and the cached image file under WorkingBaseDirPath is
                        // deleted, with any error from the deletion ignored.
                        if (photoEditView != null && photoEditView.TrimPhoto(true) == false)
                        {

                            editViewItem = null;
                            // キャンセルされたらUndoデータも破棄
                            ProjectManager.GetInstance().UndoManager.RemoveLast();

                            var path = Path.Combine(this._templateDataManager.WorkingBaseDirPath, photoEditView.TemplatePhoto.CachePath);
                            try
                            {
                                File.Delete(path);

                            }
                            catch
                            {

                            }
                        }
                    }
                }
                else
                {
                    var photo = item as TemplatePhoto;
                    if (photo.CachePath != null)
                    {
                        if (IsMultiWorkspaseEdit())
                        {
                            workSpaceNum = photo.workSpaceNumber;
                            workSpaceCanvas = GetSelectedWorkSpace(workSpaceNum);
                            if (workSpaceCanvas == null)
                            {
                                return null;
                            }
                        }
                        // The cast unboxes arg. A null arg throws NullReferenceException here, and
                        // likewise in the clipart, shape and text branches, so stored items must
                        // be added with a boxed TemplateType value.
                        editViewItem = PhotoEditView.CreateEditView(this._templateDataManager, photo, workSpaceCanvas, (PhotoEditView.TemplateType)arg, isOutputCanvas);
                    }
                }
            }
            // 宛名面情報
            else if (typeof(T) == typeof(TemplatePhotoDetails))
            {
                // A null TemplatePhotoDetails produces no view, and the method returns null.
                if (item != null)
                {
                    var photoDetails = item as TemplatePhotoDetails;
                    editViewItem = PhotoDetailEditView.CreateEditView(this._templateDataManager, photoDetails, workSpaceCanvas);
                }
            }
            // クリップアート
            else if (typeof(T) == typeof(TemplateClipart))
            {
                if (item == null)
                {
                    // A new clipart keeps the default work space number, so in multi-workspace
                    // editing the final add also places it there.
                    editViewItem = ClipartEditView.CreateEditView(this._templateDataManager, workSpaceCanvas);
                }
                else
                {
                    var clipart = item as TemplateClipart;
                    if (IsMultiWorkspaseEdit())
                    {
                        workSpaceNum = clipart.workSpaceNumber;
                        workSpaceCanvas = GetSelectedWorkSpace(workSpaceNum);
                        if (workSpaceCanvas == null)
                        {
                            return null;
                        }
                    }
                    editViewItem = ClipartEditView.CreateEditView(this._templateDataManager, clipart, workSpaceCanvas, (ClipartEditView.TemplateType)arg);
                }
            }
            // シェイプ(選択範囲以外)
            else if (typeof(T) == typeof(TemplateShape))
            {
                if (item == null)
                {
                    // A new shape spans the current range selection, which is passed as two
                    // points: start and end.
                    var pointCollection = new PointCollection();
                    if (IsMultiWorkspaseEdit())
                    {
                        // The target is the first work canvas that the selection rectangle
                        // touches. Zero means the selection touches none, and nothing is created.
                        workSpaceNum = this.GetSelectionRangeOverWorkSpaceNumber();
                        if (workSpaceNum > 0)
                        {
                            workSpaceCanvas = GetSelectedWorkSpace(workSpaceNum);
                            if (workSpaceCanvas == null)
                            {
                                return null;
                            }
                            // The selection points are held in OutputCanvas coordinates and are
                            // translated into the chosen work canvas's own coordinate space.
                            var start = this.OutputCanvas.TranslatePoint(this._rangeSelectionStartPoint, workSpaceCanvas);
                            var end = this.OutputCanvas.TranslatePoint(this._rangeSelectionEndPoint, workSpaceCanvas);
                            pointCollection.Add(start);
                            pointCollection.Add(end);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        pointCollection.Add(this._rangeSelectionStartPoint);
                        pointCollection.Add(this._rangeSelectionEndPoint);
                    }
                    // For a new shape, arg must box a SelectShapesPopupControl.ShapeType, not a
                    // ShapeEditView.TemplateType.
                    editViewItem = ShapeEditView.CreateEditView(this._templateDataManager, workSpaceCanvas, pointCollection, workSpaceNum, (SelectShapesPopupControl.ShapeType)arg);
                }
                else
                {
                    var shape = item as TemplateShape;
                    if (IsMultiWorkspaseEdit())
                    {
                        workSpaceNum = shape.workSpaceNumber;
                        workSpaceCanvas = GetSelectedWorkSpace(workSpaceNum);
                        if (workSpaceCanvas == null)
                        {
                            return null;
                        }
                    }
                    editViewItem = ShapeEditView.CreateEditView(this._templateDataManager, shape, workSpaceCanvas, (ShapeEditView.TemplateType)arg);
                }
            }
            // テキスト
            else if (typeof(T) == typeof(TemplateMessage))
            {
                // These are ratios of the viewbox size to the work-space size multiplied by the
                // canvas scale. For example, a viewbox 800 wide, a work space 400 wide and a Scale
                // of 1.5 give 3.0. They are taken from the work space chosen before any
                // multi-workspace switch below, and a zero ActualWidth or ActualHeight gives an
                // infinite double rather than an exception.
                var pixelRate = this.EditViewbox.ActualWidth / workSpaceCanvas.ActualWidth * this._canvasRectInfo.Scale;
                var rectPixelRate = this.EditViewbox.ActualHeight / workSpaceCanvas.ActualHeight * this._canvasRectInfo.Scale;
                var radius = this._canvasRectInfo.Radius;
                var centerRadius = this._canvasRectInfo.CenterRadius;
                if (item == null)
                {
                    // A new text item is sized by the range selection in the same way as a new
                    // shape.
                    var pointCollection = new PointCollection();
                    if (IsMultiWorkspaseEdit())
                    {
                        workSpaceNum = this.GetSelectionRangeOverWorkSpaceNumber();
                        if (workSpaceNum > 0)
                        {
                            workSpaceCanvas = GetSelectedWorkSpace(workSpaceNum);
                            if (workSpaceCanvas == null)
                            {
                                return null;
                            }
                            var start = this.OutputCanvas.TranslatePoint(this._rangeSelectionStartPoint, workSpaceCanvas);
                            var end = this.OutputCanvas.TranslatePoint(this._rangeSelectionEndPoint, workSpaceCanvas);
                            pointCollection.Add(start);
                            pointCollection.Add(end);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        pointCollection.Add(this._rangeSelectionStartPoint);
                        pointCollection.Add(this._rangeSelectionEndPoint);
                    }

                    editViewItem = TextEditView.CreateEditView(pixelRate, rectPixelRate, this._templateDataManager, radius, centerRadius, workSpaceCanvas, pointCollection, workSpaceNum);
                }
                else
                {
                    var message = item as TemplateMessage;
                    if (IsMultiWorkspaseEdit())
                    {
                        workSpaceNum = message.workSpaceNumber;
                        workSpaceCanvas = GetSelectedWorkSpace(workSpaceNum);
                        if (workSpaceCanvas == null)
                        {
                            return null;
                        }
                    }
                    editViewItem = TextEditView.CreateEditView(pixelRate, rectPixelRate, this._templateDataManager, message, radius, centerRadius, workSpaceCanvas, (TextEditView.TemplateType)arg);
                }
            }
            // 差出人情報
            else if (typeof(T) == typeof(TemplateSender))
            {
                var senderInfo = item as TemplateSender;
                // The sender view is built with whatever item holds, null included, and its
                // SenderInfoChanged event is routed to OnSenderInfoChanged.
                editViewItem = new SenderEditView(this._templateDataManager, senderInfo, workSpaceCanvas);
                (editViewItem as SenderEditView).SenderInfoChanged += this.OnSenderInfoChanged;
            }
            // 宛先情報
            else if (typeof(T) == typeof(TemplateSendee))
            {
                var senderInfo = item as TemplateSendee;
                var sendeeEditViewItem = new SendeeEditView(this._templateDataManager, senderInfo, workSpaceCanvas);
                sendeeEditViewItem.EditSendeeEvent += this.SendeeView_EditSendeeEvent;
                editViewItem = sendeeEditViewItem;

                // If sendee text views already exist in this work space they are updated in place;
                // otherwise they are created from the sendee view through ReplaceTextEditView.
                // Either way this runs before the sendee view itself is added to the canvas below.
                if (this.ExistsSendeeTextEditView(workSpaceCanvas))
                {
                    this.UpdateTextEditView(workSpaceCanvas, sendeeEditViewItem);
                }
                else
                {
                    this.ReplaceTextEditView(workSpaceCanvas, sendeeEditViewItem, true);

                }

            }
            // 日時情報
            else if (typeof(T) == typeof(TemplateImageDateTime))
            {
                var info = item as TemplateImageDateTime;
                // The date/time view is built directly from the given info, with no
                // multi-workspace lookup of its own.
                editViewItem = DateTimeEditView.CreateEditView(this._templateDataManager, info, workSpaceCanvas);
            }
            else
            {
                this._logUtil.I("throw new System.ArgumentException()");
                // Any T that none of the branches above handle is rejected.
                throw new ArgumentException();
            }

            // A view flagged IsOutOfMemory is still returned, but it is never added to a canvas or
            // given events.
            if (editViewItem != null && !editViewItem.IsOutOfMemory)
            {
                if (IsMultiWorkspaseEdit())
                {
                    // The work space is looked up again by the final workSpaceNum, so the view
                    // lands in the item's own work space, or in the default one for new cliparts
                    // and free photos.
                    workSpaceCanvas = GetSelectedWorkSpace(workSpaceNum);
                    if (workSpaceCanvas == null)
                    {
                        return null;
                    }
                    workSpaceCanvas.Children.Add(editViewItem);
                }
                else
                {
                    workSpaceCanvas.Children.Add(editViewItem);
                }
                // Only views that were actually added to a canvas are wired to the shared edit
                // events.
                this.AddEditViewEvent(editViewItem);
            }
            this._logUtil.I("E");
            return editViewItem;
        }

        /// <summary>
        /// Returns the number of the first WorkCanvas in EditCanvasList whose rectangle intersects
        /// the range selection, or 0 when none does. A Rect built from two points is normalised, so
        /// the drag direction does not matter.
        /// </summary>
        private int GetSelectionRangeOverWorkSpaceNumber()
        {
            foreach (Canvas canvas in this.EditCanvasList)
            {
                if (canvas is WorkCanvas)
                {
                    var canvasRect = this.GetCanvasRect(canvas);
                    var selectedRect = new Rect(this._rangeSelectionStartPoint, this._rangeSelectionEndPoint);

                    if (canvasRect.IntersectsWith(selectedRect))
                    {
                        return (canvas as WorkCanvas).WorkSpaceNumber;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Built from the attached Canvas.Left and Canvas.Top and the declared Width and Height,
        /// not the actual size. A canvas without these explicit values gets NaN coordinates and
        /// then never intersects the selection.
        /// </summary>
        private Rect GetCanvasRect(Canvas canvas)
        {
            var left = Canvas.GetLeft(canvas);
            var top = Canvas.GetTop(canvas);
            var rect = new Rect(left, top, canvas.Width, canvas.Height);
            return rect;
        }

        /// <summary>
        /// Lays out the sendee view's fields as text views on the canvas. It also records the plain
        /// auto-layout messages in the template and, when allowed, reapplies saved edits over them.
        /// </summary>
        private void AddSendeeEditViewItem(Canvas canvas, SendeeEditView sendeeEditView)
        {
            this._templateDataManager.Data.sendeeAutoLayoutMessages = null;
            // The template's sendeeAutoLayoutMessages list starts empty. It then receives a
            // separately constructed copy of every auto-laid-out message, without the saved
            // overrides.
            this._templateDataManager.Data.sendeeAutoLayoutMessages = new List<TemplateMessage>();

            // The saved messages go into a new list, so CanRestoreSavedMessages can change them
            // through ref without changing the list object that the sendee view holds.
            var savedTemplateMessages = sendeeEditView.SavedTemplateMessages != null ? new List<TemplateMessage>(sendeeEditView.SavedTemplateMessages) : new List<TemplateMessage>();
            var autolayoutTemplateMessages = new List<TemplateMessage>(this.AutoLayoutSendeeMessages(canvas, sendeeEditView));
            if (this.CanRestoreSavedMessages(ref savedTemplateMessages, ref autolayoutTemplateMessages))
            {
                // Pairing is by position: saved[i] overrides the i-th message in the order
                // AutoLayoutSendeeMessages builds them. Zip stops at the shorter list, so surplus
                // entries of the longer one are dropped.
                foreach (var (savedMessage, autolayoutMessage) in savedTemplateMessages.Zip(autolayoutTemplateMessages, (savedMessage, autolayoutMessage) => (savedMessage, autolayoutMessage)))
                {
                    this._templateDataManager.Data.sendeeAutoLayoutMessages.Add(new TemplateMessage(autolayoutMessage));

                    var newAutolayoutMessage = new TemplateMessage(autolayoutMessage);
                    var newSavedMessage = new TemplateMessage(savedMessage);

                    // Only the properties that the saved message marks as non-default override the
                    // fresh layout: size, center, and font size, name and colour. Font overrides
                    // apply only when both messages carry fontInfo.
                    if (!newSavedMessage.sizeIsDefault)
                    {
                        newAutolayoutMessage.size = newSavedMessage.size;
                    }

                    if (!newSavedMessage.centerIsDefault)
                    {
                        newAutolayoutMessage.center = newSavedMessage.center;
                    }

                    if (newSavedMessage.fontInfo != null && newAutolayoutMessage.fontInfo != null)
                    {
                        if (!newSavedMessage.fontSizeIsDefault)
                        {
                            newAutolayoutMessage.fontInfo.size = newSavedMessage.fontInfo.size;
                        }

                        if (!newSavedMessage.fontNameIsDefault)
                        {
                            newAutolayoutMessage.fontInfo.fontName = newSavedMessage.fontInfo.fontName;
                        }
                        if (!newSavedMessage.fontColorIsDefault)
                        {
                            newAutolayoutMessage.fontInfo.Color = newSavedMessage.fontInfo.Color;
                        }
                    }
                    // The canvas receives the merged message, while the template list filled above
                    // keeps the unmerged layout.
                    this.AddTextEditViewToCanvas<SendeeEditView>(canvas, new TemplateMessage(newAutolayoutMessage));
                }
            }
            else
            {
                // Without a restore, each layout message is added unchanged.
                foreach (var autolayoutTemplateMessage in autolayoutTemplateMessages)
                {
                    this._templateDataManager.Data.sendeeAutoLayoutMessages.Add(new TemplateMessage(autolayoutTemplateMessage));

                    var newAutolayoutMessage = new TemplateMessage(autolayoutTemplateMessage);
                    this.AddTextEditViewToCanvas<SendeeEditView>(canvas, newAutolayoutMessage);
                }
            }
            // The saved messages are cleared after use, so a later call starts from an empty saved
            // list.
            sendeeEditView.SavedTemplateMessages = null;
            this.AdaptEditView(sendeeEditView);
        }

        private List<TemplateMessage> AutoLayoutSendeeMessages(Canvas canvas, SendeeEditView sendeeEditView)
        {
            var templateMessages = new List<TemplateMessage>();

            // The sendee view's Canvas.Left and Canvas.Top form the origin passed to every message
            // factory. Values that are not set are NaN.
            var parentLocation = new Point(Canvas.GetLeft(sendeeEditView), Canvas.GetTop(sendeeEditView));
            var addressView = sendeeEditView.AddressInfoView;
            var addressInfo = sendeeEditView.SendeeViewInfo;

            if (!string.IsNullOrWhiteSpace(addressInfo.Address1))
            {
                var templateAddressAlign = Convert(addressInfo.CurLayout.addressGroup.address1.layout);
                // The text block that is measured depends on the converted layout: vertical uses
                // the TextBlockH variant and any other layout the TextBlockV variant. The size
                // then becomes a rectangle at the origin (0, 0).
                var textSize = templateAddressAlign == TemplateMessage.Layout.vertical ? SendeeNameTextView.GetTextSize(addressView.Address1TextBlockH) : SendeeNameTextView.GetTextSize(addressView.Address1TextBlockV);
                var textBlockRect = new Rect(new Point(), textSize);
                var templateMessage = CreateAddressTemplateMessage(parentLocation, addressInfo.Address1Rect, textBlockRect, addressInfo, templateAddressAlign, addressInfo.Address1, addressInfo.Address1FontSize);
                templateMessages.Add(templateMessage);
            }
            if (!string.IsNullOrWhiteSpace(addressInfo.Address2))
            {
                var templateAddressAlign = Convert(addressInfo.CurLayout.addressGroup.address2.layout);
                var textSize = templateAddressAlign == TemplateMessage.Layout.vertical ? SendeeNameTextView.GetTextSize(addressView.Address2TextBlockH) : SendeeNameTextView.GetTextSize(addressView.Address2TextBlockV);
                var textBlockRect = new Rect(new Point(), textSize);
                var templateMessage = CreateAddressTemplateMessage(parentLocation, addressInfo.Address2Rect, textBlockRect, addressInfo, templateAddressAlign, addressInfo.Address2, addressInfo.Address2FontSize);
                templateMessages.Add(templateMessage);
            }
            if (!string.IsNullOrWhiteSpace(addressInfo.CompanyName))
            {
                var templateAddressAlign = Convert(addressInfo.CurLayout.addressGroup.company.layout);
                var textSize = templateAddressAlign == TemplateMessage.Layout.vertical ? SendeeNameTextView.GetTextSize(addressView.CompanyTextBlockH) : SendeeNameTextView.GetTextSize(addressView.CompanyTextBlockV);
                var textBlockRect = new Rect(new Point(), textSize);
                var templateMessage = CreateAddressTemplateMessage(parentLocation, addressInfo.CompanyRect, textBlockRect, addressInfo, templateAddressAlign, addressInfo.CompanyName, addressInfo.CompanyFontSize);
                templateMessages.Add(templateMessage);
            }
            if (!string.IsNullOrWhiteSpace(addressInfo.DepartmentName))
            {
                var templateAddressAlign = Convert(addressInfo.CurLayout.addressGroup.department.layout);
                var textSize = templateAddressAlign == TemplateMessage.Layout.vertical ? SendeeNameTextView.GetTextSize(addressView.DepartmentTextBlockH) : SendeeNameTextView.GetTextSize(addressView.DepartmentTextBlockV);
                var textBlockRect = new Rect(new Point(), textSize);
                var templateMessage = CreateAddressTemplateMessage(parentLocation, addressInfo.DepartmentRect, textBlockRect, addressInfo, templateAddressAlign, addressInfo.DepartmentName, addressInfo.DepartmentFontSize);
                templateMessages.Add(templateMessage);
            }
            if (!string.IsNullOrWhiteSpace(addressInfo.PositionName))
            {
                var templateAddressAlign = Convert(addressInfo.CurLayout.addressGroup.title.layout);
                var textSize = templateAddressAlign == TemplateMessage.Layout.vertical ? SendeeNameTextView.GetTextSize(addressView.TittleTextBlockH) : SendeeNameTextView.GetTextSize(addressView.TittleTextBlockV);
                var textBlockRect = new Rect(new Point(), textSize);
                var templateMessage = CreateAddressTemplateMessage(parentLocation, addressInfo.TitleRect, textBlockRect, addressInfo, templateAddressAlign, addressInfo.PositionName, addressInfo.TitleFontSize);
                templateMessages.Add(templateMessage);
            }
            if (!string.IsNullOrWhiteSpace(addressInfo.FamilyName))
            {
                // Name parts use the location of the first entry in the text view's TextRects. An
                // empty TextRects makes First() throw InvalidOperationException.
                var textBlockRect = addressView.addressNameSetView.familyNameTextView.TextRects.First().Location;
                var templateMessage = CreateNameSetTemplateMessage(parentLocation, addressInfo.FamilyNameRect, textBlockRect, addressInfo, addressInfo.FamilyName);
                templateMessages.Add(templateMessage);
            }
            if (!string.IsNullOrWhiteSpace(addressInfo.FirstName))
            {
                var textBlockRect = addressView.addressNameSetView.firstNameTextView.TextRects.First().Location;
                var templateMessage = CreateNameSetTemplateMessage(parentLocation, addressInfo.FirstNameRect, textBlockRect, addressInfo, addressInfo.FirstName);
                templateMessages.Add(templateMessage);
            }
            if (!string.IsNullOrWhiteSpace(addressInfo.Honorific))
            {
                var textBlockRect = addressView.addressNameSetView.honorificTextView.TextRects.First().Location;
                var templateMessage = CreateNameSetTemplateMessage(parentLocation, addressInfo.HonorificRect, textBlockRect, addressInfo, addressInfo.Honorific);
                templateMessages.Add(templateMessage);
            }
            // The loop bound is JointFirstNameList.Count, and the same index reads the joint
            // family name, honorific and rectangle lists and the matching text-view lists. Each of
            // these must therefore be at least as long as JointFirstNameList.
            for (var i = 0; i < addressInfo.JointFirstNameList.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(addressInfo.JointFamilyNameList[i]))
                {
                    var textBlockRect = addressView.addressNameSetView.JointFamilyNameTextViews[i].TextRects.First().Location;
                    var templateMessage = CreateNameSetTemplateMessage(parentLocation, addressInfo.JointFamilyNameRectList[i], textBlockRect, addressInfo, addressInfo.JointFamilyNameList[i]);
                    templateMessages.Add(templateMessage);
                }
                if (!string.IsNullOrWhiteSpace(addressInfo.JointFirstNameList[i]))
                {
                    var textBlockRect = addressView.addressNameSetView.JointFirstNameTextViews[i].TextRects.First().Location;
                    var templateMessage = CreateNameSetTemplateMessage(parentLocation, addressInfo.JointFirstNameRectList[i], textBlockRect, addressInfo, addressInfo.JointFirstNameList[i]);
                    templateMessages.Add(templateMessage);
                }
                if (!string.IsNullOrWhiteSpace(addressInfo.HonorificList[i]))
                {
                    var textBlockRect = addressView.addressNameSetView.HonorificTextView[i].TextRects.First().Location;
                    var templateMessage = CreateNameSetTemplateMessage(parentLocation, addressInfo.HonorificRectList[i], textBlockRect, addressInfo, addressInfo.HonorificList[i]);
                    templateMessages.Add(templateMessage);
                }
            }
            return templateMessages;
        }

        /// <summary>
        /// The match is exact and case-sensitive. Null, empty or unrecognised input such as "Right"
        /// falls back to center.
        /// </summary>
        private TemplateMessage.HorizontalPosition ConvertToHorizontalPosition(string horizontalAlignment)
        {
            if (horizontalAlignment == "center")
            {
                return TemplateMessage.HorizontalPosition.center;
            }
            if (horizontalAlignment == "right")
            {
                return TemplateMessage.HorizontalPosition.right;
            }
            if (horizontalAlignment == "left")
            {
                return TemplateMessage.HorizontalPosition.left;
            }
            return TemplateMessage.HorizontalPosition.center;
        }

        /// <summary>
        /// Same rule as the horizontal conversion: only exact lower-case "center", "bottom" or
        /// "top" are recognised, so "Bottom" or "middle" becomes center.
        /// </summary>
        private TemplateMessage.VerticalPotision ConvertToVerticalPotision(string verticalAlignment)
        {
            if (verticalAlignment == "center")
            {
                return TemplateMessage.VerticalPotision.center;
            }
            if (verticalAlignment == "bottom")
            {
                return TemplateMessage.VerticalPotision.bottom;
            }
            if (verticalAlignment == "top")
            {
                return TemplateMessage.VerticalPotision.top;
            }
            return TemplateMessage.VerticalPotision.center;
        }


        /// <summary>
        /// Handles a request to edit the sendee. It finds the first SendeeEditView among the
        /// children of the sender's parent canvas and opens its database editor with the owner
        /// window. A sender that is not an EditViewItemBase, or one without a Canvas parent, leaves
        /// isUpdate null, and nothing is replaced.
        /// </summary>
        private void SendeeView_EditSendeeEvent(object sender, EventArgs e)
        {
            var editViewItemBase = sender as EditViewItemBase;
            var canvas = editViewItemBase?.Parent as Canvas;
            var sendeeEditView = canvas?.Children?.OfType<SendeeEditView>()?.FirstOrDefault();

            var isUpdate = sendeeEditView?.EditSendeeDatabase(this.GetOwnerWindow());
            // isUpdate is a nullable bool, and comparing it with true treats null as no update.
            if (isUpdate == true)
            {
                editViewItemBase.IsSelected = false;
                // After an accepted edit the sender is deselected and the sendee text views are
                // rebuilt on its canvas.
                this.ReplaceTextEditView(canvas, sendeeEditView, true);
            }
            // The undo/redo history is reset whether or not the edit was accepted.
            ProjectManager.GetInstance().InitUndoRedoManager();
        }

        /// <summary>
        /// True when any direct child TextEditView of the canvas carries a sendee-type message.
        /// Nested views are not examined.
        /// </summary>
        private bool ExistsSendeeTextEditView(Canvas canvas)
        {
            return canvas.Children.OfType<TextEditView>().Where(textEditView => textEditView.TemplateMessage.type == TemplateMessage.Type.sendee).Any();
        }
        #endregion
    }
}
