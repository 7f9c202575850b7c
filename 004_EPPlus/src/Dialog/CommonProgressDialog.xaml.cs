/*
 * A modal dialog that, once loaded, runs a caller-supplied async function with a progress reporter
 * and a cancellation token. It then closes with the function's result as DialogResult, or false if
 * the function throws, including when it is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EPPlus.Dialog
{
    public partial class CommonProgressDialog : Window
    {

        public static RoutedCommand DoNothingCommand = new RoutedCommand();

        // Message
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register
        (
            "Message", typeof(string), typeof(CommonProgressDialog), new PropertyMetadata(string.Empty)
        );

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// One progress report: the progress bar value and whether the Cancel button should be
        /// enabled.
        /// </summary>
        public class ProgressInfo
        {
            public int Value { get; private set; }
            public bool IsCancelable { get; private set; }
            public ProgressInfo(int value, bool isCancelable = true)
            {
                this.Value = value;
                this.IsCancelable = isCancelable;
            }
        }
        /// <summary>
        /// The function is supplied to the constructor and runs once, from Window_Loaded.
        /// </summary>
        private Func<Port.IProgress<ProgressInfo>, CancellationToken, Task<bool>> _func = null;
        private CancellationTokenSource _cts = null;

        public CommonProgressDialog(Func<Port.IProgress<ProgressInfo>, CancellationToken, Task<bool>> func)
        {
            InitializeComponent();

            DataContext = this;

            _cts = new CancellationTokenSource();
            _func = func;

            Loaded += Window_Loaded;
        }

        private void DoNothing(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each report moves the progress bar and enables or disables Cancel, so the
                // function can block cancellation during steps that must finish.
                var pro = new Port.Progress<ProgressInfo>((info) =>
                {
                    this.progressBar.Value = info.Value;
                    this.CancelButton.IsEnabled = info.IsCancelable;
                });

                // The token lets the function stop early after Cancel; it is up to the function to
                // observe it.
                var result = await this._func(pro, this._cts.Token);
                this.DialogResult = result;
            }
            catch (OperationCanceledException)
            {
                this.DialogResult = false;
            }
            catch (Exception)
            {
                this.DialogResult = false;
            }

            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only signals the token and disables itself; the dialog closes when the
            // function returns or throws.
            this._cts.Cancel();
            this.CancelButton.IsEnabled = false;
        }
    }
}
