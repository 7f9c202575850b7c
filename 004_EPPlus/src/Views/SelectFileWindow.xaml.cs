using System.Windows;

namespace EPPlus.Views
{
    /// <summary>
    /// エディタから写真を選ぶウィンドウ。選んだ写真は SelectedImageItems に入る
    /// </summary>
    public partial class SelectFileWindow : Window
    {
        public SelectFileWindow()
        {
            InitializeComponent();
            SelectFileFrame.Navigate(new SelectFilePage());
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
