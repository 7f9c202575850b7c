/*
 * Hosts the CopiesNumericUpDown child, and at construction sets the child's Value and its inner
 * textBox's Value and DefaultValue to PrintManager.GetInstance().MinPages.
 */
using EPPlus.Data;
using System.Windows;

namespace EPPlus.UI
{
    /// <summary>
    /// NumericTextControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NumericTextControl
    {
        // 枚数データ
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(int),
            typeof(NumericTextControl), new UIPropertyMetadata(0, OnValueChanged));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            // The setter forwards to CopiesNumericUpDown.Value and does not write ValueProperty,
            // so the getter returns what is stored in this control's own property rather than the
            // child's value.
            set
            {
                CopiesNumericUpDown.Value = value;
            }
        }

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        public NumericTextControl()
        {
            InitializeComponent();
            InitNumericUpDown();
        }

        private void InitNumericUpDown()
        {
            var manager = PrintManager.GetInstance();
            var MIN_PAGES = manager.MinPages;
            CopiesNumericUpDown.textBox.DefaultValue = MIN_PAGES;
            CopiesNumericUpDown.textBox.Value = MIN_PAGES;
            CopiesNumericUpDown.Value = MIN_PAGES;
        }

        private void NumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // If the child's value prints as an empty string, the child is reset to 1.
            if (CopiesNumericUpDown.Value.ToString().Equals(""))
            {
                CopiesNumericUpDown.Value = 1;
            }
        }

    }
}
