using EPPlus.Data;
using EPPlus.Util;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
	/// <summary>
	/// Defines the <see cref="PageListBrowser" />
	/// </summary>
	public partial class PageListBrowser : UserControl
	{
		/// <summary>
		/// Defines the IsSelectedProperty
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty =
					DependencyProperty.Register("IsSelected", typeof(bool), typeof(PageListBrowser),
				new UIPropertyMetadata(false));

		/// <summary>
		/// Defines the ZoomScaleIndexProperty
		/// </summary>
		public static readonly DependencyProperty ZoomScaleIndexProperty =
					DependencyProperty.Register("ZoomScaleIndex", typeof(int), typeof(PageListBrowser),
				new UIPropertyMetadata(0));

		/// <summary>
		/// Defines the ItemsSourceProperty
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty =
					DependencyProperty.Register("ItemsSource", typeof(object), typeof(PageListBrowser),
				new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Defines the SelectedItemIndexPropertyChanged
		/// </summary>
		private static readonly PropertyChangedEventArgs SelectedItemIndexPropertyChanged =
			new PropertyChangedEventArgs("SelectedItemIndex");

		/// <summary>
		/// Defines the SelectedTemplateChanged
		/// </summary>
		internal SelectedTemplateChangedEventHandler SelectedTemplateChanged;

		/// <summary>
		/// Defines the <see cref="SelectedTemplateChangedEventArgs" />
		/// </summary>
		internal class SelectedTemplateChangedEventArgs : EventArgs
		{
			/// <summary>
			/// Defines the _templateId
			/// </summary>
			private TemplateId _templateId;

			/// <summary>
			/// Gets the TemplateId
			/// </summary>
			public TemplateId TemplateId
			{
				get { return _templateId; }
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="SelectedTemplateChangedEventArgs"/> class.
			/// </summary>
			/// <param name="templateId">The templateId<see cref="TemplateId"/></param>
			public SelectedTemplateChangedEventArgs(TemplateId templateId)
			{
				this._templateId = templateId;
			}
		}

		/// <summary>
		/// The SelectedTemplateChangedEventHandler
		/// </summary>
		/// <param name="sender">The sender<see cref="object"/></param>
		/// <param name="e">The e<see cref="SelectedTemplateChangedEventArgs"/></param>
		internal delegate void SelectedTemplateChangedEventHandler(
			object sender, SelectedTemplateChangedEventArgs e);

		/// <summary>
		/// The <see cref="ListBox"/>
		/// </summary>
		private ListBox _currentListBox;

		/// <summary>
		/// The <see cref="PropertyChangedEventHandler"/>
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Defines the _selectedItemIndex
		/// </summary>
		private int _selectedItemIndex;

		/// <summary>
		/// Gets or sets a value indicating whether IsSelected
		/// </summary>
		public bool IsSelected
		{
			get { return (bool)this.GetValue(IsSelectedProperty); }
			set { this.SetValue(IsSelectedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the ZoomScaleIndex
		/// </summary>
		public int ZoomScaleIndex
		{
			get { return (int)GetValue(ZoomScaleIndexProperty); }
			set { SetValue(ZoomScaleIndexProperty, value); }
		}

		/// <summary>
		/// Gets or sets the ItemsSource
		/// </summary>
		public object ItemsSource
		{
			get { return GetValue(ItemsSourceProperty); }
			set { this.SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// Gets or sets the SelectedItemIndex
		/// </summary>
		public int SelectedItemIndex
		{
			get => _selectedItemIndex;
			set
			{
				// PropertyChanged is raised on every set, even when the index is unchanged.
				_selectedItemIndex = value;
				PropertyChanged?.Invoke(this, SelectedItemIndexPropertyChanged);
			}
		}

		/// <summary>
		/// The TemplateListBox_Loaded
		/// </summary>
		/// <param name="sender">The sender<see cref="object"/></param>
		/// <param name="e">The e<see cref="RoutedEventArgs"/></param>
		private void TemplateListBox_Loaded(object sender, RoutedEventArgs e)
		{
			// Kept for ResetListBoxScrollPos, which does nothing until the list box has loaded.
			_currentListBox = (ListBox)sender;
			((ListBox)sender).Items?.Refresh();
		}

		/// <summary>
		/// The TemplateListBox_SizeChanged 
		/// </summary>
		/// <param name="sender">The sender<see cref="object"/></param>
		/// <param name="e">The e<see cref="SizeChangedEventArgs"/></param>
		private void TemplateListBox_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Reapplies the current vertical offset after a size change, so the viewer sets it
			// again against the new layout.
			CorrectScrollPosition();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PageListBrowser"/> class.
		/// </summary>
		public PageListBrowser()
		{
			InitializeComponent();

			TemplateListBox.Loaded += TemplateListBox_Loaded;
			TemplateListBox.SizeChanged += TemplateListBox_SizeChanged;
		}

		/// <summary>
		/// The ClearSelectedFile
		/// </summary>
		internal void ClearSelectedFile()
		{
		}

		/// <summary>
		/// The ResetListBoxScrollPos 
		/// </summary>
		internal void ResetListBoxScrollPos()
		{
			if (_currentListBox == null)
			{
				return;
			}

			// 先頭までスクロールする。
			var scrollViewer =
				VisualUtil.FindVisualChild<System.Windows.Controls.ScrollViewer>(_currentListBox);
			scrollViewer?.ScrollToHome();
		}

		/// <summary>
		/// The ScrollToSelectedItemPosition 
		/// </summary>
		internal void ScrollToSelectedItemPosition()
		{
			if (TemplateListBox == null)
			{
				return;
			}

			// Runs later on the dispatcher after a 10 ms delay, so the caller returns before the
			// scroll position is measured.
			TemplateListBox.Dispatcher.BeginInvoke(new Action(async () =>
			{
				await TaskUtil.Delay(10);

				PageListFile selectedItem = null;
				// Takes the first PageListFile with either side selected. If none is selected,
				// selectedItem is left at the last PageListFile in the list, and the scroll goes
				// to that item.
				foreach (var item in TemplateListBox.ItemsSource)
				{
					if (item is PageListFile)
					{
						selectedItem = item as PageListFile;

						// 偶数か奇数の片方のページが選択状態
						if (selectedItem.IsEvenPageSelected ||
							selectedItem.IsOddPageSelected)
						{
							break;
						}
					}
				}

				if (selectedItem != null)
				{
					var scaleIndex = ScaledListBoxBehavior.GetScaleIndex(TemplateListBox);
					var itemSize = selectedItem.ItemSize(scaleIndex);

					// 選択アイテムのある位置までスクロールする。
					var scrollViewer = VisualUtil.FindVisualChild<ScrollViewer>(TemplateListBox);
					if (scrollViewer != null)
					{
						// 一行に置ける数
						int colCount = (int)(scrollViewer.ExtentWidth / itemSize.Width);
						// The column count is the whole number of items that fit across the
						// extent. It is raised to 1 so the row division below never divides by
						// zero. Example: an extent of 500 and an item width of 120 give 4 columns;
						// item index 9 then sits on row 9 / 4 = 2, so the offset is twice the item
						// height.
						if (colCount < 1)
						{
							colCount = 1;
						}
						// 選択中のページのインデックス
						var selectedPageOffset = TemplateListBox.Items.IndexOf(selectedItem);
						// 選択中ページのオフセット
						double offsetPos = itemSize.Height * (selectedPageOffset / colCount);

						// スクロールする。
						scrollViewer.ScrollToVerticalOffset(offsetPos);
					}
				}
			}));
		}

		/// <summary>
		/// The CorrectScrollPosition 
		/// スクロールバーの位置を補正します。
		/// </summary>
		private void CorrectScrollPosition()
		{
			var scrollViewer =
							  VisualUtil.FindVisualChild<ScrollViewer>(TemplateListBox);

			// スクロールバーの位置を補正する。
			if (scrollViewer != null)
			{
				scrollViewer.ScrollToVerticalOffset(
					scrollViewer.VerticalOffset);
			}
		}

		/// <summary>
		/// The OddPageMouseUp 
		/// </summary>
		/// <param name="sender">The sender<see cref="object"/></param>
		/// <param name="e">The e<see cref="MouseButtonEventArgs"/></param>
		private void OddPageMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Uses the ListBox's selected item rather than the clicked image's own item; while
			// nothing is selected, the click is ignored.
			if (TemplateListBox.SelectedIndex < 0)
			{
				return;
			}

			var pageListFile = TemplateListBox.Items[TemplateListBox.SelectedIndex] as PageListFile;

			// Every page is cleared first, so only one side of one page is selected at a time.
			UnSelectAllTemplateItem();
			pageListFile.IsOddPageSelected = true;

			// SelectedItemIndex is set last, so listeners see the new side selection already in
			// place.
			SelectedItemIndex = TemplateListBox.SelectedIndex;
		}

		/// <summary>
		/// The EvenPageMouseUp 
		/// </summary>
		/// <param name="sender">The sender<see cref="object"/></param>
		/// <param name="e">The e<see cref="MouseButtonEventArgs"/></param>
		private void EvenPageMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (TemplateListBox.SelectedIndex < 0)
			{
				return;
			}
			var pageListFile = TemplateListBox.Items[TemplateListBox.SelectedIndex] as PageListFile;

			// Cleared first for the same single-selection rule as the odd side.
			UnSelectAllTemplateItem();
			pageListFile.IsEvenPageSelected = true;

			SelectedItemIndex = TemplateListBox.SelectedIndex;
		}

		/// <summary>
		/// The UnSelectAllTemplateItem 
		/// </summary>
		private void UnSelectAllTemplateItem()
		{
			foreach (var item in TemplateListBox.Items)
			{
				// Stops at the first item that is not a PageListFile; items after it keep their
				// selection.
				if ((item is PageListFile) == false)
				{
					return;
				}

				(item as PageListFile).UnSelectPage();
			}
		}
	}
}
