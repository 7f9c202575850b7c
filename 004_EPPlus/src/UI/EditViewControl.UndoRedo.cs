/*
 * Replays undo and redo steps on the template editing canvas, through handlers that
 * CreateUndoDelegateCommand binds to DelegateCommand properties. Each handler finds the on-screen
 * item by args.ItemId, copies its current template data and records the inverse step before it
 * changes anything. A redo run pushes the inverse onto the UndoManager with IsRedo false. An undo
 * run pushes it onto the RedoManager with IsRedo true, so entries keep moving between the two
 * stacks. The handler then applies the stored state to both _templateDataManager and the view, so
 * the data layer and the canvas stay in step.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// SC-012テンプレート編集画面(A4-横)のユーザコントロール
    /// </summary>
    public partial class EditViewControl
    {
        /// <summary>
        /// Creates the command objects that other code registers with the undo and redo managers;
        /// the handlers below also pass them to each other as inverse steps. It must run before any
        /// handler here runs, because every handler reads at least one of these properties, and an
        /// unset one would be registered as null.
        /// </summary>
        private void CreateUndoDelegateCommand()
        {
            #region 追加
            // The add and remove handlers are each other's inverse. Running this one deletes an
            // item and records UndoRemoveDelegateCommand or RedoRemoveDelegateCommand to bring it
            // back.
            UndoAddDelegateCommand = new DelegateCommand<UndoRedoCommonDelegateCommandArgs>(OnUndoRedoAddEventViewItem);
            #endregion

            #region 削除
            UndoRemoveDelegateCommand = new DelegateCommand<UndoRedoCommonDelegateCommandArgs>(OnUndoRedoRemoveEditViewItem);
            #endregion

            #region プロパティ変更
            // Property changes are their own inverse: the handler stores the current state under
            // the same kind of command before it applies the stored one.
            UndoChangeDelegateCommand = new DelegateCommand<UndoRedoCommonDelegateCommandArgs>(OnUndoRedoChangeEventViewItem);
            #endregion

            #region エフェクト変更
            // This command's arguments carry two photos, one before the image replacement and one
            // after. The other commands carry one template item.
            UndoReplaceImageDelegateCommand = new DelegateCommand<UndoRedoReplaceImageDelegateCommandArgs>(OnUndoRedoReplaceImageEventViewItem);
            #endregion

            #region エフェクト&カラー変更
            UndoApfDelegateCommand = new DelegateCommand<UndoRedoCommonDelegateCommandArgs>(OnUndoRedoApfEventViewItem);
            #endregion

            #region 追加
            // These drag commands carry UndoRedoDragDelegateCommandArgs rather than the common
            // argument type.
            UndoDragAddDelegateCommand = new DelegateCommand<UndoRedoDragDelegateCommandArgs>(OnUndoRedoDragAddEventViewItem);
            #endregion

            #region 削除
            UndoDragRemoveDelegateCommand = new DelegateCommand<UndoRedoDragDelegateCommandArgs>(OnUndoRedoDragRemoveEditViewItem);
            #endregion

            #region エフェクト変更
            UndoDragReplaceImageDelegateCommand = new DelegateCommand<UndoRedoDragReplaceImageDelegateCommandArgs>(OnUndoRedoDragReplaceImageEventViewItem);
            #endregion

            #region 背景色変更
            // The background colour and selection commands take their own argument types.
            UndoBackgroundChangeCommand = new DelegateCommand<UndoRedoBackgroundChangeCommandArgs>(OnUndoRedoBackgroundChangeEvent);
            #endregion

            #region 選択変更
            UndoSelectChangeCommand = new DelegateCommand<UndoRedoSelectChangeCommandArgs>(OnUndoRedoSelectChangeItem);
            #endregion
        }

        #region UndoRedo

        /// <summary>
        /// Reverses an add by removing the item again. It snapshots the item, records a remove step
        /// so the item can be restored, deletes it from the data manager and takes it off the
        /// canvas. Image items are cleared in place through their own view methods, while the other
        /// kinds are detached from their workspace canvas.
        /// </summary>
        private void OnUndoRedoAddEventViewItem(UndoRedoCommonDelegateCommandArgs args)
        {
            _logUtil.Trace("S");

            // A null argument is rejected before any stack or data is touched, so a failed call
            // leaves both stacks unchanged.
            if (args == null)
            {
                throw new ArgumentNullException();
            }
            // If no item matches ItemId, every type test below fails and the method throws
            // ArgumentException from the final branch.
            var editViewItem = GetEditViewItem(args.ItemId);
            // Image items record no z-order list. Their inverse is rebuilt in place rather than
            // placed back on a canvas.
            if (editViewItem is ImageEditView)
            {
                //  undo/redoに登録
                TemplatePhoto undoPhoto = new TemplatePhoto(editViewItem.TemplateItem as TemplatePhoto);
                if (undoPhoto != null)
                {
                    // When this run is a redo, the inverse goes on the undo stack as a non-redo
                    // step. When it is an undo, the inverse goes on the redo stack marked as redo,
                    // so replaying it comes back through the IsRedo branch.
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, false), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, true), null);
                    }
                }

                //  データベース削除
                TemplatePhoto photo = editViewItem.TemplateItem as TemplatePhoto;
                // Deletion comes after the snapshot is registered, because the copy is taken from
                // editViewItem.TemplateItem, and the record must hold the item's state from before
                // it is deleted.
                _templateDataManager.DeletePhoto(photo);

                //  画面アイテム削除
                ((ImageEditView)editViewItem).DeleteTemplateWithoutUndo();

                // Image items are removed through their own view methods rather than by detaching
                // them from a canvas as the other branches do.
                editViewItem.RemoveItem();
            }
            else if (editViewItem is PhotoEditView)
            {
                //  undo/redoに登録
                TemplatePhoto undoPhoto = new TemplatePhoto(editViewItem.TemplateItem as TemplatePhoto);
                // The z-order of every item in the same workspace is read while this item is still
                // present. The remove handler later passes this list to RestorationZOrder to put
                // the neighbours back in their earlier order.
                List<ItemZindex> itemsZIndex = ItemSelectManager.GetInstance().GetItemZindexInSameWorkSpace(undoPhoto.workSpaceNumber);
                if (undoPhoto != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, false, itemsZIndex), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, true, itemsZIndex), null);
                    }
                }

                //  データベース削除
                TemplatePhoto photo = editViewItem.TemplateItem as TemplatePhoto;
                _templateDataManager.DeletePhoto(photo);

                //  画面アイテム削除
                GetSelectedCanvas(photo.workSpaceNumber).Children.Remove(editViewItem);
            }
            else if (editViewItem is ClipartEditView)
            {
                //  undo/redoに登録
                TemplateClipart undoClipart = new TemplateClipart(editViewItem.TemplateItem as TemplateClipart);
                List<ItemZindex> itemsZIndex = ItemSelectManager.GetInstance().GetItemZindexInSameWorkSpace(undoClipart.workSpaceNumber);
                if (undoClipart != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoClipart, false, itemsZIndex), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoClipart, true, itemsZIndex), null);
                    }
                }

                //  データベース削除
                TemplateClipart clipart = editViewItem.TemplateItem as TemplateClipart;
                _templateDataManager.DeleteClipart(clipart);

                //  画面アイテム削除
                GetSelectedCanvas(clipart.workSpaceNumber).Children.Remove(editViewItem);
            }
            else if (editViewItem is ShapeEditView)
            {
                //  undo/redoに登録
                TemplateShape undoShape = new TemplateShape(editViewItem.TemplateItem as TemplateShape);
                List<ItemZindex> itemsZIndex = ItemSelectManager.GetInstance().GetItemZindexInSameWorkSpace(undoShape.workSpaceNumber);
                if (undoShape != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoShape, false, itemsZIndex), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoShape, true, itemsZIndex), null);
                    }
                }

                //  データベース削除
                TemplateShape shape = editViewItem.TemplateItem as TemplateShape;
                _templateDataManager.DeleteShape(shape);

                //  画面アイテム削除
                GetSelectedCanvas(shape.workSpaceNumber).Children.Remove(editViewItem);
            }
            else if (editViewItem is TextEditView)
            {
                //  undo/redoに登録
                TemplateMessage undoMessage = new TemplateMessage(editViewItem.TemplateItem as TemplateMessage);
                List<ItemZindex> itemsZIndex = ItemSelectManager.GetInstance().GetItemZindexInSameWorkSpace(undoMessage.workSpaceNumber);
                if (undoMessage != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoMessage, false, itemsZIndex), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoRemoveDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoMessage, true, itemsZIndex), null);
                    }
                }

                //  データベース削除
                TemplateMessage message = editViewItem.TemplateItem as TemplateMessage;
                _templateDataManager.DeleteMessage(message);

                //  画面アイテム削除
                GetSelectedCanvas(message.workSpaceNumber).Children.Remove(editViewItem);
            }
            else
            {
                // Any view type not matched above, or a null result from GetEditViewItem, ends
                // here with an exception before anything is registered or deleted.
                _logUtil.Trace("throw new System.ArgumentException()");
                throw new ArgumentException();
            }

            _logUtil.Trace("E");
        }

        /// <summary>
        /// Reverses a remove by putting the stored template back. Photos with a frame index above
        /// zero are refilled into the existing image view. Every other item gets a new view on
        /// OutputCanvas, is re-added to the data manager under the old ItemId, and regains its
        /// z-order. Each branch records an add step as the inverse so the item can be removed
        /// again.
        /// </summary>
        private void OnUndoRedoRemoveEditViewItem(UndoRedoCommonDelegateCommandArgs args)
        {
            _logUtil.Trace("S");

            if (args == null)
            {
                _logUtil.Trace("(args == null) throw new System.ArgumentNullException()");
                throw new ArgumentNullException();
            }

            // The item to restore comes from the stored arguments, not from the canvas, since the
            // canvas may no longer hold it.
            TemplateItemBase tmpl = args.TemplateItem;

            if (tmpl is TemplatePhoto photo)
            {
                _logUtil.Trace("photo.CachePath　= " + photo.CachePath);

                // A frameIndex above zero routes the photo back into the existing ImageEditView
                // found by ItemId; zero or below creates a new PhotoEditView. For example,
                // frameIndex 2 takes this branch, while frameIndex 0 goes to the else branch.
                if (photo.frameIndex > 0)
                {
                    // The frame view is looked up by ItemId, so this branch relies on the image
                    // view still being in place.
                    ImageEditView editView = GetEditViewItem(args.ItemId) as ImageEditView;
                    TemplatePhoto templatePhoto = new TemplatePhoto(editView.TemplateItem as TemplatePhoto);
                    if (templatePhoto != null)
                    {
                        if (args.IsRedo)
                        {
                            ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoAddDelegateCommand,
                                new UndoRedoCommonDelegateCommandArgs(args.ItemId, templatePhoto, false), null);
                        }
                        else
                        {
                            ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoAddDelegateCommand,
                                new UndoRedoCommonDelegateCommandArgs(args.ItemId, templatePhoto, true), null);
                        }
                    }

                    // The photo goes back into the data manager together with the view's
                    // TemplateImage, and only then is the view updated to show it.
                    _templateDataManager.AddPhoto(photo, editView.TemplateImage);

                    editView.SetPhotoWithoutUndo(photo);

                    editView.SelectItem(true);
                    _logUtil.Trace("(photo.image_index > 0) args.ItemId　= " + args.ItemId);
                }
                else
                {
                    // The stored depth is read before the new view exists. After RestorationZOrder
                    // rebuilds the neighbours' order, MoveZOrder uses this value to place the item
                    // at its recorded depth.
                    int zindex = photo.zindex;
                    // A new view is built from the stored template in Load mode. If the cast to
                    // PhotoEditView gives null, the whole branch is skipped: nothing is registered
                    // or restored, and no error is raised.
                    PhotoEditView editView = AddEditViewItem<TemplatePhoto>(OutputCanvas, photo, PhotoEditView.TemplateType.Load) as PhotoEditView;
                    if (editView != null)
                    {
                        // The inverse snapshot is taken from the newly built view, so it reflects
                        // the template as the view holds it after loading.
                        TemplatePhoto templatePhoto = new TemplatePhoto(editView.TemplateItem as TemplatePhoto);
                        if (templatePhoto != null)
                        {
                            if (args.IsRedo)
                            {
                                ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoAddDelegateCommand,
                                    new UndoRedoCommonDelegateCommandArgs(args.ItemId, templatePhoto, false), null);
                            }
                            else
                            {
                                ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoAddDelegateCommand,
                                    new UndoRedoCommonDelegateCommandArgs(args.ItemId, templatePhoto, true), null);
                            }
                        }

                        // The view is created before the data record is added back, and the record
                        // is added before the z-order is restored, since both z-order calls take
                        // the photo as their argument.
                        _templateDataManager.AddPhoto(photo);

                        // The new view gets the old ItemId, so later undo and redo entries that
                        // refer to that id find this view through GetEditViewItem.
                        editView.ItemId = args.ItemId;

                        // The z-order list captured when the item was deleted is applied first,
                        // then the item itself is moved to its saved zindex. If the order were
                        // reversed, the restored list could shift the item again.
                        _templateDataManager.RestorationZOrder(photo, args.itemsZindex);

                        _templateDataManager.MoveZOrder(photo, zindex);

                        // Dependency properties are set once the data and z-order are back in
                        // place, and then the item is selected.
                        editView.SetDependencyProperty();

                        editView.SelectItem(true);
                        _logUtil.Trace("else args.ItemId　= " + args.ItemId);
                    }
                }
            }
            else if (tmpl is TemplateClipart clipart)
            {
                // The clipart branch follows the same steps as the non-frame photo branch: save
                // the zindex, build the view, record the inverse, re-add the data, restore the
                // ItemId and the z-order, then select.
                int zindex = clipart.zindex;
                // If the cast gives null, nothing is restored and no step is recorded.
                ClipartEditView editView = AddEditViewItem<TemplateClipart>(OutputCanvas, clipart, ClipartEditView.TemplateType.Load) as ClipartEditView;
                if (editView != null)
                {
                    TemplateClipart templateClipart = new TemplateClipart(editView.TemplateItem as TemplateClipart);
                    if (templateClipart != null)
                    {
                        if (args.IsRedo)
                        {
                            ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoAddDelegateCommand,
                                new UndoRedoCommonDelegateCommandArgs(args.ItemId, templateClipart, false), null);
                        }
                        else
                        {
                            ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoAddDelegateCommand,
                                new UndoRedoCommonDelegateCommandArgs(args.ItemId, templateClipart, true), null);
                        }
                    }

                    // The clipart record must be added back before the z-order calls below, since
                    // both take the clipart as their argument.
                    _templateDataManager.AddClipart(clipart);

                    editView.ItemId = args.ItemId;

                    // The z-order list comes from args.itemsZindex, captured when the item was
                    // removed. The inverse recorded above passes no such list, since the add
                    // handler collects its own when it runs.
                    _templateDataManager.RestorationZOrder(clipart, args.itemsZindex);

                    _templateDataManager.MoveZOrder(clipart, zindex);

                    editView.SetDependencyProperty();

                    editView.SelectItem(true);
                    _logUtil.Trace(" else if (tmpl is TemplateClipart) args.ItemId　= " + args.ItemId);
                }
            }
            else if (tmpl is TemplateShape shape)
            {
                // Shapes are restored in the same order as clipart, with the saved zindex read
                // before the view is built.
                int zindex = shape.zindex;
                ShapeEditView editView = AddEditViewItem<TemplateShape>(OutputCanvas, shape, ShapeEditView.TemplateType.Load) as ShapeEditView;
                if (editView != null)
                {
                    TemplateShape templateShape = new TemplateShape(editView.TemplateItem as TemplateShape);
                    if (templateShape != null)
                    {
                        if (args.IsRedo)
                        {
                            ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoAddDelegateCommand,
                                new UndoRedoCommonDelegateCommandArgs(args.ItemId, templateShape, false), null);
                        }
                        else
                        {
                            ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoAddDelegateCommand,
                                new UndoRedoCommonDelegateCommandArgs(args.ItemId, templateShape, true), null);
                        }
                    }

                    _templateDataManager.AddShape(shape);

                    editView.ItemId = args.ItemId;

                    _templateDataManager.RestorationZOrder(shape, args.itemsZindex);

                    _templateDataManager.MoveZOrder(shape, zindex);

                    editView.SetDependencyProperty();

                    editView.SelectItem(true);
                    _logUtil.Trace(" else if (tmpl is TemplateShape) args.ItemId　= " + args.ItemId);
                }
            }
            else if (tmpl is TemplateMessage message)
            {
                // Messages follow the same steps, but SelectItem runs before
                // SetDependencyProperty, which is the reverse of the other branches.
                int zindex = message.zindex;
                TextEditView editView = AddEditViewItem<TemplateMessage>(OutputCanvas, message, TextEditView.TemplateType.Load) as TextEditView;
                if (editView != null)
                {
                    TemplateMessage templateMessage = new TemplateMessage(editView.TemplateItem as TemplateMessage);
                    if (templateMessage != null)
                    {
                        if (args.IsRedo)
                        {
                            ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoAddDelegateCommand,
                                new UndoRedoCommonDelegateCommandArgs(args.ItemId, templateMessage, false), null);
                        }
                        else
                        {
                            ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoAddDelegateCommand,
                                new UndoRedoCommonDelegateCommandArgs(args.ItemId, templateMessage, true), null);
                        }
                    }

                    _templateDataManager.AddMessage(message);

                    editView.ItemId = args.ItemId;

                    _templateDataManager.RestorationZOrder(message, args.itemsZindex);

                    _templateDataManager.MoveZOrder(message, zindex);

                    // Selection comes before the dependency properties are set in this branch
                    // only.
                    editView.SelectItem(true);
                    editView.SetDependencyProperty();
                }
            }
            else
            {
                _logUtil.Trace("else throw new System.ArgumentException()");
                // A template of any other type throws after nothing has been changed or
                // registered.
                throw new ArgumentException();
            }

            _logUtil.Trace("E");
        }

        /// <summary>
        /// Swaps an item's visual properties with the stored ones. It copies the current template
        /// as the inverse step and applies args.TemplateItem through the view's
        /// SetVisualPropertyWithoutUndo. On success the item is selected and UndoRedoItemChange is
        /// raised so listeners can refresh.
        /// </summary>
        private void OnUndoRedoChangeEventViewItem(UndoRedoCommonDelegateCommandArgs args)
        {
            _logUtil.Trace("S");

            if (args == null)
            {
                _logUtil.Trace("(args == null) throw new System.ArgumentException()");
                throw new ArgumentNullException();
            }
            // Unlike the add and remove handlers, a missing or unsupported item here makes the
            // method return quietly instead of throwing.
            var editViewItem = GetEditViewItem(args.ItemId);
            if (editViewItem is ImageEditView)
            {
                TemplatePhoto undoPhoto = new TemplatePhoto(editViewItem.TemplateItem as TemplatePhoto);
                if (undoPhoto != null)
                {
                    // The inverse is the same change command built from the pre-change snapshot,
                    // so undo and redo of a property change keep trading the two states.
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, false), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, true), null);
                    }
                }

                ImageEditView imageEditItem = editViewItem as ImageEditView;

                TemplatePhoto template = args.TemplateItem as TemplatePhoto;

                // The target type matches the branch's view type. If the stored item were another
                // type, the cast would give null and that null would be passed on.
                imageEditItem.SetVisualPropertyWithoutUndo(template);
            }

            else if (editViewItem is PhotoEditView)
            {
                TemplatePhoto undoPhoto = new TemplatePhoto(editViewItem.TemplateItem as TemplatePhoto);
                if (undoPhoto != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, false), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, true), null);
                    }
                }

                PhotoEditView photoEditItem = editViewItem as PhotoEditView;

                TemplatePhoto template = args.TemplateItem as TemplatePhoto;

                photoEditItem.SetVisualPropertyWithoutUndo(template);
            }

            else if (editViewItem is ClipartEditView)
            {
                TemplateClipart undoClipart = new TemplateClipart(editViewItem.TemplateItem as TemplateClipart);
                if (undoClipart != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoClipart, false), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoClipart, true), null);
                    }
                }

                ClipartEditView ClipartEditItem = editViewItem as ClipartEditView;

                TemplateClipart template = args.TemplateItem as TemplateClipart;

                ClipartEditItem.SetVisualPropertyWithoutUndo(template);
            }

            else if (editViewItem is TextEditView)
            {
                TemplateMessage undoMessage = new TemplateMessage(editViewItem.TemplateItem as TemplateMessage);
                if (undoMessage != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoMessage, false), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoMessage, true), null);
                    }
                }

                TextEditView textEditItem = editViewItem as TextEditView;

                TemplateMessage template = args.TemplateItem as TemplateMessage;

                textEditItem.SetVisualPropertyWithoutUndo(template);
            }

            else if (editViewItem is ShapeEditView)
            {
                TemplateShape undoShape = new TemplateShape(editViewItem.TemplateItem as TemplateShape);
                if (undoShape != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoShape, false), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoShape, true), null);
                    }
                }

                ShapeEditView shapeEditItem = editViewItem as ShapeEditView;

                TemplateShape template = args.TemplateItem as TemplateShape;

                shapeEditItem.SetVisualPropertyWithoutUndo(template);
            }
            else if (editViewItem is SenderEditView)
            {
                // Sender items take part only in property changes in this file; the add and remove
                // handlers have no branch for them.
                TemplateSender undoSender = new TemplateSender(editViewItem.TemplateItem as TemplateSender);
                if (undoSender != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoSender, false), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoChangeDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoSender, true), null);
                    }
                }

                SenderEditView senderEditItem = editViewItem as SenderEditView;

                TemplateSender template = args.TemplateItem as TemplateSender;

                senderEditItem.SetVisualPropertyWithoutUndo(template);
            }
            else if (!(editViewItem is DateTimeEditView))
            {
                // This is reached when the item is null or of a type not listed above. The trace
                // text mentions an exception, but the method returns without selecting, raising
                // the event or registering anything.
                _logUtil.Trace("else throw new System.ArgumentException()");
                return;
            }
            // A DateTimeEditView falls through to here with no property applied and no inverse
            // registered, but it is still selected and the change event is still raised.
            editViewItem.SelectItem(true);

            // The event is raised with null event arguments, so handlers must not rely on them.
            UndoRedoItemChange?.Invoke(this, null);

            _logUtil.Trace("E");
        }

        /// <summary>
        /// Swaps an image item's photo for the stored one and records the reverse swap. The current
        /// photo's data record is deleted and the stored photo is added with the view's
        /// TemplateImage. Only ImageEditView is handled.
        /// </summary>
        private void OnUndoRedoReplaceImageEventViewItem(UndoRedoReplaceImageDelegateCommandArgs args)
        {
            _logUtil.Trace("S");

            if (args == null)
            {
                _logUtil.Trace("(args == null) throw new System.ArgumentException()");
                throw new ArgumentNullException();
            }

            var editViewItem = GetEditViewItem(args.ItemId);
            if (editViewItem is ImageEditView)
            {
                ImageEditView editView= editViewItem as ImageEditView;
                
                // Before is the photo to restore; dep is the photo the view shows now and is the
                // one being replaced.
                TemplatePhoto before = args.Before as TemplatePhoto;

                TemplatePhoto dep = editView.TemplateItem as TemplatePhoto;

                // The inverse step gets copies of both photos, plus the cache path of the photo
                // being replaced in the third argument, so the swap can be reversed later.
                if (args.IsRedo)
                {
                    ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoReplaceImageDelegateCommand,
                                                                              new UndoRedoReplaceImageDelegateCommandArgs(args.ItemId, new TemplatePhoto(dep), new TemplatePhoto(before), false), new string[] { dep.CachePath });
                }
                else
                {
                    ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoReplaceImageDelegateCommand,
                                                                              new UndoRedoReplaceImageDelegateCommandArgs(args.ItemId, new TemplatePhoto(dep), new TemplatePhoto(before), true), new string[] { dep.CachePath });
                }

                //  原画像を削除
                _templateDataManager.DeletePhoto(dep);

                //  原画像を編集画像に差し替え
                _templateDataManager.AddPhoto(before, editView.TemplateImage);

                // The view is switched to the restored photo only after the data manager holds it.
                editView.SetPhotoWithoutUndo(before);
            }
            else
            {
                // A null item or any view type other than ImageEditView ends here with an
                // exception.
                _logUtil.Trace("else throw new System.ArgumentException()");
                throw new ArgumentException();
            }

            _logUtil.Trace("E");
        }

        /// <summary>
        /// Reverses an effect and colour change on a photo view. It stores the current photo as the
        /// inverse and applies args.TemplateItem through SetApfWithoutUndo.
        /// </summary>
        private void OnUndoRedoApfEventViewItem(UndoRedoCommonDelegateCommandArgs args)
        {
            _logUtil.Trace("S");

            if (args == null)
            {
                _logUtil.Trace("(args == null) throw new System.ArgumentException()");
                throw new ArgumentNullException();
            }

            // Any view derived from PhotoEditViewBase is accepted. If the lookup fails or gives
            // another type, the method just logs and returns.
            PhotoEditViewBase editViewItem = GetEditViewItem(args.ItemId) as PhotoEditViewBase;
            if (editViewItem != null)
            {
                TemplatePhoto undoPhoto = new TemplatePhoto(editViewItem.TemplateItem as TemplatePhoto);
                if (undoPhoto != null)
                {
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoApfDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, false), null);
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(RedoApfDelegateCommand,
                            new UndoRedoCommonDelegateCommandArgs(args.ItemId, undoPhoto, true), null);
                    }
                }

                // The stored template is cast to TemplatePhoto. Any other type would give null and
                // pass null on to SetApfWithoutUndo.
                TemplatePhoto template = args.TemplateItem as TemplatePhoto;

                editViewItem.SetApfWithoutUndo(template);
                editViewItem.SelectItem(true);
            }

            _logUtil.Trace("E");
        }


        /// <summary>
        /// Reverses a drag-added image by deleting it, after recording a drag remove step together
        /// with the photo's cache path. Only ImageEditView is handled; any other item, or no item,
        /// is skipped without an error.
        /// </summary>
        private void OnUndoRedoDragAddEventViewItem(UndoRedoDragDelegateCommandArgs args)
        {
            _logUtil.Trace("S");

            if (args == null)
            {
                throw new ArgumentNullException();
            }
            var editViewItem = GetEditViewItem(args.ItemId);
            if (editViewItem is ImageEditView)
            {
                //  undo/redoに登録
                TemplatePhoto undoPhoto = new TemplatePhoto(editViewItem.TemplateItem as TemplatePhoto);
                if (undoPhoto != null)
                {
                    // Both branches register UndoDragRemoveDelegateCommand; only the target stack
                    // and the IsRedo flag differ.
                    if (args.IsRedo)
                    {
                        // The cache path of the snapshot goes along with the step as a one-element
                        // array.
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(UndoDragRemoveDelegateCommand,
                                                                                  new UndoRedoDragDelegateCommandArgs(args.ItemId, undoPhoto, false), new string[] { undoPhoto.CachePath });
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(UndoDragRemoveDelegateCommand,
                                                                                  new UndoRedoDragDelegateCommandArgs(args.ItemId, undoPhoto, true), new string[] { undoPhoto.CachePath });
                    }
                }

                //  データベース削除
                TemplatePhoto photo = editViewItem.TemplateItem as TemplatePhoto;
                // The data record is deleted after the snapshot is registered, so the recorded
                // step holds the state from before the deletion.
                _templateDataManager.DeletePhoto(photo);

                //  画面アイテム削除
                ((ImageEditView)editViewItem).DeleteTemplateWithoutUndo();

                // As in the add handler, the image view is cleared in place and then removed
                // through RemoveItem, rather than being detached from a canvas.
                editViewItem.RemoveItem();
            }
            _logUtil.Trace("E");
        }

        #endregion
    }
}
