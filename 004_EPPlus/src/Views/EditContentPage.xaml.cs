/*
 * Event handlers and page commands for the content editing page. They react to selection,
 * item-added, range-selection, undo/redo and background events from EditViewControl, choose which
 * settings panel to show, and carry out page moves, inserts, deletes, copies and design-based
 * appends through the ProjectManager singleton. Most page changes end in MoveContentPage, which
 * cancels pending operations, resets undo/redo, sets the current page in ProjectManager, reloads
 * saved template data and raises the page's property notifications again. Many steps are queued on
 * the Dispatcher at ApplicationIdle so they run after the current UI work, and the static
 * IsAddingDesignPage flag stops the design-selection flow from being entered twice.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.UI;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using static EPPlus.UI.EditViewControl;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using ExecutedRoutedEventArgs = System.Windows.Input.ExecutedRoutedEventArgs;
using Mouse = System.Windows.Input.Mouse;

namespace EPPlus.Views
{
    public partial class EditContentPage : PageBase
    {
        #region Event

        /// <summary>
        /// Maps the shape picked in the popup to a range-selection purpose and asks the edit view
        /// to let the user drag out the area for the new shape. Square becomes ShapeRect,
        /// RoundSquare becomes ShapeRoundRect, Circle becomes ShapeEllipse and Line becomes
        /// ShapeLine.
        /// </summary>
        private void EditTypeButtons_ShapeTypeSelected(object sender, SelectShapesPopupControl.ShapeTypeButtonsEventArgs e)
        {
            _logUtil.I("S");

            EditViewControl.RangeSelectionPurposes purpose;

            switch (e.Type)
            {
                case SelectShapesPopupControl.ShapeType.Square:
                    purpose = EditViewControl.RangeSelectionPurposes.ShapeRect;
                    break;
                case SelectShapesPopupControl.ShapeType.RoundSquare:
                    purpose = EditViewControl.RangeSelectionPurposes.ShapeRoundRect;
                    break;
                case SelectShapesPopupControl.ShapeType.Circle:
                    purpose = EditViewControl.RangeSelectionPurposes.ShapeEllipse;
                    break;
                case SelectShapesPopupControl.ShapeType.Line:
                    purpose = EditViewControl.RangeSelectionPurposes.ShapeLine;
                    break;
                default:
                    // An unmapped shape type returns here, before the popup is closed and before
                    // the closing log line is written.
                    return;
            }


            EditViewControl.RequestAddItemWithRangeSelection(purpose);


            // The popup is closed only after the range selection is requested, so
            // EditTypeButtons_SelectShapePopup_Closed runs with the request already made and can
            // keep the chosen edit type.
            EditTypeButtons.SelectShapePopup.IsOpen = false;

            GetFocus();

            _logUtil.I("E");
        }

        /// <summary>
        /// When the popup closes without a range selection in progress, the highlighted edit type
        /// is cleared. During a range selection it stays set until
        /// EditViewControl_RangeSelectionStatusChanged resets it.
        /// </summary>
        private void EditTypeButtons_SelectShapePopup_Closed(object sender, EventArgs e)
        {
            if (EditViewControl.IsRangeSelectionState == false)
            {
                EditTypeButtons.SelectedEditType = EditTypeButtons.EditType.None;
            }
        }

        /// <summary>
        /// アイテム選択状態変更
        /// </summary>
        private void EditViewControl_SelectChanged(object sender, SelectChangedEventArgs e)
        {
            _logUtil.I("S");

            // All three item-bound panels lose their target first, so none keeps pointing at an
            // earlier item. Only the branch below that matches the new selection assigns a target
            // again.
            imageSettingsControl.TargetEditViewItem = null;
            shapeSettingsControl.TargetEditViewItem = null;
            textEditSettingsControl.TargetTextEditViewItem = null;

            ItemSelectManager itemSelectManager = ItemSelectManager.GetInstance();
            bool isMultiSelected = itemSelectManager.IsMultiSelected();

            // ドラッグ移動を考慮し、ここでは同じアイテムが連続で呼ばれることを想定、予め移動できないようにしておく
            // 呼ばれないとき（そのままドラッグ移動を開始したとき）は、SelectChangedにてもう一度呼び出して入る
            if (e.TargetItem != null)
            {
                EditViewItemBase item = e.TargetItem;

                // An item that is not yet selected is locked against moving while the selection
                // settles. It is unlocked again at the end of this method through the multi-select
                // loop or the single-select branch.
                if (item.IsSelected == false && item.CanChangeMovableState)
                {
                    item.CanMove = false;
                }
            }

            // With several items selected, the standard settings panel is shown and every selected
            // item whose movable state can change is made movable.
            if (isMultiSelected)
            {
                _logUtil.I("Multi Select");
                EditItemExpander.IsExpanded = true;

                DisplayedSettingsControl = SettingsControl.StanderdSettings;

                List<EditViewItemBase> selectedItems = itemSelectManager.GetSelectedItems();

                foreach (EditViewItemBase editViewItem in selectedItems)
                {
                    if (editViewItem.CanChangeMovableState)
                    {
                        editViewItem.CanMove = true;
                    }
                }
            }
            else
            {
                // Handles the single-selection case and the case where nothing is selected.
                List<EditViewItemBase> selectedItems = itemSelectManager.GetSelectedItems();

                if (selectedItems != null && selectedItems.Count > 0)
                {
                    _logUtil.I("Singl Select");
                    EditItemExpander.IsExpanded = true;

                    EditViewItemBase item = selectedItems[0];

                    if (item is ImageEditView)
                    {
                        _logUtil.I("item is ImageEditView");

                        // An empty image frame that is not being dragged over is treated as a
                        // request to add a photo to it.
                        if (item.IsEmpty && item.IsDragOver == false)
                        {
                            _logUtil.I("SelectedImageItems.GetInstance().Count == 0 && item.IsEmpty");

                            ExpanderCollapsed(false);

                            // Sum over nullable ints skips pages whose FramePhotos chain is null,
                            // and it gives 0 rather than null when all are null. For example,
                            // pages holding 3, 2 and no photos give 5.
                            int? photoCount = ProjectManager.GetInstance().Sum(projectData => projectData.TemplateDataManager?.Data?.FramePhotos?.Count);

                            int photoMax = AppConfig.GetInstance().SelectPhotoCountMax();

                            // The photo book function ignores the count limit. Otherwise a photo
                            // can be added only below the maximum: with a maximum of 20, a count
                            // of 19 opens the picker and a count of 20 shows the alert.
                            if (photoCount < photoMax || ProjectManager.GetInstance().TemplateDataManager.IsPhotoBookFunction())
                            {
                                ImageSelectView_ImageAppend(this, new RoutedEventArgs());
                                // The panel is expanded again only if the append left the frame
                                // filled and still selected.
                                if (item.IsSelected && !item.IsEmpty)
                                {
                                    EditItemExpander.IsExpanded = true;
                                }
                            }
                            else
                            {

                                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A17);

                                // Deselecting the frame after the alert keeps the empty frame from
                                // staying the active item.
                                item.IsSelected = false;
                            }
                        }

                        // A filled frame or a drag-over shows the image panel, and an empty frame
                        // shows no panel. On a drag-over the panel is shown without a target,
                        // because the next line assigns one only to a filled frame that is not
                        // being dragged over.
                        DisplayedSettingsControl = item.IsEmpty == false || item.IsDragOver
                            ? SettingsControl.ImageSettings
                            : SettingsControl.None;

                        if (item.IsEmpty == false && !item.IsDragOver) imageSettingsControl.TargetEditViewItem = item as ImageEditView;
                    }
                    else if (item is TextEditView)
                    {
                        TextEditView textItem = (TextEditView)item;

                        // Only text-frame and sendee messages open the text panel. Other text
                        // types leave DisplayedSettingsControl unchanged.
                        if (textItem.TemplateMessage.type == TemplateMessage.Type.textframe || textItem.TemplateMessage.type == TemplateMessage.Type.sendee)
                        {
                            DisplayedSettingsControl = SettingsControl.TextSettings;

                            // IsTextSelectChanging is true only while the new target is assigned
                            // and is cleared right after.
                            textEditSettingsControl.IsTextSelectChanging = true;
                            textEditSettingsControl.TargetTextEditViewItem = textItem;
                            textEditSettingsControl.IsTextSelectChanging = false;
                        }
                    }
                    else if (item is PhotoEditView && !item.IsDragOver)
                    {
                        imageSettingsControl.TargetEditViewItem = item as PhotoEditView;
                        DisplayedSettingsControl = SettingsControl.ImageSettings;
                    }
                    else if (item is ShapeEditView && !item.IsDragOver)
                    {
                        shapeSettingsControl.TargetEditViewItem = item as ShapeEditView;
                        DisplayedSettingsControl = SettingsControl.ShapeSettings;
                    }
                    else if (item is ClipartEditView && !item.IsDragOver)
                    {
                        DisplayedSettingsControl = SettingsControl.StampEditSettings;
                    }
                    else if (item is SenderEditView && !item.IsDragOver)
                    {
                        // 差出人の場合は、移動可能な場合のみ共通設定を表示する（回転の可否による）
                        if (item.CanMove)
                        {
                            DisplayedSettingsControl = SettingsControl.StanderdSettings;
                        }
                        else
                        {
                            ExpanderCollapsed(false);
                        }
                    }
                    else
                    {
                        //#75084
                        ExpanderCollapsed(false);
                    }


                    // After the panel is chosen, the single selected item is unlocked, undoing the
                    // lock applied near the start of this method.
                    if (item.CanChangeMovableState)
                    {
                        _logUtil.I("item.CanChangeMovableState");
                        item.CanMove = true;
                    }
                }
                else if (IsEditItemSettingsControl(this.DisplayedSettingsControl))
                {
                    //#75084
                    ExpanderCollapsed(false);
                    DisplayedSettingsControl = SettingsControl.None;
                }
            }

            // Thumbs and the item edit controls are refreshed on every path, including
            // multi-select and empty selection.
            itemSelectManager.UpdateItemThumb();
            UpdateItemEditControl();

            _logUtil.I("E");
        }
        //#75084
        private bool IsEditItemSettingsControl(SettingsControl settingsControl)
        {
            if (settingsControl ==  SettingsControl.StanderdSettings) { return true; }
            if (settingsControl == SettingsControl.TextSettings) { return true; }
            if (settingsControl == SettingsControl.ImageSettings) { return true; }
            if (settingsControl == SettingsControl.StampEditSettings) { return true; }
            if (settingsControl == SettingsControl.ShapeSettings) { return true; }
            return false;
        }


        /// <summary>
        /// Refreshes the shared item edit control inside each of the five settings panels,
        /// whichever one is currently displayed.
        /// </summary>
        private void UpdateItemEditControl()
        {
            imageSettingsControl.itemEditControl.UpdateControl();
            shapeSettingsControl.itemEditControl.UpdateControl();
            textEditSettingsControl.itemEditControl.UpdateControl();
            stampEditSettingsControl.itemEditControl.UpdateControl();
            standardSettingsControl.itemEditControl.UpdateControl();
        }

        /// <summary>
        /// Same fan-out as UpdateItemEditControl, but refreshes the toolbar part of each panel's
        /// item edit control.
        /// </summary>
        private void UpdateEditContentToolBarControl()
        {
            imageSettingsControl.itemEditControl.UpdateEditContentToolBarControl();
            shapeSettingsControl.itemEditControl.UpdateEditContentToolBarControl();
            textEditSettingsControl.itemEditControl.UpdateEditContentToolBarControl();
            stampEditSettingsControl.itemEditControl.UpdateEditContentToolBarControl();
            standardSettingsControl.itemEditControl.UpdateEditContentToolBarControl();
        }

        /// <summary>
        /// アイテムに対する操作の許可状態変更
        /// </summary>
        private void EditViewControl_AllowedActionChanged(object sender, AllowedActionChangedEventArgs e)
        {
            _logUtil.I("S");

            // Only logs; a change of allowed actions does not alter the panels here.
            EditViewItemBase item = e.TargetItem;

            if (item != null && item.IsSelected)
            {
                _logUtil.I("item != null && item.IsSelected");
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// アイテム追加通知
        /// </summary>
        private void EditViewControl_ItemAdded(object sender, ItemAddedEventArgs e)
        {
            _logUtil.I("S");

            EditViewItemBase editItem = e.AddedItem;

            // Only text items get extra handling after being added. Other item types are left as
            // they are.
            if (editItem is TextEditView)
            {
                TextEditView tv = editItem as TextEditView;

                // The selection and visualization are queued on the dispatcher so they run after
                // the add has returned, and the 50 ms wait comes before the item is selected.
                this.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    await TaskUtil.Delay(50);// 入力用カーソルでのテキスト描画タイミング回避のため
                    tv.IsSelected = true;
                    await this.VisualizeTextField(tv);
                }));
            }

            _logUtil.I("E");
        }
        #endregion
        /// <summary>
        /// 範囲選択状態変更
        /// </summary>
        private void EditViewControl_RangeSelectionStatusChanged(object sender, RangeSelectionStatusChangedEventArgs e)
        {
            _logUtil.I("S");

            // Only a shape-adding selection that ended without adding an item resets the edit type
            // buttons. Multi-select drags and completed additions leave them unchanged.
            if (e.Purpose != EditViewControl.RangeSelectionPurposes.MultiSelect
                && e.Status == RangeSelectionStatusChangedEventArgs.Statuses.NoAddedItemAndEnded)
            {
                // 図形追加を途中でやめたときのリセット処理
                EditTypeButtons.SelectedEditType = EditTypeButtons.EditType.None;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 操作対象のアイテムに変更が生じた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditViewControl_UndoRedoItemChanged(object sender ,EventArgs e)
        {
            _logUtil.I("S");
            // After undo or redo, the panels' item edit controls are refreshed so they show the
            // restored values.
            UpdateItemEditControl();
            _logUtil.I("E");
        }

        /// <summary>
        /// 背景パターン変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditViewControl_BackgroundChanged(object sender, EventArgs e)
        {
            _logUtil.I("S");
            //編集ページで背景パターンを変更したら、背景パターンの選択状態を解除する
            if (backgroundPatternSettingsControl == null)
            {
                return;
            }
            backgroundPatternSettingsControl.UnselectItem();
            _logUtil.I("E");
        }


        /// <summary>
        /// Runs the sequence for moving to another page. The pager is marked as moving and
        /// refreshed, undo/redo is reset, and the heavy work is queued at idle priority so the UI
        /// updates first.
        /// </summary>
        public void CurrentPageChanged()
        {
            _logUtil.I("S");

            // 移動時は、描画対象アイテムを非表示にするようにする
            // →カーソルアイコン表示を一時的に行う処理に変更
            this.PageControl.IsMoving = true;

            PagerControlRefresh();

            ProjectManager.GetInstance().InitUndoRedoManager();

            // The thumbnail is created before MoveContentPage calls SetCurrentPage, so it uses the
            // page that ProjectManager still treats as current.
            this.Dispatcher.BeginInvoke(new Action(async () =>
            {
                var preCursor = this.Cursor;       // 一時退避
                this.Cursor = Cursors.Wait;        // ウエイトカーソル

                // ページのサムネイル作成（ページ更新の対象がサムネイルの場合のみ）
                await ProjectManager.GetInstance().TemplateDataManager.CreateCurrentPageThumbnail();

                MoveContentPage(CurrentPage);

                // The cursor saved before the work is restored, and the pager is refreshed once
                // more now that IsMoving is false.
                this.Cursor = preCursor;           // 元処理に戻す
                this.PageControl.IsMoving = false;

                PagerControlRefresh();
            }), DispatcherPriority.ApplicationIdle);

            // ページ切り替え後に非同期でメモリを解放する
            this.Dispatcher.BeginInvoke(new Action(async () =>
            {
                await TaskUtil.Delay(1000);
                GC.Collect();
                _logUtil.I("GC.Collect();");
            }), DispatcherPriority.ApplicationIdle);


            _logUtil.I("E");
        }

        #region "ページ移動ボタン"
        private void PreviousPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            // The change is queued at idle priority. The check leaves page 1 unchanged, so
            // pressing previous on the first page only logs.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if ((this.CurrentPage > 1))
                {
                    this.CurrentPage = (this.CurrentPage - 1);
                }

                _logUtil.I("this.CurrentPage - 1");
            }), DispatcherPriority.ApplicationIdle);

            _logUtil.I("E");
        }

        private void NextPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The upper bound is PageCount, so pressing next on the last page does nothing but
                // log.
                if ((this.CurrentPage < this.PageCount))
                {
                    this.CurrentPage = (this.CurrentPage + 1);
                }

                _logUtil.I("this.CurrentPage + 1");
            }), DispatcherPriority.ApplicationIdle);

            _logUtil.I("E");
        }

        /// <summary>
        /// ページ番号コントロールを更新する
        /// </summary>
        public void PagerControlRefresh()
        {
            // Refresh is set true and back to false. The page number controls react to this pulse,
            // and the value always ends as false.
            this.Refresh = true;
            this.Refresh = false;
        }

        private void CardChangePageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //絵柄ボタンクリック時に想定される動作は
            //1:表面表示中：裏面へ進む
            //2:裏面表示中：表に戻る
            if (this.PageControl.CurrentPage == 1)
            {
                this.NextPageCommand_Executed(sender, e);

            }
            else
            {
                this.PreviousPageCommand_Executed(sender, e);
            }
        }
        #endregion

        #region "ページ管理ボタン"
        private void DeletePageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            // Nothing is removed unless PageDeleteItem returns true. The removal itself is queued
            // at idle priority.
            if ((this.PageDeleteItem() == true))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _logUtil.I("S");
                    _logUtil.I("PageDeleteItem()");
                    // Deleting the last page moves to the new last page. For example, deleting
                    // page 5 of 5 makes RemovePage return 4, and both PageCount and CurrentPage
                    // become 4.
                    if (this.CurrentPage == this.PageCount)
                    {
                        _logUtil.I("// 前ページへ移動");
                        int newPageCount = ProjectManager.GetInstance().RemovePage(this.CurrentPage);
                        this.PageCount = newPageCount;
                        this.CurrentPage = newPageCount;
                    }
                    else
                    {
                        // When the deleted page is not the last one, CurrentPage is not assigned.
                        // PageCount is updated from RemovePage's result and the content is
                        // reloaded with a forced refresh.
                        _logUtil.I("// 同一ページ");
                        int newPageCount = ProjectManager.GetInstance().RemovePage(this.CurrentPage);
                        this.PageCount = newPageCount;
                        this.MoveContentPage(newPageCount, forceRefresh: true);
                    }
                    // In design-choosing mode the remaining pages may use another design, so the
                    // print settings are recalculated.
                    if (ProjectManager.GetInstance().IsAddPageChooseDesign())
                    {
                        //ページ削除の場合にめんが異なる場合のupdateがいるー
                        this.UpdateWhenDifferentDesign();
                    }

                    _logUtil.I("E");
                }), DispatcherPriority.ApplicationIdle);
            }

            _logUtil.I("E");
        }

        private void InsertPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            ProjectManager projectManager = ProjectManager.GetInstance();

            // The current page thumbnail is saved before a page is inserted in front of it.
            if (projectManager.CanUsePageList())
            {
                projectManager.TemplateDataManager.CreateCurrentPageThumbnail();
            }

            // The new page takes the current page number, so it is loaded with a forced refresh.
            int newPage = projectManager.InsertPage(this.CurrentPage);
            // As after CopyPage and AddPage, SaveDataForUpdateCheck receives the page number
            // returned by the page operation.
            projectManager.SaveDataForUpdateCheck(newPage);
            this.MoveContentPage(newPage, forceRefresh: true);

            _logUtil.I("E");
        }

        private void AppendPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            // The thumbnail is saved before the current page is left for the new one.
            if (ProjectManager.GetInstance().CanUsePageList())
            {
                // ページのサムネイル作成（ページ更新の対象がサムネイルの場合のみ）
                ProjectManager.GetInstance().TemplateDataManager.CreateCurrentPageThumbnail();
            }

            // In design-choosing mode the user picks a frame first, using the same flow as the
            // first page but with isFirstPage false. Otherwise a page is added directly.
            if (ProjectManager.GetInstance().IsAddPageChooseDesign())
            {
                //ページ追加で別めんを選択していくタイプは開始直後などと同じ挙動に
                this.DesignSelectAndAddPage(isFirstPage: false);
            }

            else
            {
                this.AddPageAction();
            }

            _logUtil.I("E");
        }

        private void CopyPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            ProjectManager projectManager = ProjectManager.GetInstance();

            // Undo history is reset before copying, so no undo step spans the page change.
            ProjectManager.GetInstance().InitUndoRedoManager();

            // CopyPage returns the new page count. The copy becomes the last page and is made
            // current: with 3 pages, the copy becomes page 4.
            int newPageCount = projectManager.CopyPage();
            this.PageCount = newPageCount;
            this.CurrentPage = newPageCount;

            projectManager.SaveDataForUpdateCheck(newPageCount);

            _logUtil.I("E");
        }

        /// <summary>
        /// Adds a page at the end and makes it current. Given project data, it uses that page's
        /// template data manager; otherwise it uses the string overload with null.
        /// </summary>
        private void AddPageAction(ProjectData projectData = null)
        {
            _logUtil.I("S");

            int newPageCount = 0;

            var projectManager = ProjectManager.GetInstance();

            ProjectManager.GetInstance().InitUndoRedoManager();

            if (projectData != null)
            {
                newPageCount = projectManager.AddPage(projectData);
            }
            else
            {
                // The cast to string picks the string overload of AddPage, because a bare null
                // would not choose between the overloads.
                newPageCount = projectManager.AddPage((string)null);
            }

            this.PageCount = newPageCount;
            this.CurrentPage = newPageCount;

            projectManager.SaveDataForUpdateCheck(newPageCount);

            _logUtil.I("E");
        }
        #endregion

        #region "住所録の管理とレイアウトのやり直し"

        private void ManageSendeeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            ProjectManager projectManager = ProjectManager.GetInstance();

            // サムネイルの表示を選択した宛名録の中から差出人情報を取得して、
            // バインディングされている情報が更新されるようにするため、SaveSendeeLayout も合わせて呼ぶようにする
            projectManager?.SaveSendeeLayout();

            projectManager.GetSelectedAddressIds();

            ManageSendeeDialog dialog = new ManageSendeeDialog
            {
                Owner = this.GetOwnerWindow()
            };

            // The project is rebuilt only when the dialog returns true. Cancelling or closing
            // leaves the current pages untouched.
            bool? isOK = dialog.ShowDialog();

            if (isOK == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                //対象となる差出人情報リストの更新
                IEnumerable<DatabaseAddress3> selectedAndUpdatedAddresses =
                    from data in dialog.AddressDatas
                    where data.IsSelected
                    select data.Address;

                TemplatePageControl.Initialize();
                PageControl.Initialize();

                TemplateFileInfo templateFileInfo = TemplateFileInfo.GetInstance();

                // The project is reset and the template is reloaded from the shared
                // TemplateFileInfo before the sendee layout is applied. MaxPage is copied to the
                // pager after Initialize has set it.
                projectManager.Initialize(int.MaxValue);
                PageControl.MaxPage = projectManager.MaxPage;
                projectManager.LoadSelectedTemplateData(templateFileInfo.TemplateFile.TemplateFilePath, templateFileInfo.TemplateFile.PaperSizeId);

                projectManager.SaveDataForUpdateCheck();

                // The layout is built from the addresses selected in the dialog, and the dialog's
                // font name and color are then applied to the sendee text.
                projectManager.DoSendeeLayout(selectedAndUpdatedAddresses);
                projectManager.SetSendeeFontInfo(dialog.FontName, dialog.FontColor);
                // 差出人専用の、レイアウトや情報の読み込みを行う
                this.LoadAllPageSenderInfo();

                // ページ状態を更新する
                MoveContentPage(CurrentPage, forceRefresh: true);

                // The wait cursor set at the start of the OK path is cleared only after the page
                // has reloaded.
                Mouse.OverrideCursor = null;
            }

            _logUtil.I("E");
        }


        /// <summary>
        /// 宛名と、差出人を、"現在表示している面"のみ、
        /// その時々の設定内容を消して、現在設定に従ってレイアウトします
        /// 文字は、フォント・サイズ・センタリングなどが強制されます
        /// 画像の移動回転拡大なども初期位置に戻ります
        /// </summary>
        private void ResetSendeeAndSenderLayoutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            ProjectManager projectManager = ProjectManager.GetInstance();

            List<DatabaseAddress3> updatedAddresses = new List<DatabaseAddress3>();
            using (var addressContext = AddressContext3.Create())
            {
                List<DatabaseAddress3> dbAddresses = addressContext.GetAddresses();

                // Template data managers are indexed from zero, so page 1 maps to index 0.
                int page = CurrentPage - 1;
                var tdm = projectManager.GetTemplateDataManager(page);

                if (tdm.Data != null && tdm.Data.address != null)
                {
                    // Clearing the page's saved message layout makes the reload lay out the
                    // address again from current settings.
                    tdm.Data.address.savedTemplateMessagesJson = null;

                    // Messages are paired with their auto-layout references by position. This
                    // happens only when both lists exist and have the same count; otherwise sizes
                    // and fonts are left as they are.
                    if (tdm.Data.messages != null && tdm.Data.sendeeAutoLayoutMessages != null &&
                        tdm.Data.messages.Count == tdm.Data.sendeeAutoLayoutMessages.Count)
                    {
                        foreach (var x in tdm.Data.messages.Zip(tdm.Data.sendeeAutoLayoutMessages,
                            (currentMessage, referenceMessage) => new { currentMessage, referenceMessage }))
                        {
                            // Array.Copy uses the reference array's length, so each current size,
                            // center and color array must be at least that long.
                            Array.Copy(x.referenceMessage.size, x.currentMessage.size, x.referenceMessage.size.Length);
                            Array.Copy(x.referenceMessage.center, x.currentMessage.center, x.referenceMessage.center.Length);
                            // Font size, name and color are copied only when both messages have
                            // font info.
                            if (x.currentMessage.fontInfo != null && x.referenceMessage.fontInfo != null)
                            {
                                x.currentMessage.fontInfo.size = x.referenceMessage.fontInfo.size;
                                x.currentMessage.fontInfo.fontName = x.referenceMessage.fontInfo.fontName;
                                Array.Copy(x.referenceMessage.fontInfo.color, x.currentMessage.fontInfo.color, x.referenceMessage.fontInfo.color.Length);
                            }
                        }
                    }

                    // The matching database address has its saved layout for the current
                    // orientation cleared. The vertical layout is cleared when nameSet.layout is
                    // "vertical", and the horizontal layout otherwise.
                    var updatedAddress = dbAddresses.Where(address => address.DatabaseAddress3Id == tdm.Data.address.addressId).FirstOrDefault();
                    if (updatedAddress != null)
                    {
                        if (tdm.Data.address.addressGroup.nameSet.layout == "vertical")
                        {
                            updatedAddress.SavedVerticalTemplateMessagesJson = null;
                        }
                        else
                        {
                            updatedAddress.SavedHorizontalTemplateMessagesJson = null;
                        }
                        updatedAddresses.Add(updatedAddress);
                    }
                }

                // If the page has no address, the list is empty and the update and save run with
                // nothing changed. The context is disposed when the using block ends.
                addressContext.UpdateAddresses(updatedAddresses);
                _ = addressContext.SaveChanges();
            }

            Mouse.OverrideCursor = Cursors.Wait;
            // ページ状態を更新する
            MoveContentPage(CurrentPage, forceRefresh: true);
            Mouse.OverrideCursor = null;
            _logUtil.I("E");
        }
        #endregion

        #region "PhotoBook機能"
        private void SelectFileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            var projectManager = ProjectManager.GetInstance();
            // In IP function mode a single-photo file dialog is used, and the multi-photo
            // preselection below is skipped.
            if (projectManager.TemplateDataManager.IsIPFunction())
            {
                this.SelectSinglePhotoForFileDialog();
                return;
            }
            SelectedImageItems items = new SelectedImageItems();

            // In two-side mode the outer loop runs over frame positions and the inner loop over
            // pages, so photos alternate. For two pages with two photos each, the order is page 1
            // frame 1, page 2 frame 1, page 1 frame 2, page 2 frame 2.
            if (ProjectManager.GetInstance().IsIdCardTwoSideMode())
            {
                // 2面として使用する場合、画像を交互に取り込むようにする
                int frameCount = ProjectManager.GetInstance().GetFrameCount();
                for (int i = 1; i <= frameCount; i++)
                {
                    foreach (var projectData in projectManager)
                    {
                        List<TemplatePhoto> photos = projectData.TemplateDataManager.Data.FramePhotos;
                        // A page with fewer photos than the current position is skipped for that
                        // round. The index is the list position, not frameIndex.
                        if (photos != null && i <= photos.Count())
                        {
                            ImageItem photo = new ImageItem(Path.GetFullPath(photos[i - 1].imagepath));
                            photo.IsSelected = true;
                            items.Add(photo);
                        }
                    }
                }
            }
            else
            {
                // Outside two-side mode, pages are taken in order and each page's photos are
                // sorted by frameIndex. A page with null FramePhotos adds nothing.
                foreach (var projectData in projectManager)
                {
                    // 2面として使用しない場合、フレーム順に取り込むようにする
                    var framePhotos = projectData.TemplateDataManager.Data.FramePhotos?.OrderBy(photo => photo.frameIndex);
                    foreach (TemplatePhoto photo in framePhotos ?? Enumerable.Empty<TemplatePhoto>())
                    {
                        ImageItem image = new ImageItem(Path.GetFullPath(photo.imagepath));
                        image.IsSelected = true;
                        items.Add(image);
                    }
                }
            }

            // The preselected photos are put into the shared instance so the file window starts
            // with them marked as selected.
            SelectedImageItems.SetInstance(items);

            var ownerWindow = GetOwnerWindow();
            SelectFileWindow selectFileWindow = new SelectFileWindow { Owner = ownerWindow };
            bool? isOK = selectFileWindow.ShowDialog();
            if (isOK == true)
            {
                // After OK, the photos are read back from the shared instance rather than the
                // local list and are laid out over the pages at the output canvas size.
                SelectedImageItems imageItems = SelectedImageItems.GetInstance();
                var outputSize = EditViewControl.GetOutputCanvasSize(projectManager.TemplateDataManager);
                projectManager.DoAutoPhotoLayout(outputSize, imageItems, IsMultiPageSupported, false);

                // The page shown is the one ProjectManager is on after the layout, and it is
                // reloaded with a forced refresh.
                CurrentPage = projectManager.CurrentPage;
                Mouse.OverrideCursor = Cursors.Wait;
                MoveContentPage(CurrentPage, forceRefresh: true);
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

        /// <summary>
        /// Central page loader used by every page command. It cancels pending operations, resets
        /// undo, sets ProjectManager's page, reloads the template data and the edit view, and then
        /// notifies bindings and panels.
        /// </summary>
        private void MoveContentPage(int movePage, bool forceRefresh = false)
        {
            _logUtil.I("S");

            CancelOperation();

            this.IsImageEditItemSelected = false;

            ProjectManager.GetInstance().InitUndoRedoManager();

            // click, movepage 押下
            ProjectManager projectManager = ProjectManager.GetInstance();
            int currentPage = projectManager.SetCurrentPage(movePage);
            this.PageCount = projectManager.Count;

            // A forced refresh pulses Refresh only when the page number does not change. Reloading
            // page 3 while on page 3 pulses it; moving from 3 to 4 does not.
            if (forceRefresh && this.CurrentPage == currentPage)
            {
                _logUtil.I("forceRefresh && this.CurrentPage == currentPage");
                this.Refresh = true;
            }
            this.Refresh = false;

            this.SetInfoMessage();
            this.PageInformationBar.UpdateInfoIcon();

            this.EditViewControl.Initialize();
            // With no pages left, the edit view is initialized but no template data is loaded.
            if (this.PageCount > 0)
            {
                _logUtil.I("this.PageCount > 0");
                projectManager.LoadSavedTemplateData(string.Empty);
            }

            InitEditViewControl();

            // Eight page-level properties depend on the newly loaded template, so change
            // notifications are raised for each of them.
            this.PropertyChanged?.Invoke(this, IsVerticalChangedEventArgs);
            this.PropertyChanged?.Invoke(this, IsFrameEnabledEventArgs);
            this.PropertyChanged?.Invoke(this, FrameMarginChangedEventArgs);
            this.PropertyChanged?.Invoke(this, OrientationVisibilityChangedEventArgs);
            this.PropertyChanged?.Invoke(this, SelectedWorkSpaceVisibilityChangedEventArgs);
            this.PropertyChanged?.Invoke(this, SelectedWorkSpaceEventArgs);
            this.PropertyChanged?.Invoke(this, FrameVisibilityChangedEventArgs);
            this.PropertyChanged?.Invoke(this, CutoffLineCheckboxVisibilityChangedEventArgs);


            this.backgroundPatternSettingsControl.UnselectItem();

            this.cardSettingsControl.UpdateControles();

            GetFocus();

            // Besides the reset at the start, the undo history is cleared again about 100 ms after
            // this method returns, so it starts empty after the queued work from loading.
            this.Dispatcher.InvokeAsync(async () =>
            {
                await System.Threading.Tasks.Task.Delay(100);
                projectManager.InitUndoRedoManager();
            });

            _logUtil.I("E");
        }

        #region "修正アクションボタン処理"
        private void TitleBarUndoButtonClicked(object sender, EventArgs e)
        {
            // Both title bar buttons reuse the menu undo and redo handlers, passing null for the
            // sender and arguments.
            this.EditMenuCommand_Undo(null,null);
        }
        private void TitleBarRedoButtonClicked(object sender, EventArgs e)
        {
            EditMenuCommand_Redo(null, null);
        }
        #endregion

        /// <summary>
        /// Lets the user pick a frame design and then starts the project with it or appends a page
        /// using it. Returns true only when a design was picked and the page was set up.
        /// </summary>
        private bool DesignSelectAndAddPage(bool isFirstPage)
        {


            // Shared exit path. It clears the cursor and the in-progress flag, alerts when a
            // message is given, and returns home when a cancel leaves the project with no pages.
            void didFinish(string errorMsg, bool isCancel)
            {
                Mouse.OverrideCursor = null;
                EditContentPage.IsAddingDesignPage = false;
                if (errorMsg != null && errorMsg.Length > 0)
                {
                    //アラートダイアログ表示処理
                    MessageBoxUtil.ShowAlert(errorMsg);

                }

                //フレーム選択画面でキャンセルを押した場合にページ数が0になっていた場合はホームへ強制的に返します
                if (isCancel && ProjectManager.GetInstance().Count == 0)
                {
                    this.GoToHome();
                }

                _logUtil.I("E");
            }


            // 2015/06/25 No15003対応 （フレーム未選択でページが2ページ以上存在するとき確認画面まではいかないためガード）
            if (EditContentPage.IsAddingDesignPage)
            {
                return false;
            }

            EditContentPage.IsAddingDesignPage = true;

            Mouse.OverrideCursor = null;

            Tuple<bool, TemplateFile> frameSelectCallbackReslt = new FrameSelectWindow { Owner = GetOwnerWindow()}.ShowFrameSelect();
            // Item1 false means the frame window was cancelled. With no pages yet, didFinish then
            // sends the user home.
            if (!frameSelectCallbackReslt.Item1)
            {
                //キャンセルされたら何も設定しない
                didFinish(null, isCancel: true);
                return false;
            }

            //TemplateFile設定
            if (frameSelectCallbackReslt.Item2 != null)
            TemplateFileInfo.GetInstance().TemplateFile = frameSelectCallbackReslt.Item2;

            Mouse.OverrideCursor = Cursors.Wait;

            //プリンタードライバーが有効でない場合
            if (!PrintManager.IsPrintDriverEnabled())
            {
                didFinish(Properties.Resources.IDS_A12, isCancel: true);
                return false;
            }

            //新しいFrameをつかって、各編集ページ作成
            ProjectManager projectManager = ProjectManager.GetInstance();
            TemplateFile templateFile = TemplateFileInfo.GetInstance().TemplateFile;

            // For the first page the project is reset to hold up to MAX_EDITCONTENTPAGE pages, and
            // a failed load ends the flow with an alert.
            if (isFirstPage)
            {
                projectManager.Initialize(MAX_EDITCONTENTPAGE);

                //TemplateFilePathとPaperSizeIdの設定が必要

                //ProjectDataがつくられなかったら、続行できないから、ホームへ
                if (!projectManager.LoadSelectedTemplateData(templateFile.TemplateFilePath, templateFile.PaperSizeId))
                {
                    didFinish(Properties.Resources.IDS_A04, isCancel: true);
                    return false;
                }
            }
            else
            {
                Tuple<bool, TemplateDataManager> result = projectManager.LoadTemplateData(templateFile.TemplateFilePath, templateFile.PaperSizeId);

                // When loading the extra page's template fails, the cursor and flag are reset
                // directly instead of through didFinish, so no alert is shown and there is no jump
                // home.
                if (result.Item1 == false)
                {
                    Mouse.OverrideCursor = null;
                    EditContentPage.IsAddingDesignPage = false;
                    return false;
                }

                ProjectData projectData = new ProjectData(result.Item2);

                // The loaded template is wrapped in new project data and appended as the last
                // page. Print settings are then updated to match its design.
                AddPageAction(projectData: projectData);

                //2016/03/15 #15005
                this.UpdateWhenDifferentDesign();
            }


            // randscape用の編集領域サイズ設定
            if (templateFile.OrientationId == 1)
            {
                projectManager.DoSetDefaultOrientation(false);// フレーム選択時
            }
            // Photo selection is queued and runs after didFinish has cleared the flag and the
            // cursor.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectPhotoForFileDialog();
            }));
            didFinish(null, isCancel: false);

            return true;
        }

        /// <summary>
        /// Copies the project's available paper sizes and border type into the PrintManager, so
        /// printing follows the design of the page just added or left after a delete.
        /// </summary>
        private void UpdateWhenDifferentDesign()
        {
            //設計方針：次のページを追加する画面が異なっていた場合、印刷他設定を次のページに合わせる
            //#15085　③印刷面処理
            ProjectManager projectManager = ProjectManager.GetInstance();
            string[] availablePaperSizeIds = projectManager.availablePaperSizeIds();
            int borderType = projectManager.ProjectBorderType();
            PrintManager.GetInstance().UpdateBorderType(borderType);
            PrintManager.GetInstance().UpdateEnableMediaCategories(availablePaperSizeIds);
        }

    }
}
