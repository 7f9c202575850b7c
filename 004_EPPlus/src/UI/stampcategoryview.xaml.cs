/*
 * Category browser that raises CategoryChanged when it loads and on each hamburger-menu item
 * click, and CategoryBacked when GoBackCategoryCommand runs; the event args carry nothing, so
 * listeners read its state themselves. A stack of category ids tracks navigation depth, and every
 * stack change recomputes CanGoBack, which is true only while more than one id is held.
 * ScrollToTop resets the menu's scroll position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EPPlus.Util;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridLength = System.Windows.Controls.DataGridLength;
using DataGridRow = System.Windows.Controls.DataGridRow;
using PropertyMetadata = System.Windows.PropertyMetadata;

namespace EPPlus.UI
{
    /// <summary>
    /// StampCategoryView.xaml の相互作用ロジック
    /// </summary>
    public partial class StampCategoryView : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(StampCategoryView),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(StampCategoryView),
            new FrameworkPropertyMetadata(-1));

        public static readonly DependencyProperty IconPathDataProperty =
            DependencyProperty.Register(nameof(IconPathData), typeof(Geometry), typeof(StampCategoryView),
                new FrameworkPropertyMetadata(Geometry.Empty));

        public static RoutedCommand GoBackCategoryCommand = new RoutedCommand();

        /// <summary>
        /// Read-only from outside; ClearStack, PushStack and PopStack keep it equal to whether the
        /// stack holds more than one id.
        /// </summary>
        public static readonly DependencyProperty CanGoBackProperty =
            DependencyProperty.Register(nameof(CanGoBack), typeof(bool), typeof(StampCategoryView),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ParentCategoryNameProperty =
            DependencyProperty.Register(nameof(ParentCategoryName), typeof(string), typeof(StampCategoryView),
                new FrameworkPropertyMetadata(null));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public Geometry IconPathData
        {
            get => (Geometry)GetValue(IconPathDataProperty);
            set => SetValue(IconPathDataProperty, value);
        }

        public bool CanGoBack
        {
            get => (bool)GetValue(CanGoBackProperty);
            private set => SetValue(CanGoBackProperty, value);
        }

        public string ParentCategoryName
        {
            get => (string)GetValue(ParentCategoryNameProperty);
            set => SetValue(ParentCategoryNameProperty, value);
        }

        internal EventHandler<RoutedEventArgs> CategoryChanged;

        internal EventHandler<RoutedEventArgs> CategoryBacked;

        /// <summary>
        /// The top is the most recently pushed id.
        /// </summary>
        private Stack<string> _idStack = new Stack<string>();


        public StampCategoryView()
        {
            InitializeComponent();

            Loaded += CategoryView_Loaded;
        }



        internal void ClearStack()
        {
            _idStack.Clear();
            CanGoBack = _idStack.Count > 1;
        }

        /// <summary>
        /// Example: pushing "a" then "b" gives two ids, so CanGoBack becomes true; one PopStack
        /// returns "b" and sets it back to false.
        /// </summary>
        internal void PushStack(string Id)
        {
            _idStack.Push(Id);
            CanGoBack = _idStack.Count > 1;
        }

        /// <summary>
        /// Throws InvalidOperationException on an empty stack, as Stack.Pop does.
        /// </summary>
        internal string PopStack()
        {
            var id = _idStack.Pop();
            CanGoBack = _idStack.Count > 1;
            return id;
        }

        /// <summary>
        /// Also throws on an empty stack, and leaves CanGoBack unchanged.
        /// </summary>
        internal string PeekStack()
        {
            return _idStack.Peek();
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so CategoryChanged may
        /// be raised more than once.
        /// </summary>
        private void CategoryView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeCategory();
        }

        private void HamburgerMenu_OnItemClick(object sender, HamburgerMenu.ItemClickEventArgs e)
        {
            ChangeCategory();
        }

        private void ChangeCategory()
        {
            CategoryChanged?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Only raises CategoryBacked; the stack is not popped here.
        /// </summary>
        private void CategoryCommand_GoBackCategory(object sender, ExecutedRoutedEventArgs e)
        {
            CategoryBacked?.Invoke(this, new RoutedEventArgs());
        }

        internal void ScrollToTop()
        {
            // Uses the first ScrollViewer found under HamburgerMenu; if none exists yet, nothing
            // happens.
            var sv = VisualUtil.FindVisualChild<ScrollViewer>( HamburgerMenu);
            sv?.ScrollToVerticalOffset(0.0);
        }

    }
}
