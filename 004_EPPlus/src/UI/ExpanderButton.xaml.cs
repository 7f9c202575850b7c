/*
 * Declares a UserControl whose only state is two dependency properties. IsExpanded is a nullable
 * flag that defaults to false and binds two-way by default, so a plain binding writes changes back
 * to its source. ExpandTo is one of four directions and defaults to Down. The constructor only
 * loads the control's markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EPPlus.UI
{
    /// <summary>
    /// ExpanderButton.xaml の相互作用ロジック
    /// </summary>
    public partial class ExpanderButton : UserControl
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(Nullable<bool>), typeof(ExpanderButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public Nullable<bool> IsExpanded
        {
            get { return (Nullable<bool>)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// The four directions ExpandTo can take; Down is the registered default.
        /// </summary>
        public enum Directions
        {
            Left,
            Up,
            Right,
            Down
        }
        public static readonly DependencyProperty ExpandToProperty =
            DependencyProperty.Register("ExpandTo", typeof(Directions), typeof(ExpanderButton),
            new FrameworkPropertyMetadata(Directions.Down));
        public Directions ExpandTo
        {
            get { return (Directions)GetValue(ExpandToProperty); }
            set { SetValue(ExpandToProperty, value); }
        }

        public ExpanderButton()
        {
            InitializeComponent();
        }
    }
}
