/*
 * An up/down control holding an integer Value. The two buttons wired in the constructor step it by
 * one within MinValue..MaxValue, wrapping to the other end when CanLoop is set and stopping at the
 * end otherwise. The bounds apply only to the buttons: Value has no coercion, and MinValue and
 * MaxValue both default to 0.
 */
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// NumericUpDown.xaml の相互作用ロジック
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register(nameof(Value), typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata((int)0));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty
            = DependencyProperty.Register(nameof(MaxValue), typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata((int)0));

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public static readonly DependencyProperty MinValueProperty
            = DependencyProperty.Register(nameof(MinValue), typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata((int)0));

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public static readonly DependencyProperty CanLoopProperty
            = DependencyProperty.Register(nameof(CanLoop), typeof(bool), typeof(NumericUpDown), new FrameworkPropertyMetadata(false));

        public bool CanLoop
        {
            get { return (bool)GetValue(CanLoopProperty); }
            set { SetValue(CanLoopProperty, value); }
        }

        public NumericUpDown()
        {
            InitializeComponent();

            upButton.Click += UpButton_Click;
            downButton.Click += DownButton_Click;
        }

        /// <summary>
        /// With MinValue 1, MaxValue 5 and Value 5, Up gives 1 when CanLoop is set and leaves 5
        /// otherwise; with both bounds left at 0, Up never moves Value above 0.
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            var val = Value + 1;

            if (val > MaxValue)
            {
                if (CanLoop)
                {
                    Value = MinValue;
                }
            }
            else
            {
                Value = val;
            }
        }

        /// <summary>
        /// Down mirrors Up: at MinValue it wraps to MaxValue under CanLoop, and otherwise Value
        /// stays.
        /// </summary>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            var val = Value - 1;

            if (val < MinValue)
            {
                if (CanLoop)
                {
                    Value = MaxValue;
                }
            }
            else
            {
                Value = val;
            }
        }
    }
}
