/*
 * Shows a modal WPF message dialog whose look comes from an implicit style and template that must
 * provide elements named YesButton, NoButton, CancelButton, AccessoryCanvas and
 * ConfNotDisplayAnymoreCheckBox. Each static Show overload builds a window through
 * CreateMassageBox, blocks in ShowDialog and then reads Result, and one overload also reads
 * NotifyAgain. While the window is open, OnSourceInitialized trims the system menu and hooks
 * button clicks, and MeasureOverride shows the right buttons and optional parts on each measure
 * pass. Button_Click records the choice and closes the window, and OnClosed fills in Cancel and
 * the checkbox state before Show reads them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.Dialog
{
    /// <summary>
    /// カスタムメッセージボックス
    /// </summary>
    public class CustomMessageBox : Window
    {
        #region DependencyProperty

        /// <summary>
        /// DependencyProperty：Message
        /// </summary>
        public static readonly DependencyProperty MessageProperty
            = DependencyProperty.Register("Message", typeof(string), typeof(CustomMessageBox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// DependencyProperty：Result
        /// </summary>
        public static readonly DependencyProperty ResultProperty
            = DependencyProperty.Register("Result", typeof(MessageBoxResult), typeof(CustomMessageBox), new PropertyMetadata(MessageBoxResult.None));

        /// <summary>
        /// DependencyProperty：NotifyAgainProperty
        /// </summary>
        public static readonly DependencyProperty NotifyAgainProperty
            = DependencyProperty.Register("NotifyAgain", typeof(bool), typeof(CustomMessageBox), new PropertyMetadata(true));

        /// <summary>
        /// DependencyProperty：ボタングリッドのスタイル
        /// </summary>
        public static readonly DependencyProperty ButtonGridStyleProperty
            = DependencyProperty.Register("ButtonGridStyle", typeof(Style), typeof(CustomMessageBox), new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty：ボタンのスタイル
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty
            = DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(CustomMessageBox), new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty：MessageTextのスタイル
        /// </summary>
        public static readonly DependencyProperty MessageTextBlockStyleProperty
            = DependencyProperty.Register("MessageTextBlockStyle", typeof(Style), typeof(CustomMessageBox), new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty：再度、通知しないチェックボックスのスタイル
        /// </summary>
        public static readonly DependencyProperty MessageCheckBoxStyleProperty
            = DependencyProperty.Register("MessageCheckBoxStyle", typeof(Style), typeof(CustomMessageBox), new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty：はいボタンのテキスト
        /// </summary>
        public static readonly DependencyProperty YesButtonTextProperty
            = DependencyProperty.Register("YesButtonText", typeof(string), typeof(CustomMessageBox), new PropertyMetadata("Yes"));

        /// <summary>
        /// DependencyProperty：いいえボタンのテキスト
        /// </summary>
        public static readonly DependencyProperty NoButtonTextProperty
            = DependencyProperty.Register("NoButtonText", typeof(string), typeof(CustomMessageBox), new PropertyMetadata("No"));

        /// <summary>
        /// DependencyProperty：Cancelボタンのテキスト
        /// </summary>
        public static readonly DependencyProperty CancelButtonTextProperty
            = DependencyProperty.Register("CancelButtonText", typeof(string), typeof(CustomMessageBox), new PropertyMetadata("Cancel"));

        /// <summary>
        /// Constructor
        /// </summary>
        static CustomMessageBox()
        {
            //  暗黙的スタイルが効くために必要
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomMessageBox), new FrameworkPropertyMetadata(typeof(CustomMessageBox)));
        }

        #endregion

        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            // Message defaults to an empty string; CreateMassageBox copies messageBoxText here
            // unchanged, so a null argument is stored as null.
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Result
        /// </summary>
        public MessageBoxResult Result
        {
            // Result starts as None and is written only by Button_Click and OnClosed, so once
            // ShowDialog returns it is Yes, No or Cancel; the protected setter keeps callers from
            // presetting it.
            get { return (MessageBoxResult)GetValue(ResultProperty); }
            protected set { SetValue(ResultProperty, value); }
        }

        /// <summary>
        /// NotifyAgain
        /// </summary>
        public bool NotifyAgain
        {
            // NotifyAgain defaults to true and is written only in OnClosed, and only when the
            // checkbox is enabled, as the inverse of its checked state.
            get { return (bool)GetValue(NotifyAgainProperty); }
            protected set { SetValue(NotifyAgainProperty, value); }
        }

        /// <summary>
        /// ボタングリッドのスタイル
        /// </summary>
        public Style ButtonGridStyle
        {
            get { return (Style)GetValue(ButtonGridStyleProperty); }
            set { SetValue(ButtonGridStyleProperty, value); }
        }

        /// <summary>
        /// ボタンのスタイル
        /// </summary>
        public Style ButtonStyle
        {
            // CustomMessageBox_Loaded always overwrites this from the application resources, so a
            // value set before the window loads does not survive.
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        /// <summary>
        /// MessageTextのスタイル
        /// </summary>
        public Style MessageTextBlockStyle
        {
            get { return (Style)GetValue(MessageTextBlockStyleProperty); }
            set { SetValue(MessageTextBlockStyleProperty, value); }
        }

        /// <summary>
        /// 再度、通知しないチェックボックスのスタイル
        /// </summary>
        public Style MessageCheckBoxStyle
        {
            get { return (Style)GetValue(MessageCheckBoxStyleProperty); }
            set { SetValue(MessageCheckBoxStyleProperty, value); }
        }

        /// <summary>
        /// はいのテキスト
        /// </summary>
        public string YesButtonText
        {
            // Defaults to Yes; this text labels YesButton for every button set, including OK and
            // OKCancel, where YesButton is the OK choice.
            get => (string)GetValue(YesButtonTextProperty);
            set => SetValue(YesButtonTextProperty, value);
        }

        /// <summary>
        /// いいえのテキスト
        /// </summary>
        public string NoButtonText
        {
            get { return (string)GetValue(NoButtonTextProperty); }
            set { SetValue(NoButtonTextProperty, value); }
        }

        /// <summary>
        /// Cancelのテキスト
        /// </summary>
        public string CancelButtonText
        {
            // Defaults to Cancel; it comes from buttonText[1] for OKCancel but from buttonText[2]
            // for YesNoCancel.
            get { return (string)GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        /// <summary>
        /// MessageBoxButton
        /// </summary>
        private MessageBoxButton MessageBoxButton { get; set; }

        /// <summary>
        /// 再度、通知しないチェックボックスの表示有無
        /// </summary>
        private bool IsConfNotDisplayAnymore { get; set; }

        /// <summary>
        /// 表示用アクセサリキャンバス
        /// </summary>
        private Canvas displayAccessoryCanvas { get; set; }

        #region Show

        /// <summary>
        /// OKボタンとメッセージのみのダイアログの表示
        /// </summary>
        /// <param name="messageBoxText">表示するメッセージ文字列</param>
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            // An empty caption gives an untitled window; the call chain ends in the five-argument
            // overload with MessageBoxButton.OK and no custom texts.
            return Show(owner, messageBoxText, string.Empty);
        }

        /// <summary>
        /// OKボタンのみのダイアログを表示します
        /// </summary>
        /// <param name="messageBoxText">表示するメッセージ文字列</param>
        /// <param name="caption">ダイアログ ウィンドウに表示する文字。</param>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            return Show(owner, messageBoxText, caption, MessageBoxButton.OK);
        }

        /// <summary>
        /// ボタンの組み合わせを 制御してダイアログを表示します。
        /// </summary>
        /// <param name="messageBoxText">表示するメッセージ文字列</param>
        /// <param name="caption">ダイアログ ウィンドウに表示する文字。</param>
        /// <param name="messageBoxButton">ダイアログ ウィンドウに表示するボタン。</param>
        /// <returns>ユーザーが [OK] をクリックした場合、MessageBoxResult.OK 値を返します。</returns>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton messageBoxButton)
        {
            // Passing null for buttonText keeps the default Yes, No and Cancel labels.
            return Show(owner, messageBoxText, caption, messageBoxButton, null);
        }

        /// <summary>
        /// ボタンの組み合わせとボタンに表示するメッセージを 制御してダイアログを表示します。
        /// </summary>
        /// <param name="messageBoxText">表示するメッセージ文字列</param>
        /// <param name="caption">ダイアログ ウィンドウに表示する文字。</param>
        /// <param name="messageBoxButton">ダイアログ ウィンドウに表示するボタン。</param>
        /// <param name="buttonText">ダイアログ ウィンドウに表示するボタンのテキスト</param>
        /// <returns>ユーザーが [OK] をクリックした場合、MessageBoxResult.OK 値を返します。</returns>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton messageBoxButton, string[] buttonText)
        {
            // A five-argument call binds to this overload rather than to the ones with optional
            // parameters, because C# prefers the candidate that needs no default values.
            CustomMessageBox msgBox = CreateMassageBox(owner, messageBoxText, caption, messageBoxButton, buttonText);
            // ShowDialog blocks until Button_Click sets DialogResult or the user closes the
            // window; OnClosed has run by then, so Result is never None here.
            msgBox.ShowDialog();
            return msgBox.Result;
        }

        /// <summary>
        /// 再度、通知しないチェックボックスを持ったダイアログの表示
        /// </summary>
        /// <param name="messageBoxText">表示するメッセージ文字列</param>
        /// <param name="caption">ダイアログ ウィンドウに表示する文字。</param>
        /// <param name="messageBoxButton">ダイアログ ウィンドウに表示するボタン。</param>
        /// <param name="buttonText">ダイアログ ウィンドウに表示するボタンのテキスト</param>
        /// <param name="isConfNotDisplayAnymore">[再度、表示しないを促す]チェックボックスの有無</param>
        public static Tuple<MessageBoxResult, bool> Show(Window owner, string messageBoxText, string caption, MessageBoxButton messageBoxButton, string[] buttonText, bool isConfNotDisplayAnymore = false)
        {
            // This overload is chosen only when the sixth argument is a bool; ControlSettings
            // shows the checkbox only when that bool is true.
            CustomMessageBox msgBox = CreateMassageBox(owner, messageBoxText, caption, messageBoxButton, buttonText, isConfNotDisplayAnymore);
            msgBox.ShowDialog();

            // Without the checkbox, NotifyAgain is not read and true is returned, so the second
            // item means "keep showing" in both cases.
            if (isConfNotDisplayAnymore)
            {
                return new Tuple<MessageBoxResult, bool>(msgBox.Result, msgBox.NotifyAgain);
            }
            else
            {
                return new Tuple<MessageBoxResult, bool>(msgBox.Result, true);
            }
        }

        /// <summary>
        /// アクセサリガジェットを持ったダイアログの表示
        /// </summary>
        /// <param name="messageBoxText">表示するメッセージ文字列</param>
        /// <param name="caption">ダイアログ ウィンドウに表示する文字。</param>
        /// <param name="messageBoxButton">ダイアログ ウィンドウに表示するボタン。</param>
        /// <param name="buttonText">ダイアログ ウィンドウに表示するボタンのテキスト</param>
        /// <param name="accessoryCanvas">アクセサリキャンバス</param>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton messageBoxButton, string[] buttonText, Canvas accessoryCanvas = null)
        {
            // The accessory canvas is only stored here; ControlSettings moves it into the
            // template's AccessoryCanvas during measure. A null accessoryCanvas gives the same
            // dialog as the five-argument overload.
            CustomMessageBox msgBox = CreateMassageBox(owner, messageBoxText, caption, messageBoxButton, buttonText, false, accessoryCanvas);
            msgBox.ShowDialog();
            return msgBox.Result;
        }

        /// <summary>
        /// CustomMessageBox作成
        /// </summary>
        private static CustomMessageBox CreateMassageBox(Window owner, string messageBoxText, string caption, MessageBoxButton messageBoxButton, string[] buttonText, bool isConfNotDisplayAnymore = false, Canvas accessoryCanvas = null)
        {
            // The private MessageBoxButton, IsConfNotDisplayAnymore and displayAccessoryCanvas are
            // set before the window is shown because OnSourceInitialized, MeasureOverride and
            // OnClosed read them. A null caption becomes an empty title.
            CustomMessageBox msgBox = new CustomMessageBox
            {
                Owner = owner,
                Title = (caption != null) ? caption : "",
                Message = messageBoxText,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                MessageBoxButton = messageBoxButton,
                IsConfNotDisplayAnymore = isConfNotDisplayAnymore,
                displayAccessoryCanvas = accessoryCanvas
            };

            // buttonText is mapped by position for each button set: extra entries are ignored and
            // missing ones keep their defaults. For example, OKCancel with {"Save"} labels
            // YesButton Save and keeps Cancel, and YesNoCancel with {"A","B","C","D"} gives A, B
            // and C and drops D.
            if (buttonText != null)
            {
                // For OK only the first entry is used, because YesButton draws the OK choice.
                if (messageBoxButton == MessageBoxButton.OK)
                {
                    if (buttonText.Length >= 1)
                    {
                        msgBox.YesButtonText = buttonText[0];
                    }
                }
                else if (messageBoxButton == MessageBoxButton.OKCancel)
                {
                    // The second entry goes to Cancel, not No, because OKCancel hides NoButton.
                    if (buttonText.Length >= 1)
                    {
                        msgBox.YesButtonText = buttonText[0];
                    }
                    if (buttonText.Length >= 2)
                    {
                        msgBox.CancelButtonText = buttonText[1];
                    }
                }
                else if (messageBoxButton == MessageBoxButton.YesNo)
                {
                    if (buttonText.Length >= 1)
                    {
                        msgBox.YesButtonText = buttonText[0];
                    }
                    if (buttonText.Length >= 2)
                    {
                        msgBox.NoButtonText = buttonText[1];
                    }
                }
                else if (messageBoxButton == MessageBoxButton.YesNoCancel)
                {
                    // All three labels are taken in Yes, No, Cancel order.
                    if (buttonText.Length >= 1)
                    {
                        msgBox.YesButtonText = buttonText[0];
                    }
                    if (buttonText.Length >= 2)
                    {
                        msgBox.NoButtonText = buttonText[1];
                    }
                    if (buttonText.Length >= 3)
                    {
                        msgBox.CancelButtonText = buttonText[2];
                    }
                }
            }
            return msgBox;
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public CustomMessageBox()
        {
            // Loaded is wired here so the default-button setup runs after the template is applied;
            // before that, GetTemplateChild finds nothing.
            Loaded += new RoutedEventHandler(CustomMessageBox_Loaded);
        }

        #region Event

        /// <summary>
        /// Loadedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CustomMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Indexing the application resources with a missing key yields null, and the as cast
            // yields null for an entry that is not a Style, so ButtonStyle can end up null.
            ButtonStyle = System.Windows.Application.Current.Resources["ButtonBaseStyle"] as Style;

            //  ボタンのIsDefaultをtrueに
            Button yesButton = this.GetTemplateChild("YesButton") as Button;
            // IsDefault makes Enter click YesButton, and Focus gives it keyboard focus; a template
            // without YesButton skips both.
            if (yesButton != null)
            {
                yesButton.IsDefault = true;
                yesButton.Focus();
            }
        }

        #endregion

        /// <summary>
        /// ソースが初期化されるタイミングで通るイベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base runs first so the window source is set up before the WindowHelper calls
            // below are made on this window.
            base.OnSourceInitialized(e);

            WindowHelper.RemoveIcon(this);
            WindowHelper.DeleteSystemMenu(this, SysCommand.SC_RESTORE);
            WindowHelper.DeleteSystemMenu(this, SysCommand.SC_SIZE);
            WindowHelper.DeleteSystemMenu(this, SysCommand.SC_MINIMIZE);
            WindowHelper.DeleteSystemMenu(this, SysCommand.SC_MAXIMIZE);
            // Only the YesNo set also passes SC_CLOSE, HandledAltF4 and the value 1 to
            // WindowHelper; the other sets keep their close path, which OnClosed turns into
            // Cancel.
            if (MessageBoxButton == MessageBoxButton.YesNo)
            {
                WindowHelper.DeleteSystemMenu(this, SysCommand.SC_CLOSE);
                WindowHelper.HandledAltF4(this);
                WindowHelper.DeleteSystemMenu(this, 1);
            }

            // Click is a bubbling routed event, so this one window-level handler receives clicks
            // from every button in the template; SourceInitialized fires once per window, so the
            // handler is added once.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(Button_Click));
        }

        /// <summary>
        /// 測定値修正処理
        /// </summary>
        /// <param name="availableSize">制約サイズ</param>
        /// <returns>実態サイズ</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Button visibility and optional parts are reapplied on every measure pass, before the
            // base measure, so collapsed buttons take no space in that pass. Both steps return
            // early until a template exists, and ControlSettings guards against adding the
            // accessory twice.
            ApplyButtonSettings();
            ControlSettings();
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// ダイアログボタンの表示設定
        /// </summary>
        private void ApplyButtonSettings()
        {
            // Without a template there are no named buttons to look up.
            if (Template == null)
            {
                return;
            }

            // FindName searches the names inside this window's applied template, so these are the
            // template's parts, not logical children of the window.
            Button yesButton = this.Template.FindName("YesButton", this) as Button;
            Button noButton = this.Template.FindName("NoButton", this) as Button;
            Button cancelButton = this.Template.FindName("CancelButton", this) as Button;

            if (MessageBoxButton == MessageBoxButton.OKCancel)
            {
                yesButton.Visibility = Visibility.Visible;
                noButton.Visibility = Visibility.Collapsed;
                cancelButton.Visibility = Visibility.Visible;
                return;
            }
            else if (MessageBoxButton == MessageBoxButton.YesNo)
            {
                yesButton.Visibility = Visibility.Visible;
                noButton.Visibility = Visibility.Visible;
                cancelButton.Visibility = Visibility.Collapsed;
                return;
            }
            else if (MessageBoxButton == MessageBoxButton.YesNoCancel)
            {
                yesButton.Visibility = Visibility.Visible;
                noButton.Visibility = Visibility.Visible;
                cancelButton.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                //  OK または不正指定の場合
                MessageBoxButton = MessageBoxButton.OK;

                // Any other value, including OK, shows only YesButton; the line above resets
                // MessageBoxButton to OK, so later reads see OK instead of the value that was
                // passed in.
                yesButton.Visibility = Visibility.Visible;
                noButton.Visibility = Visibility.Collapsed;
                cancelButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// ダイアログコントロールの表示設定
        /// </summary>
        private void ControlSettings()
        {
            if (Template == null)
            {
                return;
            }
            //  アクセサリキャンバスの配置
            if (this.displayAccessoryCanvas != null)
            {
                Canvas accessoryCanvas = GetAccessoryCanvas();
                if (accessoryCanvas != null)
                {
                    displayAccessoryCanvas.UpdateLayout();
                    accessoryCanvas.Visibility = Visibility.Visible;
                    // The host canvas copies the supplied canvas's Width and Height; when those
                    // are unset they are NaN, so the host sizes itself automatically.
                    accessoryCanvas.Width = displayAccessoryCanvas.Width;
                    accessoryCanvas.Height = displayAccessoryCanvas.Height;
                    // This runs on every measure pass, and an element can have only one parent
                    // panel, so the canvas is added only the first time.
                    if (!accessoryCanvas.Children.Contains(displayAccessoryCanvas))
                    {
                        accessoryCanvas.Children.Add(displayAccessoryCanvas);
                    }
                }
            }
            //  再度、表示しないチェックボックス
            if (IsConfNotDisplayAnymore)
            {
                // Only Visible is ever set here, so when the option is off the checkbox keeps
                // whatever visibility the template gives it.
                CheckBox confNotDispAnymoreCheckBox = GetConfNotDisplayAnymoreCheckBox();
                if (confNotDispAnymoreCheckBox != null)
                {
                    confNotDispAnymoreCheckBox.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Button_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the element that raised Click; a non-Button source, or a button
            // with any other name, leaves Result and DialogResult unchanged.
            Button button = e.OriginalSource as Button;
            if (button == null)
            {
                return;
            }

            // YesButton yields Yes for every button set, so OK and OKCancel callers receive Yes
            // rather than OK.
            if (button.Name == "YesButton")
            {
                this.Result = MessageBoxResult.Yes;
                // Setting DialogResult on a window shown with ShowDialog closes it and leads to
                // OnClosed; Show returns Result and ignores the ShowDialog return value.
                DialogResult = true;
            }
            else if (button.Name == "NoButton")
            {
                this.Result = MessageBoxResult.No;
                DialogResult = true;
            }
            else if (button.Name == "CancelButton")
            {
                this.Result = MessageBoxResult.Cancel;
                // A DialogResult of false also closes the window, the same as true.
                DialogResult = false;
            }
        }

        /// <summary>
        /// Closedイベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Result is still None when the window was closed without one of the three buttons,
            // for example from the title bar; it is turned into Cancel so Show never returns None.
            if (Result == MessageBoxResult.None)
            {
                //  ボタンを押さずに閉じられた場合
                this.Result = MessageBoxResult.Cancel;
            }

            //  再度、表示しないチェックボックス条件時
            if (IsConfNotDisplayAnymore)
            {
                // The checkbox is read at close, so its final state counts: an IsChecked of null
                // or false gives NotifyAgain true, and only a checked box gives false.
                CheckBox confNotDispAnymoreCheckBox = GetConfNotDisplayAnymoreCheckBox();
                if (confNotDispAnymoreCheckBox != null)
                {
                    this.NotifyAgain = !(confNotDispAnymoreCheckBox.IsChecked == true);
                }
            }
        }

        /// <summary>
        /// アクセサリキャンバス（コントロール）の取得
        /// </summary>
        /// <returns>AccessoryCanvas</returns>
        private Canvas GetAccessoryCanvas()
        {
            // Returns null when the template has no element with that name or the element is not a
            // Canvas, and callers check for null; Template must already be set.
            return this.Template.FindName("AccessoryCanvas", this) as Canvas;
        }

        /// <summary>
        /// 再度、表示しないチェックボックス（コントロール）の取得
        /// </summary>
        /// <returns>NotDisplayAnymoreCheckBox</returns>
        private CheckBox GetConfNotDisplayAnymoreCheckBox()
        {
            // Uses the same lookup for the checkbox; ControlSettings and OnClosed both call it, so
            // the element that is shown is the same one that is read.
            return this.Template.FindName("ConfNotDisplayAnymoreCheckBox", this) as CheckBox;
        }
    }
}
