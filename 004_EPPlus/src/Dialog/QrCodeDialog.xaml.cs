/*
 * Modal dialog that collects text for a QR code. The window sets itself as its own DataContext, so
 * XAML bindings can follow QrText through PropertyChanged. The OK command is allowed through
 * CanExecute only while QrText is non-empty. OK returns DialogResult true, while the close command
 * shuts the window without setting a result.
 */
using System.Windows;
using System.Windows.Input;

namespace EPPlus.Dialog
{
    /// <summary>
    /// QrCodeDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class QrCodeDialog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// One cached args instance is reused on every QrText notification, so a set does not
        /// allocate a new one.
        /// </summary>
        private static readonly System.ComponentModel.PropertyChangedEventArgs QrTextChangedEventArgs =
            new System.ComponentModel.PropertyChangedEventArgs(nameof(QrText));

        private string _qrText = null;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public QrCodeDialog()
        {
            InitializeComponent();
            // QrTextイベントを通知するためにこのクラス内でデータコンテキストをセットする
            this.DataContext = this;
        }

        public string QrText
        {
            get { return _qrText; }
            set
            {
                // String != compares by value, so setting "abc" twice raises PropertyChanged only
                // once.
                if (_qrText != value)
                {
                    _qrText = value;
                    PropertyChanged?.Invoke(this, QrTextChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// OKボタンコマンド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// OKボタンコマンドが可能かチェック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // 文字列がからの場合はOKボタンを使用しない
            e.CanExecute = !string.IsNullOrEmpty(QrText);
        }

        /// <summary>
        /// 閉じるボタンコマンド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // No DialogResult is set here, so ShowDialog returns false when the window closes this
            // way.
            Close();
        }
    }
}
