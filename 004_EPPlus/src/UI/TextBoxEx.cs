/*
 * Extends TextBox with input rules applied to key presses, typed text, IME composition and paste:
 * an allowed-character set from ValidChars, a half-width-only mode, and a length cap measured with
 * StringUtil.GetLength that can show an alert. Its MaxLength hides the base property, and the base
 * cap is kept at 0 while alerts are enabled, so the handlers here enforce the limit; otherwise the
 * base cap mirrors the value. OnPreviewKeyDown checks space and Return, and OnPreviewTextInput
 * checks typed and composed text. The paste handler filters and trims the clipboard text itself,
 * writes it into Text and cancels the default paste. On each Loaded the paste handler is attached
 * and a style that draws HintText while the box is empty is rebuilt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace EPPlus.UI
{
    public class TextBoxEx : TextBox
    {
        public static readonly DependencyProperty HintTextProperty =
            DependencyProperty.Register("HintText", typeof(string), typeof(TextBoxEx),
            new UIPropertyMetadata(null, null));

        public string HintText
        {
            get { return GetValue(HintTextProperty) as string; }
            set { SetValue(HintTextProperty, value); }
        }

        /// <summary>
        /// The string is inserted into a regular-expression character class, so it follows class
        /// syntax: "0-9" means a range, and characters such as ']' or '\' are read as regex syntax.
        /// </summary>
        public static readonly DependencyProperty ValidCharsProperty =
            DependencyProperty.Register("ValidChars", typeof(string), typeof(TextBoxEx),
            new UIPropertyMetadata(null, null));

        public string ValidChars
        {
            get { return GetValue(ValidCharsProperty) as string; }
            set { SetValue(ValidCharsProperty, value); }
        }

        public static readonly DependencyProperty IsZenkakuValidProperty =
            DependencyProperty.Register("IsZenkakuValid", typeof(bool), typeof(TextBoxEx),
            new UIPropertyMetadata(true));

        public bool IsZenkakuValid
        {
            get { return (bool)GetValue(IsZenkakuValidProperty); }
            set { SetValue(IsZenkakuValidProperty, value); }
        }

        /// <summary>
        /// Hides TextBox.MaxLength with a separate property; the base value is what the built-in
        /// TextBox enforces, and it is set in the two callbacks below.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBoxEx),
            new UIPropertyMetadata(0, OnMaxLengthChanged));

        public new int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public static readonly DependencyProperty IsAlertEnabledProperty =
            DependencyProperty.Register("IsAlertEnabled", typeof(bool), typeof(TextBoxEx),
            new UIPropertyMetadata(false, OnIsAlertEnabledChanged));

        public bool IsAlertEnabled
        {
            get { return (bool)GetValue(IsAlertEnabledProperty); }
            set { SetValue(IsAlertEnabledProperty, value); }
        }

        /// <summary>
        /// With alerts enabled the base cap becomes 0, meaning no limit, so the over-length cases
        /// reach the handlers in this class, which cut or block the text and show the alert.
        /// </summary>
        static void OnMaxLengthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var textBox = obj as TextBoxEx;
            ((TextBox)textBox).MaxLength = textBox.IsAlertEnabled ? 0 : (int)e.NewValue;
        }

        /// <summary>
        /// Turning alerts off copies the current MaxLength into the base cap; turning them on
        /// clears the base cap to 0.
        /// </summary>
        static void OnIsAlertEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var textBox = obj as TextBoxEx;
            var isEnabled = (bool)e.NewValue;
            ((TextBox)textBox).MaxLength = isEnabled ? 0 : textBox.MaxLength;
        }

        /// <summary>
        /// The paste handler is added on Loaded and removed on Unloaded, so repeated load and
        /// unload cycles keep a single registration.
        /// </summary>
        public TextBoxEx()
        {
            Loaded += TextBoxEx_Loaded;
            Unloaded += TextBoxEx_Unloaded;
        }

        void TextBoxEx_Loaded(object sender, RoutedEventArgs e)
        {
            DataObject.AddPastingHandler(this, PasteEventHandler);
            SetStyle();
        }

        void TextBoxEx_Unloaded(object sender, RoutedEventArgs e)
        {
            DataObject.RemovePastingHandler(this, PasteEventHandler);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // 全角入力禁止の場合は日本語入力モードを解除する。
            if (!IsZenkakuValid)
            {
                // A Key.ImeProcessed press is still blocked in OnPreviewKeyDown for the case where
                // the IME is switched back on.
                InputMethod.Current.ImeState = InputMethodState.Off;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // 全角入力禁止かつ日本語入力モードの場合のキー入力を抑制する。
            // GotFocusでInputMethodState.Offしているが、IMEバーから日本語入力に変えられてしまうため抑制が必要。
            if (!IsZenkakuValid && e.Key == Key.ImeProcessed)
            {
                e.Handled = true;
            }

            // スペースキー入力の制御。
            if (e.Key == Key.Space)
            {
                if (ValidChars != null && ValidChars != "")
                {
                    // 入力可能文字列にスペースが含まれていない場合は入力を抑制。
                    if (ValidChars.IndexOf(" ", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        e.Handled = true;
                    }
                }
                // Example: with MaxLength 10, a space is blocked once the measured length reaches
                // 10, even if text is selected.
                if (!e.Handled && MaxLength > 0)
                {
                    // This check runs for every space that the ValidChars test lets through.
                    if (EPPlus.Util.StringUtil.GetLength(this.Text) >= MaxLength)
                    {
                        if (IsAlertEnabled)
                        {
                            this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    EPPlus.Util.MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A08);
                                }));
                        }
                        e.Handled = true;
                    }
                }
            }

            // 改行キー入力の制御。
            if (e.Key == Key.Return)
            {
                // A line break is counted as 2 toward the limit; single-line boxes are skipped.
                // Example: with MaxLength 10, a measured length of 9 is blocked because 11 > 10,
                // and a length of 8 is allowed.
                if (MaxLines != 1 && MaxLength > 0 && EPPlus.Util.StringUtil.GetLength(Text) + 2 > MaxLength)
                {
                    if (IsAlertEnabled)
                    {
                        this.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                EPPlus.Util.MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A08);
                            }));
                    }
                    e.Handled = true;
                }
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            var value = e.Text;
            var composition = e.TextComposition as FrameworkTextComposition;

            // 入力文字列のバリデーションチェック。
            if (ValidChars != null && ValidChars != "")
            {
                // 入力文字列が入力可能文字の場合はバリデーションOK。
                var pattern = "^[" + this.ValidChars + "]+$";
                // The pattern requires every character of the input to be in the set; any
                // character outside it rejects the whole input.
                if (System.Text.RegularExpressions.Regex.Matches(value, pattern).Count <= 0)
                {
                    if (composition != null)
                    {
                        // For IME input the composed text is treated as already present in Text at
                        // ResultOffset. Those compLen characters are replaced with the filtered
                        // string. Example: with ValidChars "0-9", the composed text "1a2" is
                        // replaced by "12".
                        var compLen = value.Length;

                        // 最大文字列長の制御用If文で処理が実行できなくなるため、許容外の文字を取り除いた文字列で再初期化する。
                        pattern = "[^" + ValidChars + "]";
                        value = System.Text.RegularExpressions.Regex.Replace(value, pattern, "");
                        var temp = Text;
                        temp = temp.Remove(composition.ResultOffset, compLen);
                        temp = temp.Insert(composition.ResultOffset, value);

                        Text = temp;
                    }

                    // Marking the event handled does not end the method; the length and half-width
                    // checks below still run against e.Text and the current Text.
                    e.Handled = true;
                }
            }

            // 最大文字列長のバリデーションチェック。
            if (MaxLength > 0)
            {
                // 日本語IME入力の場合は文字列置き換え、英語IME入力などはデフォルト機能で制御する。
                if (composition != null)
                {
                    // Only composition input can already have pushed Text past the limit. The
                    // excess is removed from the end of the composed segment. tailLen is the
                    // number of characters that the last deleteLen measured units occupy, and head
                    // is the part of e.Text that is kept. Example: if tailLen is 2 for "efg"
                    // composed at offset 4, head is 1 and the removal at offset 5 drops "fg".
                    if (EPPlus.Util.StringUtil.GetLength(Text) > MaxLength)
                    {
                        var textLen = EPPlus.Util.StringUtil.GetLength(Text);
                        var deleteLen = textLen - MaxLength;
                        try
                        {
                            var tailLen = EPPlus.Util.StringUtil.Substring(this.Text, textLen - deleteLen, deleteLen).Length;
                            var head = e.Text.Length - tailLen;
                            Text = Text.Remove(composition.ResultOffset + head, tailLen);
                            CaretIndex = Math.Max(0, composition.ResultOffset + head);
                        }
                        catch (Exception)
                        {
                            // If trimming by offset fails, the text is cut to MaxLength instead.
                            Text = Text.Remove(EPPlus.Util.StringUtil.Substring(Text, 0, MaxLength).Length);
                        }
                        if (IsAlertEnabled)
                        {
                            this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    EPPlus.Util.MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A08);
                                }));
                        }
                        e.Handled = true;
                    }
                }
                else
                {
                    // 現在の文字列長を計算。
                    var currentLength = EPPlus.Util.StringUtil.GetLength(Text) - EPPlus.Util.StringUtil.GetLength(SelectedText);
                    // 入力文字列の文字列長を計算。
                    var inputLength = EPPlus.Util.StringUtil.GetLength(e.Text);
                    if (currentLength + inputLength > MaxLength)
                    {
                        if (IsAlertEnabled)
                        {
                            this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    EPPlus.Util.MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A08);
                                }));
                        }
                        e.Handled = true;
                        // Returning early skips the half-width check, which is unnecessary once
                        // the input has been rejected.
                        return;
                    }
                }
            }

            // 外字や漢字コードのバリデーションチェック。
            if (!e.Handled && !IsZenkakuValid)
            {
                // IMEで全角チェックを禁止している場合で、入力が半角文字列のみかを確認する。
                String pattern = @"[^\x20-\x7E]";
                if (System.Text.RegularExpressions.Regex.Matches(e.Text, pattern).Count > 0)
                {
                    // バリデーションNGの場合はキャンセル
                    e.Handled = true;
                }
            }
        }

        // ペースト時の入力可能文字と最大文字列長の制御処理
        void PasteEventHandler(object sender, DataObjectPastingEventArgs args)
        {
            // ペーストできるものがあるかを調べる。
            String value = null;
            // The clipboard text is read through a throwaway TextBox with AcceptsReturn, so its
            // Paste applies the standard text conversion and line breaks are kept.
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject != null && dataObject.GetDataPresent(DataFormats.Text))
            {
                var textBox = new System.Windows.Controls.TextBox() { AcceptsReturn = true };
                textBox.Paste();
                value = textBox.Text;
            }

            // クリップボードにペースト可能な文字列がない場合、イベントを終了する。
            if (String.IsNullOrEmpty(value))
            {
                // An empty or non-text clipboard cancels the paste outright.
                args.Handled = true;
                args.CancelCommand();
                return;
            }

            // 入力文字列のバリデーションチェック。
            // 入力文字列のバリデーションチェックより先に実施すると入力可能文字の制御が結果的に実行できなくなるため、
            // バリデーションチェックに合格した文字列を再利用できるように、ここで入力可能文字の制御を行う。
            // 本来ならキャンセルしたいが入力可能文字の制御だけでキャンセルするとWPFの通常操作と異なった動きとなるため、
            // メモリで厳密に実際の文字列への置き替え時と同様の制御を実施している。
            if (ValidChars != null && ValidChars != "")
            {
                // 入力文字列が入力不可の場合は再初期化。
                var pattern = "[^" + this.ValidChars + "]";
                // Unlike typing, pasted text is not rejected as a whole; disallowed characters are
                // dropped and the rest is kept.
                value = System.Text.RegularExpressions.Regex.Replace(value, pattern, "");
            }

            // ここは本来仕様外の入力だが外字や漢字コードのフィルタしないと例外になるので仕方なくフィルタする。
            if (!args.Handled && !IsZenkakuValid)
            {
                // IMEで全角チェックを禁止している場合で、入力が半角文字列のみかを確認する。
                String pattern = @"[^\x20-\x7E]";
                value = System.Text.RegularExpressions.Regex.Replace(value, pattern, "");
            }

            // 最大行数の制御。
            if (MaxLines == 1)
            {
                // 1行固定の場合は改行を取り除く。
                value = value.Replace("\r", "").Replace("\n", "");
            }

            // 最大文字列長の制御。
            // バリデーションチェックより先に実施すると入力可能文字の制御が結果的に実行できなくなるため、
            // バリデーションチェックに合格した文字列を再利用できるように、ここで最大文字列長の制御を行う。
            var currentPosition = SelectionStart;
            // Selected text is excluded because the paste replaces it; delLen below is the room
            // left under MaxLength.
            var beforeLength = EPPlus.Util.StringUtil.GetLength(Text) - EPPlus.Util.StringUtil.GetLength(SelectedText);
            var inputTextLength = EPPlus.Util.StringUtil.GetLength(value);
            var caret = CaretIndex;
            var isOverLength = false;
            if (MaxLength > 0)
            {
                int delLen = MaxLength - beforeLength;
                // Only a text already over the limit cancels the paste; with delLen 0, everything
                // pasted is trimmed away instead.
                if (delLen < 0)
                {
                    args.Handled = true;
                    args.CancelCommand();
                    return;
                }
                // 文字列置き替え後の文字列長が最大文字列長を超える場合は文字列を先頭から最大文字列長を超えない範囲で切り落とす。
                else if (inputTextLength > delLen)
                {
                    // The overflow is cut from the end of the pasted text. Example: with 3 units
                    // of room and "ab\r\ncd", the cut point falls between '\r' and '\n', so head
                    // moves back one and the pair is removed together, leaving "ab".
                    int overLen = inputTextLength - delLen;
                    var tailLen = EPPlus.Util.StringUtil.Substring(value, inputTextLength - overLen, overLen).Length;
                    var head = value.Length - tailLen;
                    if (head > 0 && value[head] == '\n' && value[head-1] == '\r')
                    {
                        head--;
                        tailLen++;
                    }
                    value = value.Remove(head, tailLen);
                    if (IsAlertEnabled && MaxLength > 0)
                    {
                        isOverLength = true;
                    }
                }
            }

            // 文字列を置き換える。
            var temp = Text.Remove(currentPosition, SelectionLength);
            temp = temp.Insert(caret, value);
            this.Text = temp;
            CaretIndex = caret + value.Length;

            // 文字列を置き換えたのでペースト時の文字列置き替えを禁止する。
            args.Handled = true;
            args.CancelCommand();

            // 最大文字列長を超えた場合はエラーメッセージを表示する。
            if (isOverLength)
            {
                // The alert is queued on the dispatcher so that it appears after the paste
                // handling has finished.
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        EPPlus.Util.MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A08);
                    }));
            }
        }

        void SetStyle()
        {
            // FindResource throws if "TextBoxExStyle" cannot be found; the new style is based on
            // it and adds the hint triggers.
            var orgStyle = this.FindResource("TextBoxExStyle") as Style;
            var style = new Style(typeof(TextBoxEx), orgStyle);

            // HintText is read only when the style is built on Loaded, so a later change shows at
            // the next load.
            if (HintText != null && HintText != "")
            {
              const string transparentBlack = "#00000000";
              const string mistyGray = "#FFA0A0A0";

              var brush = new VisualBrush();

              var sp = new StackPanel() { Orientation = Orientation.Horizontal };
              // The transparent border with a right thickness of 8 only adds space before the hint
              // text.
              var border = new Border() { BorderBrush = new SolidColorBrush(
                      (Color)System.Windows.Media.ColorConverter.ConvertFromString(transparentBlack)),
                  BorderThickness = new Thickness(0, 0, 8, 0) };
              var tb = new TextBlock()
              {
                  Foreground = new SolidColorBrush(
                      (Color)System.Windows.Media.ColorConverter.ConvertFromString(mistyGray)),
                  FontFamily = EPPlus.Util.FontUtil.DefaultFontFamily,
                  FontSize = 12,
                  Text = HintText,
              };
              sp.Children.Add(border);
              sp.Children.Add(tb);

              brush.Visual = sp;
              // Stretch.None keeps the hint at its natural size, aligned left and centered
              // vertically.
              brush.Stretch = Stretch.None;
              brush.AlignmentX = AlignmentX.Left;
              brush.AlignmentY = AlignmentY.Center;

              // Two triggers cover both an empty string and null Text, since either can mean an
              // empty box.
              var trigger = new Trigger();
              trigger.Property = TextProperty;
              trigger.Value = string.Empty;
              trigger.Setters.Add(new Setter(BackgroundProperty, brush));
              style.Triggers.Add(trigger);

              trigger = new Trigger();
              trigger.Property = TextProperty;
              trigger.Value = null;
              trigger.Setters.Add(new Setter(BackgroundProperty, brush));
              style.Triggers.Add(trigger);
            }

            // Assigning the style replaces any Style set on the instance each time the control
            // loads.
            this.Style = style;
        }
    }
}
