/*
 * Declares the bindable flags of EditViewControl, the enums and event-argument types this partial
 * class shares, and the argument classes that undo and redo commands carry. The undo/redo handlers
 * here share one pattern. Each reads the current state and stores its inverse with the opposite
 * IsRedo flag, on the undo manager when IsRedo is true and on the redo manager otherwise. Only
 * then does it apply the state held in the arguments. CreateRedoDelegateCommand binds the Redo
 * command properties to these handlers, so it needs to have run before a handler stores one of
 * them. Other handlers keep the rulers' mouse marker and the grid and ruler scale in step with the
 * canvas, and save sender edits to user settings.
 */
using EPPlus.Data;
using EPPlus.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

#pragma warning disable SA1401 // Fields should be private

namespace EPPlus.UI
{
#pragma warning restore SA1401 // Fields should be private

    /// <summary>
    /// EditView控件
    /// </summary>
    public partial class EditViewControl
    {
        #region 依存関係プロパティ
        /// <summary>
        /// コピー可否
        /// </summary>
        public static readonly DependencyProperty CanCopyProperty =
            DependencyProperty.Register("CanCopy", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// 切り取り可否
        /// </summary>
        public static readonly DependencyProperty CanCutProperty =
            DependencyProperty.Register("CanCut", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// 貼り付け可否
        /// </summary>
        public static readonly DependencyProperty CanPasteProperty =
            DependencyProperty.Register("CanPaste", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Undo可否
        /// </summary>
        public static readonly DependencyProperty CanUndoProperty =
            DependencyProperty.Register("CanUndo", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Redo可否
        /// </summary>
        public static readonly DependencyProperty CanRedoProperty =
            DependencyProperty.Register("CanRedo", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// 日時表示の有無
        /// </summary>
        public static readonly DependencyProperty ShowDateTimeViewProperty =
            DependencyProperty.Register("ShowDateTimeView", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(false, OnShowDateTimeViewPropertyChanged));

        /// <summary>
        /// グリッド表示の有無
        /// </summary>
        public static readonly DependencyProperty IsGridVisibleProperty =
            DependencyProperty.Register("IsGridVisible", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(AppConfig.IsGridVisible_DefaultValue));

        /// <summary>
        /// ルーラー表示の有無
        /// </summary>
        public static readonly DependencyProperty IsRulerVisibleProperty =
            DependencyProperty.Register("IsRulerVisible", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(AppConfig.IsRulerVisible_DefaultValue));
        #endregion

        /// <summary>
        /// 整列方向
        /// </summary>
        public enum Align
        {
            /// <summary>
            /// Alignment directions: the four edges plus the two centre lines, one vertical and one
            /// horizontal.
            /// </summary>
            Left,
            Right,
            Top,
            Bottom,
            VerticalCenter,
            HorizontalCenter,
        }

        /// <summary>
        /// 移動方向
        /// </summary>
        private enum MoveDirection
        {
            /// <summary>
            /// The four directions a move can take, one per screen direction; the enum is private
            /// to this control.
            /// </summary>
            Left,
            Up,
            Right,
            Down,
        }

        /// <summary>
        /// 範囲選択の目的
        /// </summary>
        public enum RangeSelectionPurposes
        {
            /// <summary>
            /// Text and the four Shape* values name what a drag-selected rectangle is for.
            /// MultiSelect and None are separate cases; handlers receive the value through
            /// RangeSelectionStatusChangedEventArgs.Purpose.
            /// </summary>
            Text,
            ShapeRect,
            ShapeRoundRect,
            ShapeEllipse,
            ShapeLine,
            MultiSelect,
            None,
        }

        /// <summary>
        /// 選択状態変更イベント引数
        /// </summary>
        internal class SelectChangedEventArgs : EventArgs
        {
            /// <summary>
            /// 対象アイテム
            /// </summary>
            public EditViewItemBase TargetItem { get; private set; }

            /// <summary>
            /// 選択状態
            /// </summary>
            public bool IsSelected { get; private set; }

            /// <summary>
            /// With no arguments, TargetItem is null and IsSelected keeps its default of false.
            /// </summary>
            public SelectChangedEventArgs()
            {
                this.TargetItem = null;
            }

            /// <summary>
            /// Both values are fixed here, because the property setters are private.
            /// </summary>
            public SelectChangedEventArgs(EditViewItemBase targetItem, bool isSelected)
            {
                this.TargetItem = targetItem;
                this.IsSelected = isSelected;
            }
        }

        /// <summary>
        /// 許可操作変更イベント引数
        /// </summary>
        internal class AllowedActionChangedEventArgs : EventArgs
        {
            /// <summary>
            /// 対象アイテム
            /// </summary>
            public EditViewItemBase TargetItem { get; private set; }

            /// <summary>
            /// With no arguments, TargetItem is null, meaning no particular item is given.
            /// </summary>
            public AllowedActionChangedEventArgs()
            {
                this.TargetItem = null;
            }

            /// <summary>
            /// Stores the item whose allowed actions changed; the setter is private, so the value
            /// cannot change after construction.
            /// </summary>
            public AllowedActionChangedEventArgs(EditViewItemBase targetItem)
            {
                this.TargetItem = targetItem;
            }
        }

        /// <summary>
        /// アイテム追加イベント引数
        /// </summary>
        internal class ItemAddedEventArgs : EventArgs
        {
            /// <summary>
            /// 追加されたアイテム
            /// </summary>
            public EditViewItemBase AddedItem { get; private set; }

            /// <summary>
            /// With no arguments, AddedItem is null.
            /// </summary>
            public ItemAddedEventArgs()
            {
                this.AddedItem = null;
            }

            /// <summary>
            /// Stores the newly added item for the handlers of the add event.
            /// </summary>
            public ItemAddedEventArgs(EditViewItemBase addedItem)
            {
                this.AddedItem = addedItem;
            }
        }

        /// <summary>
        /// 範囲選択状態変更イベント引数
        /// </summary>
        internal class RangeSelectionStatusChangedEventArgs : EventArgs
        {
            /// <summary>
            /// 範囲選択の目的
            /// </summary>
            public RangeSelectionPurposes Purpose { get; private set; }

            /// <summary>
            /// 範囲選択の状態
            /// </summary>
            public Statuses Status { get; private set; }

            /// <summary>
            /// The constructor parameter is named purposes but fills the single Purpose property.
            /// Both values are read-only afterwards.
            /// </summary>
            public RangeSelectionStatusChangedEventArgs(RangeSelectionPurposes purposes, Statuses status)
            {
                this.Purpose = purposes;
                this.Status = status;
            }

            /// <summary>
            /// 範囲選択の状態
            /// </summary>
            public enum Statuses
            {
                /// <summary>
                /// Started and Canceled mark the beginning of a range selection and its
                /// abandonment. The two Ended values record whether the selection produced an added
                /// item.
                /// </summary>
                Started,
                Canceled,
                AddedItemAndEnded,
                NoAddedItemAndEnded,
            }
        }

        /// <summary>
        /// 画像読み込み例外
        /// </summary>
        [Serializable]
        internal class LoadImageException : Exception
        {
            /// <summary>
            /// Parameterless form, with the message left to the base Exception.
            /// </summary>
            public LoadImageException()
            {
            }

            /// <summary>
            /// Passes the message through to Exception unchanged.
            /// </summary>
            public LoadImageException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// DiskCenterCanvasのマウスボタンイベント引数
        /// </summary>
        public class DiskCenterCanvasMouseButtonEventArgs : MouseButtonEventArgs
        {
            /// <summary>
            /// Passes the mouse device, timestamp and button straight to MouseButtonEventArgs and
            /// adds nothing, so handlers can tell canvas-originated button events apart by type.
            /// </summary>
            public DiskCenterCanvasMouseButtonEventArgs(MouseDevice md, int ts, MouseButton mb) : base(md, ts, mb)
            {
            }
        }

        /// <summary>
        /// Undo/Redoデリゲートコマンド引数基底クラス
        /// </summary>
        internal class UndoRedoDelegateCommandArgs
        {
        }

        /// <summary>
        /// Undo/Redoデリゲートコマンド引数クラス共通
        /// </summary>
        internal class UndoRedoCommonDelegateCommandArgs : UndoRedoDelegateCommandArgs
        {
            /// <summary>
            /// 操作対象のID
            /// </summary>
            public string ItemId;

            /// <summary>
            /// <para>TemplateItem</para>
            /// <para>TemplateTextMessage</para>
            /// <para>TemplateShapeMessage</para>
            /// <para>TemplateShapeRect</para>
            /// <para>TemplateShapeRoundRect</para>
            /// <para>TemplateShapeEllipse</para>
            /// <para>TemplateShapeLine</para>
            /// <para>TemplateQrCode</para>
            /// <para>or</para>
            /// <para>TemplatePhoto</para>
            /// <para>を入れてNOC</para>
            /// </summary>
            public TemplateItemBase TemplateItem;

            /// <summary>
            /// アイテムの追加か移動か
            /// Itemをドラッグ・ドロップで行った場合、Trueにすること。
            /// </summary>
            public bool IsRedo;

            /// <summary>
            /// アイテムのZインデックス
            /// 画像に危険を配置した場合に、画像を戻すのに必要
            /// </summary>
            public List<ItemZindex> itemsZindex;

            /// <summary>
            /// 共通引数コンストラクタ
            /// </summary>
            /// <param name="itemId">対象ID</param>
            /// <param name="tmpl">対象テンプレート</param>
            /// <param name="isRedo">是否是Redo</param>
            /// <param name="zIndexlst">对象的Zindex信息</param>
            public UndoRedoCommonDelegateCommandArgs(string itemId, TemplateItemBase tmpl = null, bool isRedo = false, List<ItemZindex> zIndexlst = null)
            {
                // tmpl, isRedo and zIndexlst are optional, so a caller that passes only an ID gets
                // a null template, IsRedo false and no z-index list.
                this.ItemId = itemId;
                this.TemplateItem = tmpl;
                this.IsRedo = isRedo;
                this.itemsZindex = zIndexlst;
            }
        }

        /// <summary>
        /// 画像取替え
        /// </summary>
        internal class UndoRedoReplaceImageDelegateCommandArgs : UndoRedoDelegateCommandArgs
        {
            /// <summary>
            /// 操作対象のID
            /// </summary>
            public string ItemId;

            /// <summary>
            /// 取替え前<para />
            /// TemplatePhoto
            /// </summary>
            public TemplateItemBase Before;

            /// <summary>
            /// 取替え後<para />
            /// TemplatePhoto
            /// </summary>
            public TemplateItemBase After;

            /// <summary>
            /// アイテムの追加か移動か
            /// </summary>
            public bool IsRedo;

            /// <summary>
            /// Redo： Before = old image, After = new image, isRedo = false;<para />
            /// Undo： Before = new image, After = old image, isRedo = true;
            /// </summary>
            public UndoRedoReplaceImageDelegateCommandArgs(string itemId, TemplateItemBase before, TemplateItemBase after, bool isRedo = false)
            {
                // Before and After are stored as given, not copied. Callers that need a snapshot
                // pass fresh TemplatePhoto instances, as the drag-replace handler does.
                this.ItemId = itemId;
                this.Before = before;
                this.After = after;
                this.IsRedo = isRedo;
            }
        }

        /// <summary>
        /// ドラッグ登録用
        /// </summary>
        internal class UndoRedoDragDelegateCommandArgs : UndoRedoDelegateCommandArgs
        {
            /// <summary>
            /// 操作対象のID
            /// </summary>
            public string ItemId;

            /// <summary>
            /// TemplateItem
            /// </summary>
            public TemplateItemBase TemplateItem;

            /// <summary>
            /// アイテムの追加か移動か
            /// </summary>
            public bool IsRedo;

            /// <summary>
            /// The template is stored by reference; the drag-remove handler passes a clone so later
            /// edits to the live item do not change the stored command.
            /// </summary>
            public UndoRedoDragDelegateCommandArgs(string itemId, TemplateItemBase tmpl, bool isRedo = false)
            {
                this.ItemId = itemId;
                this.TemplateItem = tmpl;
                this.IsRedo = isRedo;
            }
        }

        /// <summary>
        /// Carries the same fields as UndoRedoReplaceImageDelegateCommandArgs, but is a separate
        /// type. RedoDragReplaceImageDelegateCommand is typed on it, so drag replacements reach
        /// their own handler.
        /// </summary>
        internal class UndoRedoDragReplaceImageDelegateCommandArgs : UndoRedoDelegateCommandArgs
        {
            /// <summary>
            /// 操作対象のID
            /// </summary>
            public string ItemId;

            /// <summary>
            /// 取替え前<para />
            /// TemplatePhoto
            /// </summary>
            public TemplateItemBase Before;

            /// <summary>
            /// 取替え後<para />
            /// TemplatePhoto
            /// </summary>
            public TemplateItemBase After;

            /// <summary>
            /// アイテムの追加か移動か
            /// </summary>
            public bool IsRedo;

            /// <summary>
            /// Redo： Before = old image, After = new image, isRedo = false;<para />
            /// Undo： Before = new image, After = old image, isRedo = true;
            /// </summary>
            public UndoRedoDragReplaceImageDelegateCommandArgs(string itemId, TemplateItemBase before, TemplateItemBase after, bool isRedo = false)
            {
                // The same swap convention as the non-drag replace arguments applies: whichever
                // photo is in Before ends up shown when the handler runs.
                this.ItemId = itemId;
                this.Before = before;
                this.After = after;
                this.IsRedo = isRedo;
            }
        }

        /// <summary>
        /// 背景パターン変更引数
        /// </summary>
        internal class UndoRedoBackgroundChangeCommandArgs : UndoRedoDelegateCommandArgs
        {
            /// <summary>
            /// 背景パターン
            /// </summary>
            public BackgroundPatternBase Background;

            /// <summary>
            /// アイテムの追加か移動か
            /// </summary>
            public bool IsRedo;

            /// <summary>
            /// Redo 又は Undo
            /// </summary>
            /// <param name="background">背景パターン</param>
            /// <param name="isRedo">isRedo</param>
            public UndoRedoBackgroundChangeCommandArgs(BackgroundPatternBase background, bool isRedo = false)
            {
                // Background may be a SolidColorBackgroundPattern, UserColor, BackgroundPattern or
                // OriginalBackgroundPattern. The change handler applies nothing to the template
                // for any other type.
                this.Background = background;
                this.IsRedo = isRedo;
            }
        }

        /// <summary>
        /// アイテムの選択状態の更新引数
        /// </summary>
        internal class UndoRedoSelectChangeCommandArgs : UndoRedoDelegateCommandArgs
        {
            /// <summary>
            /// 操作対象のID(List)
            /// </summary>
            public List<string> ItemIds;

            /// <summary>
            /// アイテムの追加か移動か
            /// </summary>
            public bool IsRedo;

            public UndoRedoSelectChangeCommandArgs(List<string> itemIds, bool isRedo = false)
            {
                // The list is copied, so later changes to the caller's list do not alter the IDs
                // this command acts on.
                this.ItemIds = new List<string>(itemIds);
                this.IsRedo = isRedo;
            }
        }

        #region HandleEventFromItem
        /// <summary>
        /// ドラッグ登録用
        /// DelegateCommand UndoDragAddDelegateCommand用
        /// Itemaedd親の処理
        /// </summary>
        /// <param name="args">TemplateItemの型で処理</param>
        private void OnUndoRedoDragRemoveEditViewItem(UndoRedoDragDelegateCommandArgs args)
        {
            // "S" and "E" mark the start and end of the handler in the log; the "E" line is
            // skipped when an exception is thrown.
            this._logUtil.I("S");
            if (args == null)
            {
                this._logUtil.I("(args == null) throw new System.ArgumentNullException()");
                throw new System.ArgumentNullException();
            }

            // Only TemplatePhoto templates are accepted; any other template type ends in the
            // ArgumentException further down.
            var templ = args.TemplateItem;
            if (templ is TemplatePhoto)
            {
                var photo = templ as TemplatePhoto;
                this._logUtil.I("photo.CachePath　= " + photo.CachePath);
                // The method acts only when frameIndex is greater than zero. Otherwise it just
                // writes the end log entry, without touching the undo or redo stores or the item.
                if (photo.frameIndex > 0)
                {
                    // The item is looked up by ID so its current photo can be recorded before it
                    // is overwritten.
                    var item = this.GetEditViewItem(args.ItemId) as ImageEditView;

                    // create clone
                    var photoClone = new TemplatePhoto(item.TemplateItem as TemplatePhoto);
                    if (photoClone != null)
                    {
                        // 切分してない画像の登録処理
                        if (args.IsRedo == true)
                        {
                            // For a redo run (IsRedo true), the inverse goes to the undo manager
                            // with isRedo false. For an undo run it goes to the redo manager with
                            // isRedo true, so repeated undo and redo keep alternating. The clone's
                            // CachePath is passed along with the command.
                            ProjectManager.GetInstance().UndoManager.UndoRegistration(
                              this.UndoDragAddDelegateCommand, new UndoRedoDragDelegateCommandArgs(args.ItemId, photoClone, false), new string[] { photoClone.CachePath });
                        }
                        else
                        {
                            ProjectManager.GetInstance().RedoManager.RedoRegistration(
                              this.UndoDragAddDelegateCommand, new UndoRedoDragDelegateCommandArgs(args.ItemId, photoClone, true), new string[] { photoClone.CachePath });
                        }
                    }

                    // The template data gets the incoming photo first, attached to the view's
                    // TemplateImage. The view is then updated through the method that does not
                    // record another undo step, because the inverse is already registered above.
                    this._templateDataManager.AddPhoto(photo, item.TemplateImage);
                    item.SetPhotoWithoutUndo(photo);

                    this._logUtil.I("(photo.image_index > 0) args.ItemId　= " + args.ItemId);
                }
            }
            else
            {
                this._logUtil.I("else throw new System.ArgumentException()");
                throw new System.ArgumentException();
            }

            this._logUtil.I("E");
        }

        /// <summary>
        /// ドラッグ登録用
        /// DelegateCommand UndoDragAddDelegateCommand用
        /// Itemaedd親の処理
        /// </summary>
        /// <param name="args">TemplateItemの型で処理</param>
        private void OnUndoRedoDragReplaceImageEventViewItem(UndoRedoDragReplaceImageDelegateCommandArgs args)
        {
            // This handler swaps photos. After it runs, the view shows args.Before and args.After
            // has been removed from the template data.
            this._logUtil.I("S");
            if (args == null)
            {
                this._logUtil.I("(args == null) throw new System.ArgumentException()");
                throw new System.ArgumentNullException();
            }

            var item = this.GetEditViewItem(args.ItemId);
            // A failed lookup or a non-image item both end in ArgumentException.
            if (item is ImageEditView)
            {
                var view = item as ImageEditView;
                var before = args.Before as TemplatePhoto;
                var after = args.After as TemplatePhoto;

                // The inverse uses a copy of After as its Before and the current Before as its
                // After. Running it therefore puts back the photo this call removes. For example,
                // with Before = A and After = B, this call shows A, and the stored inverse (Before
                // = copy of B, After = A) later shows B again.
                if (args.IsRedo == true)
                {
                    ProjectManager.GetInstance().UndoManager.UndoRegistration(
                        this.RedoDragReplaceImageDelegateCommand,
                        new UndoRedoDragReplaceImageDelegateCommandArgs(args.ItemId, new TemplatePhoto(after), before, false),
                        new string[] { after.CachePath });
                }
                else
                {
                    ProjectManager.GetInstance().RedoManager.RedoRegistration(
                        this.RedoDragReplaceImageDelegateCommand,
                        new UndoRedoDragReplaceImageDelegateCommandArgs(args.ItemId, new TemplatePhoto(after), before, true),
                        new string[] { after.CachePath });
                }

                // tmpl <- new image
                this._templateDataManager.DeletePhoto(after);
                // The photo being replaced is deleted from the template data before the other is
                // added. Both calls come after registration, so the inverse was built from the
                // state before the swap.
                this._templateDataManager.AddPhoto(before, view.TemplateImage);

                // image <- old image
                view.SetPhotoWithoutUndo(before);
            }
            else
            {
                this._logUtil.I("else throw new System.ArgumentException()");
                throw new System.ArgumentException();
            }

            this._logUtil.I("E");
        }

        /// <summary>
        /// DelegateCommand UndoBackgroundChangeCommand用
        /// 背景パターンを変更
        /// </summary>
        private void OnUndoRedoBackgroundChangeEvent(UndoRedoBackgroundChangeCommandArgs args)
        {
            // The background currently in the template is saved as the inverse first, then
            // overwritten with args.Background, then the canvas is redrawn.
            this._logUtil.I("S");
            if (args == null)
            {
                this._logUtil.I("(args == null) throw new System.ArgumentException()");
                throw new System.ArgumentNullException();
            }

            // The template data is read live, so the switch below sees the background as it was
            // before this change.
            var tmpl = this._templateDataManager?.Data;

            // Every edit canvas has its Background cleared, and UpdateBackgroundPattern draws the
            // new one at the end.
            foreach (var item in EditCanvasList)
            {
                item.Background = null;
            }

            // The switch rebuilds the current background from the type code. "C" uses
            // BackgroundColor, "D" the image path and its category ID, "O" the original image
            // path. Any other code stores no inverse.
            switch (tmpl.backgroundData.backgroundPattern.type)
            {
                case "C":
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(this.UndoBackgroundChangeCommand,
                                new UndoRedoBackgroundChangeCommandArgs(new SolidColorBackgroundPattern(tmpl.BackgroundColor), false));
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(this.RedoBackgroundChangeCommand,
                                new UndoRedoBackgroundChangeCommandArgs(new SolidColorBackgroundPattern(tmpl.BackgroundColor), true));
                    }

                    // After the inverse is stored, the field specific to the old type is cleared.
                    // Switching, say, from "C" to "D" then leaves no stale colour behind, and the
                    // branch below sets the fields of the new type.
                    tmpl.backgroundData.backgroundPattern.patternColor = null;
                    break;
                // Built-in pattern: the inverse is a BackgroundPattern made from the stored path
                // plus the category ID that GetBackgroundPatternCategoryId derives from that path.
                case "D":
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(this.UndoBackgroundChangeCommand,
                                new UndoRedoBackgroundChangeCommandArgs(new BackgroundPattern(tmpl.backgroundData.backgroundPattern.originalImagePath, GetBackgroundPatternCategoryId(tmpl.backgroundData.backgroundPattern.originalImagePath)), false));
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(this.RedoBackgroundChangeCommand,
                                new UndoRedoBackgroundChangeCommandArgs(new BackgroundPattern(tmpl.backgroundData.backgroundPattern.originalImagePath, GetBackgroundPatternCategoryId(tmpl.backgroundData.backgroundPattern.originalImagePath)), true));
                    }

                    tmpl.backgroundData.backgroundPattern.patternName = null;
                    break;
                // Custom image: the inverse is an OriginalBackgroundPattern built from the stored
                // original path.
                case "O":
                    if (args.IsRedo)
                    {
                        ProjectManager.GetInstance().UndoManager.UndoRegistration(this.UndoBackgroundChangeCommand,
                                new UndoRedoBackgroundChangeCommandArgs(new OriginalBackgroundPattern(tmpl.backgroundData.backgroundPattern.originalImagePath), false));
                    }
                    else
                    {
                        ProjectManager.GetInstance().RedoManager.RedoRegistration(this.RedoBackgroundChangeCommand,
                                new UndoRedoBackgroundChangeCommandArgs(new OriginalBackgroundPattern(tmpl.backgroundData.backgroundPattern.originalImagePath), true));
                    }

                    tmpl.backgroundData.backgroundPattern.customImage = null;
                    break;
            }

            // Template data update
            if (args.Background is SolidColorBackgroundPattern)
            {
                // SolidColorBackgroundPattern and UserColor are both written as type "C" with
                // their Color, so undoing either one goes back through the "C" branch as a
                // SolidColorBackgroundPattern.
                SolidColorBackgroundPattern scbp = args.Background as SolidColorBackgroundPattern;
                if (scbp != null)
                {
                    // 纯色
                    tmpl.backgroundData.backgroundPattern.type = "C";
                    tmpl.BackgroundColor = scbp.Color;
                }
            }
            else if (args.Background is UserColor)
            {
                UserColor scbp = args.Background as UserColor;
                if (scbp != null)
                {
                    // 纯色
                    tmpl.backgroundData.backgroundPattern.type = "C";
                    tmpl.BackgroundColor = scbp.Color;
                }
            }
            else if (args.Background is BackgroundPattern)
            {
                // Built-in patterns keep the full path in originalImagePath and only the file name
                // in patternName. For example, a path ending in wood.png gives patternName
                // "wood.png".
                BackgroundPattern bpd = args.Background as BackgroundPattern;

                if (bpd != null)
                {
                    // 内置背景图
                    tmpl.backgroundData.backgroundPattern.type = "D";
                    tmpl.backgroundData.backgroundPattern.originalImagePath = bpd.BgPatternFilePath;

                    // nameのみ
                    string name = Path.GetFileName(bpd.BgPatternFilePath);
                    tmpl.backgroundData.backgroundPattern.patternName = name;
                }
            }
            else if (args.Background is OriginalBackgroundPattern)
            {
                // The path is stored before the type is set to "O". customImage then gets a new
                // TemplatePhoto that carries only the file name as imageName.
                OriginalBackgroundPattern bpd = args.Background as OriginalBackgroundPattern;

                if (bpd != null)
                {
                    tmpl.backgroundData.backgroundPattern.originalImagePath = bpd.BgPatternFilePath;

                    // 取替え用の画像
                    tmpl.backgroundData.backgroundPattern.type = "O";

                    // nameのみ
                    string name = Path.GetFileName(bpd.BgPatternFilePath);
                    tmpl.backgroundData.backgroundPattern.customImage = new TemplatePhoto() { imageName = name };
                }
            }

            // 画面を更新する
            UpdateBackgroundPattern(OutputCanvas, this._templateDataManager);

            // BackgroundChangeイベント発生
            if (this.BackgroundChange != null)
            {
                // BackgroundChange is raised with null event arguments, so subscribers must not
                // rely on e.
                this.BackgroundChange(this, null);
            }

            this._logUtil.I("E");
        }

        /// <summary>
        /// SenderEditView の情報が更新される
        /// </summary>
        /// <param name="sender">発生元</param>
        /// <param name="e">イベント属性</param>
        private void OnSenderInfoChanged(object sender, SenderEditView.SenderInfoChangedEventArgs e)
        {
            // Sender edits are saved to user settings, passed to the project manager, and the
            // sender view on the same canvas is then rebuilt.
            this._logUtil.I("S");
            // Each part is serialized to JSON and saved on its own. A failure in either is only
            // logged, so the manager update and view replacement below still run.
            try
            {
                // 寄件人の編集結果を残す
                var stringSenderData = JsonConvert.SerializeObject(e.TemplateSender.senderInfo);
                Properties.Settings.Default.SenderInfo = stringSenderData;
                Properties.Settings.Default.Save();

                // 寄件人の編集選択肢を残す
                var stringSenderEditData = JsonConvert.SerializeObject(e.TemplateSender.senderEditInfoList);
                Properties.Settings.Default.SenderEditInfoList = stringSenderEditData;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                this._logUtil.I(ex.ToString());
            }

            // 変更情報はマネージャにも伝達しておく
            ProjectManager.GetInstance().UpdateTemplateSenderData(e.TemplateSender);

            // 寄件人要素（SenderEditView）の論理的な親要素はCanvas
            var itemSen = sender as EditViewItemBase;
            // The canvas is found through the sending item's parent, and its first SenderEditView
            // child is the one that gets replaced.
            Canvas parentCanvas = itemSen?.Parent as Canvas;
            SenderEditView senderEditView = parentCanvas?.Children?.OfType<SenderEditView>()?.FirstOrDefault();

            // Sender変更したから
            itemSen.IsSelected = false;

            // Rebuilds the sender element on that canvas, passing the show flag from the new
            // sender data.
            this.ReplaceTextEditView(parentCanvas, senderEditView, e.TemplateSender.show);

            this._logUtil.I("E");
        }

        /// <summary>
        /// DelegateCommand UndoSelectChangeCommand用
        /// アイテムの選択状態を変更
        /// </summary>
        private void OnUndoRedoSelectChangeItem(UndoRedoSelectChangeCommandArgs args)
        {
            this._logUtil.I("S");

            // A null or empty ID list returns at once, so no inverse is stored and no item
            // changes.
            var itemIds = args.ItemIds;
            if (itemIds == null || itemIds.Count == 0)
            {
                // リストのアイテムがない場合
                return;
            }

            // マルチ選択の場合はList
            if (args.IsRedo == true)
            {
                // SetLastCommand is used here instead of UndoRegistration or RedoRegistration,
                // with no work file. The inverse again carries a fresh copy of the ID list and the
                // opposite IsRedo flag.
                ProjectManager.GetInstance().UndoManager.SetLastCommand(
                    this.UndoSelectChangeCommand, new UndoRedoSelectChangeCommandArgs(new List<string>(itemIds), isRedo: false), workFilePath: null);
            }
            else
            {
                ProjectManager.GetInstance().RedoManager.SetLastCommand(
                    this.RedoSelectChangeCommand, new UndoRedoSelectChangeCommandArgs(new List<string>(itemIds), isRedo: true), workFilePath: null);
            }

            // IDs that no longer resolve to an item are skipped. Every item that is found is
            // deselected.
            foreach (var item in itemIds)
            {
                var target = this.GetEditViewItem(item);
                if (target != null)
                {
                    // 選択状態を変更
                    target.SelectItem(false);
                }
            }

            this._logUtil.I("E");
        }
        #endregion HandleEventFromItem

        /// <summary>
        /// Undoに登録するデリゲートコマンド作成
        /// </summary>
        private void CreateRedoDelegateCommand()
        {
            // Builds the Redo command properties that the handlers above store as inverses.
            // RedoDragAddDelegateCommand runs OnUndoRedoDragRemoveEditViewItem, and
            // RedoDragRemoveDelegateCommand runs OnUndoRedoDragAddEventViewItem. Until this method
            // runs, these properties are null.
            this.RedoAddDelegateCommand = new DelegateCommand<UndoRedoCommonDelegateCommandArgs>(this.OnUndoRedoAddEventViewItem);
            this.RedoRemoveDelegateCommand = new DelegateCommand<UndoRedoCommonDelegateCommandArgs>(this.OnUndoRedoRemoveEditViewItem);
            this.RedoChangeDelegateCommand = new DelegateCommand<UndoRedoCommonDelegateCommandArgs>(this.OnUndoRedoChangeEventViewItem);
            this.RedoReplaceImageDelegateCommand = new DelegateCommand<UndoRedoReplaceImageDelegateCommandArgs>(this.OnUndoRedoReplaceImageEventViewItem);
            this.RedoApfDelegateCommand = new DelegateCommand<UndoRedoCommonDelegateCommandArgs>(this.OnUndoRedoApfEventViewItem);
            this.RedoDragAddDelegateCommand = new DelegateCommand<UndoRedoDragDelegateCommandArgs>(this.OnUndoRedoDragRemoveEditViewItem);
            this.RedoDragRemoveDelegateCommand = new DelegateCommand<UndoRedoDragDelegateCommandArgs>(this.OnUndoRedoDragAddEventViewItem);
            this.RedoDragReplaceImageDelegateCommand = new DelegateCommand<UndoRedoDragReplaceImageDelegateCommandArgs>(this.OnUndoRedoDragReplaceImageEventViewItem);
            this.RedoBackgroundChangeCommand = new DelegateCommand<UndoRedoBackgroundChangeCommandArgs>(this.OnUndoRedoBackgroundChangeEvent);
            this.RedoSelectChangeCommand = new DelegateCommand<UndoRedoSelectChangeCommandArgs>(this.OnUndoRedoSelectChangeItem);
        }

        #region キャンバス座標・倍率の変更
        /// <summary>
        /// 倍率の変更
        /// </summary>
        /// <param name="sender">発生元</param>
        /// <param name="e">イベント属性</param>
        private void CanvasRectInfo_ScaleChanged(object sender, EventArgs e)
        {
            // The grid and rulers are rescaled first, then the range-selection element is redrawn
            // to match the new scale.
            this.UpdateGridRulerScale();

            this.RedrawRangeSelectionElement(false);
        }

        /// <summary>
        /// 座標の変更
        /// </summary>
        /// <param name="sender">発生元</param>
        /// <param name="e">イベント属性</param>
        private void CanvasRectInfo_PositionChanged(object sender, EventArgs e)
        {
            // The grid and ruler offsets follow the canvas position first, then the
            // range-selection element is redrawn at the new position.
            this.UpdateGridRulerOffset();

            this.RedrawRangeSelectionElement(false);
        }
        #endregion キャンバス座標・倍率の変更

        #region ガイドラインの表示を更新
        /// <summary>
        /// マウスを動かした時（ガイドラインの座標を更新）
        /// Grid, Rulerへの表示
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void EditViewControl_MouseMove(object sender, MouseEventArgs e)
        {
            // The position is taken relative to EditViewAdornerDecorator. X drives the horizontal
            // ruler's marker and Y the vertical one.
            var pos = e.GetPosition(this.EditViewAdornerDecorator);
            this.EditViewHorizontalRuler.CurrentMousePosition = pos.X;
            this.EditViewVerticalRuler.CurrentMousePosition = pos.Y;
        }

        /// <summary>
        /// マウスがコントロール外に出た時（ガイドラインを非表示）
        /// Grid, Rulerへの表示
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void EditViewControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // double.MinValue is the value both rulers receive once the mouse has left the
            // control, in place of a real coordinate.
            this.EditViewHorizontalRuler.CurrentMousePosition = double.MinValue;
            this.EditViewVerticalRuler.CurrentMousePosition = double.MinValue;
        }
        #endregion ガイドラインの表示を更新
    }
}
