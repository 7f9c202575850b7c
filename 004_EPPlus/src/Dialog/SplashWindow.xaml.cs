/*
 * Shows startup progress. Setting ProgressValue raises PropertyChanged for bindings and then pumps
 * the dispatcher, so the window can repaint while the caller keeps the UI thread busy. The
 * lifecycle methods only write log entries.
 */
using EPPlus.Util;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EPPlus.Dialog
{
    /// <summary>
    /// SplashWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SplashWindow : Window, INotifyPropertyChanged
    {
        private double _progressValue=0;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private LogUtil _logUtil = LogUtil.GetInstance();
        public SplashWindow()
        {
            _logUtil.I("S");
            InitializeComponent();
            _logUtil.I("E");
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            _logUtil.I("S");
            base.OnSourceInitialized(e);
            _logUtil.I("E");
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            _logUtil.I("");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("");
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            _logUtil.I("");
        }

        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                this._progressValue = value;
                this.NotifyPropertyChanged("ProgressValue");
                DoEvents();
            }
        }

        /// <summary>
        /// Pushes a nested dispatcher frame that runs until ExitFrames, queued at Background
        /// priority, ends it. Pending work of higher priority, such as rendering and input, is
        /// therefore processed first.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Ends the nested frame pushed by DoEvents; it returns null because
        /// DispatcherOperationCallback requires a return value.
        /// </summary>
        public object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }
    }
}
