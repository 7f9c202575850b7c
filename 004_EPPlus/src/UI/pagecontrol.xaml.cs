/*
 * PageControl holds paging state as WPF dependency properties and works out from it which page
 * buttons are enabled. A change to CurrentPage is first clamped by the coerce callback. A change
 * to Refresh to true is the other trigger. Both run one shared routine that sets
 * IsPreviousButtonEnabled, IsNextButtonEnabled, IsDeletable and IsAppendable from CurrentPage,
 * PageCount, MaxPage and IsMoving. PageCount, MaxPage and IsMoving have no callbacks, so changing
 * them alone recomputes nothing; callers set Refresh to true afterwards. Initialize moves back to
 * page 1 and chooses whether the page buttons are shown.
 */
using EPPlus.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
	/// <summary>
	/// Interaction logic for PageControl.xaml
	/// </summary>
	public partial class PageControl : UserControl
	{
		/// <summary>
		/// Defaults to 1. The coerce callback runs before the change callback, so the recompute
		/// always sees the clamped page.
		/// </summary>
		public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(int), typeof(PageControl), new FrameworkPropertyMetadata(1, new PropertyChangedCallback(OnCurrentPagePropertyChanged), new CoerceValueCallback(CoercePageNumber)));

		public static readonly DependencyProperty PageCountProperty = DependencyProperty.Register("PageCount", typeof(int), typeof(PageControl), new FrameworkPropertyMetadata(1));

		public static readonly DependencyProperty MaxPageProperty = DependencyProperty.Register("MaxPage", typeof(int), typeof(PageControl), new FrameworkPropertyMetadata(int.MaxValue));

		public static readonly DependencyProperty IsPreviousButtonEnabledProperty = DependencyProperty.Register("IsPreviousButtonEnabled", typeof(bool), typeof(PageControl), new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty IsNextButtonEnabledProperty = DependencyProperty.Register("IsNextButtonEnabled", typeof(bool), typeof(PageControl), new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty PageButtonVisibilityProperty = DependencyProperty.Register("PageButtonVisibility", typeof(Visibility), typeof(PageControl), new FrameworkPropertyMetadata(Visibility.Collapsed));

		public static readonly DependencyProperty IsDeletableProperty = DependencyProperty.Register("IsDeletable", typeof(bool), typeof(PageControl), new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty IsAppendableProperty = DependencyProperty.Register("IsAppendable", typeof(bool), typeof(PageControl), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Works as a one-shot trigger: setting true recomputes and the callback puts it back to
		/// false, so the next true is again a change that fires.
		/// </summary>
		public static readonly DependencyProperty RefreshProperty = DependencyProperty.Register("Refresh", typeof(bool), typeof(PageControl), new FrameworkPropertyMetadata(false, OnRefreshPropertyChanged));

		public static readonly DependencyProperty PreviousButtonCommandProperty = DependencyProperty.Register("PreviousButtonCommand", typeof(ICommand), typeof(PageControl), new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty NextButtonCommandProperty = DependencyProperty.Register("NextButtonCommand", typeof(ICommand), typeof(PageControl), new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty IsMovingProperty = DependencyProperty.Register("IsMoving", typeof(bool), typeof(PageControl), new FrameworkPropertyMetadata(false));

		public int CurrentPage
		{
			get { return (int)GetValue(CurrentPageProperty); }
			set { SetValue(CurrentPageProperty, value); }
		}

		public int PageCount
		{
			get { return (int)GetValue(PageCountProperty); }
			set { SetValue(PageCountProperty, value); }
		}

		public int MaxPage
		{
			get { return (int)GetValue(MaxPageProperty); }
			set { SetValue(MaxPageProperty, value); }
		}

		public bool IsPreviousButtonEnabled
		{
			get { return (bool)GetValue(IsPreviousButtonEnabledProperty); }
			set { SetValue(IsPreviousButtonEnabledProperty, value); }
		}

		public bool IsNextButtonEnabled
		{
			get { return (bool)GetValue(IsNextButtonEnabledProperty); }
			set { SetValue(IsNextButtonEnabledProperty, value); }
		}

		public Visibility PageButtonVisibility
		{
			get { return (Visibility)GetValue(PageButtonVisibilityProperty); }
			set { SetValue(PageButtonVisibilityProperty, value); }
		}

		public bool IsDeletable
		{
			get { return (bool)GetValue(IsDeletableProperty); }
			set { SetValue(IsDeletableProperty, value); }
		}

		public bool IsAppendable
		{
			get { return (bool)GetValue(IsAppendableProperty); }
			set { SetValue(IsAppendableProperty, value); }
		}

		public bool Refresh
		{
			get { return (bool)GetValue(RefreshProperty); }
			set { SetValue(RefreshProperty, value); }
		}

		public bool IsMoving
		{
			get { return (bool)GetValue(IsMovingProperty); }
			set { SetValue(IsMovingProperty, value); }
		}

		public ICommand PreviousButtonCommand
		{
			get { return (ICommand)GetValue(PreviousButtonCommandProperty); }
			set { SetValue(PreviousButtonCommandProperty, value); }
		}

		public ICommand NextButtonCommand
		{
			get { return (ICommand)GetValue(NextButtonCommandProperty); }
			set { SetValue(NextButtonCommandProperty, value); }
		}

		private static void OnCurrentPagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CurrentPagePropertyChanged(d, e);
		}

		private static void OnRefreshPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			bool refresh = (bool)d.GetValue(RefreshProperty);
			if (refresh)
			{
				// Resetting to false runs this callback again; that pass reads false and returns
				// early, so only the true edge recomputes.
				d.SetValue(RefreshProperty, false);
			}
			else
			{
				return;
			}

			CurrentPagePropertyChanged(d, e);
		}

		/// <summary>
		/// Clamps the page into 0..MaxPage, e.g. with MaxPage 5, 9 becomes 5 and -3 becomes 0. The
		/// lower bound is 0, not 1.
		/// </summary>
		private static object CoercePageNumber(DependencyObject d, Object baseValue)
		{
			var page = (int)baseValue;

			if (page < 0)
			{
				page = 0;
			}
			else if (page > (int)d.GetValue(MaxPageProperty))
			{
				page = (int)d.GetValue(MaxPageProperty);
			}

			return page;
		}

		/// <summary>
		/// Shared by both callbacks and reads every input from d, so e is never used. Each flag is
		/// written on every run, and later steps may override earlier ones.
		/// </summary>
		private static void CurrentPagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// 前のページへ進めるか？
			var page = (int)d.GetValue(CurrentPageProperty);
			// Only exactly 1 disables Previous; page 0, which coercion allows, leaves it enabled.
			if (page == 1)
			{
				d.SetValue(IsPreviousButtonEnabledProperty, false);
			}
			else
			{
				d.SetValue(IsPreviousButtonEnabledProperty, true);
			}

			// 次のページへ進めるか？
			if (page == (int)d.GetValue(MaxPageProperty))
			{
				d.SetValue(IsNextButtonEnabledProperty, false);
			}
			else
			{
				d.SetValue(IsNextButtonEnabledProperty, true);
			}

			// 次のページへ進めるか？
			var pageCount = (int)d.GetValue(PageCountProperty);
			// This comparison decides Next before the IsMoving check, e.g. with PageCount 3, page
			// 3 or above disables it and page 2 enables it.
			if (page >= pageCount)
			{
				d.SetValue(IsNextButtonEnabledProperty, false);
			}
			else
			{
				d.SetValue(IsNextButtonEnabledProperty, true);
			}

			// ページを削除できるか？
			var maxPage = (int)d.GetValue(MaxPageProperty);
			// With zero or one page there is nothing left to delete.
			if (pageCount <= 1)
			{
				d.SetValue(IsDeletableProperty, false);
			}
			else
			{
				d.SetValue(IsDeletableProperty, true);
			}

			// ページを増やせるか？
			if (pageCount >= maxPage)
			{
				// Appending stops once PageCount reaches MaxPage, e.g. MaxPage 10 and PageCount 10
				// gives false.
				d.SetValue(IsAppendableProperty, false);
			}
			else
			{
				d.SetValue(IsAppendableProperty, true);
			}

			// ページを移動中か？
			if ((bool)d.GetValue(IsMovingProperty))
			{
				// ページを移動中ならページを変えられないようにする。
				d.SetValue(IsPreviousButtonEnabledProperty, false);
				// Applied last, so it overrides the previous/next results above; IsDeletable and
				// IsAppendable are unaffected.
				d.SetValue(IsNextButtonEnabledProperty, false);
			}
		}

		public PageControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 初期化を行います。
		/// </summary>
		public void Initialize()
		{
			// Goes through coercion and the change callback, but if the page is already 1 no
			// change fires and the flags are not recomputed.
			CurrentPage = 1;

			var projectManager = ProjectManager.GetInstance();

			// Buttons are shown unless both the ID-card function check and two-side mode hold
			// below.
			PageButtonVisibility = Visibility.Visible;

			// 身計で中面連続印刷では表示しない
			if (projectManager.TemplateDataManager.IsIDCardFunction())
			{
				if (projectManager.IsIdCardTwoSideMode())
				{
					PageButtonVisibility = Visibility.Collapsed;
				}
			}
		}
	}
}
