/*
 * A TextBox that edits a number with one decimal place through its Value dependency property.
 * Value is coerced to one decimal, except for the EmptyValue sentinel. Typed text updates Value as
 * it changes, and Value changes write formatted text back; a flag stops the write-back while the
 * text itself is driving the change. Keyboard input is filtered to digits, sign, decimal point and
 * editing keys, and Up/Down step the value. Paste shortcuts, the context menu and IME are blocked.
 * Losing focus turns unparsable text into DefaultValue and reformats it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// 小数第1位までの数値を入力するテキストボックス（NumericTextBox の小数版）。
    /// IME入力、貼り付け、右クリックメニュー、数字以外のキーは受け付けない。
    /// </summary>
    public sealed class DecimalTextBox : TextBox
    {
        /// <summary>
        /// 値の刻み（上下キー）と表示の桁
        /// </summary>
        private const double STEP_VALUE = 0.1;
        /// <summary>
        /// Always shows one decimal: 2 becomes "2.0".
        /// </summary>
        private const string VALUE_FORMAT = "0.0";

        /// <summary>
        /// Coerced by CoerceValue, and its changes are written to Text by OnValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty;
        /// <summary>
        /// The double.MinValue default serves as a sentinel meaning "empty"; it is never rounded or
        /// written as text.
        /// </summary>
        public static readonly DependencyProperty EmptyValueProperty;
        /// <summary>
        /// Used only when focus leaves with text that cannot be parsed, including empty text.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty;

        /// <summary>
        /// 入力中の文字から値を更新しているあいだは、値から文字を書き戻さない
        /// </summary>
        private bool _isTextUpdating = false;

        static DecimalTextBox()
        {
            // Coercion rounds to one decimal before OnValueChanged sees the value.
            ValueProperty = DependencyProperty.Register("Value", typeof(double),
                typeof(DecimalTextBox), new UIPropertyMetadata(0.0, OnValueChanged, CoerceValue));
            EmptyValueProperty = DependencyProperty.Register("EmptyValue", typeof(double),
                typeof(DecimalTextBox), new UIPropertyMetadata(double.MinValue));
            DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(double),
                typeof(DecimalTextBox), new UIPropertyMetadata(0.0));

            // Turns IME off for every instance through metadata, so composed input cannot bypass
            // the key filter.
            InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(typeof(DecimalTextBox), new FrameworkPropertyMetadata(false));
        }

        /// <summary>現在の設定値。小数第1位に丸める（EmptyValue はそのまま）。</summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>未入力の時の値。</summary>
        public double EmptyValue
        {
            get { return (double)GetValue(EmptyValueProperty); }
            set { SetValue(EmptyValueProperty, value); }
        }

        /// <summary>数値として読めない入力の時の値。</summary>
        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// false のときは上下キーも受け付けない
        /// </summary>
        public bool SuppertKeyUpDown { get; set; } = true;

        public DecimalTextBox() : base()
        {
            // Ctrl+V and Shift+Insert are bound to NotACommand, which consumes the paste gestures.
            this.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.V, ModifierKeys.Control));
            this.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Insert, ModifierKeys.Shift));
            // Left-to-right is fixed so a leading minus and the digit order stay as typed.
            this.FlowDirection = FlowDirection.LeftToRight;
            this.LostFocus += DecimalTextBox_LostFocus;
            // Value is still the default 0 here, so the box starts as "0.0".
            Text = Value.ToString(VALUE_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 空か読めない入力は DefaultValue に戻し、読める入力は書式を整える（NumericTextBox と同じ）
        /// </summary>
        private void DecimalTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // InvariantCulture makes "." the decimal separator; NumberStyles.Float also accepts a
            // sign and an exponent. Text such as "-" or empty text fails and falls back to
            // DefaultValue.
            if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                result = DefaultValue;
            }
            Value = result;
            // Set explicitly because an unchanged Value raises no change callback. "1.25" becomes
            // Value 1.3 and text "1.3".
            Text = Value.ToString(VALUE_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 入力中の文字を値に反映する。空なら EmptyValue、途中の入力（"-" など）は値を変えない。
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // While set, OnValueChanged does not rewrite Text, so typing "1." is not turned into
            // "1.0" under the caret.
            _isTextUpdating = true;
            if (Text.Length == 0)
            {
                Value = EmptyValue;
            }
            else if (double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                // A partial entry such as "-" or "." fails to parse and leaves Value as it was.
                Value = result;
            }
            _isTextUpdating = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // 数字、小数点、マイナス、編集キーだけを通す
            if (((Key.D0 <= e.Key && e.Key <= Key.D9) ||
                (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9) ||
                Key.OemPeriod == e.Key ||
                Key.Decimal == e.Key ||
                Key.OemMinus == e.Key ||
                Key.Subtract == e.Key ||
                Key.Back == e.Key ||
                Key.Delete == e.Key ||
                Key.Tab == e.Key ||
                Key.Return == e.Key ||
                Key.Left == e.Key ||
                Key.Right == e.Key) &&
                (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.None)
            {
                //NOP
            }
            else
            {
                // A step of 0.1 from 1.2 gives 1.3 after coercion, which also removes binary drift
                // such as 1.3000000000000003. Selecting all lets the next typed digit replace the
                // value.
                if (SuppertKeyUpDown && (Key.Up == e.Key || Key.Down == e.Key))
                {
                    Value += (Key.Up == e.Key) ? STEP_VALUE : -STEP_VALUE;
                    this.SelectAll();
                }
                // Every key outside the list is consumed, including Up/Down after stepping, Home,
                // End and letters.
                e.Handled = true;
            }
        }

        /// <summary>
        /// 右クリックメニュー（貼り付け）を開かない
        /// </summary>
        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private static object CoerceValue(DependencyObject obj, object baseValue)
        {
            var value = (double)baseValue;
            var decimalTextBox = (DecimalTextBox)obj;
            // EmptyValue is returned unrounded so the equality checks elsewhere still match it.
            // Other values round half away from zero: 1.25 becomes 1.3 and −1.25 becomes −1.3.
            return value == decimalTextBox.EmptyValue ? value : Math.Round(value, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 値の変更を表示に反映する。EmptyValue や入力中の変更では文字を書き換えない。
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var decimalTextBox = (DecimalTextBox)obj;
            // Text is left alone while the user is typing and when the value becomes EmptyValue,
            // so an emptied box stays empty.
            if (!decimalTextBox._isTextUpdating && (double)e.NewValue != decimalTextBox.EmptyValue)
            {
                decimalTextBox.Text = decimalTextBox.Value.ToString(VALUE_FORMAT, CultureInfo.InvariantCulture);
            }
        }
    }
}
