/*
 * An integer-only text box whose Value dependency property and Text are kept in step in both
 * directions. OnPreviewKeyDown filters keys, and the paste shortcuts and the right-click release
 * are swallowed. Each text change runs OnTextChanged, which strips leading zeros, parses the text
 * and pushes it into Value; with IsStrictInputCheck on, it also removes a keystroke that leaves
 * the range. OnValueChanged writes only in-range values back to Text, so an EmptyValue outside the
 * range can sit in Value while the box stays blank. The _isEmpty flag lets the LostFocus handler
 * settle blank or rejected text.
 */
using EPPlus.Data;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace EPPlus.UI
{
    public sealed class NumericTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty MinValueProperty;
        public static readonly DependencyProperty MaxValueProperty;
        public static readonly DependencyProperty EmptyValueProperty;
        public static readonly DependencyProperty DefaultValueProperty;
        public static readonly DependencyProperty IsStrictInputCheckProperty;
        public static readonly DependencyProperty CanLoopProperty;

        /// <summary>
        /// Set when OnTextChanged leaves the box blank or substitutes EmptyValue or DefaultValue
        /// for a rejected number; while it is true, IsValidText reports false, so LostFocus settles
        /// the text again.
        /// </summary>
        private bool _isEmpty = false;

        static NumericTextBox()
        {
            ValueProperty = DependencyProperty.Register("Value", typeof(int),
                typeof(NumericTextBox), new UIPropertyMetadata(0, OnValueChanged));

            MinValueProperty = DependencyProperty.Register("MinValue", typeof(int),
                typeof(NumericTextBox), new UIPropertyMetadata(0));
            MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int),
                typeof(NumericTextBox), new UIPropertyMetadata(int.MaxValue));
            // EmptyValue and DefaultValue both default to int.MinValue, below the default MinValue
            // of 0, so a cleared box holds int.MinValue in Value while OnValueChanged leaves the
            // text blank.
            EmptyValueProperty = DependencyProperty.Register("EmptyValue", typeof(int),
                typeof(NumericTextBox), new UIPropertyMetadata(int.MinValue, OnValueChanged));
            DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(int),
                typeof(NumericTextBox), new UIPropertyMetadata(int.MinValue, OnValueChanged));
            IsStrictInputCheckProperty = DependencyProperty.Register("IsStrictInputCheck",
                typeof(bool), typeof(NumericTextBox), new UIPropertyMetadata(true));
            CanLoopProperty = DependencyProperty.Register("CanLoop",
                typeof(bool), typeof(NumericTextBox), new UIPropertyMetadata(false));

            InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(typeof(NumericTextBox), new FrameworkPropertyMetadata(false));
        }

        /// <summary>数値の入力最小値。</summary>
        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        /// <summary>数値の入力最大値。</summary>
        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        /// <summary>現在の設定値。</summary>
        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            set
            {
                // These checks run only when code assigns through this property; a binding or a
                // direct SetValue writes ValueProperty without them, as with any WPF property
                // wrapper. EmptyValue is accepted even outside MinValue..MaxValue, because it
                // stands for a blank box.
                if (value == EmptyValue)
                {
                    SetValue(ValueProperty, value);
                }
                else if (MinValue <= value && value <= MaxValue)
                {
                    SetValue(ValueProperty, value);
                }
                else if (value < MinValue)
                {
                    // Text is written before Value, so with MinValue 1, assigning 0 first makes
                    // OnTextChanged parse "1"; Value then ends up as 1.
                    Text = MinValue.ToString(CultureInfo.InvariantCulture);
                    SetValue(ValueProperty, MinValue);
                }
                else if (MaxValue < value)
                {
                    Text = MaxValue.ToString(CultureInfo.InvariantCulture);
                    SetValue(ValueProperty, MaxValue);
                }
            }
        }

        /// <summary>NumericTextBoxが未入力の時の値。</summary>
        public int EmptyValue
        {
            get { return (int)GetValue(EmptyValueProperty); }
            set { SetValue(EmptyValueProperty, value); }
        }

        /// <summary>NumericTextBoxが計算失敗した時の値。</summary>
        public int DefaultValue
        {
            get { return (int)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// 入力チェックを厳密に行うかを設定します。
        /// <para>Value, MaxValue, MinValueの値を直接変更し、即値チェックとフォーマットを解除したい場合にfalseにしてください。</para>
        /// </summary>
        public bool IsStrictInputCheck
        {
            get { return (bool)GetValue(IsStrictInputCheckProperty); }
            set { SetValue(IsStrictInputCheckProperty, value); }
        }
        /// <summary>
        /// 入力限界を超えたとき値をループさせるかを設定します
        /// </summary>
        public bool CanLoop
        {
            get { return (bool)GetValue(CanLoopProperty); }
            set { SetValue(CanLoopProperty, value); }
        }

        /// <summary>
        /// When false, every key outside the pass-through set is swallowed, Up and Down included,
        /// instead of stepping the value.
        /// </summary>
        public bool SuppertKeyUpDown { get; set; } = true;

        public NumericTextBox() : base()
        {
            // Binding Ctrl+V and Shift+Insert to NotACommand consumes these paste shortcuts.
            this.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.V, ModifierKeys.Control));
            this.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Insert, ModifierKeys.Shift));
            this.FlowDirection = FlowDirection.LeftToRight;
            this.LostFocus += NumericTextBox_LostFocus;
            Text = Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text that IsValidText rejects is settled here: a parsable number goes through the
        /// clamping Value setter, and anything else sets Value and Text to DefaultValue. With
        /// MinValue 1, "0" becomes 1.
        /// </summary>
        private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsValidText(Text))
            {
                _isEmpty = false;

                int result;
                if (int.TryParse(Text, out result))
                {
                    Value = result;
                }
                else
                {
                    Value = DefaultValue;
                    Text = DefaultValue.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Text is valid only when the box is not flagged empty and, with leading zeros removed, it
        /// parses to a number in MinValue..MaxValue; any parse exception, such as overflow, counts
        /// as invalid.
        /// </summary>
        private bool IsValidText(string text)
        {
            if (!_isEmpty && text.Length > 0)
            {
                try
                {
                    // The first alternative, ^0+, always matches first, so the pattern strips
                    // leading zeros: "007" parses as 7, while text made only of zeros becomes
                    // empty and fails.
                    var val = int.Parse(Regex.Replace(text, @"^0+|^0+[123456789]", ""), CultureInfo.InvariantCulture);
                    if (MinValue <= val && val <= MaxValue)
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            var str = Text;

            if (str.Length > 0)
            {
                try
                {
                    var val = str;
                    if (str != "0")
                    {
                        val = Regex.Replace(str, @"^0+|^0+[123456789]", "");
                        // Text made only of zeros, such as "00", collapses to "0" with the caret
                        // moved back one place; assigning Text re-enters OnTextChanged, which
                        // parses the new text and sets Value, so this pass returns. The branch
                        // below does the same for "05", which becomes "5".
                        if (val == "")
                        {
                            var idx = CaretIndex - 1;
                            this.Text = "0";
                            this.Select(idx, 0);
                            return;
                        }
                        if (val != str)
                        {
                            var idx = CaretIndex - 1;
                            this.Text = val;
                            this.Select(idx, 0);
                            return;
                        }
                    }
                    var ret = int.Parse(val, CultureInfo.InvariantCulture);

                    if (ret < MinValue || MaxValue < ret)
                    {
                        if (IsStrictInputCheck)
                        {
                            // Strict mode undoes the keystroke by cutting one character at each
                            // change offset: with MaxValue 99, typing 5 after "99" gives "995" at
                            // offset 2, and typing it in front gives "599" at offset 0; both
                            // return to "99".
                            foreach (var tc in e.Changes)
                            {
                                if (0 < tc.AddedLength)
                                {
                                    var text = Text;
                                    var newtext = text.Substring(0, tc.Offset);
                                    if (tc.Offset < text.Length - 1)
                                    {
                                        newtext += text.Substring(tc.Offset + 1, text.Length - 1 - tc.Offset);
                                    }
                                    Text = newtext;
                                    Select(tc.Offset, 0);
                                }
                            }

                            // If the cut empties the box, the box is flagged empty and Value takes
                            // EmptyValue; with MinValue 5, typing 3 into a blank box leaves it
                            // blank. Otherwise the shortened text is parsed again.
                            if (Text == "")
                            {
                                _isEmpty = true;
                                ret = EmptyValue;
                            }
                            else
                            {
                                _isEmpty = false;
                                ret = int.Parse(Text, CultureInfo.InvariantCulture);
                            }

                        }
                        else
                        {
                            // Non-strict mode leaves the out-of-range text on screen, sets Value
                            // to DefaultValue and flags the box empty, so LostFocus later clamps
                            // the text through the Value setter.
                            _isEmpty = true;
                            ret = (IsStrictInputCheck) ? EmptyValue : DefaultValue;
                        }
                    }
                    else
                    {
                        _isEmpty = false;
                    }

                    Value = ret;
                }
                catch
                {
                    _isEmpty = false;
                    // A parse failure, such as a number beyond int range, falls back to MinValue
                    // in strict mode and to DefaultValue otherwise.
                    Value = (IsStrictInputCheck) ? MinValue : DefaultValue;
                }
            }
            else
            {
                // A cleared box takes EmptyValue in strict mode and DefaultValue otherwise.
                _isEmpty = true;
                Value = (IsStrictInputCheck) ? EmptyValue : DefaultValue;
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Plain digits from either row, Backspace, Delete, Tab, Return, Left and Right pass
            // untouched when Shift is not held; any other key, or one of these with Shift, goes to
            // the else branch.
            if (((Key.D0 <= e.Key && e.Key <= Key.D9) ||   //alpha value
                (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9) ||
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
                if (!SuppertKeyUpDown)
                {
                    e.Handled = true;
                    return;
                }

                if (Key.Up == e.Key)
                {
                    // The range test uses the parsed text, but the step starts from Value; text
                    // that does not parse or is out of range resets Value and Text to
                    // DefaultValue. With MinValue 1, MaxValue 10 and Value 10, Up gives 1 under
                    // CanLoop and stays at 10 otherwise.
                    if (!int.TryParse(Text, out int val))
                    {
                        Value = DefaultValue;
                        Text = Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (MinValue <= val && val <= MaxValue)
                    {
                        if (CanLoop)
                        {
                            Value = ((Value + 1) > MaxValue) ? MinValue : Value + 1;
                        }
                        else
                        {
                            Value = ((Value + 1) > MaxValue) ? MaxValue : Value + 1;
                        }
                    }
                    else
                    {
                        Value = DefaultValue;
                        Text = Value.ToString(CultureInfo.InvariantCulture);
                    }
                    this.SelectAll();
                }
                else if (Key.Down == e.Key)
                {
                    // Down mirrors Up: from 1 with MinValue 1 and MaxValue 10, it wraps to 10
                    // under CanLoop and stays at 1 otherwise.
                    if (!int.TryParse(Text, out int val))
                    {
                        Value = DefaultValue;
                        Text = Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (MinValue <= val && val <= MaxValue)
                    {
                        if (CanLoop)
                        {
                            Value = ((Value - 1) < MinValue) ? MaxValue : Value - 1;
                        }
                        else
                        {
                            Value = ((Value - 1) < MinValue) ? MinValue : Value - 1;
                        }
                    }
                    else
                    {
                        Value = DefaultValue;
                        Text = Value.ToString(CultureInfo.InvariantCulture);
                    }
                    this.SelectAll();
                }

                // Each key outside the pass-through set is marked handled, Up and Down after
                // stepping, so keys such as Home, End or letters never reach the box.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marking the right-button release handled keeps the default context menu, with its Paste
        /// item, from opening.
        /// </summary>
        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 値変更
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var numTextBox = obj as NumericTextBox;

            if (e.Property.Name == "Value")
            {
                // Only in-range values are written back to Text, so an out-of-range EmptyValue or
                // DefaultValue leaves the text as it is, such as blank.
                if ((int)e.NewValue >= numTextBox.MinValue && (int)e.NewValue <= numTextBox.MaxValue)
                {
                    numTextBox.Text = numTextBox.Value.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

    }
}
