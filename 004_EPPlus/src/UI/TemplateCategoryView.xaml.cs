/*
 * Code-behind for a category navigation control built around a HamburgerMenu. It exposes bindable
 * properties for the items, the selection, an icon geometry and a parent category name. It also
 * keeps a stack of category ids, and the stack's depth alone sets the read-only CanGoBack. Item
 * clicks raise CategoryChanged and the GoBackCategoryCommand handler raises CategoryBacked.
 * Neither path touches the stack, which changes only through the internal Clear, Push and Pop
 * methods.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using EPPlus.Util;
using EPPlus.UI;

namespace EPPlus.UI
{
    /// <summary>
    /// TemplateCategoryView.xaml の相互作用ロジック
    /// </summary>
    public partial class TemplateCategoryView : UserControl
    {

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(TemplateCategoryView),
            new FrameworkPropertyMetadata(null));
        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Defaults to -1, the WPF selector convention for no selection.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(TemplateCategoryView),
            new FrameworkPropertyMetadata(-1));
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public static readonly DependencyProperty IconPathDataProperty =
            DependencyProperty.Register("IconPathData", typeof(System.Windows.Media.Geometry), typeof(TemplateCategoryView),
            new FrameworkPropertyMetadata(
                System.Windows.Media.Geometry.Empty));
        public System.Windows.Media.Geometry IconPathData
        {
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }

        /// <summary>
        /// Has a private setter and is recomputed after every Clear, Push and Pop, so callers can
        /// only observe it.
        /// </summary>
        public static readonly DependencyProperty CanGoBackProperty =
            DependencyProperty.Register("CanGoBack", typeof(bool), typeof(TemplateCategoryView),
            new FrameworkPropertyMetadata(false));
        public bool CanGoBack
        {
            get { return (bool)GetValue(CanGoBackProperty); }
            private set { SetValue(CanGoBackProperty, value); }
        }

        public static readonly DependencyProperty ParentCategoryNameProperty =
            DependencyProperty.Register("ParentCategoryName", typeof(string), typeof(TemplateCategoryView),
             new FrameworkPropertyMetadata(null));
        public string ParentCategoryName
        {
            get { return (string)GetValue(ParentCategoryNameProperty); }
            set { SetValue(ParentCategoryNameProperty, value); }
        }

        /// <summary>
        /// Executing this command runs CategoryCommand_GoBackCategory, which raises CategoryBacked.
        /// </summary>
        public static RoutedCommand GoBackCategoryCommand = new RoutedCommand();

        /// <summary>
        /// The top of the stack is the current id and the entries below it are earlier ones, so
        /// going back needs at least two entries. Example: pushing a root id and then a child id
        /// gives a count of 2 and CanGoBack true; one Pop leaves 1 and sets it false. Pop and Peek
        /// on an empty Stack throw InvalidOperationException.
        /// </summary>
        private Stack<string> _idStack = new Stack<string>();
        internal void ClearStack()
        {
            _idStack.Clear();
            CanGoBack = _idStack.Count > 1;
        }
        internal void PushStack(string Id)
        {
            _idStack.Push(Id);
            CanGoBack = _idStack.Count > 1;
        }
        internal string PopStack()
        {
            var result = _idStack.Pop();
            CanGoBack = _idStack.Count > 1;
            return result;
        }
        internal string PeekStack()
        {
            return _idStack.Peek();
        }

        public TemplateCategoryView()
        {
            InitializeComponent();
            Loaded += CategoryView_Loaded;
        }

        private void CategoryView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A menu item click does no navigation itself; it only notifies through ChangeCategory.
        /// </summary>
        private void HamburgerMenu_OnItemClick(object sender, HamburgerMenu.ItemClickEventArgs e)
        {
            ChangeCategory();
        }

        /// <summary>
        /// With no handler assigned, the call does nothing.
        /// </summary>
        internal void ChangeCategory()
        {
            if (CategoryChanged != null)
            {
                CategoryChanged(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// These are plain delegate fields rather than events, so internal code can both assign and
        /// invoke them.
        /// </summary>
        internal EventHandler<RoutedEventArgs> CategoryChanged;
        internal EventHandler<RoutedEventArgs> CategoryBacked;

        /// <summary>
        /// Raises CategoryBacked with a fresh RoutedEventArgs and leaves the id stack as it is.
        /// </summary>
        private void CategoryCommand_GoBackCategory(object sender, ExecutedRoutedEventArgs e)
        {
            if (CategoryBacked != null)
            {
                CategoryBacked(this, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Uses the first ScrollViewer found inside the menu; if none exists yet, for example
        /// before its template is applied, nothing happens.
        /// </summary>
        internal void ScrollToTop()
        {
            var sv = VisualUtil.FindVisualChild<System.Windows.Controls.ScrollViewer>(this.HamburgerMenu);
            sv?.ScrollToVerticalOffset(0);
        }
    }
}
