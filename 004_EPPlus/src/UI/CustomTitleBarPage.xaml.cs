using EPPlus.Data;
using EPPlus.Util;
using EPPlus.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EPPlus.UI
{
    /// <summary>
    /// CustomTitleBarPage.xaml 의 상호 작용 논리
    /// </summary>
    public partial class CustomTitleBarPage : Page
    {

        /// <summary>
        /// ヘルプボタンを有効にするフラグ
        /// </summary>
        public bool IsHelpEnabled
        {
            // The binding reads this getter when it is evaluated. Nothing here raises a change
            // notification, so the Help button keeps the connection state read at that moment.
            get
            {
                return NetworkUtil.NetworkIsConnect();
            }
        }

        /// <summary>
        /// UndoButton クリックイベント
        /// </summary>
        public event EventHandler UndoButtonClicked;

        /// <summary>
        /// RedoButton クリックイベント
        /// </summary>
        public event EventHandler RedoButtonClicked;
        
        ///<summary>
        /// Constructor
        ///</summary>
        public CustomTitleBarPage()
        {
            InitializeComponent();
            // This must come after InitializeComponent so the HelpButton binding resolves against
            // this page and its IsHelpEnabled property.
            this.DataContext = this;
            Initialize();
        }

        ///<summary>
        ///Perform initial processing control
        ///</summary>
        private void Initialize()
        {
            // Button event
            HelpButton.Click += HelpButtonClickHandler;
            MinimizeButton.Click += MinimizeButtonClickHandler;
            MaximizeRestoreButton.Click += MaximizeRestoreButtonClickHandler;
            CloseButton.Click += CloseButtonClickHandler;

            // Page load handler
            this.Loaded += CustomTitleBarPage_Loaded;
            
            // Monitoring history changes
            if (ProjectManager.GetInstance().UndoManager != null)
            {
                // The buttons follow the history only if the managers exist when the page is
                // built. If a manager is null, its button keeps the state set in XAML and never
                // updates.
                var undoManager = ProjectManager.GetInstance().UndoManager;
                undoManager.CanUndoChanged += UndoManager_CanUndoChanged;

                // Initial setting of undo button
                UndoButton.IsEnabled = undoManager.CanUndo;
            }

            if (ProjectManager.GetInstance().RedoManager != null)
            {
                var redoManager = ProjectManager.GetInstance().RedoManager;
                ProjectManager.GetInstance().RedoManager.CanRedoChanged += RedoManager_CanRedoChanged;

                // Initial setting of redo button
                RedoButton.IsEnabled = redoManager.CanRedo;
            }

            // Read and register ResourceDictionary
            _resourceDictionary.Source = new Uri("pack://application:,,,/Resources/ImageDictionary.xaml");
            // A key missing from the dictionary leaves the field null, and
            // UpdateMaximizeRestoreButtonImage then returns without changing the button. An entry
            // of another type makes the cast throw.
            _titleBarMaximized = (BitmapImage)_resourceDictionary["TitleBarMaximized"];
            _titleBarNormal = (BitmapImage)_resourceDictionary["TitleBarNormal"];
        }

        /// <summary>
        /// Set undo / redo button display
        /// </summary>
        /// <param name="isDisp"></param>
        public void DisplayUndoRedo(bool isDisp)
        {
            if (isDisp)
            {
                UndoButton.Visibility = System.Windows.Visibility.Visible;
                RedoButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                UndoButton.Visibility = System.Windows.Visibility.Collapsed;
                RedoButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Undoing the change of enabled property ハンドラー
        /// The undo button control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UndoManager_CanUndoChanged(object sender, EventArgs e)
        {
            // The state is read from the singleton manager rather than from the sender, so the
            // button always matches the current UndoManager instance.
            var undoManager = ProjectManager.GetInstance().UndoManager;

            // Undo button control according to the state
            UndoButton.IsEnabled = undoManager.CanUndo;
        }

        /// <summary>
        /// Changing the can redo property ハンドラー
        /// The control of the redo button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RedoManager_CanRedoChanged(object sender, EventArgs e)
        {
            var redoManager = ProjectManager.GetInstance().RedoManager;

            // Redo button control according to the state
            RedoButton.IsEnabled = redoManager.CanRedo;
        }

        ///<summary>
        /// CustomTitleBarPage load handler
        /// Register handler after loading
        ///</summary>
        private void CustomTitleBarPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Status Change Handler
            var mainWindow = GetMainWindow(this);
            // The window is looked up here rather than in the constructor because the page has no
            // visual parent until it is loaded. If no MainWindow is above it, the button image is
            // never set or updated.
            if(mainWindow == null)
            {
                return;
            }
            mainWindow.StateChanged += MainWindowStateChangeHandler;

            // First image setting
            UpdateMaximizeRestoreButtonImage();
        }

        ///<summary>
        /// Handler for changes in the state of the window.
        ///</summary>
        private void MainWindowStateChangeHandler(object sender, EventArgs e)
        {
            UpdateMaximizeRestoreButtonImage();
        }

        /// <summary>
        /// Image of the process to change the state of the window.
        /// </summary>
        private void UpdateMaximizeRestoreButtonImage()
        {
            var mainWindow = GetMainWindow(this);
            if(mainWindow == null)
            {
                return;
            }

            // The image and tooltip show what a click would do: in Normal the button offers
            // maximize, and in Maximized it offers restore. In Minimized neither branch runs, so
            // the previous image stays.
            if (mainWindow.WindowState == System.Windows.WindowState.Normal)
            {   // In noraml state
                if (_titleBarNormal == null)
                {
                    return;
                }

                MaximizeRestoreButtonImage.Source = _titleBarMaximized;
                MaximizeRestoreButton.ToolTip = Properties.Resources.WINDOW_MAX_TT;
            }
            else if (mainWindow.WindowState == System.Windows.WindowState.Maximized)
            {   // maximize state
                if (_titleBarMaximized == null)
                {
                    return;
                }

                MaximizeRestoreButtonImage.Source = _titleBarNormal;
                MaximizeRestoreButton.ToolTip = Properties.Resources.WINDOW_RESTORE_TT;
            }
        }

        ///<summary>
        /// Handler of HelpButton
        ///</summary>
        private void HelpButtonClickHandler(object sender, EventArgs e)
        {
            FileMenuControl.ShowHelp();
        }

        ///<summary>
        /// Handler of MinimizeButton
        ///</summary>
        private void MinimizeButtonClickHandler(object sender, EventArgs e)
        {
            var mainWindow = GetMainWindow(this);
            if (mainWindow == null)
            {
                return;
            }

            mainWindow.WindowState = System.Windows.WindowState.Minimized;
        }

        ///<summary>
        /// Handler of MaximizeRestoreButton
        ///</summary>
        private void MaximizeRestoreButtonClickHandler(object sender, EventArgs e)
        {
            var mainWindow = GetMainWindow(this);
            if (mainWindow == null)
            {
                return;
            }

            // Any state other than Maximized counts as not maximized, so a click while Minimized
            // also goes to Maximized.
            if (mainWindow.WindowState == System.Windows.WindowState.Maximized)
            {   // returning to the original size
                mainWindow.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {   // change to the maximum size
                mainWindow.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        ///<summary>
        /// Hanlder of CloseButton
        ///</summary>
        private void CloseButtonClickHandler(object sender, EventArgs e)
        {
            var mainWindow = GetMainWindow(this);
            if (mainWindow == null)
            {
                return;
            }

            mainWindow.Close();
        }

        ///<summary>
        /// Handler of UndoButton
        ///</summary>
        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers receive this page as sender, not the button, so they cannot tell which
            // control raised it beyond the event itself.
            UndoButtonClicked?.Invoke(this, System.EventArgs.Empty);
        }

        ///<summary>
        /// Handler of RedoButton
        ///</summary>
        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            RedoButtonClicked?.Invoke(this, System.EventArgs.Empty);
        }

        ///<summary>
        /// Retrieve the parent window by performing up tracing from the child control.
        ///</summary>
        private MainWindow GetMainWindow(DependencyObject child)
        {
            // This climbs one visual parent per call. It returns null when the top of the tree is
            // reached without a MainWindow, for example when the page is hosted in another window
            // type.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
            {   // no parent existed
                return null;
            }

            var parentWindow = parent as MainWindow;
            if (parentWindow != null)
            {   // Main window found
                return parentWindow;
            }

            return GetMainWindow(parent);
        }

        /// <summary>
        /// BitmapImage of the maximize image
        /// </summary>
        private BitmapImage _titleBarMaximized;

        /// <summary>
        /// BitmapImage of the normal image.
        /// </summary>
        private BitmapImage _titleBarNormal;

        /// <summary>
        /// Temporarily store ResourceDictionary
        /// </summary>
        private ResourceDictionary _resourceDictionary = new ResourceDictionary();
    }
}
