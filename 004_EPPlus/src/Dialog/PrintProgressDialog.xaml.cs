/*
 * Runs a caller-supplied async print job in a modal window and shows a spinning progress graphic
 * until the job finishes. On Loaded, the window starts the animation and awaits the OnExecute
 * delegate with the shared PrintManager. The delegate's bool becomes DialogResult, then the window
 * closes, and Closing stops the animation. The cancel button's enabled state follows
 * PrintManager.IsCancelable, and clicking it only sets flags on that manager.
 */
using EPPlus.Data;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EPPlus.Dialog
{
    /// <summary>
    /// PrintProgressDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PrintProgressDialog : Window
    {
        public static RoutedCommand DoNothingCommand = new RoutedCommand();

        /// <summary>
        /// Replaced by each StartProgressAnimation, so StopProgressAnimation always acts on the
        /// storyboard started last; the initial empty one covers a close before any start.
        /// </summary>
        private Storyboard storyboard = new Storyboard();

        private OnExecute _onExecute;
        private PrintManager _printManager;

        public PrintProgressDialog(OnExecute onExecute, PrintManager printManager)
        {
            InitializeComponent();

            _onExecute = onExecute;
            // The cancel button's IsEnabled is bound one-way to IsCancelable on this same manager
            // instance, so the dialog and the job share its state.
            _printManager = printManager;

            Loaded += Window_Loaded;
            Closing += Window_Closing;

            //
            // バインディング
            //
            CancelButton.SetBinding(
                IsEnabledProperty, new System.Windows.Data.Binding() {
                    Source = _printManager,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("IsCancelable"),
                });
        }

        /// <summary>
        /// Setting DialogResult requires the window to have been shown with ShowDialog; an
        /// exception from the delegate escapes this async void handler before DialogResult is set.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartProgressAnimation();

            bool result = false;
            // With no delegate the result stays false and the dialog closes right after loading.
            if (_onExecute != null)
            {
                result = await _onExecute(_printManager);
            }
            DialogResult = result;

            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            StopProgressAnimation();
        }

        private void StartProgressAnimation()
        {
            var toAnimation = new DoubleAnimation();
            Storyboard.SetTarget(toAnimation, AnimationPath);
            // Assumes AnimationPath's RenderTransform is a RotateTransform; with no From, the
            // angle goes from its current value to 360 every 1200 ms.
            Storyboard.SetTargetProperty(toAnimation, new PropertyPath("(Path.RenderTransform).(RotateTransform.Angle)"));
            toAnimation.To = 360;
            toAnimation.Duration = TimeSpan.FromMilliseconds(1200);
            toAnimation.RepeatBehavior = RepeatBehavior.Forever;

            storyboard = new Storyboard();
            storyboard.Children.Add(toAnimation);
            // Passing true makes the storyboard controllable, which Stop in StopProgressAnimation
            // needs.
            storyboard.Begin(AnimationPath, true);
        }

        private void StopProgressAnimation()
        {
            storyboard.Stop(AnimationPath);
            storyboard.Remove();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var pm = _printManager;
            // Only raises the flag; ending the work is up to code that reads IsCanceled. Clearing
            // IsCancelable disables this button through the binding, so it cannot be clicked
            // twice.
            pm.IsCanceled = true;
            pm.IsCancelable = false;
        }

        private void DoNothing(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// The returned bool is assigned to the dialog's DialogResult.
        /// </summary>
        public delegate Task<bool> OnExecute(PrintManager printManager);
    }
}
