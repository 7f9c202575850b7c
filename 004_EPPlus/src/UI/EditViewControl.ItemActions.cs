using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using EPPlus.Util;
using EPPlus.Data;
using System.Windows;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    /// <summary>
    /// EditViewControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EditViewControl
    {
        #region Scrollメソッド

        /// <summary>
        /// 選択中のフォトと同じ画像のフォトに選択中のフォトの枠を適用する
        /// </summary>
        public void ApplySamePhoto()
        {
            // Returns before either undo flag is touched, so an empty canvas list leaves the undo
            // manager exactly as it was.
            if (EditCanvasList == null || EditCanvasList.Count == 0)
            {
                return;
            }
            // 元に戻す・やり直しの対象にしない
            ProjectManager.GetInstance().UndoManager.IsReserving = true;
            // ReservationsProhibitedFlag is raised after IsReserving and lowered before it at the
            // end of the method, so every ApplyOtherFrame call and SetLastCommand call sits inside
            // the same nested bracket.
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;
            // Each canvas is searched on its own, and the selected view is read again for each
            // one. After the matching views on a canvas are processed, SetLastCommand attaches a
            // select-change command naming the selected item's id to the latest undo entry, so
            // this happens once per canvas that completes the loop.
            foreach (var canvas in EditCanvasList)
            {
                // Collects every ImageEditView found in the visual tree under this canvas,
                // including the selected view itself, which the Equals test below then excludes.
                var imageEditViews = VisualUtil.FindVisualChilds<ImageEditView>(canvas);
                var selectedView = GetSelectedItem() as ImageEditView;
                // キャンバスの子要素を取得できなかった場合はbreakする
                if (imageEditViews == null)
                {
                    // Break rather than return, so the undo flags after the loop are still cleared
                    // even when a lookup fails part-way through the canvases.
                    break;
                }
                // 選択中のフォトを取得できなかった場合はbreakする
                if (selectedView == null)
                {
                    // Without a selected ImageEditView there is nothing to copy a frame from, so
                    // the loop stops and falls through to the flag reset.
                    break;
                }
                // キャンバス内の全てのイメージビューに対して処理を行う
                foreach (var imageEditView in imageEditViews)
                {
                    // 選択中のフォトでなく、かつ画像パスが一致していたら枠のみを変更し、他情報は自身のものを設定する
                    if (!imageEditView.Equals(selectedView) &&
                        imageEditView.TemplatePhoto != null &&
                        imageEditView.TemplatePhoto.imagepath.Equals(selectedView.TemplatePhoto.imagepath))
                    {
                        // The target view is passed first and the selected view second, so the
                        // frame flows from selectedView into imageEditView.
                        ProjectManager.GetInstance().ApplyOtherFrame(imageEditView, selectedView);
                    }
                }
                // Undo操作情報の選択アイテム情報を設定する(最後のアクションに対して)
                ProjectManager.GetInstance().UndoManager.SetLastCommand(UndoSelectChangeCommand, new UndoRedoSelectChangeCommandArgs(new List<string>() { selectedView.ItemId }, false));
            }
            // 元に戻す・やり直しのロックを解除
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;
            // IsReserving is cleared last, the reverse of the order in which the flags were set.
            ProjectManager.GetInstance().UndoManager.IsReserving = false;
        }

        /// <summary>
        /// Shrinks every selected item one step, then looks for selected items that now lie outside
        /// the movable area. If such items can't be deleted, the latest undo entry is reverted
        /// through OutSideItemUndo. Only a null selection list returns early; an empty list runs
        /// the loop zero times and goes on to the outside check.
        /// </summary>
        public void ScaleDownEditViewItem()
        {
            _logUtil.I("S");
            List<EditViewItemBase> selectedItemsList = GetSelectedItems();
            if (selectedItemsList == null)
            {
                _logUtil.I("【 return 】");
                return;
            }
            // 元に戻す・やり直しの対象にしない
            ProjectManager.GetInstance().UndoManager.IsReserving = true;
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;
            // 選択中のアイテムすべてに対して処理を行う
            foreach (EditViewItemBase selectedItem in selectedItemsList)
            {
                // 縮小
                selectedItem.ScaleDownEditViewItem();
            }
            // Called while both undo flags are still set, so a confirmed deletion falls inside the
            // same bracket as the scaling. The result is kept rather than acted on here because
            // OutSideItemUndo has to run after the bracket is closed.
            bool deleteOutSideItemsReturn = DeleteOutSideItemsForToolButton();
            // 元に戻す・やり直しのロックを解除
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;
            ProjectManager.GetInstance().UndoManager.IsReserving = false;
            // False covers three cases: the selection list was null, an outside item was not
            // removable and not an ImageEditView, or the user declined the delete prompt. For
            // example, scaling up an unremovable text item past the paper edge gives false, and
            // the scaling is then reverted.
            if (deleteOutSideItemsReturn == false)
            {
                OutSideItemUndo();
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Same sequence as ScaleDownEditViewItem, calling each item's ScaleUpEditViewItem. It has
        /// the same outside-area check and the same undo after the flags are cleared.
        /// </summary>
        public void ScaleUpEditViewItem()
        {
            _logUtil.I("S");
            List<EditViewItemBase> selectedItemsList = GetSelectedItems();
            if (selectedItemsList == null)
            {
                _logUtil.I("【 return 】");
                return;
            }
            // 元に戻す・やり直しの対象にしない
            ProjectManager.GetInstance().UndoManager.IsReserving = true;
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;
            // 選択中のアイテムすべてに対して処理を行う
            foreach (EditViewItemBase selectedItem in selectedItemsList)
            {
                // 拡大
                selectedItem.ScaleUpEditViewItem();
            }
            // Any outside items are deleted inside the bracket, and a failure is rolled back once
            // the flags below are cleared.
            bool deleteOutSideItemsReturn = DeleteOutSideItemsForToolButton();
            // 元に戻す・やり直しのロックを解除
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;
            ProjectManager.GetInstance().UndoManager.IsReserving = false;
            // Reverted only when outside items could not be deleted; a true result, including the
            // case with no outside items, keeps the enlargement.
            if (deleteOutSideItemsReturn == false)
            {
                OutSideItemUndo();
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Each of the four Move*ActiveEditViewItem wrappers logs and passes one fixed
        /// MoveDirection to MoveActiveEditViewItem.
        /// </summary>
        public void MoveUpActiveEditViewItem()
        {
            _logUtil.I("S");
            MoveActiveEditViewItem(MoveDirection.Up);
            _logUtil.I("E");
        }

        /// <summary>
        /// Down maps to adding the step to Y in MoveActiveEditViewItem, because screen Y grows
        /// downward.
        /// </summary>
        public void MoveDownActiveEditViewItem()
        {
            _logUtil.I("S");
            MoveActiveEditViewItem(MoveDirection.Down);
            _logUtil.I("E");
        }

        /// <summary>
        /// Left maps to subtracting the step from X.
        /// </summary>
        public void MoveLeftActiveEditViewItem()
        {
            _logUtil.I("S");
            MoveActiveEditViewItem(MoveDirection.Left);
            _logUtil.I("E");
        }

        /// <summary>
        /// Right maps to adding the step to X.
        /// </summary>
        public void MoveRightActiveEditViewItem()
        {
            _logUtil.I("S");
            MoveActiveEditViewItem(MoveDirection.Right);
            _logUtil.I("E");
        }

        /// <summary>
        /// Nudges every selected item by 0.1 mm, converted to pixels by ScreenUtil.MM2PX. Unlike
        /// scaling, it does not check the outside area. The move is all-or-nothing: one blocked
        /// item stops every item from moving.
        /// </summary>
        private void MoveActiveEditViewItem(MoveDirection direction)
        {
            _logUtil.I("S");
            List<EditViewItemBase> selectedItemsList = GetSelectedItems();
            // A null or empty selection returns before either undo flag is touched.
            if (selectedItemsList == null || selectedItemsList.Count <= 0)
            {
                return;
            }

            // One item that can't move, or is in the middle of an action, stops the nudge before
            // anything moves or undo recording is suspended.
            foreach (EditViewItemBase selectedItem in selectedItemsList)
            {
                if (selectedItem.CanMove == false || selectedItem.IsDuringAction)
                {
                    return;
                }
            }

            // 元に戻す・やり直しの対象にしない
            ProjectManager.GetInstance().UndoManager.IsReserving = true;
            // Raised only after the movability check passes, so every early return above leaves
            // the flags untouched.
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;

            foreach (EditViewItemBase selectedItem in selectedItemsList)
            {
                // Each step starts from the item's current top-left point, so moves add up. Two
                // presses of Right move an item 0.2 mm, converted to pixels.
                Point selectedItemPoint = selectedItem.GetTopLeftPoint();
                // 0.1mm
                double unit = ScreenUtil.MM2PX(0.1);

                // Only the four handled MoveDirection values change the position; any other value
                // leaves the item where it is, but KeyMove still fires below.
                if (direction == MoveDirection.Left)
                {
                    selectedItem.SetPosition(selectedItemPoint.X - unit, selectedItemPoint.Y, false, false);
                }
                else if (direction == MoveDirection.Up)
                {
                    selectedItem.SetPosition(selectedItemPoint.X, selectedItemPoint.Y - unit, false, false);
                }
                else if (direction == MoveDirection.Right)
                {
                    selectedItem.SetPosition(selectedItemPoint.X + unit, selectedItemPoint.Y, false, false);
                }
                else if (direction == MoveDirection.Down)
                {
                    selectedItem.SetPosition(selectedItemPoint.X, selectedItemPoint.Y + unit, false, false);
                }

                // KeyMove is raised once per moved item, with this control as sender, straight
                // after that item's SetPosition call.
                if (selectedItem.KeyMove != null)
                {
                    selectedItem.KeyMove(this, new EventArgs());
                }
            }

            // 元に戻す・やり直しのロックを解除
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;
            // After the bracket closes, the undo manager's PushProhibitedFlag is raised, and
            // nothing in this method lowers it again.
            ProjectManager.GetInstance().UndoManager.IsReserving = false;

            // 全て選択して矢印キーで移動後は「元に戻す」「やり直し」できないように
            ProjectManager.GetInstance().UndoManager.PushProhibitedFlag = true;
            _logUtil.I("E");
        }

        #endregion

        #region アイテム選択

        /// <summary>
        /// Relays a child item's selection to SelectChanged listeners with the selected state true,
        /// after dropping mouse capture and taking focus.
        /// </summary>
        private void EditView_Selected(object sender, EventArgs e)
        {
            _logUtil.I("S");
            // senderが想定外の場合は何もしない
            if (sender is EditViewItemBase == false)
            {
                // Senders that are not items are ignored before any capture or focus change, so
                // those events have no side effects.
                return;
            }

            // マウスキャプチャを削除する。
            // このイベントを呼び出す前にマウスキャプチャしていると、
            // 子のItemはEditViewItem_MouseDown発生時にマウスキャプチャを行うことができない。
            Mouse.Capture(null);

            // Focus is taken before listeners are told, so handlers of SelectChanged already see
            // this control focused.
            GetFocus();

            if (SelectChanged != null)
            {
                // The cast can't yield null here because the type test above has already passed.
                SelectChanged(this, new SelectChangedEventArgs((sender as EditViewItemBase), true));
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Counterpart to EditView_Selected with the selected state false. It first aborts any
        /// running range selection, and it has no sender type test, so a sender that isn't an item
        /// reaches listeners as a null item.
        /// </summary>
        private void EditView_Unselected(object sender, EventArgs e)
        {
            _logUtil.I("S");
            // 範囲選択が実行中だったら中断する。
            AbortRangeSelection();

            // マウスキャプチャを削除する。
            // このイベントを呼び出す前にマウスキャプチャしていると、
            // 子のItemはEditViewItem_MouseDown発生時にマウスキャプチャを行うことができない。
            Mouse.Capture(null);

            GetFocus();

            if (SelectChanged != null)
            {
                SelectChanged(this, new SelectChangedEventArgs((sender as EditViewItemBase), false));
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Forwards the item's allowed-action change to AllowedActionChanged listeners; a sender
        /// that isn't an EditViewItemBase is passed on as null.
        /// </summary>
        private void EditView_AllowedActionChanged(object sender, EventArgs e)
        {
            _logUtil.I("S");
            if (AllowedActionChanged != null)
            {
                AllowedActionChanged(this, new AllowedActionChangedEventArgs(sender as EditViewItemBase));
            }
            _logUtil.I("E");
        }

        #endregion

        #region 操作完了時

        /// <summary>
        /// アイテムの操作開始時の処理を行います。
        /// 操作中はコピー、切り取り、貼り付け、元に戻すを不可にします。
        /// </summary>
        /// <param name="sender">操作を開始したアイテム</param>
        /// <param name="e">操作イベント引数</param>
        private void EditView_ActionStarted(object sender, EditViewItemBase.ActionEventArgs e)
        {
            _logUtil.I("S");
            // These four flags stay false until EditView_ActionFinished sets them back to true, so
            // copy, cut, paste and undo are all off for the whole length of an item action.
            CanCopy = false;
            CanCut = false;
            CanPaste = false;
            CanUndo = false;
            _logUtil.I("E");
        }

        /// <summary>
        /// アイテムのドラッグ操作完了の後処理を行います。
        /// </summary>
        /// <param name="sender">ドラッグイベントが完了したアイテム</param>
        /// <param name="e">ドラッグイベント引数</param>
        private void EditView_ActionFinished(object sender, EditViewItemBase.ActionEventArgs e)
        {
            // Re-enables the four flags first, so they come back even on the early return in the
            // MoveCenter branch.
            _logUtil.I("S");
            CanCopy = true;
            CanCut = true;
            CanPaste = true;
            CanUndo = true;

            // Move may carry the selection into another workspace. MoveCenter pulls the single
            // sender item back if it is outside. Other action types only reach the outside-item
            // deletion below.
            if (e.Type == EditViewItemBase.ActionEventArgs.ActionType.Move)
            {
                // IsMoveWorkSpace is checked here and again at the top of
                // MoveItemsBetweenWorkSpace, so that method also holds up when it is called on its
                // own.
                if (IsMoveWorkSpace())
                {
                    MoveItemsBetweenWorkSpace();
                }
            }
            else if (e.Type == EditViewItemBase.ActionEventArgs.ActionType.MoveCenter)
            {
                EditViewItemBase editViewItem = sender as EditViewItemBase;
                if (editViewItem == null)
                {
                    // Returning here also skips the outside-item deletion step below.
                    return;
                }

                // １点位置補正
                CorrectPositionOutSideItems(editViewItem);
            }

            // ツールボタンからの操作でなければ、枠外に出たアイテムを削除する
            if (!FromToolButtonFlag)
            {
                // MoveCenter is excluded because that case was already handled by
                // CorrectPositionOutSideItems above.
                if (e.Type != EditViewItemBase.ActionEventArgs.ActionType.MoveCenter)
                {
                    // The bool result is discarded; the failure paths inside DeleteOutSideItems
                    // already roll back through OutSideItemUndo.
                    DeleteOutSideItems();
                }
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Iteme間の枠を跨る移動
        /// </summary>
        private void MoveItemsBetweenWorkSpace()
        {
            // Guard repeated so that the method does nothing when a cross-workspace move doesn't
            // apply, whoever calls it.
            if (IsMoveWorkSpace() == false)
            {
                return;
            }
            // Gives 0 when the cursor is over no visible WorkCanvas. The per-item test below then
            // skips every transfer, but centring, the z-index refresh and the border clearing
            // still run.
            int overCursolWorkSpaceNumber = GetOverCursolWorkSpaceNumber();

            // pasteItemNumber is how far the target workspace's top z-index sits above
            // ItemZIndexBase. For example, with a base of 100 and a top of 103, each moved item
            // gets its own z-index plus 3. A top below the base leaves the offset at 0.
            int pasteItemNumber = 0;
            int zIndex = _templateDataManager.GetTopZIndex(overCursolWorkSpaceNumber);
            if (zIndex >= TemplateDataManager.ItemZIndexBase)
            {
                pasteItemNumber = zIndex - TemplateDataManager.ItemZIndexBase;
            }
            // Ids and z-indexes are recorded before any item moves, because
            // MoveItemBetweenWorkSpace removes each source view and gives its copy a new id.
            List<EditViewItemBase> selectedItemsList = ItemSelectManager.GetInstance().GetSelectedItemsSortedZindex();
            List<ItemZindex> selectedItemZindexList = new List<ItemZindex>();
            foreach (EditViewItemBase selectedItem in selectedItemsList)
            {
                ItemZindex itemZindex = new ItemZindex(selectedItem.ItemId, selectedItem.ZOrderIndex);
                selectedItemZindexList.Add(itemZindex);
            }

            foreach (EditViewItemBase item in selectedItemsList)
            {
                if (item.TemplateItem == null)
                {
                    // 想定外のItemだったら何もしない
                    return;
                }
                // Looks up the recorded entry by the template's itemId, compared with the ItemId
                // taken from the view when the list was built.
                ItemZindex findItemZindex = selectedItemZindexList.Find(
                    delegate(ItemZindex tItem)
                    {
                        return tItem.ItemId == item.TemplateItem.itemId;
                    }
                );
                if (findItemZindex == null)
                {
                    // Returning here, like the TemplateItem check above, skips centring, the
                    // z-index refresh and the border clearing for the whole selection.
                    return;
                }
                var sourceZIndex = findItemZindex.ZIndex + pasteItemNumber;
                // Items already in the target workspace stay where they are; only items from other
                // workspaces are transferred.
                if (overCursolWorkSpaceNumber != item.WorkSpaceNumber && overCursolWorkSpaceNumber > 0)
                {
                    EditViewItemBase addItem = MoveItemBetweenWorkSpace(item, overCursolWorkSpaceNumber);
                    if (addItem != null)
                    {
                        // The z-index goes onto the new item's template after the add, combining
                        // the item's recorded order with the target workspace's offset.
                        addItem.TemplateItem.zindex = sourceZIndex;
                    }
                    GetSelectedItems();
                }
            }
            // 中央配置
            PlaceMultiItemCenter();

            // Called with null arguments to reuse the z-index-changed handler as a refresh once
            // all transfers are done.
            TemplateDataManager_ZIndexChanged(null, null);
            // Clears the workspace borders that EditView_Dragging drew while the drag was running.
            UnFocusDragTargetCanvas();
        }

        /// <summary>
        /// 移動、拡大操作完了時に枠外に出たアイテムを削除します。
        /// </summary>
        private bool DeleteOutSideItems()
        {
            // Gesture variant: every failure except a null selection calls OutSideItemUndo itself,
            // so the caller only reads the result.
            List<EditViewItemBase> deleteOutSideItemList = GetDeleteOutSideItemList();
            // 枠外のアイテムリストが1件以上あったら削除(Undoも可能にすること)
            if (deleteOutSideItemList == null)
            {
                // A null selection is not rolled back; only the later failure paths undo.
                return false;
            }

            // 削除対象のItemが削除不可ならUndoを呼ぶ
            if (IsContainCanNotRemoveItem(deleteOutSideItemList))
            {
                // A single unremovable item that is not an image cancels the whole deletion, and
                // the last step is reverted without showing a prompt.
                OutSideItemUndo();
                return false;
            }
            bool isDeleteItems = DeleteOutSideItems(deleteOutSideItemList);
            if (isDeleteItems == false)
            {
                OutSideItemUndo();
            }
            return isDeleteItems;
        }
        /// <summary>
        /// 移動、拡大操作完了時に枠外に出たアイテム群を削除します。
        /// 削除対象Itemがない場合処理は行わない
        /// </summary>
        public bool DeleteOutSideItems(List<EditViewItemBase> deleteOutSideItemList)
        {
            // An empty list counts as success without showing the confirmation prompt, which is
            // why callers revert only on false. Callers pass a list from GetDeleteOutSideItemList
            // after their own null check.
            if(deleteOutSideItemList.Count <= 0)
            {
                return true;
            }
            return DeleteItems(deleteOutSideItemList);
        }

        /// <summary>
        /// 移動、拡大操作完了時に枠外に出たアイテムを削除します。
        /// </summary>
        private bool DeleteOutSideItemsForToolButton()
        {
            // Tool-button variant: it never undoes by itself, because the scaling methods must
            // clear their undo flags before calling OutSideItemUndo.
            List<EditViewItemBase> deleteOutSideItemList = GetDeleteOutSideItemList();
            // 枠外のアイテムリストが1件以上あったら削除(Undoも可能にすること)
            if (deleteOutSideItemList == null)
            {
                return false;
            }
            // 削除対象のItemが削除不可ならリターン
            if (IsContainCanNotRemoveItem(deleteOutSideItemList))
            {
                return false;
            }
            // Reaches the confirmation prompt only if at least one selected item is outside the
            // area.
            return DeleteOutSideItems(deleteOutSideItemList);
        }

        /// <summary>
        /// Returns null only when GetSelectedItems does. Otherwise it returns a list, possibly
        /// empty, of the selected items for which IsContainToMovableArea is false.
        /// </summary>
        public List<EditViewItemBase> GetDeleteOutSideItemList()
        {
            List<EditViewItemBase> selectedItemsList = GetSelectedItems();
            if (selectedItemsList == null)
            {
                return null;
            }
            // 枠外に出ているアイテムリストを取得する
            List<EditViewItemBase> deleteOutSideItemList = new List<EditViewItemBase>();
            foreach (EditViewItemBase selectedItem in selectedItemsList)
            {
                if (selectedItem.IsContainToMovableArea() == false)
                {
                    deleteOutSideItemList.Add(selectedItem);
                }
            }
            return deleteOutSideItemList;
        }

        /// <summary>
        /// Reverts the latest undo entry and brings the selected items' templates back in line with
        /// their views. IsReserving is forced to false first, whatever state the caller left it in;
        /// ReservationsProhibitedFlag is not touched.
        /// </summary>
        public void OutSideItemUndo()
        {
            ProjectManager.GetInstance().UndoManager.IsReserving = false;
            // 元に戻す、やり直し禁止
            ProjectManager.GetInstance().RedoManager.PushProhibitedFlag = true;
            // 元に戻すを行う
            ProjectManager.GetInstance().UndoManager.Undo();
            // 元に戻す、やり直し禁止解除
            ProjectManager.GetInstance().RedoManager.PushProhibitedFlag = false;
            // Redraws and forces a layout pass after the undo, so the selected views are up to
            // date before their templates are updated below.
            this.InvalidateVisual();
            this.UpdateLayout();

            List<EditViewItemBase> selectedItemsList = GetSelectedItems();
            if (selectedItemsList == null)
            {
                return;
            }
            foreach (EditViewItemBase selectedItem in selectedItemsList)
            {
                // Each still-selected item is updated with false as the multi-select argument,
                // once per item.
                selectedItem.UpdateTemplateForMultiSelect(false);
            }
        }

        /// <summary>
        /// True only when some item is both unremovable and not an ImageEditView; unremovable image
        /// views don't block deletion here. A null or empty list gives false.
        /// </summary>
        public bool IsContainCanNotRemoveItem(List<EditViewItemBase> targetItemList)
        {
            if (targetItemList == null)
            {
                return false;
            }
            foreach (EditViewItemBase item in targetItemList)
            {
                if (item.IsRemovable == false)
                {
                    if (item is ImageEditView == false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 指定したアイテムが枠外に出た時に枠に戻す情報を設定する
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool CorrectPositionOutSideItems(EditViewItemBase item)
        {
            // Only a null item gives false. An item already inside the area is left alone and
            // still gives true.
            if (item == null)
            {
                return false;
            }
            if (item.IsContainToMovableArea() == false)
            {
                // MoveToCenter is given the origin point, and only when the item lies outside the
                // movable area.
                item.MoveToCenter(new Point(0, 0));
            }
            return true;
        }

        #endregion

        #region Item間移動

        // Item間移動でドラッグ中のカーソル座標を含むワークスペースの選択枠線を表示している
        private void FocusDragTargetCanvas(int overCursolWorkSpaceNumber)
        {
            // Negative numbers are ignored. Canvases that don't match keep their current border,
            // so clearing earlier highlights is left to UnFocusDragTargetCanvas.
            if (overCursolWorkSpaceNumber < 0)
            {
                return;
            }
            foreach (Canvas canvas in EditCanvasList)
            {
                if (canvas is WorkCanvas)
                {
                    WorkCanvas wcanvas = canvas as WorkCanvas;
                    if (wcanvas.WorkSpaceNumber == overCursolWorkSpaceNumber)
                    {
                        wcanvas.DrawSelectedBorder = true;
                    }
                }
            }
            // FocusFlag is set even when no WorkCanvas has the requested number.
            FocusFlag = true;
        }

        // Item間移動で表示していた全てのワークスペースの選択枠線を非表示にしている
        private void UnFocusDragTargetCanvas()
        {
            // Clears the border on every WorkCanvas rather than only the highlighted one, so it
            // also removes stale highlights.
            foreach (Canvas canvas in EditCanvasList)
            {
                if (canvas is WorkCanvas)
                {
                    WorkCanvas wcanvas = canvas as WorkCanvas;
                    wcanvas.DrawSelectedBorder = false;
                }
            }
            FocusFlag = false;
        }

        /// <summary>
        /// Item削除
        /// </summary>
        /// <param name="v"></param>
        private bool DeleteItems(List<EditViewItemBase> v)
        {
            // One confirmation prompt covers the whole list. Only a Yes answer removes items; any
            // other result returns false with nothing removed.
            MessageBoxResult result = MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_C16, Properties.Resources.IDS_DELETE, Properties.Resources.IDS_CANCEL);
            if (result == MessageBoxResult.Yes)
            {
                foreach (EditViewItemBase item in v)
                {
                    RemoveEditViewItem(item, EditViewItemBase.CacheDataOption.Remove);
                    if (item is ImageEditView)
                    {
                        // Runs once for each removed image view, so deleting two image views
                        // refreshes twice.
                        UpdateImageEditView();
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Item間移動
        /// </summary>
        /// <param name="v"></param>
        /// <param name="targetWorkSpaceNumber"></param>
        /// <returns>移動されたアイテムを返す</returns>
        private EditViewItemBase MoveItemBetweenWorkSpace(EditViewItemBase v, int targetWorkSpaceNumber)
        {
            // Moves by copy and remove. The template is copied, given the target workspace, the
            // same centre and a new id, added as a new view on OutputCanvas and registered with
            // the template data. Then the source view is removed. Returns the new view, or null
            // when nothing was added.
            EditViewItemBase addItem = null;

            if (_templateDataManager.Data == null)
            {
                TemplateDataErrorLog(GetItemType(v));
                // Missing template data logs an error and returns before anything is removed, so
                // the source item stays where it was.
                return null;
            }
            if (CheckCanAddItem(GetItemType(v)) == false)
            {
                // The item limit is checked against the type being added; at the limit a message
                // is shown and the source stays. The moved item counts as an addition here, even
                // though its source is removed later.
                ItemExceededMaxMessage(GetItemType(v));
                return null;
            }

            // Four parallel branches handle photo, clipart, shape and text views. Only the photo
            // branch adds its view with TemplateType.Move; the others use Copy.
            if (v is PhotoEditView)
            {
                TemplatePhoto viewData = v.TemplateItem as TemplatePhoto;
                // The copy constructor takes the source template, and the centre is then assigned
                // again from the source, cast to float.
                TemplatePhoto copyData = new TemplatePhoto(v.TemplateItem as TemplatePhoto);
                copyData.workSpaceNumber = targetWorkSpaceNumber;
                // 移動は座標値を移動する
                copyData.CenterX = (float)viewData.CenterX;
                copyData.CenterY = (float)viewData.CenterY;
                // 移動後に新たなItemIDにすることで、複数アイテム選択で移動していた各アイテムのItemIDの区別を行う
                copyData.SetNewItemId();
                // 移動なので新しくPhotoItem を追加
                PhotoEditView newView = AddEditViewItem(OutputCanvas, copyData, PhotoEditView.TemplateType.Move) as PhotoEditView;
                // A null or empty new view is not registered or selected, and addItem stays null.
                // SelectChanged below still fires with that view.
                if (newView != null && !newView.IsEmpty)
                {
                    // Registering with the template data manager happens only after the view
                    // exists and is not empty.
                    _templateDataManager.AddPhoto(newView.TemplateItem as TemplatePhoto);
                    // 選択
                    newView.SelectItem(true);
                    addItem = newView;
                }

                if (SelectChanged != null)
                {
                    SelectChanged(this, new SelectChangedEventArgs(newView, true));
                }
            }
            else if (v is ClipartEditView)
            {
                TemplateClipart viewData = v.TemplateItem as TemplateClipart;
                TemplateClipart copyData = new TemplateClipart(v.TemplateItem as TemplateClipart);
                copyData.workSpaceNumber = targetWorkSpaceNumber;
                // 移動は座標値を移動する
                copyData.CenterX = (float)viewData.CenterX;
                copyData.CenterY = (float)viewData.CenterY;
                // 移動後に新たなItemIDにすることで、複数アイテム選択で移動していた各アイテムのItemIDの区別を行う
                copyData.SetNewItemId();
                // 移動なので新しくClipartEditView を追加
                ClipartEditView newView = AddEditViewItem(OutputCanvas, copyData, ClipartEditView.TemplateType.Copy) as ClipartEditView;
                if (newView != null && !newView.IsEmpty)
                {
                    // Clipart counterpart of the photo registration above.
                    _templateDataManager.AddClipart(newView.TemplateItem as TemplateClipart);
                    // 選択
                    newView.SelectItem(true);
                    addItem = newView;
                }

                if (SelectChanged != null)
                {
                    SelectChanged(this, new SelectChangedEventArgs(newView, true));
                }
            }
            else if (v is ShapeEditView)
            {
                TemplateShape viewData = v.TemplateItem as TemplateShape;
                TemplateShape copyData = new TemplateShape(v.TemplateItem as TemplateShape);
                copyData.workSpaceNumber = targetWorkSpaceNumber;
                // 移動は座標値を移動する
                copyData.CenterX = (float)viewData.CenterX;
                copyData.CenterY = (float)viewData.CenterY;
                // 移動後に新たなItemIDにすることで、複数アイテム選択で移動していた各アイテムのItemIDの区別を行う
                copyData.SetNewItemId();
                // 移動なので新しくShapeEditView を追加
                ShapeEditView newView = AddEditViewItem(OutputCanvas, copyData, ShapeEditView.TemplateType.Copy) as ShapeEditView;
                if (newView != null && !newView.IsEmpty)
                {
                    // Shape counterpart of the photo registration above.
                    _templateDataManager.AddShape(newView.TemplateItem as TemplateShape);
                    // 選択
                    newView.SelectItem(true);
                    addItem = newView;
                }

                if (SelectChanged != null)
                {
                    SelectChanged(this, new SelectChangedEventArgs(newView, true));
                }
            }
            else if (v is TextEditView)
            {
                TemplateMessage viewData = v.TemplateItem as TemplateMessage;
                TemplateMessage copyData = new TemplateMessage(v.TemplateItem as TemplateMessage);
                copyData.workSpaceNumber = targetWorkSpaceNumber;
                // 移動は座標値を移動する
                copyData.CenterX = (float)viewData.CenterX;
                copyData.CenterY = (float)viewData.CenterY;
                // 移動後に新たなItemIDにすることで、複数アイテム選択で移動していた各アイテムのItemIDの区別を行う
                copyData.SetNewItemId();
                // 移動なので新しくMessageEditView を追加
                TextEditView newView = AddEditViewItem(OutputCanvas, copyData, TextEditView.TemplateType.Copy) as TextEditView;
                if (newView != null && !newView.IsEmpty)
                {
                    // Text items are registered as messages in the template data.
                    _templateDataManager.AddMessage(newView.TemplateItem as TemplateMessage);
                    // 選択
                    newView.SelectItem(true);
                    addItem = newView;
                }

                if (SelectChanged != null)
                {
                    SelectChanged(this, new SelectChangedEventArgs(newView, true));
                }
            }
            // Removal runs after any of the branches, including when the copy was not added or the
            // view type matched none of them.
            RemoveEditViewItem(v, EditViewItemBase.CacheDataOption.Remove);
            return addItem;
        }

        /// <summary>
        /// 現在のカーソル(プレビューエリアの座標)を含むワークスペースの番号(1始まり)を取得する。
        /// カーソルを含む場所がなければ(UIの外側だったら)0を返す。
        /// </summary>
        /// <returns></returns>
        private int GetOverCursolWorkSpaceNumber()
        {
            // Walks EditCanvasList in order and returns the number of the first WorkCanvas that
            // contains CurrentMouseCursolPoint. Collapsed canvases are skipped, but Hidden ones
            // are still tested, and a match that isn't a WorkCanvas lets the search go on.
            foreach (Canvas canvas in EditCanvasList)
            {
                if (canvas.Visibility != Visibility.Collapsed)
                {
                    if (GetCanvasRect(canvas).Contains(CurrentMouseCursolPoint))
                    {
                        if (canvas is WorkCanvas)
                        {
                            return (canvas as WorkCanvas).WorkSpaceNumber;
                        }
                    }
                }
            }
            return 0;
        }
        #endregion

        #region EditViewItem ドラッグ処理

        /// <summary>
        /// アイテムがドラッグ中に発生する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditView_Dragging(object sender, EditViewItemBase.DraggingEventArgs e)
        {
            // Two independent steps. First, the highlight step runs only when editing spans
            // several workspaces and the item may change workspace. Second, the snap step runs
            // only when the grid is visible and the rotation is a multiple of 90 degrees.
            EditViewItemBase editView = sender as EditViewItemBase;
            if (IsMultiWorkspaseEdit() && editView.CanMoveWorkSpace)
            {
                int overCursolWorkSpaceNumber = GetOverCursolWorkSpaceNumber();
                // A different workspace under the cursor gets a border. Being back over the item's
                // own workspace, or over no workspace, clears every border.
                if (editView.WorkSpaceNumber != overCursolWorkSpaceNumber && overCursolWorkSpaceNumber > 0)
                {
                    FocusDragTargetCanvas(overCursolWorkSpaceNumber);
                }
                else if (editView.WorkSpaceNumber == overCursolWorkSpaceNumber || overCursolWorkSpaceNumber <= 0)
                {
                    UnFocusDragTargetCanvas();
                }
            }
            // グリッドが表示されていない場合は処理を終了する
            if (IsGridVisible == false)
            {
                return;
            }

            // アイテムが回転している場合は処理を終了する
            if (editView.RotateAngle % 90 != 0)
            {
                return;
            }

            // 対象のアイテムの左上座標を取得
            Point point = e.OriginalLeftTopPoint;
            // ドラッグ中の座標のオフット加算
            point.Offset(e.OriginalLeftTopPointOffset.X, e.OriginalLeftTopPointOffset.Y);

            // アイテムの左上座標を広域なアイテム領域を基準の座標に変更
            Point point2 = OutputCanvas.TranslatePoint(point, EditViewAdornerDecorator);

            // Snapping is worked out in EditViewAdornerDecorator coordinates. The dragged top-left
            // point is the original point plus the drag offset, for example (10,20) plus (5,-3)
            // gives (15,17). When the snapped point equals the input, nothing is written to e.
            Point newPoint = EditViewGridRulerManager.GetInstance().GetSnappedLeftTopPoint(editView, point2);
            if (point2 != newPoint)
            {
                // 広域なアイテム領域を基準の座標からアイテムの左上座標を基準の座標に変更
                newPoint = EditViewAdornerDecorator.TranslatePoint(newPoint, OutputCanvas);

                // Translated back into OutputCanvas coordinates before it is stored, so the
                // dragging item receives a point in its own canvas's space.
                e.SnappedLeftTopPoint = newPoint;
                e.IsSnapped = true;
            }
        }

        #endregion

        #region その他メソッド

        /// <summary>
        /// 全てのアイテムの選択を解除します。
        /// </summary>
        private void UnselectAllItems()
        {
            _logUtil.I("S");
            // Null is passed to the select manager. Listeners then receive SelectChangedEventArgs
            // built with no arguments.
            ItemSelectManager.GetInstance().UnselectAllItems(null);

            if (SelectChanged != null)
            {
                SelectChanged(this, new SelectChangedEventArgs());
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// 祖先のウィンドウオブジェクトを取得します。
        /// </summary>
        /// <returns></returns>
        private Window GetOwnerWindow()
        {
            // Walks the visual tree upward from this control to the nearest Window.
            return VisualUtil.FindVisualParent<Window>(this);
        }

        /// <summary>
        /// 現在の表示倍率を取得します。
        /// </summary>
        /// <returns></returns>
        public double GetScale()
        {
            _logUtil.I("S");
            // Reads the zoom factor that the Scale branch of CanvasRectInfo_PropertyChanged reacts
            // to.
            double scale = _canvasRectInfo.Scale;
            _logUtil.I("E");
            return scale;
        }

        

        /// <summary>
        /// プレビュー表示位置を上へスクロールする
        /// </summary>
        public void ScrollUp()
        {
            _logUtil.I("S");
            // Each scroll step is one tenth of the paper size held in _canvasRectInfo. Up adds
            // Height/10 to PosY; for example, a Height of 2970 moves PosY by 297 before ScrollTo
            // clamps it.
            double y = _canvasRectInfo.PosY + (_canvasRectInfo.Height / 10);
            ScrollTo(_canvasRectInfo.PosX, y);
            _logUtil.I("E");
        }

        /// <summary>
        /// プレビュー表示位置を下へスクロールする        
        /// </summary>
        public void ScrollDown()
        {
            _logUtil.I("S");
            // Down subtracts the same Height/10 step that ScrollUp adds.
            double y = _canvasRectInfo.PosY - (_canvasRectInfo.Height / 10);
            ScrollTo(_canvasRectInfo.PosX, y);
            _logUtil.I("E");
        }

        /// <summary>
        /// プレビュー表示位置を左へスクロールする
        /// </summary>
        public void ScrollLeft()
        {
            _logUtil.I("S");
            // Left adds Width/10 to PosX; ScrollRight subtracts the same amount.
            double x = _canvasRectInfo.PosX + (_canvasRectInfo.Width / 10);
            ScrollTo(x, _canvasRectInfo.PosY);
            _logUtil.I("E");
        }

        /// <summary>
        /// プレビュー表示位置を右へスクロールする
        /// </summary>
        public void ScrollRight()
        {
            _logUtil.I("S");
            // Right subtracts Width/10 from PosX before clamping.
            double x = _canvasRectInfo.PosX - (_canvasRectInfo.Width / 10);
            ScrollTo(x, _canvasRectInfo.PosY);
            _logUtil.I("E");
        }

        /// <summary>
        /// Clamps the requested centre into the range from GetRootCanvasMovableRange, writes it to
        /// _canvasRectInfo and invalidates RootCanvas. For example, with a range X of 0 to 500, a
        /// request for x 620 becomes 500.
        /// </summary>
        private void ScrollTo(double x, double y)
        {
            _logUtil.I("S");
            // カルーセルの移動可能範囲を取得
            System.Windows.Rect rect = GetRootCanvasMovableRange();

            // 指定された座標が移動可能な範囲外の場合は、範囲内の座標にする
            if (x < rect.X)
            {
                x = rect.X;
            }
            else if (x > (rect.X + rect.Width))
            {
                x = rect.X + rect.Width;
            }

            if (y < rect.Y)
            {
                y = rect.Y;
            }
            else if (y > (rect.Y + rect.Height))
            {
                y = rect.Y + rect.Height;
            }

            _canvasRectInfo.PosX = x;
            _canvasRectInfo.PosY = y;

            RootCanvas.InvalidateVisual();
            _logUtil.I("E");
        }

        /// <summary>
        /// 選択アイテム枠のみ書き換え
        /// </summary>
        /// <param name="imagePath">枠のパス。空またはnullの場合は選択を解除する</param>
        public void SetFrameImage(string imagePath)
        {
            _logUtil.I("S");
            // Acts only when the single selected item is an ImageEditView; any other selection
            // returns without a change.
            ImageEditView selectedItem = GetSelectedItem() as ImageEditView;
            if (selectedItem == null)
            {
                return;
            }
            if (String.IsNullOrEmpty(imagePath))
            {
                selectedItem.IsSelected = false;
                return;
            }

            // The owner window is passed together with the frame path.
            selectedItem.UpdateEditView(GetOwnerWindow(), imagePath);
            _logUtil.I("imagePath = "+ imagePath);
            _logUtil.I("E");
        }
        #endregion

        #region RuleMethod

        /// <summary>
        /// CanvasRectInfo のプロパティ値が変更された時に発生。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanvasRectInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _logUtil.I("S");
            _logUtil.I("e.PropertyName = " + e.PropertyName);
            // Only two property names are handled. Scale re-clamps the centre and pushes new
            // viewbox scale factors to the items, and IsEdgeless toggles the canvas borders. Any
            // other name is only logged.
            if (e.PropertyName == "Scale")
            {
                _logUtil.I("e.PropertyName = " + e.PropertyName);
                if (OutputCanvas == null)
                {
                    _logUtil.I("【 return 】");
                    return;
                }
                // カルーセルの移動可能範囲を取得
                System.Windows.Rect rect = GetRootCanvasMovableRange();

                // 編集画面の中央座標が移動可能な範囲外だったら、範囲内の座標にする
                // Scaleが変わることによって、現在の中央座標が移動可能範囲外になる可能性がある為
                if (_canvasRectInfo.PosX < rect.X)
                {
                    // Same clamp as in ScrollTo, needed because a new Scale can move the movable
                    // range away from the current centre.
                    _canvasRectInfo.PosX = rect.X;
                }
                else if (_canvasRectInfo.PosX > (rect.X + rect.Width))
                {
                    _canvasRectInfo.PosX = rect.X + rect.Width;
                }

                if (_canvasRectInfo.PosY < rect.Y)
                {
                    _canvasRectInfo.PosY = rect.Y;
                }
                else if (_canvasRectInfo.PosY > (rect.Y + rect.Height))
                {
                    _canvasRectInfo.PosY = rect.Y + rect.Height;
                }


                // Viewboxの子要素はViewbox.Scale値の影響を受ける為
                // ViewboxのScale値を各EditViewItemBaseに設定
                double new_Viewbox_ScaleX = EditViewbox.ActualWidth /
                                            OutputCanvas.ActualWidth *
                                            _canvasRectInfo.Scale;

                // Factor equals the viewbox's actual size divided by the output canvas's actual
                // size, times the zoom. For example, a viewbox width of 800, a canvas width of 400
                // and a Scale of 1.5 give 3.0.
                double new_Viewbox_ScaleY = EditViewbox.ActualHeight /
                                            OutputCanvas.ActualHeight *
                                            _canvasRectInfo.Scale;
                foreach (object v in OutputCanvas.Children)
                {
                    EditViewItemBase viewBase = v as EditViewItemBase;
                    if (viewBase == null)
                    {
                        continue;
                    }
                    // Only children whose Name equals the given string are updated; other
                    // EditViewItemBase children keep their previous scale.
                    if (viewBase.Name == "editViewItemBase")
                    {
                        viewBase.UpdateViewboxScale(new_Viewbox_ScaleX, new_Viewbox_ScaleY);
                    }
                }
            }
            else if (e.PropertyName == "IsEdgeless")
            {
                if (EditCanvasList.Any())
                {
                    foreach (Canvas canvas in EditCanvasList)
                    {
                        if (canvas is WorkCanvas)
                        {
                            WorkCanvas wcanvas = canvas as WorkCanvas;
                            // Borders are drawn exactly when the page is not edgeless, on
                            // WorkCanvas entries only.
                            wcanvas.DrawBorder = !CanvasRectInfo.IsEdgeless;
                        }
                    }
                }
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// EditViewbox.SizeChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditViewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _logUtil.I("S");
            // Pushes the new viewbox and paper sizes to the grid/ruler manager, then recomputes
            // the same per-item scale factors as the Scale branch. Unlike that branch, it does not
            // clamp the centre.
            SetEditViewboxSizeToGridRulerManager();

            // Viewboxの子要素はViewbox.Scale値の影響を受ける為
            // ViewboxのScale値を各EditViewItemBaseに設定
            double new_Viewbox_ScaleX = EditViewbox.ActualWidth /
                                        OutputCanvas.ActualWidth *
                                        _canvasRectInfo.Scale;

            double new_Viewbox_ScaleY = EditViewbox.ActualHeight /
                                        OutputCanvas.ActualHeight *
                                        _canvasRectInfo.Scale;
            foreach (object v in OutputCanvas.Children)
            {
                EditViewItemBase viewBase = v as EditViewItemBase;
                if (viewBase == null)
                {
                    continue;
                }
                if (viewBase.Name == "editViewItemBase")
                {
                    viewBase.UpdateViewboxScale(new_Viewbox_ScaleX, new_Viewbox_ScaleY);
                }
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// EditViewGridRulerManagerの初期化処理
        /// </summary>
        private void InitializeGridRulerManager()
        {
            // Caches the shared manager instance once. The Set and Update methods below return
            // quietly until this has run.
            if (_editViewGridRulerManager == null)
            {
                _editViewGridRulerManager = EditViewGridRulerManager.GetInstance();
            }
        }

        /// <summary>
        /// EditViewAdornerDecoratorのサイズ変更時の処理
        /// </summary>
        /// <param name="sender">イベントが発生したオブジェクト</param>
        /// <param name="e">イベントの引数</param>
        private void EditViewAdornerDecorator_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Order: sizes, then zoom, then centre offset. Each call also refreshes BasePosition
            // and redraws, so a single size change redraws the rulers three times.
            SetEditViewSizeToGridRulerManager();
            UpdateGridRulerScale();
            UpdateGridRulerOffset();
        }

        /// <summary>
        /// EditViewAdornerDecoratorのサイズをグリッド・ルーラー管理にセットします。
        /// </summary>
        private void SetEditViewSizeToGridRulerManager()
        {
            if (_editViewGridRulerManager == null)
            {
                return;
            }

            // Actual sizes are read after layout, so they describe the decorator's rendered size.
            _editViewGridRulerManager.EditViewWidth = this.EditViewAdornerDecorator.ActualWidth;
            _editViewGridRulerManager.EditViewHeight = this.EditViewAdornerDecorator.ActualHeight;
        }

        /// <summary>
        /// EditViewboxのサイズと用紙サイズをグリッド・ルーラー管理にセットします。
        /// </summary>
        private void SetEditViewboxSizeToGridRulerManager()
        {
            if (_editViewGridRulerManager == null)
            {
                return;
            }

            _editViewGridRulerManager.EditViewboxWidth = this.EditViewbox.ActualWidth;
            _editViewGridRulerManager.EditViewboxHeight = this.EditViewbox.ActualHeight;
            // Paper size comes from _canvasRectInfo and not from the control's size.
            _editViewGridRulerManager.PaperWidth = this._canvasRectInfo.Width;
            _editViewGridRulerManager.PaperHeight = this._canvasRectInfo.Height;
            // BasePosition is computed again here because a viewbox resize can shift where the
            // paper's corner appears.
            _editViewGridRulerManager.BasePosition = this.GetPaperLeftTopForRuler();

            if (_gridLinesAdorner != null)
            {
                _gridLinesAdorner.Redraw();
            }

            // The rulers are always redrawn; the grid adorner is redrawn only once it exists.
            EditViewHorizontalRuler.Redraw();
            EditViewVerticalRuler.Redraw();
        }

        /// <summary>
        /// Scaleプロパティに最新の表示倍率を設定します。
        /// </summary>
        private void UpdateGridRulerScale()
        {
            if (_editViewGridRulerManager == null)
            {
                return;
            }

            // Zoom and BasePosition are updated together so that ruler ticks and the paper corner
            // match.
            _editViewGridRulerManager.Scale = this._canvasRectInfo.Scale;
            _editViewGridRulerManager.BasePosition = this.GetPaperLeftTopForRuler();

            if (_gridLinesAdorner != null)
            {
                _gridLinesAdorner.Redraw();
            }

            EditViewHorizontalRuler.Redraw();
            EditViewVerticalRuler.Redraw();
        }

        /// <summary>
        /// CenterOffsetXとCenterOffsetYに最新の値を設定します。
        /// </summary>
        private void UpdateGridRulerOffset()
        {
            if (_editViewGridRulerManager == null)
            {
                return;
            }

            // The centre offset is the current scroll centre, the same PosX and PosY that ScrollTo
            // clamps.
            _editViewGridRulerManager.CenterOffsetX = this._canvasRectInfo.PosX;
            _editViewGridRulerManager.CenterOffsetY = this._canvasRectInfo.PosY;
            _editViewGridRulerManager.BasePosition = this.GetPaperLeftTopForRuler();

            if (_gridLinesAdorner != null)
            {
                _gridLinesAdorner.Redraw();
            }

            EditViewHorizontalRuler.Redraw();
            EditViewVerticalRuler.Redraw();
        }

        private Point GetPaperLeftTopForRuler()
        {
            // Transforms the origin of RootCanvas into EditViewAdornerDecorator coordinates, which
            // gives the paper's top-left corner as the rulers see it.
            Point point = this.RootCanvas.TransformToVisual(this.EditViewAdornerDecorator).Transform(new Point());

            return point;
        }

        /// <summary>
        /// GridIntervalプロパティの変更イベントが発生した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridInterval_PropertyChanged(object sender, EventArgs e)
        {
            // The interval is read again from AppConfig and not from the event, then the grid is
            // redrawn.
            this._gridLinesAdorner.GridInterval = AppConfig.GetInstance().GridInterval;
            this._gridLinesAdorner.Redraw();
        }

        private void IsRulerVisible_PropertyChanged(object sender, EventArgs e)
        {
            // Copies the config value into this control's IsRulerVisible property.
            this.IsRulerVisible = AppConfig.GetInstance().IsRulerVisible;
        }
        #endregion

        public void ChangeBackgroundColor(Color color)
        {
            _logUtil.I("S");
            // The colour is changed only when template data exists and allows a background colour
            // to be set; otherwise the call does nothing.
            if (_templateDataManager != null
                    && _templateDataManager.Data != null
                    && _templateDataManager.Data.CanSpecifyBackgroundColor == true)
            {
                _templateDataManager.Data.BackgroundColor = color;
            }
            _logUtil.I("E");
        }
    }
}
