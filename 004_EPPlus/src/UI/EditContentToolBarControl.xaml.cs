/*
 * Enables and disables the buttons of an editing toolbar to match the items currently selected,
 * and reports which command ran to whoever subscribes to EditTypeSelected. UpdateTargetItem pulls
 * the selection from ItemSelectManager into TargetItems, whose setter re-evaluates every button.
 * It also hooks each selected item's SettingPropertyChanged and DidChange events so later item
 * changes refresh the buttons. Each button's enabled state comes from a Can* check that is false
 * whenever there is no selection or any examined item is being dragged over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;
using EPPlus.Util;

namespace EPPlus.UI {
	/// <summary>
	/// EditContentToolBarControl.xaml の相互作用ロジック
	/// </summary>
	public partial class EditContentToolBarControl : UserControl {

		/// <summary>
		/// Passed as the sender of EditTypeSelected so a subscriber can tell which toolbar command
		/// fired; the alignment and centering values are not raised by any handler here.
		/// </summary>
		public enum EditType {
			//拡大
			ScaleUp,
			//縮小
			ScaleDown,
			//前へ
			ZIndexUp,
			//次へ
			ZIndexDown,
			//左へ回転
			RotateLeft,
			//右へ回転
			RotateRight,
			//編集対象のアイテムを削除
			Remove,
			//キャンバスに中央へ移動
			MoveCenter,
			//左揃え
			LeftAlign,
			//右揃え
			RightAlign,
			//上揃え
			TopAlign,
			//下揃え
			BottomAlign,
			//垂直方向の整列
			VerticalCentering,
			//水平方向中央へ整列
			HorizontalCentering,
		}
		/// <summary>
		/// Subscribers receive the EditType value boxed as the sender argument and the original
		/// ExecutedRoutedEventArgs, not the control itself.
		/// </summary>
		internal EventHandler<RoutedEventArgs> EditTypeSelected;

		public static RoutedCommand ScaleUpCommand = new RoutedCommand();
		public static RoutedCommand ScaleDownCommand = new RoutedCommand();
		public static RoutedCommand ZIndexUpCommand = new RoutedCommand();
		public static RoutedCommand ZIndexDownCommand = new RoutedCommand();
		public static RoutedCommand RotateLeftCommand = new RoutedCommand();
		public static RoutedCommand RotateRightCommand = new RoutedCommand();
		public static RoutedCommand MoveCenterCommand = new RoutedCommand();
	
		/// <summary>
		/// Null means nothing is selected; UpdateTargetItem stores null rather than an empty list.
		/// </summary>
		private List<EditViewItemBase> _targetItems;

		public List<EditViewItemBase> TargetItems {
			get {
				return this._targetItems;
			} set {

				// Assigning the list immediately recomputes the button states through InitControl,
				// so callers need no separate refresh.
				this._targetItems = value;
				this.InitControl();
			}
		}

		public EditContentToolBarControl() {
			// InitializeComponent must run first because InitControl touches the buttons it
			// creates; with TargetItems still null, every listed button starts disabled.
			this.InitializeComponent();

			this.InitControl();
		}


		/// <summary>
		/// Each command handler raises EditTypeSelected only when someone has subscribed, so
		/// executing a command with no listener does nothing.
		/// </summary>
		private void ScaleDownButton_Click(object sender, ExecutedRoutedEventArgs e) {

			if(this.EditTypeSelected != null) {
				this.EditTypeSelected(EditType.ScaleDown, e);
			}

		}

		private void ScaleUpButton_Click(object sender, ExecutedRoutedEventArgs e) {

			if(this.EditTypeSelected != null) {
				this.EditTypeSelected(EditType.ScaleUp, e);
			}
		}

		private void ZIndexDownButton_Click(object sender, ExecutedRoutedEventArgs e) {

			if(this.EditTypeSelected != null) {
				this.EditTypeSelected(EditType.ZIndexDown, e);
			}
		}

		private void ZIndexUpButton_Click(object sender, ExecutedRoutedEventArgs e) {

			if(this.EditTypeSelected != null) {
				this.EditTypeSelected(EditType.ZIndexUp, e);
			}
		}

		private void RotateLeftButton_Click(object sender, ExecutedRoutedEventArgs e) {

			if(this.EditTypeSelected != null) {
				this.EditTypeSelected(EditType.RotateLeft, e);
			}
		}

		private void RotateRightButton_Click(object sender, ExecutedRoutedEventArgs e) {

			if(this.EditTypeSelected != null) {
				this.EditTypeSelected(EditType.RotateRight, e);
			}
		}

		private void MoveCenterButton_Click(object sender, ExecutedRoutedEventArgs e) {

			if(this.EditTypeSelected != null) {
				this.EditTypeSelected(EditType.MoveCenter, e);
			}
		}

		private void RemoveButton_Click(object sender, ExecutedRoutedEventArgs e) {
			if(this.EditTypeSelected != null) {
				this.EditTypeSelected(EditType.Remove, e);
			}
		}

		/// <summary>
		/// コントローラーの初期化
		/// </summary>
		private void InitControl() {

			// A null selection disables the buttons directly instead of running the Can* checks.
			if(this.TargetItems == null) {
				this.ScaleDownButton.IsEnabled = false;
				this.ScaleUpButton.IsEnabled = false;
				this.ZIndexDownButton.IsEnabled = false;
				this.ZIndexUpButton.IsEnabled = false;
				this.RotateRightButton.IsEnabled = false;
				this.MoveCenterButton.IsEnabled = false;
				this.RemoveButton.IsEnabled = false;

			} else {
				this.UpdateToolButton();
			}
		}

		/// <summary>
		/// UpdateTargetItem already triggers InitControl through the setter, so InitControl runs
		/// twice here.
		/// </summary>
		public void UpdateEditContentToolBarControl() {
			this.UpdateTargetItem();
			this.InitControl();
		}

		public void UpdateTargetItem() {

			List<EditViewItemBase> selectedItems = ItemSelectManager.GetInstance().GetSelectedItems();
			// An empty selection is treated the same as no selection.
			if(selectedItems == null || selectedItems.Count < 1) {
				this.TargetItems = null;
				return;
			}

			this.TargetItems = selectedItems;

			foreach(var item in selectedItems) {

				// The handler is added only when EventUtil.IsEventHandlerAdded reports it absent,
				// so reselecting an item does not stack duplicate subscriptions.
				if(!EventUtil.IsEventHandlerAdded(item.SettingPropertyChanged, new EventHandler(TargetItem_TemplateItemUpdated))) {
					item.SettingPropertyChanged += TargetItem_TemplateItemUpdated;
				}

				if(!EventUtil.IsEventHandlerAdded(item.DidChange, new EventHandler(TargetItemAction))) {
					item.DidChange += TargetItemAction;
				}
			}
		}

		/// <summary>
		/// A settings change re-runs InitControl, which also covers the case where TargetItems has
		/// become null.
		/// </summary>
		private void TargetItem_TemplateItemUpdated(object sender, EventArgs e) {
			this.InitControl();
		}

		/// <summary>
		/// A change on an item re-runs only the Can* checks, leaving TargetItems as it is.
		/// </summary>
		private void TargetItemAction(Object obj, EventArgs e) {
			this.UpdateToolButton();
		}

		public void UpdateToolButton() {
			this.ScaleDownButton.IsEnabled = this.CanScaleDown();
			this.ScaleUpButton.IsEnabled = this.CanScaleUp();
			this.ZIndexDownButton.IsEnabled = this.CanZIndexDown();
			this.ZIndexUpButton.IsEnabled = this.CanZIndexUp();
			this.RotateRightButton.IsEnabled = this.CanRotate();
			this.MoveCenterButton.IsEnabled = this.CanMoveCenter();
			this.RemoveButton.IsEnabled = this.CanRemove();
		}

		/// <summary>
		/// True when at least one item can shrink, but any item being dragged over or of an
		/// unsupported type forces false; for example, two image items where only the second can
		/// shrink give true, while adding a TextEditView anywhere in the list gives false.
		/// </summary>
		private bool CanScaleDown() {
			if(this.TargetItems == null || this.TargetItems.Count < 1) {
				return false;
			}

			bool result = false;
			foreach(EditViewItemBase item in this.TargetItems) {
				if(item.IsDragOver) {
					result = false;
					break;
				}
				if(!this.isSupportedScaleItem(item)) {
					result = false;
					break;
				}
				if(item.CanScaleDown) {
					result = true;
				}
			}

			return result;
		}

		private bool CanScaleUp() {
			if(this.TargetItems == null || this.TargetItems.Count < 1) {
				return false;
			}

			bool result = false;
			foreach(EditViewItemBase item in this.TargetItems) {
				if(item.IsDragOver) {
					result = false;
					break;
				}
				if(!this.isSupportedScaleItem(item)) {
					result = false;
					break;
				}
				if(item.CanScaleUp) {
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Text and shape items are excluded, so any selection containing one disables both scale
		/// buttons.
		/// </summary>
		private bool isSupportedScaleItem(EditViewItemBase item) {

			//x・yと共に拡大縮小を行ってしまうためサポート対象外
			if(item is TextEditView) {
				return false;
			}

			//ズレが発生して拡大縮小中も大きく表示されるためサポート対象外
			if(item is ShapeEditView) {
				return false;
			}


			return true;
		}
		/// <summary>
		/// Stops at the first item that can move down, so a dragged-over item later in the list is
		/// never seen: [movable, dragging] gives true, whereas [dragging, movable] gives false.
		/// </summary>
		private bool CanZIndexDown() {
			if(this.TargetItems == null || this.TargetItems.Count < 1) {
				return false;
			}

			bool result = false;
			foreach(EditViewItemBase item in this.TargetItems) {
				if(item.IsDragOver) {
					result = false;
					break;
				}
				// Whether an item can move down is decided by ItemSelectManager, not by the item
				// itself.
				if(ItemSelectManager.GetInstance().CanSelectedDownItem(item)) {
					result = true;
					break;
				}
			}

			return result;
		}

		private bool CanZIndexUp() {
			if(this.TargetItems == null || this.TargetItems.Count < 1) {
				return false;
			}

			bool result = false;
			foreach(EditViewItemBase item in this.TargetItems) {
				if(item.IsDragOver) {
					result = false;
					break;
				}
				if(ItemSelectManager.GetInstance().CanSelectedUpperItem(item)) {
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Unlike the scale checks, every item must allow rotation; a single item that cannot
		/// rotate disables the button.
		/// </summary>
		private bool CanRotate() {
			if(this.TargetItems == null || this.TargetItems.Count < 1) {
				return false;
			}

			bool result = true;
			foreach(EditViewItemBase item in this.TargetItems) {
				if(item.IsDragOver) {
					result = false;
					break;
				}
				if(!item.CanRotate) {
					result = false;
					break;
				}

			}

			return result;
		}

		private bool CanMoveCenter() {
			if(this.TargetItems == null || this.TargetItems.Count < 1) {
				return false;
			}

			bool result = true;
			foreach(EditViewItemBase item in this.TargetItems) {
				if(item.IsDragOver) {
					result = false;
					break;
				}
				if(!item.CanMoveCenter) {
					result = false;
					break;
				}

			}

			return result;
		}

		/// <summary>
		/// Every item must be removable either through IsRemovable or through CanUniqueRemove.
		/// </summary>
		private bool CanRemove() {
			if(this.TargetItems == null || this.TargetItems.Count < 1) {
				return false;
			}

			bool result = true;
			foreach(EditViewItemBase item in this.TargetItems) {
				if(item.IsDragOver) {
					result = false;
					break;
				}
				// An item fails only when both flags are false, so an item with just
				// CanUniqueRemove still counts as removable.
				if(!item.IsRemovable && !item.CanUniqueRemove) {
					result = false;
					break;
				}
			}

			return result;
		}
	}
}
