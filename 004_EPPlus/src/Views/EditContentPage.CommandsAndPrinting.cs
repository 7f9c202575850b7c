/*
 * Prints the page's templates and handles the page's edit commands, mouse-wheel zoom and scroll,
 * and print-settings combo boxes. The print and test-print buttons (and StartDirectPrint, which
 * runs the same routine as the print button) validate state and open a PrintProgressDialog that
 * runs ExecPrint on either the shared PrintManager or a working copy. ExecPrint groups pages into
 * queues with GetPrintQueueList. It builds each page through CreatePrintPageCanvas and
 * CreatePrintRootCanvas, prints each group's FixedDocument with DoPrinting, then clears it with
 * RestorePrintDocument. Cancellation travels through the PrintManager's IsCanceled flag and
 * PrintCanceledException, which ExecPrint turns into a false result.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.UI;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace EPPlus.Views
{
	/// <summary>
	/// EditContentPage.xaml の相互作用ロジック
	/// </summary>
	public partial class EditContentPage : PageBase, INotifyPropertyChanged
	{
		#region コマンド (ツールボタン、MenuBarボタン)

		/// <summary>
		/// ページリスト表示メニュー処理
		/// </summary>
		private async void ShowPageListCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_logUtil.I("S");
			// プロジェクト情報の取得
			ProjectManager projectManager = ProjectManager.GetInstance();

			// 多重起動防止
			if (PageListWindow.IsShowingWindow)
			{
				return;
			}
			// The flag is set before the awaits below because the handler yields to the dispatcher
			// while thumbnails are built, and a second invocation in that window returns at the
			// guard above.
			PageListWindow.IsShowingWindow = true;

			Mouse.OverrideCursor = Cursors.Wait;
			// The flag chooses between building thumbnails for every page and building only the
			// current page's, before the page list is opened.
			if (projectManager.AllPageThumbnailLoadFlag)
			{
				// サムネイル画像の作成
				await projectManager.CreateAllPageThumbnail();
			}
			else
			{
				// 現在のページのサムネイル画像だけ作成
				await ProjectManager.GetInstance().TemplateDataManager.CreateCurrentPageThumbnail();
			}
			Mouse.OverrideCursor = null;

			// The flag is cleared before the dialog is shown, so it only guards the thumbnail
			// phase; the modal dialog itself blocks the owner while open.
			PageListWindow.IsShowingWindow = false;

			// ダイアログ生成
			var window = new PageListWindow();
			window.Owner = this.GetOwnerWindow();

			// ダイアログ表示
			var retval = window.ShowDialog();

			// Only an explicit false skips navigation; a true or null result moves to the chosen
			// page.
			if (retval != false)
			{
				// SelectedPageIndex is zero-based and CurrentPage is one-based, so index 2 becomes
				// page 3.
				int nextPage = window.SelectedPageIndex + 1;

				this.CurrentPage = nextPage;
				this.MoveContentPage(nextPage, true);
			}
			_logUtil.I("E");
		}

		/// <summary>
		/// DiscSettings ダイアログ表示メニュー処理
		/// </summary>
		private void DiscSettingsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var window = new DiscSettingsDialog();
			window.Owner = Window.GetWindow(this);
			window.ShowDialog();

			// The canvas's disc diameter is refreshed only when the settings dialog was confirmed.
			if (window.DialogResult == true)
			{
				this.EditViewControl.CanvasRectInfo.UpdateDiscDiameter();
			}
		}
		/// <summary>
		/// Passing false copies the active item; the cut handler below passes true through the same
		/// method.
		/// </summary>
		private void EditMenuCommand_Copy(object sender, ExecutedRoutedEventArgs e)
		{
			this.EditViewControl.CopyEditViewItem(false);
		}
		private void EditMenuCommand_Cut(object sender, ExecutedRoutedEventArgs e)
		{
			// 切り取り
			this.EditViewControl.CopyEditViewItem(true);
		}

		private void EditMenuCommand_Paste(object sender, ExecutedRoutedEventArgs e)
		{
			this.EditViewControl.PasteEditViewItem();
		}

		private void EditMenuCommand_Undo(object sender, ExecutedRoutedEventArgs e)
		{
			// Undo needs both the edit control and the project's UndoManager to report that undo
			// is possible.
			if (!this.EditViewControl.CanUndo)
			{
				return;
			}

			var undoMgr = ProjectManager.GetInstance().UndoManager;
			if (undoMgr.CanUndo)
			{
				// The selection is cleared before the undo is applied.
				this.EditViewControl.ClearItemSelection();
				undoMgr.Undo();
			}
		}

		private void EditMenuCommand_Redo(object sender, ExecutedRoutedEventArgs e)
		{
			// Redo mirrors undo: the control's CanRedo and the RedoManager's CanRedo must both
			// hold, and the selection is cleared first.
			if (!this.EditViewControl.CanRedo)
			{
				return;
			}

			var redoMgr = ProjectManager.GetInstance().RedoManager;
			if (redoMgr.CanRedo)
			{
				this.EditViewControl.ClearItemSelection();
				redoMgr.Redo();
			}
		}

		private void EditMenuCommand_Delete(object sender, ExecutedRoutedEventArgs e)
		{
			// A declined confirmation leaves the items untouched.
			if (!ConfirmDeleteItem())
			{
				return;
			}

			// After the active item is removed, the image view is refreshed.
			this.EditViewControl.RemoveActiveEditViewItem();
			this.EditViewControl.UpdateImageEditView();
		}
		#endregion

		/// <summary>
		/// Built once and cached in _keyboardInputCommand; the string parameter names the key, and
		/// any string other than the five handled ones does nothing.
		/// </summary>
		public ICommand KeyboardInputCommand
		{
			get
			{
				if (_keyboardInputCommand == null)
				{
					_keyboardInputCommand = new DelegateCommand<string>(
						(key) =>
						{
							// 上
							if (key.Equals("Up"))
							{
								this.EditViewControl.MoveUpActiveEditViewItem();
							}
							// 下
							else if (key.Equals("Down"))
							{
								this.EditViewControl.MoveDownActiveEditViewItem();
							}
							// 左
							else if (key.Equals("Left"))
							{
								this.EditViewControl.MoveLeftActiveEditViewItem();
							}
							// 右
							else if (key.Equals("Right"))
							{
								this.EditViewControl.MoveRightActiveEditViewItem();
							}
							// Esc
							else if (key.Equals("Esc"))
							{
								this.CancelOperation();
							}
						});
				}
				return _keyboardInputCommand;
			}
		}

		/// <summary>
		/// Used by the Esc key and by PrintButton_Click, so a range selection, move, resize or
		/// rotate in progress is abandoned before printing starts.
		/// </summary>
		private void CancelOperation()
		{
			// 範囲指定モードならボタン状態を先に解除しておく
			if (this.EditViewControl.IsRangeSelectionState)
			{
				// The edit-type buttons are reset before the control's own cancel runs, so the
				// buttons no longer show range-selection mode once it ends.
				EditTypeButtons.SelectedEditType = EditTypeButtons.EditType.None;
			}

			// 範囲指定/アイテム移動/リサイズ/ローテートをキャンセル
			this.EditViewControl.CancelOperation();
		}

		/// <summary>
		/// Wheel input is ignored while the text-field canvas is visible.
		/// </summary>
		private void EditContentPage_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (this.TextFieldCanvasVisibility == Visibility.Visible)
			{
				return;
			}

			// ctrl押下
			if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None)
			{
				// ズーム + イン
				if (e.Delta > 0)
				{
					// Each wheel event moves the zoom slider by exactly one step whatever the size
					// of Delta; a Delta of 0 changes nothing.
					this.EditCanvasControlPanel.ScaleSlider.Value += 1;
				}
				// ズーム - アウト
				else if (e.Delta < 0)
				{
					this.EditCanvasControlPanel.ScaleSlider.Value -= 1;
				}
			}

			// 何も押されていない
			else if ((Keyboard.Modifiers & ModifierKeys.None) == Keyboard.Modifiers)
			{
				// 上スクロール
				if (e.Delta > 0)
				{
					this.EditViewControl.ScrollUp();
				}
				// 下スクロール
				else if (e.Delta < 0)
				{
					this.EditViewControl.ScrollDown();
				}
			}

			// shift押下
			else if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.None)
			{
				// 左スクロール
				if (e.Delta > 0)
				{
					this.EditViewControl.ScrollLeft();
				}
				// 右スクロール
				else if (e.Delta < 0)
				{
					this.EditViewControl.ScrollRight();
				}
			}
		}

		#region 印刷設定専用(面付け印刷対応に伴う変更)
		/// <summary>
		/// Binds each print-setting combo box to a PrintManager collection for its items and to a
		/// PrintManager property for its selected value. Selector.SelectedValue binds two-way by
		/// default, so a choice in the UI is written back to PrintManager.
		/// </summary>
		private void InitPrintSettingsUI()
		{
			_logUtil.I("S");

			// プリンタ種別
			PrinterTypeComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("PrinterTypes") { Source = PrintManager });
			// Printer types are matched on their Name, whereas the other combo boxes below match
			// on Value.
			PrinterTypeComboBox.SelectedValuePath = "Name";
			PrinterTypeComboBox.SetBinding(Selector.SelectedValueProperty,
				new Binding
				{
					Path = new System.Windows.PropertyPath("PrinterTypeValueForBind"),
					Source = PrintManager
				});

			// 用紙分類
			MediaCategoryComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("MediaCategories") { Source = PrintManager });
			MediaCategoryComboBox.SelectedValuePath = "Value";
			MediaCategoryComboBox.SetBinding(Selector.SelectedValueProperty,
				new Binding
				{
					Path = new System.Windows.PropertyPath("MediaCategoryValueForBind"),
					Source = PrintManager
				});

			// 給紙方法
			PaperFeederComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("PaperFeeders") { Source = PrintManager });
			PaperFeederComboBox.SelectedValuePath = "Value";
			// The default feeder is selected before the SelectedValue binding is attached; with no
			// default item, SelectedItem is null.
			PaperFeederComboBox.SelectedItem = PrintManager.PaperFeeders.FirstOrDefault(x => x.IsDefault);
			// With zero or one feeder there is nothing to choose, so the drop-down and its arrow
			// are hidden.
			if (PaperFeederComboBox.Items.Count <= 1)
			{
				PaperFeederComboBox.MaxDropDownHeight = 0;
				PaperFeederComboBox.ArrowVisible = false;
			}
			PaperFeederComboBox.SetBinding(Selector.SelectedValueProperty,
				new Binding
				{
					Path = new System.Windows.PropertyPath("PaperFeederValueForBinding"),
					Source = PrintManager
				});

			// 用紙種類
			MediaTypeComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("MediaTypes") { Source = PrintManager });
			MediaTypeComboBox.SelectedValuePath = "Value";
			// A default media type is looked up only when the collection has entries.
			if (PrintManager.MediaTypes.Any())
			{
				MediaTypeComboBox.SelectedItem = PrintManager.MediaTypes.First(x => x.IsDefault);
			}
			MediaTypeComboBox.SetBinding(Selector.SelectedValueProperty,
				new Binding
				{
					Path = new System.Windows.PropertyPath("MediaTypeValueForBinding"),
					Source = PrintManager
				});

			// 印刷品質
			PrintQualityComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("PrintQualities") { Source = PrintManager });
			PrintQualityComboBox.SelectedValuePath = "Value";
			PrintQualityComboBox.SetBinding(Selector.SelectedValueProperty,
				new Binding
				{
					Path = new System.Windows.PropertyPath("PrintQualityValueForBinding"),
					Source = PrintManager
				});

			// 余白
			BorderlessComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Borderlesses") { Source = PrintManager });
			BorderlessComboBox.SelectedValuePath = "Value";
			BorderlessComboBox.SetBinding(Selector.SelectedValueProperty,
				new Binding
				{
					Path = new System.Windows.PropertyPath("IsBorderlessForBinding"),
					Source = PrintManager
				});

			// 切り取り線
			CutoffLineComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CutoffLines") { Source = PrintManager });
			CutoffLineComboBox.SelectedValuePath = "Value";
			CutoffLineComboBox.SetBinding(Selector.SelectedValueProperty,
				new Binding
				{
					Path = new System.Windows.PropertyPath("IsCutoffLine"),
					Source = PrintManager
				});

			// 両面印刷設定
			TwoSidePrintComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("TwoSidePrints") { Source = PrintManager });
			TwoSidePrintComboBox.SelectedValuePath = "Value";
			TwoSidePrintComboBox.SetBinding(Selector.SelectedValueProperty,
				new Binding
				{
					Path = new System.Windows.PropertyPath("TwoSidePrintValueForBinding"),
					Source = PrintManager
				});

			// 印刷対象ページ
			PrintPagesComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("PrintPages") { Source = PrintManager });
			PrintPagesComboBox.SelectedValuePath = "Value";
			PrintPagesComboBox.SetBinding(Selector.SelectedValueProperty,
				new Binding
				{
					Path = new System.Windows.PropertyPath("PrintPageValue"),
					Source = PrintManager
				});

			// 印刷枚数
			PrintManager.Pages = 1;

			_logUtil.I("E");
		}

		/// <summary>
		/// Saves the sendee layout and ends any edit operation before printing, so the printed
		/// template reflects a finished state.
		/// </summary>
		private void PrintButton_Click(object sender, RoutedEventArgs e)
		{
			_logUtil.I("S");

			// 印刷開始前にレイアウトを保存しておく
			ProjectManager.GetInstance()?.SaveSendeeLayout();

			// 編集の中止
			this.CancelOperation();

			// 印刷処理
			StartPrintProc();

			_logUtil.I("E");
		}

		/// <summary>
		/// Test printing works on a copy of the page's PrintManager. The test-printing settings
		/// change and the forced margin below do not alter the page's own print settings, and the
		/// copy is disposed after the dialog closes whether or not printing ran.
		/// </summary>
		private void TestPrintButton_Click(object sender, RoutedEventArgs e)
		{
			_logUtil.I("S");

			// 範囲選択されているものを解除しておく
			EditViewControl.ClearItemSelection();

			Mouse.OverrideCursor = Cursors.Wait;
			PrintManager printManager = new PrintManager(this.PrintManager);

			// テスト印刷の通知(回転・余白なしの設定変更)
			printManager.IsTestPrinting = true;
			printManager.ChangeSettingsForTestPrinting();
			Mouse.OverrideCursor = null;

			// テスト印刷前確認メッセージ
			var window = new TestPrintingDialog();
			window.Owner = this.GetOwnerWindow();
			window.PrintManager = printManager;
			window.ShowDialog();
			if (window.DialogResult == true)
			{
				// テスト印刷処理
				this.StartTestPrintProc(printManager);
			}

			// 作業用印刷マネージャの破棄
			printManager.Dispose();
			_logUtil.I("E");
		}

		/// <summary>
		/// Starts printing without the layout save and edit cancel that PrintButton_Click performs
		/// first.
		/// </summary>
		public void StartDirectPrint()
		{
			_logUtil.I("S");
			StartPrintProc();
			_logUtil.I("E");
		}

		/// <summary>
		/// Runs a test print on the working PrintManager given by TestPrintButton_Click; any
		/// exception is only logged.
		/// </summary>
		private void StartTestPrintProc(PrintManager printManager)
		{
			_logUtil.I("S");
			try
			{
				if (!printManager.IsPrintable)
				{
					return;
				}

				// 強制的に余白ありにする
				printManager.IsBorderless = false;

				// 印刷キャンセルフラグを無効
				printManager.IsCanceled = false;
				// The flags are reset on this copy so a cancel left over from an earlier print
				// does not stop this one at once.
				printManager.IsCancelable = true;

				// 「印刷しています...」表示スレッド開始
				var proc = new PrintProgressDialog(ExecPrint, printManager);
				// The progress dialog runs ExecPrint with this manager; a true result means
				// ExecPrint completed without cancel or error.
				proc.Owner = this.GetOwnerWindow();
				var progressDialogRet = proc.ShowDialog();

				// 印刷成功表示
				if (progressDialogRet != null && (bool)progressDialogRet)
				{
					var result = new PrintResultDialog();
					result.Owner = this.GetOwnerWindow();
					result.ShowDialog();
				}
			}
			catch (Exception e)
			{
				_logUtil.I(e.ToString());
			}
			_logUtil.I("E");
		}

		/// <summary>
		/// Prints with the page's shared PrintManager after checking that a template is loaded and
		/// printing is possible, and returns early if the pre-print message is declined. For
		/// templates with the PA function, it then updates the print log of the selected addresses
		/// and clears their selection.
		/// </summary>
		private void StartPrintProc()
		{
			_logUtil.I("S");
			try
			{
				// メッセージ表示前に印刷の中止フラグをクリアする
				TemplateDataManager tdmWork = ProjectManager.GetInstance().TemplateDataManager;
				if (tdmWork == null)
				{
					return;
				}
				if (!tdmWork.IsLoaded)
				{
					return;
				}
				if (!PrintManager.IsPrintable)
				{
					return;
				}
				// Cancel flags are cleared before the pre-print message so that the message step
				// and the print run start from an uncancelled state.
				PrintManager.IsCanceled = false;
				PrintManager.IsCancelable = true;

				// 強制的に余白ありにしたりなど印刷前処理
				if (!displayMessageBeforePrinting())
				{
					return;
				}

				// 「印刷しています...」表示スレッド開始
				PrintProgressDialog proc = new PrintProgressDialog(ExecPrint, PrintManager);
				proc.Owner = this.GetOwnerWindow();
				bool? progressDialogRet = proc.ShowDialog();

				// 印刷成功表示
				if (progressDialogRet != null && (bool)progressDialogRet)
				{
					PrintResultDialog result = new PrintResultDialog();
					result.Owner = this.GetOwnerWindow();
					result.ShowDialog();
				}
				var proj = ProjectManager.GetInstance();
				// Only for this template kind are address records updated after printing.
				if (proj.TemplateDataManager.IsPAFunction())
				{
					using (var ctx = AddressContext3.Create())
					{
						// Keeps only addresses whose id is in the stored selection; when that
						// stored list is null, the null-conditional comparison is false and no
						// address is kept.
						var addresses = ctx.GetAddresses().Where(address => ManageSendeeDialog.StoredSelectedAddressIds?.Contains(address.DatabaseAddress3Id) == true);
						// A PrintPageValue of 1 means only the current page; GetPrintQueueList
						// uses the same test.
						bool isOnlyCurrentPage = this.PrintManager.PrintPageValue == 1;
						if(progressDialogRet == true && isOnlyCurrentPage)
						{
							// Selected address ids are ordered by page, so page N uses the element
							// at index N-1; for example, page 3 picks the third id.
							var selectedAddressId = proj.GetSelectedAddressIds().ElementAt(this.CurrentPage - 1);
                            var obj = addresses.Where(address => address.DatabaseAddress3Id == selectedAddressId).FirstOrDefault();
							obj.PrintLog = PrintLog.Printed;
						}
						else if (progressDialogRet == true)
						{
							foreach (var address in addresses)
							{
								address.PrintLog = PrintLog.Printed;
							}
						}
						// The addresses are marked as printed only when the print succeeded.
						// Clearing the selection below depends on IsCanceled.
						ctx.UpdateAddresses(addresses);
						ctx.SaveChanges();
                        var manageSendeeDialog = new ManageSendeeDialog();
                        manageSendeeDialog.Owner = this.GetOwnerWindow();
						// Selections are cleared for the current page's address or for all
						// selected addresses unless the print was cancelled.
						if(!this.PrintManager.IsCanceled)
						{
							if (isOnlyCurrentPage)
							{
								var selectedAddressId = proj.GetSelectedAddressIds().ElementAt(this.CurrentPage - 1);
								manageSendeeDialog.ClearSelectAddressData(selectedAddressId);
							}
							else
							{
								var selectedAddressIds = proj.GetSelectedAddressIds();
								manageSendeeDialog.ClearSelectAddressDatas(selectedAddressIds);
							}
						}
					}

					// The cancel flags are restored afterwards so the next print does not start in
					// a cancelled state.
					this.PrintManager.IsCancelable = true;
					this.PrintManager.IsCanceled = false;
				}
			}
			catch (Exception e)
			{
				_logUtil.I(e.ToString());
			}
			_logUtil.I("E");
		}

		/// <summary>
		/// Passed as the work delegate to PrintProgressDialog and returns true only when every
		/// document was printed. Cancellation, preparation failure, image-load failure and any
		/// other exception are each reported through PrintException and return false.
		/// </summary>
		private async Task<bool> ExecPrint(PrintManager printManager)
		{
			_logUtil.I("S");
			ProjectManager proj = ProjectManager.GetInstance();

			PrintManager pm = printManager;
			// Template id and paper size are read before printing so SendAnalytics gets them after
			// the work finishes.
			string targetTemplateId = proj.TemplateDataManager.DataRoot.id;
			string paperSizeID = proj.TemplateDataManager.CurrentPaperSizeID;
			bool isOnlyCurrentPage = pm.PrintPageValue == 1;

			// 印刷のための作業
			System.GC.Collect();
			try
			{
				// 印刷準備
				pm.PreparePrint();

				// ここで0.5秒待機していないと再描写が間に合わず前ページの画像が印刷されてしまうことがあるらしい
				await TaskUtil.Delay(500);

				// キャンバスをキレイにする前に一度キャンセルチェックだけしておく
				if (pm.IsCanceled)
				{
					// Raised as an exception so the catch blocks below map it to the cancel report
					// and a false result.
					throw new PrintManager.PrintCanceledException();
				}

				// A separate EditViewControl renders the print canvases so the on-screen editor is
				// not altered.
				var evc = new EditViewControl();
				// The printout follows the editor's date-time display setting.
				evc.ShowDateTimeView = this.EditViewControl.ShowDateTimeView;

				bool isVerticalPrintLayout = true;
				bool isApfApplied = false;

				// A test print of an ID card builds a single FixedDocument page; every other case
				// goes through the print-queue loop below.
				if (pm.IsTestPrinting && proj.TemplateDataManager.IsIDCardFunction())
				{
					// 印刷するFixedDocument
					var printDoc = new FixedDocument();

					if(proj.IsIdCardTwoSideMode())
					{
						// 両面印刷
						var tdm = proj.GetTemplateDataManager(0);
						var tdmBack = proj.GetTemplateDataManager(1);

						// 印刷用のキャンバスを作る(模写)
						var pageCanvas = await CreatePrintPageCanvas(pm, evc, tdm);

						// 印刷用ドキュメントの作成のための加工
						var rootCanvas = await this.CreatePrintRootCanvas(pageCanvas, pm, tdm);

						// 裏面を作る
						var backPageCanvas = await CreatePrintPageCanvas(pm, evc, tdmBack);

						// 裏を足す位置を決める
						Canvas.SetLeft(backPageCanvas, 0);
						// The back face goes in the lower half of the root canvas, so front and
						// back share one printed page.
						Canvas.SetTop(backPageCanvas, rootCanvas.Height / 2);

						// 結合して１つのキャンバスにする
						rootCanvas.Children.Add(backPageCanvas);
						rootCanvas.UpdateLayout();

						// ページコンテンツを作成
						var pageContent = pm.CreatePrintPageContent(rootCanvas, isVerticalLayout: isVerticalPrintLayout);
						printDoc.Pages.Add(pageContent);

						// The APF flag is set if either face contains an APF-applied item and is
						// then handed to DoPrinting and FinishPrint.
						if (tdm.ContainsApfAppliedItem() || tdmBack.ContainsApfAppliedItem())
						{
							isApfApplied = true;
						}
					}
					else
					{
						// 片面印刷
						var tdmBack = proj.TemplateDataManager; // 裏側用にだけ使い回す

						// 印刷用のキャンバスを作る(模写)
						var pageCanvas = await CreatePrintPageCanvas(pm, evc, tdmBack);

						// 印刷用ドキュメントの作成のための加工
						var rootCanvas = await this.CreatePrintRootCanvas(pageCanvas, pm, tdmBack);

						// ページコンテンツを作成
						var pageContent = pm.CreatePrintPageContent(rootCanvas, isVerticalLayout: isVerticalPrintLayout);
						printDoc.Pages.Add(pageContent);

						if (tdmBack.ContainsApfAppliedItem())
						{
							isApfApplied = true;
						}
					}

					// Windowsの印刷処理実行
					await DoPrinting(printDoc, pm, isApfApplied, isVerticalPrintLayout);

					// 印刷用ドキュメントの破棄
					RestorePrintDocument(printDoc);
				}
				else
				{
					// 印刷するFixedDocument
					FixedDocument printDoc = null;

					// 印刷するデータを準備しておく
					var printQueues = GetPrintQueueList(pm);

					// 両面印刷設定かどうか
					bool isDuplexPrint = pm.IsTwoSidePrintSelected();
					// Each queue group becomes its own FixedDocument and print job, and
					// cancellation is checked before each group.
					foreach (var each in printQueues)
					{
						if (pm.IsCanceled)
						{
							throw new PrintManager.PrintCanceledException();
						}

						bool isMultiPage = each.Count > 1;

						// 印刷設定確認ダイアログ表示
						if(!displayMessagePrinting(printQueues.IndexOf(each), each))
						{
							throw new PrintManager.PrintCanceledException();
						}

						// 印刷するFixedDocument
						printDoc = new FixedDocument();

						// キュー内の各ページの印刷
						foreach (var tdm in each)
						{
							var tdmBack = tdm;
							if (tdmBack == null)
							{
								throw new Exception();
							}

							// 印刷用のキャンバスを作る(模写)
							var pageCanvas = await CreatePrintPageCanvas(pm, evc, tdmBack);
                            // The same EditViewControl is reused for every page, so its canvas
                            // list is cleared after each page is rendered.
                            evc.ClearEditCanvasList();

							// 印刷用ドキュメントの作成のための加工
							var rootCanvas = await this.CreatePrintRootCanvas(pageCanvas, pm, tdmBack);

							// 縦レイアウトかどうか
							isVerticalPrintLayout = isMultiPage || tdmBack.Data.IsVerticalLayout;

							// IDカードは縦レイアウトで出力
							if (tdmBack.IsIDCardFunction())
							{
								isVerticalPrintLayout = true;
							}

							// 横レイアウトの面付けは横並び
							var isSideBySide = isMultiPage && !tdmBack.Data.IsVerticalLayout;

							// ページコンテンツを作成
							var pageContent = pm.CreatePrintPageContent(rootCanvas, isVerticalLayout: isVerticalPrintLayout, isSideBySide);
							printDoc.Pages.Add(pageContent);

							// 両面印刷設定を選択(1ページずつ出力の時だけ)
							if (isDuplexPrint && !isMultiPage)
							{
								var blankCanvas = CreateBlankCanvas(new Size(rootCanvas.Width, rootCanvas.Height));
								var blankPageContent = pm.CreatePrintPageContent(blankCanvas, isVerticalLayout: isVerticalPrintLayout, isSideBySide);
								printDoc.Pages.Add(blankPageContent);
							}

							// When composite-image printing is supported, CreatePrintRootCanvas
							// has already waited for layout, so this wait runs only in the other
							// case.
							if (!pm.IsCompositeImagePrintSupported)
							{
								await WaitForLayoutCompleted(pm, tdmBack);
							}

							// 透かし印刷が必要かチェック
							if (tdmBack.ContainsApfAppliedItem())
							{
								isApfApplied = true;
							}
						}

						// Windowsの印刷処理実行
						await DoPrinting(printDoc, pm, isApfApplied, isVerticalPrintLayout);

						// 印刷用ドキュメントの破棄
						RestorePrintDocument(printDoc);
					}
				}

				// 作業用イメージ削除
				pm.FinishPrint(isApfApplied, isVerticalPrintLayout);
			}
			catch (PrintManager.PrintCanceledException)
			{
				PrintException(PrintExceptionType.Cancel, pm);
				return false;
			}
			catch (PrintManager.PreparePrintException)
			{
				PrintException(PrintExceptionType.PreparePrint, pm);
				return false;
			}
			catch (EditViewControl.LoadImageException)
			{
				PrintException(PrintExceptionType.LoadImage, pm);
				return false;
			}
			catch
			{
				PrintException(PrintExceptionType.Other, pm);
				return false;
			}

			// GA送信のためにここで計算しておく
			int printCount = (isOnlyCurrentPage ? 1 : proj.PageCount) * pm.Pages;

			SendAnalytics(pm, targetTemplateId, paperSizeID, printCount);

			_logUtil.I("E");
			return true;
		}

		/// <summary>
		/// Returns a white canvas that has already been measured, arranged and laid out at the
		/// given size, so it can become a page without further layout.
		/// </summary>
		private Canvas CreateBlankCanvas(Size canvasSize)
		{
			var ret = new Canvas();
			ret.Width = canvasSize.Width;
			ret.Height = canvasSize.Height;
			ret.Background = new SolidColorBrush(Colors.White);
			ret.Measure(canvasSize);
			ret.Arrange(new Rect(canvasSize));
			ret.UpdateLayout();
			return ret;
		}

		/// <summary>
		/// 印刷用FixedDocumentを使ったあと元々使っていた画面イメージを元に回復させる
		/// 印刷で作った画像をちゃんと初期化しておかないとGCで回収されない説アリ
		/// </summary>
		private void RestorePrintDocument(FixedDocument printDocument)
		{
			if(printDocument == null)
			{
				return;
			}

			// Each FixedPage's children are cleared so the print canvases are detached from the
			// document after printing.
			foreach(var eachPage in printDocument.Pages.Select(pageContent => pageContent.Child))
			{
				eachPage.Children.Clear();
			}
			printDocument = null;
			// A null property name raises change notification for every property of the page.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
		}

		/// <summary>
		/// 印刷の回数、ページ数、面付けページ数から印刷キューを作る
		/// </summary>
		/// <param name="pm"></param>
		/// <returns></returns>
		private List<List<TemplateDataManager>> GetPrintQueueList(PrintManager pm)
		{
			var printQueues= new List<List<TemplateDataManager>>();
			var proj = ProjectManager.GetInstance();
			bool isOnlyCurrentPage = pm.PrintPageValue == 1;
			int printStartIndex = isOnlyCurrentPage ? proj.CurrentPage - 1 : 0;
			int printEndIndex = isOnlyCurrentPage ? printStartIndex : proj.PageCount - 1;
			// ページ数回繰り返し(面付け印刷対応のため繰り返すごとにページ数を加算)
			int imposition = pm.IsTwoSidePrintSelected() ? 2 : 1;
			for (int index = printStartIndex; index <= printEndIndex; index += imposition)
			{
				var eachList = new List<TemplateDataManager>();
				// The second bound stops a group from running past the last page.
				for (int imp = 0; imp < imposition && index + imp <= printEndIndex; imp++)
				{
					var tdm = proj.GetTemplateDataManager(index + imp);
					if (tdm != null)
					{
						eachList.Add(tdm);
					}
				}
				printQueues.Add(eachList);
			}
			return printQueues;
		}
		#endregion

		#region 印刷共通処理
		/// <summary>
		/// Resets the cancel flags on the shared PrintManager instance rather than on pm, then
		/// builds the page canvas the same way as the print path.
		/// </summary>
		public static async Task<Canvas> CreatePageCanvas(PrintManager pm, EditViewControl evc, TemplateDataManager tdm)
		{
			// 印刷キャンセルフラグを無効
			PrintManager printManager = PrintManager.GetInstance();
			printManager.IsCanceled = false;
			printManager.IsCancelable = true;
			return await CreatePrintPageCanvas(pm, evc, tdm);
		}

		/// <summary>
		/// Fills a new canvas with tdm's template at the output size, checks for cancellation after
		/// the await, then clips or rotates it for disc labels, disc jackets and horizontal ID
		/// cards.
		/// </summary>
		private static async Task<Canvas> CreatePrintPageCanvas(PrintManager pm, EditViewControl evc, TemplateDataManager tdm)
		{
			ProjectManager proj = ProjectManager.GetInstance();

			evc.CanvasRectInfo.BaseRect = pm.BaseRect;
			// The clip rectangle follows the project's current template, not tdm: disc jackets use
			// the full base rectangle.
			evc.CanvasRectInfo.ClipRect = proj.TemplateDataManager.Data.IsDiskJacket ? pm.BaseRect : pm.ClipRect; // 整合性チェック用
			Size outputCanvasSize = EditViewControl.GetOutputCanvasSize(tdm);
			evc.CanvasRectInfo.Width = outputCanvasSize.Width;
			evc.CanvasRectInfo.Height = outputCanvasSize.Height;

			var canvas = new Canvas();
			evc.SetTemplateDataManagerForPrint(tdm);
			await evc.LoadTemplateDataForPrint(tdm, canvas, pm);

			// キャンセルされてないかチェック
			if (pm.IsCanceled)
			{
				throw new PrintManager.PrintCanceledException();
			}

			// ディスク印刷の場合は円形型で抜く
			if (tdm.Data.IsDiskLabel)
			{
				// The outer and inner disc circles share the canvas centre; diameters are read in
				// millimetres, halved to radii and converted to pixels.
				System.Windows.Point cp = new System.Windows.Point(canvas.Width / 2, canvas.Height / 2);
				GeometryGroup myGeometryGroup = new GeometryGroup();
				double radius = ScreenUtil.MM2PX(AppConfig.GetDiscOutsideDiameter() / 2d);
				EllipseGeometry myEllipseGeometry = new EllipseGeometry(cp, radius, radius);
				double radiusInside = ScreenUtil.MM2PX(AppConfig.GetDiscInsideDiameter() / 2d);
				EllipseGeometry myEllipseGeometryInside = new EllipseGeometry(cp, radiusInside, radiusInside);
				myGeometryGroup.Children.Add(myEllipseGeometry);
				myGeometryGroup.Children.Add(myEllipseGeometryInside);
				// A GeometryGroup fills with the EvenOdd rule by default, so the clip is a ring
				// that leaves the centre hole unprinted.
				canvas.Clip = myGeometryGroup;
			}

			// ディスクジャケット
			else if (tdm.Data.IsDiskJacket)
			{
				RectangleGeometry myRectangleGeometry = new RectangleGeometry(new Rect(0, 0, canvas.Width, canvas.Height));
				canvas.Clip = myRectangleGeometry;
			}
			
			// IDカード
			else if (tdm.IsIDCardFunction() && tdm.Data.orientation == 1)
			{
				// IDカード横
				System.Windows.Media.RotateTransform noStyle = new System.Windows.Media.RotateTransform();
				// Horizontal ID cards are turned 90 degrees counter-clockwise about the canvas
				// centre so they print in the vertical layout used for ID cards.
				noStyle.Angle = -90;
				noStyle.CenterX = canvas.Width / 2;
				noStyle.CenterY = canvas.Height / 2;
				canvas.RenderTransform = noStyle;
			}
			return canvas;
		}

		/// <summary>
		/// 印刷用Root対応
		/// </summary>
		/// <param name="pageCanvas"></param>
		/// <param name="pm"></param>
		private async Task<Canvas> CreatePrintRootCanvas(Canvas pageCanvas, PrintManager pm, TemplateDataManager tdm)
		{
			bool isVerticalPrintLayout = tdm.Data.IsVerticalLayout;
			if (tdm.Data.IsDiskJacket)
			{
				// Disc jackets always use the horizontal layout, whatever the template says,
				// unless the template is also an ID card, which the next check forces vertical.
				isVerticalPrintLayout = false;
			}
			if (tdm.IsIDCardFunction())
			{
				isVerticalPrintLayout = true; // IDカードの場合は判定に不具合が出るので縦前提の処理を実施させる
			}
			Canvas rootCanvas = pm.MakePrintingCanvas(pageCanvas, isVerticalPrintLayout);
			// ここの並びも無視できない
			Size size = new Size(rootCanvas.Width, rootCanvas.Height);
			// Measure, Arrange and UpdateLayout must run in this order for the canvas to have its
			// final layout before it is waited on or printed.
			rootCanvas.Measure(size);
			rootCanvas.Arrange(new Rect(size));
			rootCanvas.UpdateLayout();

			if (pm.IsCompositeImagePrintSupported)
			{
				// 多重登録されたイメージのロードが終わるまで待つ
				await WaitForLayoutCompleted(pm, tdm);
			}
			return rootCanvas;
		}

		/// <summary>
		/// A null or empty document is not sent to the printer and still counts as success. A
		/// cancelled print result is turned into PrintCanceledException for ExecPrint to handle.
		/// </summary>
		private async Task<bool> DoPrinting(FixedDocument printDocument, PrintManager pm, bool isApfApplied, bool isVerticalLayout)
		{
			if (printDocument != null)
			{
				if (printDocument.Pages.Count > 0)
				{
					// 印刷実行
					if ((await pm.PerformPrint(printDocument, isApfApplied, isVerticalLayout)).Cancelled)
					{
						throw new PrintManager.PrintCanceledException();
					}
				}
			}
			return true;
		}
		#endregion
	}
}
