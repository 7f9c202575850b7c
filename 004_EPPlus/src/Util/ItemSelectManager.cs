/*
 * Tracks which edit items are selected across a list of workspace canvases, and passes each edit
 * made on one selected item on to the other selected items. InitItemSelectManager must be called
 * with the canvases first. Until then, every query that needs them returns null, which callers
 * treat as "not initialized"; an empty list instead means nothing is selected. Selection is not
 * stored here: GetSelectedItems rebuilds it on each call from the IsSelected flag of the
 * EditViewItemBase children, so every other method sees the current state. Workspace numbers start
 * at 1, so workspace n is the canvas at index n-1.
 */
using EPPlus.Data;
using EPPlus.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.Util
{
    class ItemSelectManager
    {
        // インスタンス取得用
        private static ItemSelectManager _instance = null;
        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static ItemSelectManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ItemSelectManager();
            }
            return _instance;
        }

        // バインドしているキャンバス（シングルインスタンスだが初期化処理でViewから受け取る）
        private List<Canvas> TargetCanvasList { get; set; }
        /// <summary>
        /// Shared logger instance; only GetEditViewItem writes to it.
        /// </summary>
        private LogUtil _logUtil = LogUtil.GetInstance();

        // コンストラクタ
        private ItemSelectManager()
        {
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="targetCanvas"></param>
        public void InitItemSelectManager(List<Canvas> targetCanvasList)
        {
            // Keeps the caller's list reference rather than a copy, so later changes made through
            // that list are seen here. Index i holds the canvas of workspace i+1.
            TargetCanvasList = targetCanvasList;
        }

        /// <summary>
        /// 選択しているobject一覧
        /// </summary>
        /// <param name="targetCanvas"></param>
        public List<EditViewItemBase> GetSelectedItems()
        {
            // 初期化処理されていない場合
            if (TargetCanvasList == null || TargetCanvasList.Count == 0)
            {
                // Returning null here, rather than an empty list, is how every caller tells "not
                // initialized" apart from "nothing selected".
                return null;
            }

            List<EditViewItemBase> selectedItemList = new List<EditViewItemBase>();
            foreach (var item in TargetCanvasList)
            {
                // Items are gathered in canvas-list order, then in each canvas's Children order.
                // "First selected item" elsewhere in this class means first in this order, not the
                // first item the user clicked.
                selectedItemList.AddRange(item.Children.OfType<EditViewItemBase>().Where(view => view.IsSelected));
            }

            return selectedItemList;
        }

        /// <summary>
        /// Itemワークスペース番号で選択しているobject一覧
        /// </summary>
        /// <param name="targetCanvas"></param>
        public List<EditViewItemBase> GetSelectedItems(int workSpaceNum)
        {
            // 初期化処理されていない場合
            if (TargetCanvasList == null || TargetCanvasList.Count == 0)
            {
                return null;
            }

            List<EditViewItemBase> selectedItemList = new List<EditViewItemBase>();
            // The workspace filter comes from GetWorkSpaceItems, which has already passed the
            // initialization check above, so the loop below only tests IsSelected.
            List<EditViewItemBase> workSpaceItemList = GetWorkSpaceItems(workSpaceNum);
            foreach (var item in workSpaceItemList)
            {
                if (item.IsSelected)
                {
                    selectedItemList.Add(item);
                }
            }

            return selectedItemList;
        }

        /// <summary>
        /// Itemワークスペース番号で全てのobject一覧
        /// </summary>
        /// <param name="targetCanvas"></param>
        public List<EditViewItemBase> GetWorkSpaceItems(int workSpaceNum)
        {
            // 初期化処理されていない場合
            if (TargetCanvasList == null || TargetCanvasList.Count == 0)
            {
                return null;
            }

            List<EditViewItemBase> itemList = new List<EditViewItemBase>();
            // Only numbers above the canvas count are turned away. With 3 canvases, workspace 4
            // gives an empty list, while workspace 3 reads TargetCanvasList[2].
            if (TargetCanvasList.Count < workSpaceNum) {
                return itemList;
            }

            // Only direct children of the canvas are collected, and they keep their Children
            // order, not Z order.
            itemList.AddRange(TargetCanvasList[workSpaceNum - 1].Children.OfType<EditViewItemBase>());

            return itemList;
        }

        /// <summary>
        /// 選択しているzindexでソートするobject一覧
        /// </summary>
        /// <param name="targetCanvas"></param>
        public List<EditViewItemBase> GetSelectedItemsSortedZindex ()
        {
            //選択されているアイテムをリストアップする
            var selected = GetSelectedItems();
            //zorderindexでソートする(上にあるほどzorderindex値が大きい)
            if (selected != null)
            { 
                // Sorts in ascending ZOrderIndex, so the topmost item ends up last. List.Sort is
                // not stable, so items with equal ZOrderIndex may come out in any order.
                selected.Sort((item1, item2) => item1.ZOrderIndex.CompareTo(item2.ZOrderIndex));
            }  
            return selected;
        }

        /// <summary>
        /// ワークスペース番号からCanvasに配置したObjectを取得
        /// </summary>
        /// <param name="workSpaceNum">ワークスペース番号</param>
        /// <returns></returns>
        public List<EditViewItemBase> GetWorkSpaceItem(int workSpaceNum)
        {
            // 初期化処理されていない場合
            if (TargetCanvasList == null || TargetCanvasList.Count == 0)
            {
                return null;
            }

            // ワークスペース番号が変なら
            if (workSpaceNum < 1 || TargetCanvasList.Count < workSpaceNum)
            {
                // Unlike GetWorkSpaceItems, an out-of-range number here, including 0 or a negative
                // value, returns null rather than an empty list.
                return null;
            }

            // Collects items with VisualUtil.FindVisualChilds on the canvas instead of reading its
            // Children collection.
            return VisualUtil.FindVisualChilds<EditViewItemBase>(TargetCanvasList[workSpaceNum - 1]);
        }

        /// <summary>
        /// itemの選択を解除する
        /// </summary>
        /// <param name="targetCanvas"></param>
        public void UnselectAllItems(object excepted)
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 選択されてるアイテムがない
            if (selectedItems == null || selectedItems.Count == 0)
            {
                return;
            }

            foreach (var item in selectedItems)
            {
                // The exception is matched by reference through object !=, so the caller must pass
                // the item instance itself to keep it selected. Passing null excepts nothing.
                if (item != excepted)
                {
                    item.IsSelected = false;
                    // The drag-over flag is cleared together with selection, so no deselected item
                    // keeps a drag-over state.
                    item.IsDragOver = false;
                }
            }
        }

        /// <summary>
        /// 複数選択できるかの状態
        /// </summary>
        /// <returns>true:複数選択できるitemが存在する false:できない</returns>
        public bool CanMultiSelectStatus(EditViewItemBase item)
        {
            // 複数選択できない設定の場合
            if (!item.CanMultiSelect)
            {
                return false;
            }

            // Selections on every canvas are examined, so an item on another workspace is caught
            // by the workspace test below.
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return false;
            }

            // 選択されてるアイテムがない場合
            if (selectedItems.Count == 0)
            {
                // With nothing selected, any item that allows multi-select may start a selection.
                return true;
            }

            // 選択されてるアイテムが1つでもcanselectがtrueじゃない時
            foreach (var items in selectedItems)
            {
                if (!items.CanMultiSelect)
                {
                    return false;
                }
            }

            // 選択されてるアイテムがある場合には、選択対象のアイテムとワークスペース番号をそろえる。
            // canvasは複数存在し、それぞれ別々のワークスペース番号を持っている。
            // canvasの子要素として、それぞれ選択されたアイテムが存在するので、
            // アイテムとして最初の一つを取り出しワークスペース番号を取得している。
            EditViewItemBase firstItem = selectedItems.FirstOrDefault();
            if (firstItem == null)
            {
                return false;
            }

            // 選択しているアイテムと別のワークスペースの場合は複数選択できない
            if (firstItem.WorkSpaceNumber != item.WorkSpaceNumber)
            {
                // Only the first selected item's workspace is compared. For example, a selection
                // on workspace 1 and an item on workspace 2 give false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// 最初に選択したアイテムをフォーカスする
        /// </summary>
        public void FocuSelectItem()
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            // This is the first item in canvas and child order, as built by GetSelectedItems.
            EditViewItemBase items = selectedItems.FirstOrDefault();
            if (items != null)
            {
                items.Focus();
            }
        }

        /// <summary>
        /// 複数選択されているかの判定処理
        /// </summary>
        /// <returns></returns>
        public bool IsMultiSelected()
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return false;
            }

            // One selected item returns false; two or more return true.
            if (selectedItems.Count > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 複数選択時のテンプレート更新処理
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newTemplate"></param>
        public void UpdateTemplateSelectedItems(EditViewItemBase item)   // プロパティ画面
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    // The initiating item already applied the change to itself. Because Equals is
                    // called on it, item must not be null.
                    continue;
                }

                // Each other selected item refreshes its template for the multi-select state; the
                // initiating item was skipped above.
                items.UpdateTemplateForMultiSelect(true);
            }
        }

        /// <summary>
        /// 複数選択時の拡大縮小時テンプレート更新処理
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newTemplate"></param>
        public void UpdateTemplateScaleSelectedItems(EditViewItemBase item)  // extendedItemTransformControl
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    continue;
                }

                // The centre data is updated before the scale data, in that order, for every other
                // selected item.
                items.UpdateTemplateDataCenterForMultiSelect();
                items.UpdateTemplateDataScaleForMultiSelect();
            }
        }

        /// <summary>
        /// 複数選択時角度変更テンプレート更新処理
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newTemplate"></param>
        public void UpdateTemplateAngleSelectedItems(EditViewItemBase item)
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    continue;
                }

                items.UpdateTemplateDataAngleForMultiSelect();

            }
        }

        /// <summary>
        /// 複数選択時選択しているItemのワークスペース番号取得
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newTemplate"></param>
        public int GetSelectedItemsWorkspaceNumber()
        {
            const int DefaultWorkspaceNumber = 0;
            // 選択しているItemを取得する
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            if (selectedItems == null || selectedItems.Count < 1)
            {
                // 0 is returned both when not initialized and when nothing is selected. No
                // workspace uses 0, since workspace numbers start at 1.
                return DefaultWorkspaceNumber;
            }

            // ワークスペースを判定するのは最初のアイテムとする。
            return selectedItems.FirstOrDefault().WorkSpaceNumber;
        }

        /// <summary>
        /// 複数選択時の移動処理
        /// </summary>
        /// <param name="item">マネージャーへのアクセサのItem</param>
        /// <param name="movePoint">移動先</param>
        public void MoveSelectedItems(EditViewItemBase item, Point movePoint)
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    continue;
                }

                // Every other selected item gets the same movePoint, and applies it through its
                // own MoveObjectForMultiSelect.
                items.MoveObjectForMultiSelect(movePoint);
            }
        }

        /// <summary>
        /// 複数選択時の回転処理
        /// </summary>
        /// <param name="item">マネージャーへのアクセサのItem</param>
        /// <param name="movePoint">移動先</param>
        public void RotateSelectedItems(EditViewItemBase item, double angleChange)
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    continue;
                }

                // The same angle change is handed to each other item, which rotates by that
                // amount.
                items.RotateThumbForMultiSelect(angleChange);
            }
        }

        /// <summary>
        /// 複数選択時の線分のサイズ変更処理
        /// </summary>
        /// <param name="item">マネージャーへのアクセサのItem</param>
        public void ResizeSelectedItemsForLine(EditViewItemBase item, Point movePoint)
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    continue;
                }

                if (items is ShapeEditView item2Shape)
                {
                    if (item2Shape.IsLine)
                    {
                        // Only line shapes are resized here. Each line uses its own DraggingThumb,
                        // which PreparingForLineResizing sets before the drag.
                        item2Shape.ResizeLine(movePoint, item2Shape.DraggingThumb, item2Shape);
                    }
                }
            }
        }

        /// <summary>
        /// 複数選択時のサイズ変更処理
        /// </summary>
        /// <param name="item">マネージャーへのアクセサのItem</param>
        /// <param name="targetThumb">マネージャーへのアクセサのItem</param>
        /// <param name="horizontalChange">マネージャーへのアクセサのItem</param>
        /// <param name="verticalChange">マネージャーへのアクセサのItem</param>
        public void ResizeSelectedItems(EditViewItemBase item, string thumbName, double horizontalChange, double verticalChange)
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            // 選択しているアイテムと拡大縮小のアクセスしてきたアイテムの角度を取得
            double itemRotateAngle = item.RotateAngle;

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    continue;
                }

                if(items is ShapeEditView item2Shape)
                {
                    if (item2Shape.IsLine)
                    {
                        // Lines are skipped here; the line-specific methods in this class handle
                        // them.
                        continue;
                    }
                }

                // Converts the thumb name grabbed on the initiating item, together with that
                // item's angle, into this item's own thumb name before resizing it by the same
                // deltas.
                string targetThumbDir = items.GetTargetThumbName(thumbName, itemRotateAngle);
                items.ResizeObjectForMultiSelect(targetThumbDir, horizontalChange, verticalChange);
            }
        }

        /// <summary>
        /// 複数選択時のサイズ変更_つまみ方向取得
        /// </summary>
        /// <param name="item">マネージャーへのアクセサのItem</param>
        /// <param name="targetThumb">マネージャーへのアクセサのItem</param>
        public void SetSelectedItemsTargetThumb(EditViewItemBase item, string thumbName)
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            // 選択しているアイテムと拡大縮小のアクセスしてきたアイテムの角度を取得
            double itemRotateAngle = item.RotateAngle;

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    continue;
                }

                // Sets the thumb on every other selected item, lines included, so a later resize
                // finds the matching thumb on each item.
                items.DraggingThumb = items.GetTargetThumbName(thumbName, itemRotateAngle);
            }
        }

        /// <summary>
        /// 複数選択時の線分回転事前処理
        /// </summary>
        /// <param name="item">マネージャーへのアクセサのItem</param>
        public void PreparingForLineResizing(EditViewItemBase item, string thumbName)
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            // 選択しているアイテムと拡大縮小のアクセスしてきたアイテムの角度を取得
            double itemRotateAngle = item.RotateAngle;

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    continue;
                }

                if (items is ShapeEditView item2Shape)
                {
                    if (item2Shape.IsLine)
                    {
                        item2Shape.DraggingThumb = item2Shape.GetTargetThumbName(thumbName, itemRotateAngle);
                        // The thumb must be set first, because SetResizeLinePoint is called with
                        // the DraggingThumb just assigned.
                        item2Shape.SetResizeLinePoint(item2Shape.DraggingThumb);
                    }
                }
            }
        }

        /// <summary>
        /// 複数選択時の線分回転事後処理
        /// </summary>
        /// <param name="item">マネージャーへのアクセサのItem</param>
        public void FinishLineResizing(EditViewItemBase item)
        {
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // 初期化処理されていない場合
            if (selectedItems == null)
            {
                return;
            }

            foreach (var items in selectedItems)
            {
                // すでに更新済みのitemは飛ばす
                if (item.Equals(items))
                {
                    continue;
                }

                if (items is ShapeEditView item2Shape)
                {
                    if (item2Shape.IsLine)
                    {
                        // Ends the line drag on each other selected line, closing what
                        // PreparingForLineResizing started.
                        item2Shape.LineDragFinish();
                    }
                }
            }
        }

        /// <summary>
        /// ItemIDから一致するItemを取得
        /// </summary>
        /// <param name="ItemId">取得したいアイテムのID</param>
        public EditViewItemBase GetEditViewItem(string ItemId)
        {
            // "S" and "E" mark entry to and normal exit from the search; the "【 return 】" line
            // marks an early return on a match.
            _logUtil.I("S");
            // 初期化処理されていない場合
            if (TargetCanvasList == null || TargetCanvasList.Count < 0)
            {
                _logUtil.I("TargetCanvas is null or Empty");
                return null;
            }
            foreach (var item in TargetCanvasList)
            {
                foreach (var child in item.Children)
                {
                    // Searches only the direct children of each canvas, in canvas order, and
                    // returns the first item whose ItemId matches exactly. Items with a null
                    // ItemId are skipped.
                    if (child is EditViewItemBase tempItem)
                    {
                        if (tempItem.ItemId != null)
                        {
                            if (tempItem.ItemId.Equals(ItemId))
                            {
                                _logUtil.I("【 return 】");
                                return tempItem;
                            }
                        }
                    }
                }
            }
            _logUtil.I("E");
            return null;
        }

        /// <summary>
        /// TextBoxの移動
        /// </summary>
        /// <param name="point">更新予定のポイント</param>
        /// <param name="isPositionX">true ポイントX false ポイントY</param>
        public void ItemMoveForTextBox(double point, bool isPositionX)
        {
            // 選択しているアイテムを取得する
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            // Acts only when exactly one item is selected; zero items or a multi-selection change
            // nothing.
            if (selectedItems == null || selectedItems.Count != 1)
            {
                return;
            }

            EditViewItemBase item = selectedItems[0];
            if (isPositionX)
            {
                // Only X changes; Y is kept from the current top-left. For example, point 120 with
                // a top-left of (40,60) gives SetPosition(120,60,…).
                item.SetPosition(point, item.GetTopLeftPoint().Y, false, false);
            }
            else
            {
                item.SetPosition(item.GetTopLeftPoint().X, point, false, false);
            }
        }

        /// <summary>
        /// TextBoxの回転
        /// </summary>
        /// <param name="rotate">回転予定の角度</param>
        public void ItemRotateForTextBox(int rotate)
        {
            // 選択しているアイテムを取得する
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            if (selectedItems == null || selectedItems.Count != 1)
            {
                return;
            }

            EditViewItemBase item = selectedItems[0];
            // The item is set to this angle as a whole number; the value is not added to its
            // current angle.
            item.SetAngle(rotate);
        }

        /// <summary>
        /// TextBoxの拡縮
        /// </summary>
        /// <param name="length">更新予定の長さ</param>
        /// <param name="isWidth">true 横 false 縦</param>
        public void ItemResizeForTextBox(double length, bool isWidth)
        {
            // 選択しているアイテムを取得する
            List<EditViewItemBase> selectedItems = GetSelectedItems();
            if (selectedItems == null || selectedItems.Count != 1)
            {
                return;
            }


            EditViewItemBase item = selectedItems[0];
            if (isWidth)
            {
                // Writes the item's Width or Height property directly, without going through the
                // multi-select resize path.
                item.Width = length;
            }
            else
            {
                item.Height = length;
            }
        }

        /// <summary>
        /// 選択した時のアイテムの中心から見た選択したアイテムの中心のX座標・Y座標を求める。
        /// </summary>
        /// <param name="item">取得したいアイテムのID</param>
        /// <param name="multiCenter">選択したアイテムの中心のポイント</param>
        public Point GetMultiSelectItemCenterDistance(EditViewItemBase item, Point multiCenter)
        {
            Point centerItem = item.GetCenterPoint();
            // The offset is the item's centre minus the group centre. For example, (150,100) minus
            // (100,80) gives (50,20).
            return new Point(centerItem.X - multiCenter.X, centerItem.Y - multiCenter.Y);
        }

        /// <summary>
        /// 選択した複数のアイテムの最小値、最大値を求める。
        /// </summary>
        /// <param name="isHorizontal">求める値がtrue:X軸,false:Y軸</param>
        /// <param name="isMax">求める値がtrue:最大値,false:最小値</param>
        /// <param name="items">求める対象のポイント</param>
        public double GetMinMaxRectPosition(bool isHorizontal, bool isMax, List<EditViewItemBase> items)
        {
            // The starting value is the opposite extreme, so the first item always replaces it. An
            // empty list returns double.MinValue or double.MaxValue unchanged.
            double target = isMax ? double.MinValue : double.MaxValue;
            foreach (var item in items)
            {
                Rect rect = item.GetVisualRect();
                // Picks the edge of each item's visual rectangle: Right or Left for the X axis,
                // Bottom or Top for the Y axis, depending on isMax.
                double value = isHorizontal ? (isMax ? rect.Right : rect.Left) : (isMax ? rect.Bottom : rect.Top);

                // 現在のminまたはmaxと比較して、必要に応じて更新
                target = isMax ? Math.Max(target, value) : Math.Min(target, value);
            }

            return target;
        }

        /// <summary>
        /// 複数選択時の中心座標を取得
        /// </summary>
        /// <param name="items">求める対象のポイントの一覧</param>
        private Rect GetMultiSelectItemRect(List<EditViewItemBase> items)
        {
            double top = GetMinMaxRectPosition(false, false, items);
            double bottom = GetMinMaxRectPosition(false, true, items);
            double right = GetMinMaxRectPosition(true, true, items);
            double left = GetMinMaxRectPosition(true, false, items);
            // Builds the box that encloses all items. For example, left 10, top 20, right 110 and
            // bottom 80 give a rectangle of 100 by 60 at (10,20).
            return new Rect(left, top, Math.Abs(right - left), Math.Abs(bottom - top));
        }

        /// <summary>
        /// 複数選択時の中心座標バックアップの取得
        /// </summary>
        public Point GetCenterForMultiSelect()
        {
            List<EditViewItemBase> items = GetSelectedItems();
            if (items == null)
            {
                return new Point(0, 0);
            }

            var rect = GetMultiSelectItemRect(items);
            double left = rect.Left + (rect.Width / 2);
            // The centre is the middle of the enclosing box. For the 100 by 60 box at (10,20),
            // this gives (60,50).
            double top = rect.Top + (rect.Height / 2);

            return new Point(left, top);
        }

        /// <summary>
        /// 選択した時のアイテムのエリアのサイズを取得
        /// </summary>
        /// <param name="item">取得したいアイテムのID</param>
        /// <param name="multiCenter">選択したアイテムの中心のポイント</param>
        public Size GetSelectedItemEditAreaSize (EditViewItemBase item)
        {
            if (item == null ) {
                return Size.Empty;
            }
            // The workspace number starts at 1, hence the -1. These are the Width and Height
            // properties, which are NaN unless set, rather than ActualWidth and ActualHeight.
            double width = TargetCanvasList[item.WorkSpaceNumber - 1].Width;
            double height = TargetCanvasList[item.WorkSpaceNumber - 1].Height;
            return new Size(width, height);
        }
        /// <summary>
        /// アイテムの回転つまみの表示を更新
        /// </summary>
        public void UpdateRotateThumbVisibility()    //ExtendedItemBaseを参照渡しし、Thumbの表示・非表示を管理
        {
            List<EditViewItemBase> items = GetSelectedItems();
            if (items == null || items.Count < 1)
            {
                return;
            }

            // Evaluated once for the whole selection. If any selected item cannot rotate, every
            // selected item's rotate thumb is hidden.
            bool canRotate = CanRotate();

            foreach (var item in items)
            {
                if (canRotate)
                {
                    // When the selection may rotate, each item still decides by its own rule
                    // whether to show the thumb.
                    if (EditViewItemBase.IsRotateThumbVisibleItem(item))
                    {
                        item.RotateThumbVisibility = Visibility.Visible;
                    }
                    else
                    {
                        item.RotateThumbVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    item.RotateThumbVisibility = Visibility.Collapsed;
                }
            }
        }

        public bool CanRoundCorner()
        {
            List<EditViewItemBase> items = GetSelectedItems();
            if (items == null || items.Count < 1)
            {
                return false;
            }

            foreach (var item in items)
            {
                if (!(item is ShapeEditView))
                {
                    return false;
                }

                // Each selected item must be a ShapeEditView whose template kind is roundsquare;
                // any other item makes the whole answer false.
                if ((item as ShapeEditView).TemplateShape.type != TemplateShape.Kind.roundsquare)
                {
                    return false;
                }
            }

            // Even a valid shape is refused when more than one item is selected, so corner
            // rounding is offered for exactly one roundsquare.
            if (IsMultiSelected())
            {

                return false;
            }

            return true;
        }


        public bool CanSelectedItemsMoveWorkSpace()
        {
            // 選択アイテム一覧取得
            List<EditViewItemBase> items = GetSelectedItems();

            // Every selected item must have a template item and allow moving; an empty selection
            // returns true.
            foreach (var item in items)
            {
                // テンプレートアイテムが取得できない場合にワークスペースの移動不可とする
                if (item.TemplateItem == null)
                {
                    return false;
                }

                if (!item.CanMoveWorkSpace)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// アイテムの角丸相加油を更新
        /// </summary>
        public void UpdateCanRoundCorner()
        {
            List<EditViewItemBase> items = GetSelectedItems();
            if (items == null || items.Count < 1)
            {
                return;
            }

            bool canCornerR = CanRoundCorner();

            foreach (var item in items)
            {
                // Every selected item gets the same flag, computed for the whole selection.
                item.CanRoundCorner = canCornerR;
            }
        }

        /// <summary>
        /// アイテムが回転出来るかを判定する。
        /// </summary>
        /// <returns></returns>
        public bool CanRotate()
        {
            List<EditViewItemBase> items = GetSelectedItems();
            if (items == null || items.Count < 1)
            {
                return false;
            }

            // 選択アイテムに1つでも回転NGがあれば回転NGとしたいので、trueが設定されている場合はfalseに置き換える。
            bool canRotate = true;

            foreach (var item in items)
            {
                // One item that cannot rotate is enough to make the answer false, so the loop
                // stops at the first one.
                if (!item.CanRotate)
                {
                    canRotate = false;
                    break;
                }
            }

            return canRotate;
        }

        /// <summary>
        /// アイテムのつまみ表示を更新
        /// </summary>
        public void UpdateItemThumb()
        {
            // Refreshes rotate-thumb visibility and the corner-rounding flag for the current
            // selection.
            UpdateRotateThumbVisibility();
            UpdateCanRoundCorner();
        }

        /// <summary>
        /// アイテムのZ軸を取得
        /// </summary>
        /// <param name="workSpaceNum">Z軸取得対象のアイテムワークスペース番号</param>
        public List<ItemZindex> GetItemZindexInSameWorkSpace(int workSpaceNum)
        {
            List<EditViewItemBase> itemList = GetWorkSpaceItems(workSpaceNum);
            // 初期化処理されていない場合
            if (itemList == null)
            {
                return null;
            }

            List<ItemZindex> zindexList = new List<ItemZindex>();

            // 選択しているアイテムを取得する
            foreach (var items in itemList)
            {
                // Records the ID and Z order of each item in the workspace in Children order,
                // whether selected or not.
                ItemZindex itemzindex = new ItemZindex(items.ItemId, items.ZOrderIndex);
                zindexList.Add(itemzindex);
            }

            return zindexList;
        }

        /// <summary>
        /// アイテムのZ軸を取得
        /// </summary>
        /// <param name="workSpaceNum">Z軸取得対象のアイテムワークスペース番号</param>
        public bool CanSelectedUpperItem(EditViewItemBase targetItem)
        {
            // A workspace number that GetWorkSpaceItem rejects, or an empty workspace, means the
            // item cannot move up.
            List<EditViewItemBase> itemList = GetInstance().GetWorkSpaceItem(targetItem.WorkSpaceNumber);
            if (itemList == null || itemList.Count < 1)
            {
                return false;
            }

            // Items are walked from lowest to highest Z order. Items whose template cannot change
            // Z order, and the target itself, are ignored.
            foreach (var item in itemList.OrderBy(i => i.ZOrderIndex).ToList())
            {
                // 指定できないZ軸のアイテムかの判定
                if (!TemplateDataManager.CanUpDownMoveItem(item.TemplateItem))
                {
                    continue;
                }

                // 注目アイテムの場合
                if (item == targetItem)
                {
                    continue;
                }

                // 上に該当するアイテムでないか?
                if (item.ZOrderIndex > targetItem.ZOrderIndex)
                {
                    // itemが選択されているか?
                    if (item.IsSelected)
                    {
                        // itemが上に移動可能か?
                        if (!item.CanZIndexUp)
                        {
                            return false;
                        }
                        // Z order strictly increases with each recursive step, so the chain ends
                        // at the top.
                        return CanSelectedUpperItem(item);
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            // No eligible item lies above the target, so it is already topmost.
            return false;
        }

        /// <summary>
        /// アイテムのZ軸を取得
        /// </summary>
        /// <param name="workSpaceNum">Z軸取得対象のアイテムワークスペース番号</param>
        public bool CanSelectedDownItem(EditViewItemBase targetItem)
        {
            List<EditViewItemBase> itemList = GetInstance().GetWorkSpaceItem(targetItem.WorkSpaceNumber);
            if (itemList == null || itemList.Count < 1)
            {
                return false;
            }

            List<EditViewItemBase> targetList = itemList.OrderBy(i => i.ZOrderIndex).ToList();
            // Reversing the ascending sort walks the items from highest to lowest Z order,
            // mirroring CanSelectedUpperItem.
            targetList.Reverse();


            foreach (var item in targetList)
            {
                // 指定できないZ軸のアイテムかの判定
                if (!TemplateDataManager.CanUpDownMoveItem(item.TemplateItem))
                {
                    continue;
                }

                //　注目アイテムの場合
                if (item == targetItem)
                {
                    continue;
                }

                // 下に該当するアイテムでないか?
                if (item.ZOrderIndex < targetItem.ZOrderIndex)
                {
                    // itemが選択されているか?
                    if (item.IsSelected)
                    {
                        // itemが下に移動可能か?
                        if (!item.CanZIndexDown)
                        {
                            return false;
                        }
                        // Z order strictly decreases with each step, so the recursion ends at the
                        // bottom.
                        return CanSelectedDownItem(item);
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private enum EditOperation
        {
            Move = 0,
            Rotate = 1,
        }
    }

    /// <summary>
    /// Holds an item ID and its Z order, as listed by GetItemZindexInSameWorkSpace.
    /// </summary>
    public class ItemZindex
    {
        // プロパティ
        public string ItemId { get; set; }
        public int ZIndex { get; set; }

        // コンストラクタ
        public ItemZindex(string itemId, int zIndex)
        {
            this.ItemId = itemId;
            this.ZIndex = zIndex;
        }
    }
}
