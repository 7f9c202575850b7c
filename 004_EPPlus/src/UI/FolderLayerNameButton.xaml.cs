/*
 * A UserControl for one breadcrumb segment. It carries a display name, a folder path and a depth
 * as dependency properties, plus a FolderName kept in an ordinary field. The constructor wires the
 * inner button's Click to a handler that re-raises it as FolderNameButtonClicked, with this
 * control as sender. A listener can therefore read FolderPath and Depth straight from the sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EPPlus.UI
{
    /// <summary>
    /// FolderLayerNameButton.xaml の相互作用ロジック
    /// </summary>
    public partial class FolderLayerNameButton : UserControl
    {
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName", typeof(string),
            typeof(FolderLayerNameButton), new FrameworkPropertyMetadata((string)null));
        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }
        public static readonly DependencyProperty FolderPathProperty =
            DependencyProperty.Register("FolderPath", typeof(string),
            typeof(FolderLayerNameButton), new FrameworkPropertyMetadata((string)null));
        public string FolderPath
        {
            get { return (string)GetValue(FolderPathProperty); }
            set { SetValue(FolderPathProperty, value); }
        }
        /// <summary>
        /// Depth defaults to 0; the breadcrumb view assigns each button its item index, starting at
        /// 1.
        /// </summary>
        public static readonly DependencyProperty DepthProperty =
            DependencyProperty.Register("Depth", typeof(int),
            typeof(FolderLayerNameButton), new FrameworkPropertyMetadata(0));

        public int Depth
        {
            get { return (int)GetValue(DepthProperty); }
            set { SetValue(DepthProperty, value); }
        }
        /// <summary>
        /// Backing field for FolderName; since it is no dependency property, it cannot be bound and
        /// raises no change notification.
        /// </summary>
        private string _folderName;
        internal string FolderName
        {
            get { return _folderName; }
            set { _folderName = value; }
        }

        internal event EventHandler<RoutedEventArgs> FolderNameButtonClicked;

        public FolderLayerNameButton()
        {
            InitializeComponent();
            FolderNameButton.Click += FolderNameButton_Click;
        }

        void FolderNameButton_Click(object sender, RoutedEventArgs e)
        {
            if (FolderNameButtonClicked != null) FolderNameButtonClicked(this, e);
        }
    }
}
