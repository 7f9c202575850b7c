/*
 * Manages the editing canvases of a WPF layout editor, working through one shared template data
 * manager. It builds and restores sendee text messages and copies, cuts and pastes items through
 * one cached template item. It also finds selected items, changes their z-order, rotates, centres,
 * aligns and removes them, and refreshes image views. Shared state includes
 * `_templateDataManager`, `_copyTemplateItem`, `OutputCanvas`, `EditCanvasList` and the undo
 * manager's `IsReserving` and `ReservationsProhibitedFlag`. Batch operations set both flags before
 * they change items and clear them in reverse order afterwards, so the whole batch runs inside one
 * reservation window.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace EPPlus.UI
{
    /// <summary>
    /// アイテムのトランスフォームコントロールを操作するコントロール
    /// </summary>
    public partial class EditViewControl
    {
        /// <summary>
        /// 保存されていたメッセージが
        /// ・記載住所と関係し
        /// ・変更不可なメッセージか
        /// </summary>
        /// <param name="savedMessages"></param>
        /// <param name="autoLayoutMessages"></param>
        /// <returns></returns>
        private bool CanRestoreSavedMessages(ref List<TemplateMessage> savedMessages, ref List<TemplateMessage> autoLayoutMessages)
        {
            // Any count mismatch is rejected here, so Zip below always compares lists of the
            // same length.
            if(savedMessages.Count != autoLayoutMessages.Count)
            {
                return false;
            }

            // Each saved message is paired by position with the auto-layout message at the same
            // index. The method returns true only when every pair passes all the checks below. Two
            // empty lists never enter the loop and so count as restorable.
            foreach (var zipMessage in savedMessages.Zip(autoLayoutMessages, (savedMessage, autolayoutMessage) => new { savedMessage, autolayoutMessage }))
            {
                // Both sides must be sendee messages. A single message of any other type in either
                // list makes the whole saved set non-restorable.
                if(zipMessage.savedMessage.type != TemplateMessage.Type.sendee)
                {
                    return false;
                }

                if(zipMessage.autolayoutMessage.type != TemplateMessage.Type.sendee)
                {
                    return false;
                }

                // Layout and scale must match exactly. Because scale is a float compared with
                // `!=`, a value such as 1.0 against 0.999 fails.
                if(zipMessage.savedMessage.layout != zipMessage.autolayoutMessage.layout)
                {
                    return false;
                }

                if(zipMessage.savedMessage.scale != zipMessage.autolayoutMessage.scale)
                {
                    return false;
                }

                // Differing content is still accepted in one case: a vertical layout whose saved
                // text equals the auto-layout text after the character substitutions below. Every
                // other content difference rejects the set.
                if(zipMessage.savedMessage.content != zipMessage.autolayoutMessage.content)
                {
                    if(zipMessage.savedMessage.layout == TemplateMessage.Layout.vertical)
                    {
                        // 縦書きだと置き換えがおきる文字がある。
                        // この置き換え後と一致しているかを確認して、一致していれば編集フラグが立っていないと判断する
                        string horizontalReplaceContent = zipMessage.autolayoutMessage.content;
                        // Worked example: auto-layout content "1-2" becomes "1・2". A saved
                        // vertical message holding "1・2" therefore passes, and the loop moves on
                        // to the next pair.
                        horizontalReplaceContent = horizontalReplaceContent.Replace("-", "・");
                        horizontalReplaceContent = horizontalReplaceContent.Replace("－", "―");

                        if (zipMessage.savedMessage.content == horizontalReplaceContent)
                        {
                            continue;
                        }
                    }

                    return false;
                }
            }

            // Reached only when the counts matched and every pair passed its type, layout, scale
            // and content checks.
            return true;
        }

        /// <summary>
        /// 編集用Templateアイテム表示を実装する（テキスト）
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="message"></param>
        private void AddTextEditViewToCanvas<T>(Canvas canvas, TemplateMessage message)
            where T : class
        {
            // The converter rewrites `message.content` in place. The caller's message object
            // therefore already holds the vertical form when it is stored and drawn below.
            if (message.layout == TemplateMessage.Layout.vertical)
            {
                VerticalSenderTextConverter converter = new VerticalSenderTextConverter();

                message.content = converter.Convert(message.content, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
            }

            // The scale maps canvas units to the view box and multiplies in the stored canvas
            // scale. Example: a view box 500 wide, a canvas 1000 wide and a stored scale of 2 give
            // 500/1000*2 = 1.0. The Y scale is derived the same way from the heights.
            double canvasScale = this.EditViewbox.ActualWidth / canvas.ActualWidth * this._canvasRectInfo.Scale;
            double canvasScaleY = this.EditViewbox.ActualHeight / canvas.ActualHeight * this._canvasRectInfo.Scale;
            double radius = this._canvasRectInfo.Radius;
            double centerRadius = this._canvasRectInfo.CenterRadius;


            // The message is registered with the data manager before its view is created, so the
            // manager already holds it when `CreateEditView` receives that manager.
            this._templateDataManager.AddMessage(message);

            TextEditView textEditView = TextEditView.CreateEditView(
                canvasScale, canvasScaleY, this._templateDataManager, message, radius, centerRadius, canvas,
                TextEditView.TemplateType.Load);
            // `T` serves only as a type tag here. When it is `SendeeEditView`, double-clicking the
            // text opens the sendee editing handler; for any other `T`, no double-click handler is
            // attached.
            if (typeof(T) == typeof(SendeeEditView))
            {
                textEditView.DoubleClicked += SendeeView_EditSendeeEvent;
            }
            // The view is added to the canvas first, and `AddEditViewEvent` then wires its
            // selection, action and drag events to this control.
            canvas.Children.Add(textEditView);
            AddEditViewEvent(textEditView);
        }

        /// <summary>
        /// EditViewをリサイズする
        /// （配達物、差出人は記載住所の大きさに依存するので自動リサイズする）
        /// </summary>
        /// <param name="itemView">アイテム</param>
        private void AdaptEditView<T>(T itemView) where T : class
        {
            // Only the sendee edit view is resized. For every other `T`, the method does nothing.
            if (typeof(T) == typeof(SendeeEditView))
            {
                SendeeEditView sendeeEditView = (itemView as SendeeEditView);
                SendeeAddressInfoView sendeeAddressView = sendeeEditView.AddressInfoView;
                // The address group canvas is collapsed, so the postcode canvas is the only part
                // whose height is used below.
                sendeeAddressView.addressGroupCanvas.Visibility = Visibility.Collapsed;
                // An empty sendee view takes its height from the second element of the template's
                // address size. A filled view takes the height of its postcode canvas.
                if (sendeeEditView.IsEmpty == true)
                {
                    sendeeEditView.Height = this._templateDataManager.Data.address.size[1];
                }
                else
                {
                    sendeeEditView.Height = sendeeAddressView.postcodeCanvas.Height;
                }
            }
        }

        /// <summary>
        /// Only the exact lowercase string "vertical" maps to a vertical layout. Any other value,
        /// including null or "Vertical", falls back to horizontal.
        /// </summary>
        private static TemplateMessage.Layout Convert(string layout)
        {
            if (layout == "vertical")
            {
                return TemplateMessage.Layout.vertical;
            }
            else
            {
                return TemplateMessage.Layout.horizontal;
            }
        }

        /// <summary>
        /// 再表示するためにTextEditViewにアイテム情報を変更する
        /// </summary>
        private void UpdateTextEditView<T>(Canvas canvas, T itemView)
            where T : class
        {
            // Reattaches the double-click handler to every sendee text view already on the canvas,
            // then refits the sendee edit view. Unlike `ReplaceTextEditView`, no view or message
            // is removed.
            if (typeof(T) == typeof(SendeeEditView))
            {
                SendeeEditView sendeeEditView = (itemView as SendeeEditView);
                // `ToList` snapshots the filtered children before the loop, so later changes to
                // the canvas's child collection do not affect the set being walked.
                foreach (var editView in canvas.Children.OfType<TextEditView>().Where(textEditView => textEditView.TemplateMessage.type == TemplateMessage.Type.sendee).ToList())
                {
                    editView.DoubleClicked += SendeeView_EditSendeeEvent;
                }

                // Resizing runs after the handlers are attached and uses the same height rules as
                // in `AdaptEditView`.
                AdaptEditView(sendeeEditView);
            }
        }

        /// <summary>
        /// 再表示するためにTextEditViewを置き換える
        /// </summary>
        private void ReplaceTextEditView<T>(Canvas canvas, T itemView, bool show = true)
            where T : class
        {
            // Removes every sendee text view from the canvas and every sendee message from the
            // data manager. When `show` is true, it then rebuilds them through
            // `AddSendeeEditViewItem`.
            if (typeof(T) == typeof(SendeeEditView))
            {
                SendeeEditView sendeeEditView = (itemView as SendeeEditView);

                // The snapshot taken by `ToList` lets views be removed from `canvas.Children`
                // while the loop runs, without enumerating the collection being changed.
                foreach (var editView in canvas.Children.OfType<TextEditView>().Where(textEditView => textEditView.TemplateMessage.type == TemplateMessage.Type.sendee).ToList())
                {
                    canvas.Children.Remove(editView);
                }
                // Views and messages are both cleared before any rebuilding. With `show` false,
                // this leaves the canvas and the manager without sendee entries.
                _templateDataManager.DeleteAllSendeeMessage();

                if (show)
                {
                    AddSendeeEditViewItem(canvas, sendeeEditView);
                }
            }
        }

        /// <summary>
        /// アイテム表示にイベントハンドラを追加する
        /// </summary>
        /// <param name="view"></param>
        private void AddEditViewEvent(EditViewItemBase view)
        {
            // These subscriptions tie each item view into the control's selection and action
            // tracking. `AddTextEditViewToCanvas` calls this after adding a text view.
            view.Selected += EditView_Selected;
            view.Unselected += EditView_Unselected;
            view.AllowedActionChanged += EditView_AllowedActionChanged;
            view.ActionStarted += EditView_ActionStarted;
            view.ActionFinished += EditView_ActionFinished;
            view.Dragging += EditView_Dragging;
        }

        /// <summary>
        /// 住所のテンプレートメッセージを作成する
        /// </summary>
        /// <param name="itemViewPoint">アイテム表示の位置</param>
        /// <param name="frameRect">枠の矩形</param>
        /// <param name="textRect">テキストの矩形</param>
        /// <param name="itemViewInfo">アイテム表示情報</param>
        /// <param name="layout">縦書き・横書き</param>
        /// <param name="content">内容</param>
        /// <param name="fontSize">フォントサイズ</param>
        /// <returns>作成したテンプレートメッセージ</returns>
        private TemplateMessage CreateAddressTemplateMessage<T>(Point itemViewPoint, Rect frameRect, Rect textRect, T itemViewInfo, TemplateMessage.Layout layout, string content, double fontSize)
            where T : class
        {
            TemplateMessage message = new TemplateMessage();
            // For any `T` other than `SendeeViewInfo`, the returned message keeps all its default
            // values.
            if (typeof(T) == typeof(SendeeViewInfo))
            {
                SendeeViewInfo sendeeViewInfo = (itemViewInfo as SendeeViewInfo);
                message.content = content;
                SetCommonToTemplateMessage(message, sendeeViewInfo);
                // The given font size is divided by the view's horizontal scale. Example: font
                // size 24 with ScaleX 2 is stored as 12.
                message.fontInfo.size = (float)(fontSize / sendeeViewInfo.ScaleX);
                message.layout = layout;

                // The left edge adds three offsets: the item view position, the address group's
                // relative X coordinate and the frame's left edge. Example: 10 + 20 + 5 = 35. The
                // top edge is built the same way from the Y values.
                double left = itemViewPoint.X + sendeeViewInfo.CurLayout.addressGroup.relativeCoordinates[0] + frameRect.Left;
                double top = itemViewPoint.Y + sendeeViewInfo.CurLayout.addressGroup.relativeCoordinates[1] + frameRect.Top;
                Rect rect = new Rect(left, top, frameRect.Width, frameRect.Height);
                SetRectToTemplateMessage(message, rect);
            }
            // Only the frame rectangle sets the message's position and size.
            return message;
        }

        /// <summary>
        /// 名前のテンプレートメッセージを作成する
        /// </summary>
        /// <param name="itemViewPoint">アイテム表示の位置</param>
        /// <param name="frameRect">枠の矩形</param>
        /// <param name="textPoint">テキストの位置</param>
        /// <param name="itemViewInfo">アイテム表示情報</param>
        /// <param name="content">内容</param>
        /// <returns>作成したテンプレートメッセージ</returns>
        private TemplateMessage CreateNameSetTemplateMessage<T>(Point itemViewPoint, Rect frameRect, Point textPoint, T itemViewInfo, string content)
            where T : class
        {
            TemplateMessage message = new TemplateMessage();
            if (typeof(T) == typeof(SendeeViewInfo))
            {
                SendeeViewInfo sendeeViewInfo = (itemViewInfo as SendeeViewInfo);
                // Trailing whitespace is trimmed from the name text before it is stored.
                message.content = content.TrimEnd();
                SetCommonToTemplateMessage(message, sendeeViewInfo);
                // The sendee font size is stored without division. This differs from the address
                // message, whose size is divided by ScaleX.
                message.fontInfo.size = (float)sendeeViewInfo.SendeeFontSize;
                // The name set's layout string is mapped through `Convert`, so any value other
                // than "vertical" gives a horizontal layout.
                message.layout = Convert(sendeeViewInfo.CurLayout.addressGroup.nameSet.layout);

                // The name position adds the name rectangle's offset and the text point on top of
                // the address-message offsets. Example X: 10 + 20 + 15 + 5 + 2 = 52. The width and
                // height still come from the frame alone.
                double left = itemViewPoint.X + sendeeViewInfo.CurLayout.addressGroup.relativeCoordinates[0] + sendeeViewInfo.NameRect.Left + frameRect.Left + textPoint.X;
                double top = itemViewPoint.Y + sendeeViewInfo.CurLayout.addressGroup.relativeCoordinates[1] + sendeeViewInfo.NameRect.Top + frameRect.Top + textPoint.Y;
                double width = frameRect.Width;
                double height = frameRect.Height;
                Rect rect = new Rect(left, top, width, height);
                SetRectToTemplateMessage(message, rect);
            }
            return message;
        }

        /// <summary>
        /// テンプレートメッセージに共通の情報を設定する
        /// </summary>
        /// <param name="message">テンプレートメッセージ</param>
        /// <param name="itemViewInfo">アイテム表示情報</param>
        private void SetCommonToTemplateMessage<T>(TemplateMessage message, T itemViewInfo)
            where T : class
        {
            // Every message built here gets a fresh font-info object, scale 1 and type sendee.
            // Type sendee is what `CanRestoreSavedMessages` requires of both lists, and a scale of
            // 1 is what a saved message needs to match.
            if (typeof(T) == typeof(SendeeViewInfo))
            {
                SendeeViewInfo sendeeViewInfo = (itemViewInfo as SendeeViewInfo);
                message.fontInfo = new TemplateFontInfo()
                {
                    fontName = sendeeViewInfo.FontName,
                    Color = sendeeViewInfo.FontColor
                };
                // The scale is fixed at 1 regardless of the view scale.
                message.scale = 1f;
                message.type = TemplateMessage.Type.sendee;
            }
        }

        /// <summary>
        /// テンプレートメッセージに位置と大きさを設定する
        /// </summary>
        /// <param name="message">テンプレートメッセージ</param>
        /// <param name="rect">矩形</param>
        private void SetRectToTemplateMessage(TemplateMessage message, Rect rect)
        {
            // The rectangle's centre is computed in canvas coordinates first. Example: left 10 and
            // width 101 give a centre X of 60.5.
            double centerX = rect.Left + rect.Width / 2.0;
            double centerY = rect.Top + rect.Height / 2.0;
            // The centre coordinates are passed to the data manager's converters with `false` and
            // `null`, and the results are stored as floats.
            message.CenterX = (float)_templateDataManager.ConvertCordinateX(centerX, false, null);
            message.CenterY = (float)_templateDataManager.ConvertCordinateY(centerY, false, null);
            // Width and height are cast to int, which truncates: 100.7 is stored as 100.
            message.Width = (int)rect.Width;
            message.Height = (int)rect.Height;
        }

        #region アプリ終了時の必要アイテム削除
        /// <summary>
        /// 出力キャンバスからすべてのアイテムを除去する
        /// </summary>
        public void RemoveAllEditViewItem()
        {
            // Clears the output canvas; the overload below does the work.
            RemoveAllEditViewItem(OutputCanvas);
        }

        /// <summary>
        /// 編集用Templateを作り直す=>作業キャンバスからアイテムを除去する
        /// </summary>
        public void RemoveAllEditViewItem(Canvas canvas)
        {
            _logUtil.I("S");

            // A null canvas is only logged and returns before selection is touched.
            if(canvas == null)
            {
                _logUtil.I("【 return 】");
                return;
            }

            // All items are unselected before their views leave the canvas.
            UnselectAllItems();

            // 現在子要素である、すべてのオブジェクトを削除する
            int count = VisualTreeHelper.GetChildrenCount(canvas);
            // The child count is read once before the loop. Each pass removes whatever is at index
            // 0, because every removal shifts the remaining children down one place.
            for(int i = 0; i < count; ++i)
            {
                canvas.Children.RemoveAt(0);
            }

            // 2重選択を防ぐため、編集キャンバスからのアイテムのDelete、リセット中はSelectedイベントを発生させない
            // ※Deleteメソッドを使用しないの注意（Deleteメソッドはテンプレートアイテムを消してしまう）
            if (canvas == OutputCanvas && SelectChanged != null)
            {
                // The selection-changed notice is raised only when the output canvas was cleared,
                // and only if the event has subscribers.
                SelectChanged(this, new SelectChangedEventArgs());
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// 選択アイテムからのコピー処理を行う
        /// </summary>
        /// <param name="isCut"></param>
        public void CopyEditViewItem(bool isCut)
        {
            _logUtil.I("S");

            // Copying needs `CanCopy` and cutting needs `CanCut`. When the flag for the requested
            // action is false, the method returns at once.
            if (isCut == false && CanCopy == false || isCut == true && CanCut == false)
            {
                return;
            }

            // Counts item views across all edit canvases, so the method can return early when no
            // canvas holds any item.
            int itemCount = 0;
            foreach (var editCanvas in EditCanvasList)
            {
                foreach (var item in editCanvas.Children)
                {
                    if (item is EditViewItemBase)
                    {
                        itemCount++;
                    }
                }
            }

            if (itemCount == 0)
            {
                _logUtil.I("【 return 】");
                return;
            }

            // 選択アイテムを取得。1個以外は処理を抜け出す。
            List<EditViewItemBase> selectItems = ItemSelectManager.GetInstance().GetSelectedItems();

            // Only a selection of exactly one item is copied. A null result, no selection or a
            // multi-selection returns without touching the previous copy.
            if (selectItems == null || selectItems.Count != 1)
            {
                return;
            }

            EditViewItemBase selectItem = selectItems[0];

            // A cut also requires the selected item to report that it can be cut.
            if (isCut && selectItem.CanCutStatus() == false)
            {
                return;
            }

            // キャッシュファイルを削除する
            if (_copyTemplateItem != null)
            {
                // Before the previous copy is replaced, its cache file under `CopyPasteCachePath`
                // is deleted. Photos use `CachePath` and clipart uses `clipartName`; messages and
                // shapes have no file to delete.
                string copyPasteCachePath = EditViewItemBase.CopyPasteCachePath;
                if (_copyTemplateItem is TemplatePhoto copyItem)
                {
                    copyPasteCachePath = Path.Combine(copyPasteCachePath, copyItem.CachePath);
                    File.Delete(copyPasteCachePath);
                }else if(_copyTemplateItem is TemplateMessage)
                {

                }else if (_copyTemplateItem is TemplateClipart copyClipart)
                {
                    copyPasteCachePath = Path.Combine(copyPasteCachePath, copyClipart.clipartName);
                    File.Delete(copyPasteCachePath);
                }else if(_copyTemplateItem is TemplateShape copyShape)
                {

                }

                // The old copy is cleared before the new one is taken.
                _copyTemplateItem = null;
            }

            // アイテムのテンプレートをコピーする
            _copyTemplateItem = selectItem.GetCopyTemplateItem();
            // The cut branch runs only when the item produced a copy. The item's template is
            // deleted with its cached data removed before the view itself is taken away.
            if (_copyTemplateItem != null & isCut)
            {
                selectItem.DeleteTemplate(EditViewItemBase.CacheDataOption.Remove);

                // Workspace numbers are treated as one-based: workspace 1 maps to
                // `EditCanvasList[0]`.
                if (selectItem.IsRemovable)
                {
                    // 編集キャンバスからイメージ表示を取り除く
                    EditCanvasList[selectItem.WorkSpaceNumber - 1].Children.Remove(selectItem);

                    // コントロールを無効化
                    selectItem.CanScaleUp = false;
                    // Every editing capability is turned off on the removed view,
                    // `CanUniqueRemove` included, and `IsRemovable` is then cleared.
                    selectItem.CanScaleDown = false;
                    selectItem.CanRotate = false;
                    selectItem.CanZIndexUp = false;
                    selectItem.CanZIndexDown = false;
                    selectItem.CanCropping = false;
                    selectItem.CanPhotoReplace = false;
                    selectItem.CanColorCorrection = false;
                    selectItem.CanUniqueRemove = false;
                    selectItem.CanRoundCorner = false;
                    // アイテムを削除したフラグを設定する
                    selectItem.IsRemovable = false;
                }
                // Because the branch above clears `CanUniqueRemove`, `RemoveItem` is reached here
                // only for items that were not `IsRemovable` and still allow unique removal.
                if (selectItem.CanUniqueRemove)
                {
                    selectItem.RemoveItem();
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 貼り付けアイテムを埋め込む
        /// </summary>
        public void PasteEditViewItem()
        {
            _logUtil.I("S");

            // Pasting needs the paste flag, a cached copy and a selection that is not a
            // multi-selection. Each failed check returns before the current selection is cleared.
            if (this.CanPaste == false)
            {
                _logUtil.I("(!this.CanPaste) 【 return 】");
                return;
            }

            if (_copyTemplateItem == null)
            {
                _logUtil.I("(_copyTemplateItem == null) 【 return 】");
                return;
            }

            if(ItemSelectManager.GetInstance().IsMultiSelected())
            {
                // 複数選択中は貼り付け不可とする
                return;
            }

            // From here on, the current selection is cleared even if a later check returns without
            // pasting.
            UnselectAllItems();

            // The enabled workspace numbers are read once. Every branch below uses them to move a
            // pasted item that targets a disabled workspace.
            var enableWorkSpaces = ProjectManager.GetInstance().TemplateDataManager.EnableWorkSpaces;

            // The four branches follow the same order: check template data, check the item limit,
            // clone the cached item, fix the workspace, assign a new ID, add a view, then register
            // and select it.
            if (_copyTemplateItem is TemplatePhoto)
            {

                // アイテムを載せるための枠が空の場合は終了
                if (this._templateDataManager.Data == null)
                {
                    this.TemplateDataErrorLog(this.GetItemType(_copyTemplateItem));
                    return;
                }

                // ユーザーが追加できるようにページに余裕があるか
                if (!this.CheckCanAddItem(this.GetItemType(_copyTemplateItem)))
                {
                    // 枠が埋まっている場合は締切りメッセージを表示して、終了
                    this.ItemExceededMaxMessage(this.GetItemType(_copyTemplateItem));
                    return;
                }


                // A clone is pasted rather than the cached item itself, so the same cached copy
                // can be pasted again.
                TemplatePhoto item = new TemplatePhoto(_copyTemplateItem as TemplatePhoto);

                // An item whose workspace is not enabled is moved to the first enabled workspace.
                // This assumes that list is not empty.
                if (!enableWorkSpaces.Contains(item.workSpaceNumber))
                {
                    // 有効な最初のワークスペースに設定しなおす
                    item.workSpaceNumber = enableWorkSpaces[0];
                }

                // コピー/貼りアイテムを新規生成する。
                item.SetNewItemId();

                // The photo is added to the template data and selected only when a view was
                // created and is not empty.
                PhotoEditView photoEditView = AddEditViewItem(OutputCanvas, item, PhotoEditView.TemplateType.Copy) as PhotoEditView;
                if (photoEditView != null && photoEditView.IsEmpty == false)
                {
                    _templateDataManager.AddPhoto(photoEditView.TemplateItem as TemplatePhoto);
                    // 貼り付けたアイテムを自動選択する
                    photoEditView.SelectItem(false);
                }
            }
            else if (_copyTemplateItem is TemplateMessage)
            {
                // アイテムを載せるための枠が空の場合は終了
                if (this._templateDataManager.Data == null)
                {
                    this.TemplateDataErrorLog(this.GetItemType(_copyTemplateItem));
                    return;
                }
                // ユーザーが追加できるようにページに余裕があるか
                if (!this.CheckCanAddItem(this.GetItemType(_copyTemplateItem)))
                {
                    // 枠が埋まっている場合は締切りメッセージを表示して、終了
                    this.ItemExceededMaxMessage(this.GetItemType(_copyTemplateItem));
                    return;
                }


                // コピー/貼りアイテムを新規生成する。
                TemplateMessage item = new TemplateMessage(_copyTemplateItem as TemplateMessage);
                // 配達先もコピーは不可とする
                if (item.type == TemplateMessage.Type.sendee)
                {
                    // Sendee messages are never pasted. Because this check comes after the clone,
                    // nothing is added to the canvas or the data.
                    return;
                }

                if (!enableWorkSpaces.Contains(item.workSpaceNumber))
                {
                    // 有効な最初のワークスペースに設定しなおす
                    item.workSpaceNumber = enableWorkSpaces[0];
                }

                // コピー/貼りアイテムを新規生成する。
                item.SetNewItemId();

                // A text view is registered and selected whenever it was created. There is no
                // emptiness check here, unlike the photo, clipart and shape branches.
                var textEditView = AddEditViewItem(OutputCanvas, item, TextEditView.TemplateType.Copy) as TextEditView;

                if (textEditView != null)
                {
                    // The pasted message is copied into the inner custom text view's message. This
                    // keeps the pasted values in place after the item is later resized or rotated.
                    _templateDataManager.AddMessage(textEditView.TemplateItem as TemplateMessage);

                    // リサイズや回転を行うと、デフォルトメッセージの情報に戻ってしまうが、そのデフォルトメッセージの更新を行う
                    textEditView.TemplateMessage.CopyTo(textEditView.InnerCustomTextView.TemplateMessage);

                    // 貼り付けたアイテムを自動選択する
                    textEditView.SelectItem(false);
                }
            }
            else if (_copyTemplateItem is TemplateClipart)
            {
                // アイテムを載せるための枠が空の場合は終了
                if (this._templateDataManager.Data == null)
                {
                    this.TemplateDataErrorLog(this.GetItemType(_copyTemplateItem));
                    return;
                }
                // ユーザーが追加できるようにページに余裕があるか
                if (!this.CheckCanAddItem(this.GetItemType(_copyTemplateItem)))
                {
                    // 枠が埋まっている場合は締切りメッセージを表示して、終了
                    this.ItemExceededMaxMessage(this.GetItemType(_copyTemplateItem));
                    return;
                }


                // コピー/貼りアイテムを新規生成する。
                TemplateClipart item = new TemplateClipart(_copyTemplateItem as TemplateClipart);
                // Same workspace fallback as in the photo branch.
                if (!enableWorkSpaces.Contains(item.workSpaceNumber))
                {
                    // 有効な最初のワークスペースに設定しなおす
                    item.workSpaceNumber = enableWorkSpaces[0];
                }

                // コピー/貼りアイテムを新規生成する。
                item.SetNewItemId();

                // The clipart is registered and selected only when a non-empty view was created.
                ClipartEditView clipartEditView = AddEditViewItem(OutputCanvas, item, ClipartEditView.TemplateType.Copy) as ClipartEditView;
                if (clipartEditView != null && clipartEditView.IsEmpty == false)
                {
                    _templateDataManager.AddClipart(clipartEditView.TemplateItem as TemplateClipart);
                    // 貼り付けたアイテムを自動選択する
                    clipartEditView.SelectItem(false);
                }
            }
            else if (_copyTemplateItem is TemplateShape)
            {
                // アイテムを載せるための枠が空の場合は終了
                if (this._templateDataManager.Data == null)
                {
                    this.TemplateDataErrorLog(this.GetItemType(_copyTemplateItem));
                    return;
                }
                // ユーザーが追加できるようにページに余裕があるか
                if (!this.CheckCanAddItem(this.GetItemType(_copyTemplateItem)))
                {
                    // 枠が埋まっている場合は締切りメッセージを表示して、終了
                    this.ItemExceededMaxMessage(this.GetItemType(_copyTemplateItem));
                    return;
                }


                // コピー/貼りアイテムを新規生成する。
                TemplateShape item = new TemplateShape(_copyTemplateItem as TemplateShape);
                if (!enableWorkSpaces.Contains(item.workSpaceNumber))
                {
                    // 有効な最初のワークスペースに設定しなおす
                    item.workSpaceNumber = enableWorkSpaces[0];
                }

                // コピー/貼りアイテムを新規生成する。
                item.SetNewItemId();

                // The shape is registered and selected only when a non-empty view was created.
                ShapeEditView shapeEditView = AddEditViewItem(OutputCanvas, item, ShapeEditView.TemplateType.Copy) as ShapeEditView;
                if (shapeEditView != null && shapeEditView.IsEmpty == false)
                {
                    _templateDataManager.AddShape(shapeEditView.TemplateItem as TemplateShape);
                    // 貼り付けたアイテムを自動選択する
                    shapeEditView.SelectItem(false);
                }
            }
            else
            {
                // A cached item of any other type leaves the canvas unchanged.
                _logUtil.I("【 return 】");
                return;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 選択しているアイテムを返却する
        /// 複数選択している場合は、最初に見つかった選択アイテムを返却する
        /// </summary>
        /// <returns>null:指定なし アイテム:編集キャンバス載っているアイテムのうち選択アイテム</returns>
       public EditViewItemBase GetSelectedItem()
        {

            // Returns the first selected view, scanning canvases in list order and children in
            // canvas order. It returns null when there are no canvases or nothing is selected.
            if (EditCanvasList == null || EditCanvasList.Count == 0)
            {
                return null;
            }

            foreach (var startingCanvas in EditCanvasList)
            {
                foreach (var item in startingCanvas.Children)
                {
                    var view = item as EditViewItemBase;

                    if (view != null && view.IsSelected)
                    {
                        return view;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Returns null only when there are no edit canvases. Otherwise it returns a list, which is
        /// empty when nothing is selected.
        /// </summary>
        public List<EditViewItemBase> GetSelectedItems()
        {

            if(EditCanvasList == null || EditCanvasList.Count == 0)
            {
                return null;
            }

            // Selected views from all canvases are collected in canvas order, then child order.
            List<EditViewItemBase> results = new List<EditViewItemBase>();
            foreach (var startingCanvas in EditCanvasList)
            {
                foreach (var item in startingCanvas.Children)
                {
                    var view = item as EditViewItemBase;

                    if (view != null && view.IsSelected)
                    {
                        results.Add(view);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// 選択している編集テンプレートアイテムのZIndex値を下げる
        /// </summary>
        public void ZIndexDownActiveEditViewItem()
        {
            _logUtil.I("S");

            // A null result means there are no canvases. An empty list passes through and simply
            // loops zero times.
            var selectItems = GetSelectedItems();

            if (selectItems == null)
            {
                return;
            }

            // Items are processed from the lowest z-order up, so the lowest selected item moves
            // down first.
            var orderSelectItems = selectItems.OrderBy((p) => p.ZOrderIndex).ToList();

            // Both undo flags are set for the whole batch and cleared afterwards in reverse order.
            ProjectManager.GetInstance().UndoManager.IsReserving = true;
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;
            foreach (var item in orderSelectItems)
            {
                // An item moves only when it allows moving down and the selection manager permits
                // it. Any item that does not move still records an undo change.
                if (item.CanZIndexDown && ItemSelectManager.GetInstance().CanSelectedDownItem(item))
                {
                    // Zの値を下げる
                    item.MoveToLower();
                }
                else
                {
                    item.RegisterUndoChange();
                }
            }
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;
            ProjectManager.GetInstance().UndoManager.IsReserving = false;

            _logUtil.I("E");
        }

        /// <summary>
        /// 選択している編集テンプレートアイテムのZIndex値を上げる
        /// </summary>
        public void ZIndexUpActiveEditViewItem()
        {
            _logUtil.I("S");
            var selectItems = GetSelectedItems();

            if (selectItems == null)
            {
                return;
            }

            // The upward move processes the highest z-order first, mirroring the downward case.
            var orderSelectItems = selectItems.OrderByDescending((p) => p.ZOrderIndex).ToList();
            ProjectManager.GetInstance().UndoManager.IsReserving = true;
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;

            foreach (var item in orderSelectItems)
            {
                // An item moves only when it allows moving up and the selection manager permits
                // it. Any item that does not move records an undo change instead.
                if (item.CanZIndexUp && ItemSelectManager.GetInstance().CanSelectedUpperItem(item))
                {
                    // Zの値を上げる
                    item.MoveToUpper();
                }
                else
                {
                    item.RegisterUndoChange();
                }
            }
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;
            ProjectManager.GetInstance().UndoManager.IsReserving = false;
            _logUtil.I("E");
        }

        /// <summary>
        /// 選択している編集テンプレートアイテムを左に90°回転する
        /// </summary>
        public void RotateLeftActiveEditViewItem()
        {
            _logUtil.I("S");
            // Left rotation runs without the undo flags or the outside-item check that right
            // rotation uses.
            RotateActiveEditViewItem(true);
            _logUtil.I("E");
        }

        /// <summary>
        /// 選択している編集テンプレートアイテムを右に90°回転する
        /// </summary>
        public void RotateRightActiveEditViewItem()
        {
            _logUtil.I("S");
            // 禁止ゾーンを除去
            ProjectManager.GetInstance().UndoManager.IsReserving = true;
            // 禁止ゾーンを除去の実行タイミングのため、禁止ゾーンを除去では禁止ゾーンのアンドゥ登録はしない
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;

            // 回転させる
            RotateActiveEditViewItem(false);
            // 禁止ゾーンを除去。右に回転か位置移動だった際に禁止ゾーンを除去する
            bool outsideDeleteCheck = DeleteOutSideItemsForToolButton();

            // 禁止ゾーンを除去の禁止ゾーンのアンドゥ登録を許可
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;

            // 禁止ゾーンを除去をしなかった場合はアンドゥ予約を実行
            ProjectManager.GetInstance().UndoManager.IsReserving = false;
            // `OutSideItemUndo` runs only when the outside-item removal reported false, and only
            // after both flags have been cleared.
            if (!outsideDeleteCheck)
            {
                OutSideItemUndo();
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 選択している編集テンプレートアイテムを90°回転する
        /// leftがTrue:左回り、False:右回り
        /// </summary>
        public void RotateActiveEditViewItem(bool left)
        {
            _logUtil.I("S");

            // 回転角を算出
            double angle = left ? -90.0 : 90.0;

            // Rotates every selected item whose `CanRotate` is true by 90 degrees, snapping the
            // result onto a multiple of 90 in the range 0 to 359.
            var selectItems = GetSelectedItems();
            if (selectItems == null)
            {
                return;
            }
            foreach (var item in selectItems)
            {
                if (item.CanRotate)
                {
                    // Worked right turn from 45: 45 + 90 = 135, and 135 % 90 = 45, so 45 is
                    // subtracted, giving 90. Worked left turn from 45: 45 − 90 = −45, which wraps
                    // to 315. In C#, 315 % −90 = 45, so 315 − (45 − 90) = 360, and 360 % 360 = 0.
                    double rotAngle = item.RotateAngle;
                    // Reducing modulo 360 before adding keeps angles such as 450 from growing.
                    rotAngle %= 360.0;
                    rotAngle += angle;
                    // 0～360の範囲に合わせる
                    rotAngle = (rotAngle >= 0.0) ? rotAngle : 360.0 + rotAngle;
                    // 現在位置からangle°単位で移動していない場合に移動させる処理
                    if (rotAngle % angle != 0.0)
                    {
                        // For left turns, the extra `angle` term pushes the result up to the next
                        // multiple of 90, as in the 45 to 0 example above.
                        rotAngle -= ((rotAngle % angle) + (left ? angle : 0.0));
                    }
                    // The final modulo turns 360 into 0.
                    rotAngle %= 360.0;

                    // 回転角を保存する
                    item.SetAngle(rotAngle);

                    // The exact runtime type is compared, so this matches `ImageEditView` only and
                    // not subclasses of it.
                    if (typeof(ImageEditView) == item.GetType())
                    {
                        // 写真の場合は、回転したことにより、余白が表示されてしまうため、切り取り枠を最大にする
                        item.AutoFit();
                    }

                    // 表示を更新する
                    item.InvalidateVisual();
                }
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// 選択している編集テンプレートアイテムを編集キャンバスの中央に移動する
        /// </summary>
        public void MoveCenterActiveEditViewItem()
        {
            _logUtil.I("S");
            // `IsReserving` wraps the whole centring. `PlaceMultiItemCenter` sets the prohibit
            // flag itself.
            ProjectManager.GetInstance().UndoManager.IsReserving = true;
            PlaceMultiItemCenter();
            ProjectManager.GetInstance().UndoManager.IsReserving = false;
            _logUtil.I("E");
        }

        /// <summary>
        /// 複数アイテムを編集キャンバスの中央に移動する
        /// </summary>
        public void PlaceMultiItemCenter()
        {
            var selectItems = GetSelectedItems();
            if (selectItems == null)
            {
                return;
            }
            // The shared centre is computed once, before any item moves. Each item's distance is
            // therefore measured from the selection's original centre.
            var selectedCenter = ItemSelectManager.GetInstance().GetCenterForMultiSelect();
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;
            // Items whose `CanMoveCenter` is false stay where they are. The others move by their
            // own distance, so their relative placement is kept.
            foreach (var item in selectItems)
            {
                if (item.CanMoveCenter)
                {
                    var distance = ItemSelectManager.GetInstance().GetMultiSelectItemCenterDistance(item, selectedCenter);
                    item.MoveToCenter(distance);
                }
            }
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;

        }

        /// <summary>
        /// Aligns selected items to the canvas when one item is selected, or to the selection's
        /// combined bounds when several are. All targets are computed first and applied afterwards,
        /// so every target uses the bounds from before any move.
        /// </summary>
        public void ItemAlign(Align align)
        {
            List<EditViewItemBase> items = GetSelectedItems();

            // 指定した方向で一番のRect位置を返す
            double GetMinMaxRectPosition(bool isHorizontal, bool isMax)
            {
                // isMaxがTrueで現在置産値を入れておく変数を一番小さい数値に置く
                // isMaxがfalseで現在置産値を入れておく変数を一番大きい数値に置く
                double maintainedPosition = isMax ? double.MinValue : double.MaxValue;

                // ここでRectの位置による最大値位置か最小値を求める
                foreach (EditViewItemBase item in items)
                {
                    // The rotated visual bounds, not the unrotated frame, define the selection's
                    // edges.
                    Rect rect = item.GetVisualRect();
                    // 比較値
                    // 横かつ最大：Right
                    // 横かつ最小：Left
                    // 縦かつ最大：Bottom
                    // 縦かつ最小：Top
                    double calcValue = isHorizontal ? isMax ? rect.Right : rect.Left : isMax ? rect.Bottom : rect.Top;
                    // Example: visual lefts of 100 and 140 with `isMax` false give 100. Visual
                    // rights of 300 and 500 with `isMax` true give 500.
                    maintainedPosition = isMax ? Math.Max(maintainedPosition, calcValue) : Math.Min(maintainedPosition, calcValue);
                }

                return maintainedPosition;
            }

            // The centre of the selection's outer bounds. With a left of 100 and a right of 500,
            // this gives 300.
            double GetCenter(bool isHorizontal)
            {
                // 一番左やtopの値を求める
                double minValue = GetMinMaxRectPosition(isHorizontal, false);
                // 一番右やbottomの値を求める
                double maxValue = GetMinMaxRectPosition(isHorizontal, true);
                // 求めた値から中央を求める
                return (minValue + maxValue) / 2.0;
            }

            // The target canvas for single-item alignment is found from the first item's
            // workspace.
            if (items.Count > 0)
            {
                EditViewItemBase selfItem = items.First();
                // 1つだけ選択
                bool isOneItemSelected = items.Count == 1;
                // 計算結果座標リスト（選択した座標の回転しない枠線座標）
                List<Point> resultRectList = new List<Point>();

                // Rect X,YをalignやisOneItemSelectedから計算して返す
                foreach (EditViewItemBase item in items)
                {
                    // The gap between the unrotated frame and the visual bounds is added to each
                    // target. This makes the rotated outline, not the frame, touch the target
                    // edge.
                    Rect rectVisualRect = item.GetVisualRect();
                    Rect rectNoRotate = item.GetVisualRectNoRotate();

                    double resultX = rectNoRotate.Left;
                    double resultY = rectNoRotate.Top;
                    double templateCalculateValue;

                    switch (align)
                    {
                        case Align.Left:
                            // 枠線
                            templateCalculateValue = rectNoRotate.Left - rectVisualRect.Left;

                            // Example: a frame left of 100 and a visual left of 80 give an offset
                            // of 20. With one item the target X is 20, so the visual left lands on
                            // 0. With several, it is the selection's minimum left plus 20.
                            if (isOneItemSelected)
                            {
                                resultX = templateCalculateValue;
                            }
                            else
                            {
                                resultX = GetMinMaxRectPosition(true, false) + templateCalculateValue;
                            }
                            break;
                        case Align.Right:
                            // 枠線
                            templateCalculateValue = rectNoRotate.Right - rectVisualRect.Right;

                            if (isOneItemSelected)
                            {
                                // Example: canvas width 1000, frame width 200, frame right 300 and
                                // visual right 320 give 1000 − 200 − 20 = 780. The visual right
                                // then lands on 1000.
                                resultX = GetSelectedCanvas(selfItem.WorkSpaceNumber).ActualWidth - rectNoRotate.Width + templateCalculateValue;
                            }
                            else
                            {
                                resultX = GetMinMaxRectPosition(true, true) - rectNoRotate.Width + templateCalculateValue;
                            }
                            break;
                        case Align.Top:
                            // 枠線
                            templateCalculateValue = rectNoRotate.Top - rectVisualRect.Top;

                            if (isOneItemSelected)
                            {
                                resultY = templateCalculateValue;
                            }
                            else
                            {
                                resultY = GetMinMaxRectPosition(false, false) + templateCalculateValue;
                            }

                            break;
                        case Align.Bottom:
                            // 枠線
                            templateCalculateValue = rectNoRotate.Bottom - rectVisualRect.Bottom;

                            if (isOneItemSelected)
                            {
                                resultY = GetSelectedCanvas(selfItem.WorkSpaceNumber).ActualHeight - rectNoRotate.Height + templateCalculateValue;
                            }
                            else
                            {
                                resultY = GetMinMaxRectPosition(false, true) - rectNoRotate.Height + templateCalculateValue;
                            }

                            break;
                        // `VerticalCenter` changes only X, and `HorizontalCenter` below changes
                        // only Y. Each centres on the canvas for one item, or on the middle of the
                        // selection's bounds for several.
                        case Align.VerticalCenter:
                            if (isOneItemSelected)
                            {
                                resultX = (GetSelectedCanvas(selfItem.WorkSpaceNumber).ActualWidth / 2.0) - (rectNoRotate.Width / 2.0);
                            }
                            else
                            {
                                resultX = GetCenter(true) - (rectNoRotate.Width / 2.0);
                            }

                            break;
                        case Align.HorizontalCenter:
                            if (isOneItemSelected)
                            {
                                resultY = (GetSelectedCanvas(selfItem.WorkSpaceNumber).ActualHeight / 2.0) - (rectNoRotate.Height / 2.0);
                            }
                            else
                            {
                                resultY = GetCenter(false) - (rectNoRotate.Height / 2.0);
                            }
                            break;
                        // Any other `Align` value returns before any item moves or any undo flag
                        // is set.
                        default:
                            return;
                    }

                    resultRectList.Add(new Point(resultX, resultY));
                }

                // The computed positions are paired with the items by index in the loop below.
                if (items.Count != resultRectList.Count)
                {
                    return;
                }

                // 禁止ゾーンを除去
                ProjectManager.GetInstance().UndoManager.IsReserving = true;
                // 禁止ゾーンを除去の実行タイミングのため、禁止ゾーンを除去では禁止ゾーンのアンドゥ登録はしない
                ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;

                // Positions are applied only after every target has been computed.
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].SetPosition(resultRectList[i].X, resultRectList[i].Y, true, true);
                }

                // 禁止ゾーンを除去。アイテムの位置移動を行うため、禁止ゾーンを除去する
                bool outsideDeleteCheck = DeleteOutSideItemsForToolButton();

                // 禁止ゾーンを除去の禁止ゾーンのアンドゥ登録を許可
                ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;

                // 禁止ゾーンを除去をしなかった場合はアンドゥ予約を実行
                ProjectManager.GetInstance().UndoManager.IsReserving = false;
                // As with right rotation, `OutSideItemUndo` runs only when no outside-item removal
                // was reported and both flags have been cleared.
                if (!outsideDeleteCheck)
                {
                    OutSideItemUndo();
                }
            }

            return;
        }


        /// <summary>
        /// 選択中の編集テンプレートアイテムを削除する
        /// </summary>
        public void RemoveActiveEditViewItem()
        {
            _logUtil.I("S");
            // Each selected item is removed through `RemoveEditViewItem` with the default `Remove`
            // cache option. The undo flags stay set for the whole batch.
            var selectItems = GetSelectedItems();
            if (selectItems == null)
            {
                return;
            }
            ProjectManager.GetInstance().UndoManager.IsReserving = true;
            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = true;


            foreach (var item in selectItems)
            {
                RemoveEditViewItem(item);
            }

            ProjectManager.GetInstance().UndoManager.ReservationsProhibitedFlag = false;
            ProjectManager.GetInstance().UndoManager.IsReserving = false;
            _logUtil.I("E");
        }

        /// <summary>
        /// 指定した編集テンプレートアイテムを削除する
        /// </summary>
        /// <param name="view">編集テンプレートアイテム</param>
        public void RemoveEditViewItem(EditViewItemBase view, EditViewItemBase.CacheDataOption option = EditViewItemBase.CacheDataOption.Remove)
        {
             _logUtil.I("S");
            // A null view, or a workspace whose canvas cannot be found, returns before the
            // template is touched.
            if (view == null)
            {
                return;
            }

            //close時にnullが来るので作る
            if (GetSelectedCanvas(view.WorkSpaceNumber) == null)
            {
                return;
            }

            // The template is deleted with the given cache option before the view is detached by
            // `RemoveItem`.
            view.DeleteTemplate(option);

            RemoveItem(view);

            _logUtil.I("E");
            return;
        }

        /// <summary>
        /// アイテムを除去する
        /// </summary>
        /// <param name="view"></param>
        public void RemoveItem(EditViewItemBase view)
        {
            // A null view or a missing canvas ends the method without raising `SelectChanged`.
            _logUtil.I("S");
            if (view == null)
            {
                return;
            }

            //close時にnullが来るので作る
            if (GetSelectedCanvas(view.WorkSpaceNumber) == null)
            {
                return;
            }

            //アイテムを削除可能か
            if (view.IsRemovable)
            {
                // 除去処理
                // （編集キャンバスからテンプレートアイテムを完全削除する前に、再度アクティブにさせないように編集テンプレートアイテムを編集キャンバスから除去する）
                GetSelectedCanvas(view.WorkSpaceNumber).Children.Remove(view);
            }

            //ユニーク削除可能か
            if (view.CanUniqueRemove)
            {
                // Unlike the cut path in `CopyEditViewItem`, nothing here clears
                // `CanUniqueRemove`. An item can therefore be detached from the canvas and also
                // have `RemoveItem` called on it.
                view.RemoveItem();
            }

            // 2重選択を防ぐため、編集キャンバスからのアイテムのDelete、リセット中はSelectedイベントを発生させない
            // ※Deleteメソッドを使用しないの注意（Deleteメソッドはテンプレートアイテムを消してしまう）
            if (SelectChanged != null)
            {
                // `SelectChanged` is raised after every removal that reached this point, whichever
                // canvas the item was on.
                SelectChanged(this, new SelectChangedEventArgs());
            }

            _logUtil.I("E");
        }

        #endregion

        #region 日付で変化する可能性のあるアイテムを更新する
        /// <summary>
        /// ImageMemoを更新する
        /// </summary>
        public void UpdateImageEditView()
        {
            // Each image view on the output canvas is given the frame from the data manager that
            // has the same index, and its clip rectangle is then reset.
            var imageFrames = ProjectManager.GetInstance().TemplateDataManager.ImageFrames;

            foreach (var child in OutputCanvas.Children)
            {
                var imageEditView = child as ImageEditView;
                if (imageEditView != null)
                {
                    // `First` throws when no frame shares the view's index.
                    var imageFrame = imageFrames.First((frame) => frame.index == imageEditView.TemplateImage.index);

                    imageEditView.TemplateImage = imageFrame;
                    // The clip rectangle is recomputed after the template image is replaced, so it
                    // reflects the new frame.
                    imageEditView.SetClipRect();
                }
            }

            // 時刻付きメモも更新を行う
            UpdateShowDateTimeView(true);
        }
        #endregion
    }
}
