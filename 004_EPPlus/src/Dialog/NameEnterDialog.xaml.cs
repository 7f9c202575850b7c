/*
 * Modal dialog for entering a name. NameText is a dependency property whose change callback
 * enables OkButton only while the text is non-empty. The OK and Cancel handlers set DialogResult
 * to true or false and then close the window, so a caller that opened it with ShowDialog can read
 * the result and then NameText.
 */
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.Dialog
{
    /// <summary>
    /// NameEnterDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class NameEnterDialog : Window
    {
        /// <summary>
        /// The default is an empty string, and WPF runs the change callback only on real changes,
        /// so nothing here sets OkButton's state before the first edit.
        /// </summary>
        public static readonly DependencyProperty NameTextProperty = DependencyProperty.Register(
            nameof(NameText),
            typeof(string),
            typeof(NameEnterDialog),
            new FrameworkPropertyMetadata(string.Empty, OnNameTextPropertyChanged));

        public string NameText
        {
            get { return (string)GetValue(NameTextProperty); }
            set { SetValue(NameTextProperty, value); }
        }

        /// <summary>
        /// NameTextプロパティ変更時
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnNameTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and registered for NameEnterDialog only, so d is always this
            // dialog.
            var dialog = d as NameEnterDialog;
            var value = (string)e.NewValue;
            // NULLまたはからの場合はOKボタン無効
            dialog.OkButton.IsEnabled = !string.IsNullOrEmpty(value);
        }

        public NameEnterDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OKボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // True tells the ShowDialog caller to accept NameText.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// キャンセルボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // False tells the ShowDialog caller to discard any entered text.
            DialogResult = false;
            Close();
        }
    }
}
