using EPPlus.Data;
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

            // SelectFilePage's Loaded clears the chosen template, which the open editor still uses,
            // so it is put back when the window closes.
            TemplateFileInfo templateFileInfo = TemplateFileInfo.GetInstance();
            TemplateFile templateFile = templateFileInfo.TemplateFile;
            TemplateId templateJsonInfo = templateFileInfo.TemplateJsonInfo;
            Closed += (s, e) =>
            {
                templateFileInfo.TemplateFile = templateFile;
                templateFileInfo.TemplateJsonInfo = templateJsonInfo;
            };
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
