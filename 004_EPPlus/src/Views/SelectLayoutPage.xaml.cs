/*
 * Lets the user pick a template category, a template and a paper size, then loads that template
 * into the shared ProjectManager and opens EditContentPage. The category views, the template
 * browser and the paper size combo box all read and replace `_categoriesListCollection` and
 * `_currentCategoryIndex`, and every selection is written into the TemplateFileInfo singleton that
 * the later load steps read. Opening a template runs in a fixed order: paper size dialog, print
 * driver check, `ProjectManager.Initialize`, then either a download through a progress dialog
 * (which also loads the data) or a direct load of the local file, and last the navigation. The
 * Loaded handler can skip this page entirely, going straight to editing when a template is already
 * loaded, when the app was started by a URI scheme, or when the selected category skips layout
 * selection. Custom template add, edit and delete rebuild the category and template lists and then
 * reselect the saved template by name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using EPPlus.Util;
using EPPlus.Dialog;
using EPPlus.Data;
using EPPlus.UI;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Navigation;
using EPPlus.Port;
using System.Linq;
using System.IO;
using EPPlus.Properties;
using System.Windows.Input;

namespace EPPlus.Views
{
    public partial class SelectLayoutPage : PageBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Template name returned by the custom template dialog; UpdateTemplateSelectView uses it
        /// to reselect the new or edited template and then empties it again.
        /// </summary>
        private string savedCustomTemplateName = string.Empty;
        /// <summary>
        /// Passed from the custom template button handlers through UpdateDisplayForCustomTemplate
        /// to UpdateTemplateSelectView, where only Add changes behaviour by scrolling the template
        /// list to its end.
        /// </summary>
        private enum CustomTemplateOperations{
            Add,
            Delete,
            Edit
        }

        #region ルーティングコマンド定義
        public static RoutedCommand DisplayGalleryCommand = new RoutedCommand();
        /// <summary>
        /// The template double-click handler executes this command with TemplateBrowser as its
        /// target, so the routed execution starts there and reaches
        /// GoEditContentPageCommand_Executed through the command binding.
        /// </summary>
        public static RoutedCommand GoEditContentPageCommand = new RoutedCommand();
        #endregion


        #region インスタンス変数宣言

        private Window _ownerWindow;
        /// <summary>
        /// Index into `_categoriesListCollection` of the category whose templates are shown; -1
        /// means none. UpdateTemplateListBox compares against it to skip a rebuild, and the
        /// selection handlers compare against it to decide whether to clear the selected template.
        /// </summary>
        private int _currentCategoryIndex = -1;
        /// <summary>
        /// Category list the views index into. Navigation and the Filter methods replace the whole
        /// collection instead of changing it in place, so any view showing it must be given the new
        /// instance as ItemsSource.
        /// </summary>
        private ObservableCollection<TemplateCategoryData> _categoriesListCollection = new ObservableCollection<TemplateCategoryData>();
        private LogUtil _logUtil = LogUtil.GetInstance();

        private TemplateCategoryManager _templateCategoryManager;
        #endregion
        #region DependencyProperty宣言

        /// <summary>
        /// Default 1; the constructor binds it one way to the scale index of the template list box,
        /// so changing this property rescales the template thumbnails.
        /// </summary>
        public static readonly DependencyProperty ZoomScaleIndexProperty =
            DependencyProperty.Register("ZoomScaleIndex", typeof(int), typeof(SelectLayoutPage), new UIPropertyMetadata(1));
        public int ZoomScaleIndex
        {
            get { return (int)GetValue(ZoomScaleIndexProperty); }
            set { SetValue(ZoomScaleIndexProperty, value); }
        }

        /// <summary>
        /// Holds the PrintManager singleton, assigned once in the constructor; as a dependency
        /// property it can be bound from XAML while code here reads it for driver, paper size and
        /// media checks.
        /// </summary>
        public static readonly DependencyProperty PrintManagerProperty =
        DependencyProperty.Register("PrintManager", typeof(PrintManager), typeof(SelectLayoutPage));
        public PrintManager PrintManager
        {
            get { return (PrintManager)GetValue(PrintManagerProperty); }
            private set { SetValue(PrintManagerProperty, value); }
        }
        #endregion

        /// <summary>
        /// Scans the categories in order and returns the index of the first one whose Function is
        /// exactly "DL", or -1 when there is none or the collection is null.
        /// </summary>
        private int DiskLabelCategoryIndex
        {
            get
            {
                if (_categoriesListCollection == null)
                {
                    return -1;
                }

                foreach (var category in _categoriesListCollection)
                {
                    if (category.Function == "DL")
                    {
                        return _categoriesListCollection.IndexOf(category);
                    }
                }

                return -1;
            }    
        }

        #region プロパティ実装

        /// <summary>
        /// Created once and reused by the IsGoBackEnabled setter for every change notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsGoBackEnabledChangedEventArgs =
            new PropertyChangedEventArgs("IsGoBackEnabled");

        /// <summary>
        /// Each read builds a new BitmapImage from the application resource at this pack URI.
        /// </summary>
        public ImageSource PhotoSelectImageSource
        {
            get
            {
                return new BitmapImage(new Uri("pack://application:,,,/Resources/T.png"));
            }
        }
        #endregion

        /// <summary>
        /// Resolves the template data for the path held by the shared TemplateFileInfo, so a
        /// TemplateFile must already be set there before this is called.
        /// </summary>
        private TemplateDataRoot GetTemplateDataRoot()
        {
            return TemplateDataManager.GetTemplateDataRoot(TemplateFileInfo.GetInstance().TemplateFile.TemplateFilePath);
        }

        private void GoEditContentPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The browser selection is stored before the null check, so a missing selection also
            // leaves TemplateJsonInfo null before returning.
            TemplateFileInfo.GetInstance().TemplateJsonInfo = TemplateBrowser.SelectedFile;
            if (TemplateBrowser.SelectedFile == null)
            {
                return;
            }

            // Cancelling the paper size dialog stops here; accepting it updates
            // PrintManager.MediaCategoryValue.
            if (!ShowPaperSizeDialog())
            {
                return;
            }

            var tfInfo = TemplateFileInfo.GetInstance();
            // The TemplateFileInfo can lose its TemplateFile (ClearSelectedInfo sets it to null),
            // so the selection is checked again after the dialog.
            if (!tfInfo.IsSelected)
            {
                return;
            }

            // Every return after this point resets the override cursor to null, so the wait cursor
            // never stays behind.
            Mouse.OverrideCursor = Cursors.Wait;

            // Without an enabled print driver, the selection and the paper size list are cleared
            // and an alert is shown instead of loading.
            if (!PrintManager.IsPrintDriverEnabled(null))
            {
                ClearSelectedInfo();
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                Mouse.OverrideCursor = null;
                return;
            }

            var pm = ProjectManager.GetInstance();
            // The project is reset before loading so that the downloaded or local template data
            // goes into a fresh project.
            pm.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);

            // A template not yet on disk is fetched by ExecEtdxFileDownloadAsync, which also loads
            // it after copying; only an already downloaded template takes the direct
            // LoadSelectedTemplateData path below. The cursor is cleared first because the
            // progress dialog is modal.
            if (!tfInfo.TemplateFile.IsDownloaded)
            {
                Mouse.OverrideCursor = null;
                var progressDialog = new CommonProgressDialog(ExecEtdxFileDownloadAsync)
                {
                    Owner = GetOwnerWindow(),
                    Message = Properties.Resources.IDS_TEMPLATES_DOWNLOADING
                };

                // A dialog result of false ends the attempt and does not navigate.
                if (progressDialog.ShowDialog() == false)
                {
                    return;
                }
            }
            else if (!pm.LoadSelectedTemplateData(tfInfo.TemplateFile.TemplateFilePath, tfInfo.TemplateFile.PaperSizeId))
            {
                Mouse.OverrideCursor = null;
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A04);
                _logUtil.W(Properties.Resources.IDS_A04);
                return;
            }

            // For this kind of template the page limit is lifted to int.MaxValue.
            if (pm.TemplateDataManager.IsPAFunction())
            {
                pm.MaxPage = int.MaxValue;
            }

            // An OrientationId of exactly 1 makes the project apply DoSetDefaultOrientation(false)
            // before editing starts.
            if (tfInfo.TemplateFile.OrientationId == 1)
            {
                pm.DoSetDefaultOrientation(false);
            }

            // The cast with ?. means navigation only happens when the owner window is a
            // MainWindow.
            Mouse.OverrideCursor = null;

            (GetOwnerWindow() as MainWindow)?.ForceNavigation_EditContentPage();
        }

        /// <summary>
        /// A template item handles the mouse press itself, so an input binding never sees it;
        /// MouseDoubleClick is raised all the same. Only a left double-click on a template opens it.
        /// </summary>
        private void TemplateBrowser_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement walks up from the clicked element to its ListBoxItem, so a
            // double-click on empty space or a scrollbar inside the list finds no item and does
            // nothing.
            if (e.ChangedButton == MouseButton.Left
                && ItemsControl.ContainerFromElement(TemplateBrowser.TemplateListBox, e.OriginalSource as DependencyObject) is ListBoxItem)
            {
                // Executing with TemplateBrowser as target makes the command route from the
                // browser, the same as when it is raised from XAML.
                GoEditContentPageCommand.Execute(null, TemplateBrowser);
            }
        }

        /// <summary>
        /// Runs the same load sequence as GoEditContentPageCommand_Executed but skips storing the
        /// browser selection, the paper size dialog and the navigation; the Loaded handler calls it
        /// and then navigates itself.
        /// </summary>
        private void LoadSelectedTemplate()
        {
            var tfInfo = TemplateFileInfo.GetInstance();
            if (!tfInfo.IsSelected)
            {
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            if (!PrintManager.IsPrintDriverEnabled(null))
            {
                ClearSelectedInfo();
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                Mouse.OverrideCursor = null;
                return;
            }

            var pm = ProjectManager.GetInstance();
            pm.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);

            if (!tfInfo.TemplateFile.IsDownloaded)
            {
                Mouse.OverrideCursor = null;
                var progressDialog = new CommonProgressDialog(ExecEtdxFileDownloadAsync)
                {
                    Owner = GetOwnerWindow(),
                    Message = Properties.Resources.IDS_TEMPLATES_DOWNLOADING
                };

                if (progressDialog.ShowDialog() == false)
                {
                    return;
                }
            }
            else if (!pm.LoadSelectedTemplateData(tfInfo.TemplateFile.TemplateFilePath, tfInfo.TemplateFile.PaperSizeId))
            {
                Mouse.OverrideCursor = null;
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A04);
                _logUtil.W(Properties.Resources.IDS_A04);
                return;
            }

            if (pm.TemplateDataManager.IsPAFunction())
            {
                pm.MaxPage = int.MaxValue;
            }

            if (tfInfo.TemplateFile.OrientationId == 1)
            {
                pm.DoSetDefaultOrientation(false);
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Downloads the selected template and loads it into the ProjectManager, returning true
        /// only when the retry loop ends in a successful load. It checks the network, makes sure
        /// the server base URI is cached, builds the remote URI and the local path, then downloads
        /// to a temporary file and copies it into place. Failures lead to a retry or cancel prompt;
        /// cancellation and known exceptions return false. The temporary files are removed in the
        /// finally block on every exit.
        /// </summary>
        private async Task<bool> ExecEtdxFileDownloadAsync(Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            var updateInfoManager = UpdateInfoManager.GetInstance();

            try
            {
                try
                {
                    await TaskUtil.Delay(200);

                    // With no network connection the user is alerted and false is returned; the
                    // finally block still cleans up.
                    if (!NetworkUtil.NetworkIsConnect())
                    {
                        _logUtil.E("NetworkIsNotConnect");
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_CANNOT_CONNECT_INTERNET);
                        return false;
                    }

                    var tfInfo = TemplateFileInfo.GetInstance();

                    // ダウンロード先URIを取得済みでなければ取得する
                    if (tfInfo.TemplateFile.ContentType == TemplateFile.ContentTypeDefinition.CreatePlus)
                    {
                        if (!updateInfoManager.IsCreatePlusTemplatesDownloadUriCached)
                        {
                            await updateInfoManager.GetCreatePlusTemplatesDownloadUri();
                            if (!updateInfoManager.IsCreatePlusTemplatesDownloadUriCached)
                            {
                                throw new UpdateInfoManager.ConnectServerException();
                            }
                        }
                    }
                    else
                    {
                        if (!updateInfoManager.IsTemplatesDownloadUriCached)
                        {
                            await updateInfoManager.GetTemplatesDownloadUri();
                            if (!updateInfoManager.IsTemplatesDownloadUriCached)
                            {
                                throw new UpdateInfoManager.ConnectServerException();
                            }
                        }
                    }

                    // Cancellation is checked once the base URI is known and before any file is
                    // transferred; the OperationCanceledException goes to the catch below that
                    // returns false.
                    cancellationToken.ThrowIfCancellationRequested();

                    var selectedTemplate = TemplateBrowser.SelectedFile;
                    Uri downloadUri = null;
                    // The name is a timestamp in the format "yyyyMMdd_HHmmss_", then a new GUID
                    // and the template extension, so two calls in the same second still get
                    // different files. It is built once, so every retry in the loop below writes
                    // to the same temporary path.
                    var tempFilePath = Path.Combine(
                        updateInfoManager.TempUpdateInfoDirPath,
                        DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString() + "." + AppConfig.TemplateFileNameExtension);
                    string localFilePath = null;

                    if (tfInfo.TemplateFile.ContentType == TemplateFile.ContentTypeDefinition.CreatePlus)
                    {
                        // The relative part is resolved against the base URI by the Uri rules, so
                        // the last segment of the base is kept only if it ends with '/'. The
                        // template id comes from the launch URI scheme, and the file is stored at
                        // the path already set on the TemplateFile.
                        downloadUri = new Uri(
                            updateInfoManager.CreatePlusTemplatesDownloadUri,
                            AppConfig.TemplatesDirName + "/" + AppConfig.GetInstance().UriScheme.GetTemplateId() + "/" + selectedTemplate.TemplateFile);
                        localFilePath = tfInfo.TemplateFile.TemplateFilePath;
                    }
                    else
                    {
                        // Remote layout is group/templates directory/category/file, and the local
                        // path repeats the same layout under LocalBaseDir.
                        downloadUri = new Uri(
                            updateInfoManager.TemplatesDownloadUri,
                            selectedTemplate.GroupName + "/" + AppConfig.TemplatesDirName + "/" + selectedTemplate.CategoryId + "/" + selectedTemplate.TemplateFile);
                        localFilePath = Path.Combine(
                            updateInfoManager.LocalBaseDir,
                            selectedTemplate.GroupName,
                            AppConfig.TemplatesDirName,
                            selectedTemplate.CategoryId,
                            selectedTemplate.TemplateFile);
                    }

                    // Leaves only through the break after a successful load, or through an
                    // exception, which is either a cancellation or the cancel answer of a retry
                    // prompt.
                    while (true)
                    {
                        try
                        {
                            // The token registration calls CancelAsync on the client if
                            // cancellation is requested during the transfer; both the registration
                            // and the client are disposed when the attempt ends.
                            using (var webClient = new WebClientWithTimeout(30000))
                            using (cancellationToken.Register(() => webClient.CancelAsync()))
                            {
                                // Each progress event from the client is forwarded to the progress
                                // dialog as a percentage.
                                webClient.DownloadProgressChanged += (s, e) =>
                                    progress.Report(new CommonProgressDialog.ProgressInfo(e.ProgressPercentage, true));

                                await webClient.DownloadFileTaskAsync(downloadUri, tempFilePath);

                                // CreateDirectory makes any missing parent folders. File.Copy
                                // without the overwrite flag throws when the target already
                                // exists, which sends the attempt to the catch and its retry
                                // prompt.
                                Directory.CreateDirectory(Path.GetDirectoryName(localFilePath));
                                File.Copy(tempFilePath, localFilePath);

                                var templateFile = TemplateFileInfo.GetInstance().TemplateFile;
                                // An empty paper size id is passed when TemplateFileInfo has no
                                // TemplateFile.
                                var paperSizeId = templateFile != null ? templateFile.PaperSizeId : "";

                                // A downloaded file that cannot be loaded is handled like a failed
                                // download: Cancel throws DownloadCancelException, Yes deletes the
                                // local copy, and the loop tries again.
                                if (localFilePath != null && !ProjectManager.GetInstance().LoadSelectedTemplateData(localFilePath, paperSizeId))
                                {
                                    var result = MessageBoxUtil.ShowConfirmation(
                                        Properties.Resources.IDS_TEMPLATES_DOWNLOAD_FAILED,
                                        Properties.Resources.IDS_RETRY,
                                        Properties.Resources.IDS_CANCEL);
                                    if (result == MessageBoxResult.Cancel)
                                    {
                                        throw new UpdateInfoManager.DownloadCancelException();
                                    }
                                    if (result == MessageBoxResult.Yes && File.Exists(localFilePath))
                                    {
                                        File.Delete(localFilePath);
                                    }
                                    continue;
                                }

                                // Both the browser entry and the shared TemplateFile are marked as
                                // downloaded, so the next time this template is opened it takes
                                // the direct local load path.
                                TemplateBrowser.SelectedFile.IsDownloaded = true;
                                TemplateFileInfo.GetInstance().TemplateFile.IsDownloaded = true;
                                break;
                            }
                        }
                        catch
                        {
                            // A failure caused by cancellation is turned into
                            // OperationCanceledException here and leaves the loop; any other
                            // failure asks the user.
                            cancellationToken.ThrowIfCancellationRequested();

                            var result = MessageBoxUtil.ShowConfirmation(
                                Properties.Resources.IDS_TEMPLATES_DOWNLOAD_FAILED,
                                Properties.Resources.IDS_RETRY,
                                Properties.Resources.IDS_CANCEL);
                            if (result == MessageBoxResult.Cancel)
                            {
                                throw new UpdateInfoManager.DownloadCancelException();
                            }
                            // Only Yes deletes the local copy before the next attempt; any result
                            // other than Cancel repeats the loop.
                            if (result == MessageBoxResult.Yes && File.Exists(localFilePath))
                            {
                                File.Delete(localFilePath);
                            }
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // User cancellation is only logged; the caller receives false.
                    _logUtil.I(ex.ToString());
                    return false;
                }
                catch (UpdateInfoManager.DownloadCancelException ex)
                {
                    _logUtil.I(ex.ToString());
                    return false;
                }
                catch (UpdateInfoManager.NetworkDisableException ex)
                {
                    // Network and server errors show the same connection alert before returning
                    // false.
                    _logUtil.I(ex.ToString());
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_CANNOT_CONNECT_INTERNET);
                    return false;
                }
                catch (UpdateInfoManager.ConnectServerException ex)
                {
                    _logUtil.I(ex.ToString());
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_CANNOT_CONNECT_INTERNET);
                    return false;
                }
                catch (Exception ex)
                {
                    // Any other exception is logged without a message box and reported as false.
                    _logUtil.I(ex.ToString());
                    return false;
                }
            }
            finally
            {
                // Cleanup waits one second on another task before DeleteTempFile and is awaited,
                // so the method completes only after the temporary files have been removed, on
                // every return path.
                await TaskUtil.Run(async () =>
                {
                    await TaskUtil.Delay(1000);
                    updateInfoManager.DeleteTempFile();
                });
            }

            // Reached only when the download loop ended with break after a successful load.
            return true;
        }

        #region コンストラクタ
        /// <summary>
        /// The named elements exist only after InitializeComponent, so all event wiring and
        /// bindings follow it. The constructor starts the category stack with an empty root id,
        /// takes the root categories, and resets the shared TemplateFileInfo for this page
        /// instance.
        /// </summary>
        public SelectLayoutPage()
        {
            _logUtil.I("S");

            InitializeComponent();

            this.Loaded += SelectLayoutPage_Loaded;
            this.Unloaded += SelectLayoutPage_Unloaded;

            // PrintManager must be set before any handler below runs, because the selection and
            // paper size handlers use it.
            PrintManager = PrintManager.GetInstance();
            TemplateBrowser.SelectedTemplateChanged += TemplateBrowser_SelectedTemplateChanged;
            TemplateBrowser.DeleteTemplateButtonClicked += TemplateBrowser_DeleteTemplateButton_Click;
            TemplateBrowser.EditTemplateButtonClicked += TemplateBrowser_EditTemplateButton_Click;

            PaperSizeComboBox.SelectionChanged += PaperSizeComboBox_SelectionChanged;
            // One-way binding from this page's ZoomScaleIndex to the list box scale, so Ctrl+wheel
            // and the slider change the thumbnail size.
            TemplateBrowser.TemplateListBox.SetBinding(
                ScaledListBoxBehavior.ScaleIndexProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath(ZoomScaleIndexProperty),
                    Mode = BindingMode.OneWay
                });

            // Items are MediaCategory objects; the combo box shows their Name and exposes their
            // Value as SelectedValue, which SetTemplateFileInfo checks for null.
            PaperSizeComboBox.SelectedValuePath = "Value";
            PaperSizeComboBox.DisplayMemberPath = "Name";

            _templateCategoryManager = TemplateCategoryManager.GetInstance();
            _categoriesListCollection = _templateCategoryManager.GetRootCategories();

            // The empty root id on the stack lets CategoryView_CategoryBacked pop a sub category
            // and still peek a parent id.
            TemplateCategoryView.PushStack("");
            PreviewMouseWheel += TemplateDialog_PreviewMouseWheel;

            TemplateCategoryView.CategoryChanged += CategoryView_CategoryChanged;
            SubCategoryView.SelectionChanged += SubCategoryView_SelectionChanged;
            TemplateCategoryView.CategoryBacked += CategoryView_CategoryBacked;

            TemplateFileInfo.GetInstance().Initialize();

            _logUtil.I("E");
        }

        /// <summary>
        /// A change to another index clears the selected template first. An index of -1, as happens
        /// when ItemsSource is replaced, reloads the first category and selects it; otherwise the
        /// chosen category is shown, which UpdateTemplateListBox skips when it is already current.
        /// </summary>
        private async void SubCategoryView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _logUtil.I("S");

            // With no categories there is nothing to show, so only the progress panel is hidden.
            if (_categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Collapsed;
                return;
            }

            int i = (sender as ListBox).SelectedIndex;
            if (i != _currentCategoryIndex)
            {
                TemplateBrowser.ClearSelectedFile();
            }

            if (i < 0)
            {
                await UpdateTemplateListBox(0, true);
                SubCategoryView.SelectedIndex = 0;
                _currentCategoryIndex = 0;
            }
            else
            {
                await UpdateTemplateListBox(i);
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Handles a click in TemplateCategoryView. A category with children is opened: its id is
        /// pushed, its children replace the list, and the first child is shown unless it has
        /// children of its own. A leaf category shows its templates directly.
        /// </summary>
        private async void CategoryView_CategoryChanged(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            if ( _categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Collapsed;
                return;
            }

            int i = ((TemplateCategoryView)sender).SelectedIndex;
            if (i != _currentCategoryIndex)
            {
                TemplateBrowser.ClearSelectedFile();
            }

            if (i < 0)
            {
                // With no selection, the first category decides: if it has children, nothing is
                // selected and the browser is emptied; otherwise its templates are loaded and it
                // is selected.
                if (_categoriesListCollection.Count < 0 
                    || _categoriesListCollection.ElementAt(0).HasSubCategories)
                {
                    TemplateBrowser.ItemsSource = null;
                    ProgressPenel.Visibility = Visibility.Collapsed;
                    TemplateCategoryView.SelectedIndex = -1;
                    _currentCategoryIndex = -1;
                }
                else
                {
                    await UpdateTemplateListBox(0, true);
                    TemplateCategoryView.SelectedIndex = 0;
                    _currentCategoryIndex = 0;
                }
            }
            else
            {
                //「テンプレートを選ぶ」のみが表示されているのに、
                //子カテゴリがあるカテゴリをクリックしてリストが更新された場合は、
                //その子カテゴリをクリックしたことにする。
                var categorySelected = _categoriesListCollection.ElementAt(i);
                if (categorySelected.HasSubCategories)
                {
                    // The old collection is emptied before being replaced, so anything still bound
                    // to it shows no stale items.
                    _categoriesListCollection.Clear();
                    TemplateCategoryView.PushStack(categorySelected.CategoryId);
                    TemplateCategoryView.ParentCategoryName = categorySelected.CategoryName;
                    _categoriesListCollection = _templateCategoryManager.GetSubCategories(categorySelected.CategoryId);
                    TemplateCategoryView.ItemsSource = _categoriesListCollection;
                    TemplateCategoryView.ScrollToTop();

                    // Expects at least one child here. When the first child has children too, no
                    // templates are shown until the user opens one; otherwise the first child's
                    // templates load.
                    if (_categoriesListCollection.ElementAt(0).HasSubCategories)
                    {
                        TemplateBrowser.ItemsSource = null;
                        ProgressPenel.Visibility = Visibility.Collapsed;
                        TemplateCategoryView.SelectedIndex = -1;
                        _currentCategoryIndex = -1;
                    }
                    else
                    {
                        await UpdateTemplateListBox(0, true);
                        TemplateCategoryView.SelectedIndex = 0;
                        _currentCategoryIndex = 0;
                    }
                }
                else
                {
                    await UpdateTemplateListBox(i);
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Goes one level up: pops the current id, peeks the parent id, shows the parent's name and
        /// children, and applies the same first-child rule as CategoryView_CategoryChanged.
        /// </summary>
        private async void CategoryView_CategoryBacked(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            if ( _categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Collapsed;
                return;
            }

            // The selected template always belongs to the level being left, so it is cleared
            // before the list changes.
            TemplateBrowser.ClearSelectedFile();
            TemplateCategoryView.PopStack();
            var backCategoryId = TemplateCategoryView.PeekStack();
            TemplateCategoryView.ParentCategoryName = _templateCategoryManager.GetCategoryName(backCategoryId);

            _categoriesListCollection.Clear();

            _categoriesListCollection = _templateCategoryManager.GetSubCategories(backCategoryId);
            TemplateCategoryView.ItemsSource = _categoriesListCollection;
            TemplateCategoryView.ScrollToTop();

            if (_categoriesListCollection.ElementAt(0).HasSubCategories)
            {
                TemplateBrowser.ItemsSource = null;
                ProgressPenel.Visibility = Visibility.Collapsed;
                TemplateCategoryView.SelectedIndex = -1;
                _currentCategoryIndex = -1;
            }
            else
            {
                await UpdateTemplateListBox(0, true);
                TemplateCategoryView.SelectedIndex = 0;
                _currentCategoryIndex = 0;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Fills the template browser with the printer-supported templates of the category at
        /// categoryNum. Without updateForcibly a request for the current index returns false and
        /// changes nothing; for example with `_currentCategoryIndex` at 2, a call with 2 returns
        /// false, while a call with 2 and true rebuilds. scrollHome false keeps the scroll
        /// position, as the custom template refresh needs.
        /// </summary>
        private async Task<bool> UpdateTemplateListBox(int categoryNum, bool updateForcibly = false, bool scrollHome = true)
        {
            _logUtil.I("S");

            //強制更新でなく同一番目のカテゴリがすでに選択されている場合は、
            //再作成せずに終了する.

            if (!updateForcibly && categoryNum == _currentCategoryIndex)
            {
                return false;
            }

            // The old templates are removed at once so they are not shown while the new list is
            // prepared.
            TemplateBrowser.ItemsSource = null;
            _currentCategoryIndex = categoryNum;

            if (scrollHome)
            {
                TemplateBrowser.ResetListBoxScrollPos();
            }

            var item = _categoriesListCollection.ElementAt(categoryNum);
            {
                ProgressPenel.Visibility = Visibility.Visible;
                // The 100 ms await yields to the dispatcher so the progress panel is drawn before
                // the list is built.
                await TaskUtil.Delay(100);


                // The stored index is taken from SubCategoryView's selection, not from
                // categoryNum, while the templates still come from the category at categoryNum.
                _currentCategoryIndex = SubCategoryView.SelectedIndex;
                ProgressPenel.Visibility = Visibility.Collapsed;
                TemplateBrowser.ItemsSource = GetPrinterSupportTemplates(item.CategoryId);
            }

            _logUtil.I("E");

            return true;
        }

        /// <summary>
        /// Ctrl plus the wheel steps the scale slider up or down; the event is marked handled so
        /// the list does not also scroll. A zero delta changes nothing but is still handled while
        /// Ctrl is held.
        /// </summary>
        private void TemplateDialog_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            _logUtil.I("S");

            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (e.Delta > 0)
                {
                    Slider.IncreaseSmall.Execute(null, ScaleSlider);
                }
                else if (e.Delta < 0)
                {
                    Slider.DecreaseSmall.Execute(null, ScaleSlider);
                }

                e.Handled = true;
            }

            _logUtil.I("E");
        }

        #region Loadedイベントハンドラ
        /// <summary>
        /// Subscribes to PrintManager changes (removed again in Unloaded, so reloading the page
        /// does not add a second handler), refreshes the add button and category data, then may
        /// leave this page. An already loaded template goes straight to editing, a URI scheme
        /// launch opens its template, and a layout-skipping category asks only for a paper size;
        /// otherwise the page stays for normal selection.
        /// </summary>
        private void SelectLayoutPage_Loaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            _ownerWindow = GetOwnerWindow();

            GetFocus();

            PrintManager.SettingValueChanged += PrintManager_SettingValueChanged;

            UpdateAddTemplateButtonVisibility();
            TemplateCategoryManager.GetInstance().DeleteUnnecessaryData();

            AppConfig appConfig = AppConfig.GetInstance();

            ProjectManager pm = ProjectManager.GetInstance();

            // A template already in the project: a saved template rebuilds the TemplateFile from
            // the loaded data; any other load asks for a paper size again and then reloads either
            // as a fixed contents template or as an auto photo layout.
            if (pm.IsTemplateLoaded)
            {
                var tfInfo = TemplateFileInfo.GetInstance();
                if (pm.LoadMode == ProjectManager.LoadTemplateMode.SavedTemplate)
                {
                    var tdm = pm.TemplateDataManager;
                    tfInfo.TemplateFile = new TemplateFile(
                        tdm.DataRoot.id,
                        tdm.CurrentPaperSizeID,
                        tdm.Data.orientation,
                        pm.TemplateFilePath,
                        null,
                        tdm.DataRoot.thumbnail,
                        true,
                        false
                        );
                }
                else
                {
                    // Cancelling the paper size dialog here discards the project and returns to
                    // the top page.
                    if (!ShowPaperSizeDialog())
                    {
                        pm.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
                        NavigationService.Navigate(new TopPage());
                        _logUtil.I("E");
                        return;
                    }
                    if (pm.IsSelectedFixedContentsCategory())
                    {
                        var tId = TemplateFileInfo.GetInstance().TemplateJsonInfo;
                        UpdatePaperSizeList(tId);
                        // LoadSelectedTemplate needs the TemplateFile set by UpdatePaperSizeList,
                        // so the list is refreshed from the stored template first.
                        LoadSelectedTemplate();
                    }
                    else
                    {
                        pm.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
                        pm.LoadSelectedTemplateForAutoPhotoLayout(pm.TemplateFilePath, tfInfo.TemplateFile.PaperSizeId);

                        if (tfInfo.TemplateFile.OrientationId == 1)
                        {
                            pm.DoSetDefaultOrientation(false);
                        }
                    }
                }
                var editPage = new EditContentPage();
                // Going back is offered only when the edit page was not reached by opening a file.
                editPage.IsGoBackEnabled = !IsFileOpened;
                
                NavigationService.Navigate(editPage);
            }
            //Scheme起動
            else if (appConfig.IsUriSchemeEdit)
            {
                // The URI scheme path clears any selected category and switches the launch mode
                // back to NormalMode before handling the template.
                ProjectManager.GetInstance().SelectedCategoryData = null;

                appConfig.AppLaunchMode = AppConfig.LaunchMode.NormalMode;

                var templateId = appConfig.UriScheme.GetTemplateId();
                var paperSizeId = appConfig.UriScheme.GetPaperSizeId();

                // A paper size from the URI that the printer cannot use is dropped; the null is
                // then passed on as the TemplateFile paper size.
                if (!PrintManager.IsSupportedPaperSize(paperSizeId))
                {
                    paperSizeId = null;
                }

                TemplateId tId = null;

                // CreatePlus launches use a placeholder template built from the URI values; others
                // look the id up in the template catalog.
                if (appConfig.UriScheme.GetProjectID() == PhotoPlusUriScheme.ProjectID.CreatePlus)
                {
                    tId = TemplateCategoryManager.GetDummyTemplateForCreatePlus(templateId, paperSizeId);
                }
                else
                {
                    tId = TemplateCategoryManager.GetInstance().GetTemplate(templateId);
                }

                //無効なURiSchemeならトップ画面を表示(以降の処理でテンプレートIDがnullだと落ちるため)
                if (tId == null || !tId.TemplateSize.Any(sizeId => PrintManager.IsSupportedPaperSize(sizeId)))
                {
                    NavigationService.Navigate(new TopPage());
                    _logUtil.I("E");
                    return;
                }
                    
                // The download step reads TemplateBrowser.SelectedFile for its remote and local
                // paths, so it is set here even though no list was shown.
                TemplateBrowser.SelectedFile = tId;

                var tfInfo = TemplateFileInfo.GetInstance();
                var tfPath = Path.Combine(tId.TemplateDirPath, tId.TemplateFile);
                tfInfo.TemplateFile = new TemplateFile(
                    tId.TemplateFile,
                    paperSizeId,
                    null,
                    tfPath,
                    tId.CategoryId,
                    tId.ThumbnailPath,
                    tId.IsDownloaded,
                    tId.IsCustomTemplate);

                // Marking the content type as CreatePlus makes ExecEtdxFileDownloadAsync use the
                // CreatePlus URI and the TemplateFile's own path.
                if (appConfig.UriScheme.GetProjectID() == PhotoPlusUriScheme.ProjectID.CreatePlus)
                {
                    tfInfo.TemplateFile.ContentType = TemplateFile.ContentTypeDefinition.CreatePlus;
                }

                pm.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
                if (!tfInfo.TemplateFile.IsDownloaded)
                {
                    Mouse.OverrideCursor = null;
                    var progressDialog = new CommonProgressDialog(ExecEtdxFileDownloadAsync)
                    {
                        Owner = GetOwnerWindow(),
                        Message = Properties.Resources.IDS_TEMPLATES_DOWNLOADING
                    };

                    // A failed or cancelled download returns to the top page.
                    if (progressDialog.ShowDialog() == false)
                    {
                        NavigationService.Navigate(new TopPage());
                        return;
                    }
                }
                else
                {
                    if (!pm.LoadSelectedTemplateData(tfInfo.TemplateFile.TemplateFilePath, tfInfo.TemplateFile.PaperSizeId))
                    {
                        Mouse.OverrideCursor = null;
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A04);
                        _logUtil.W(Properties.Resources.IDS_A04);
                        return;
                    }
                }

                var editPage = new EditContentPage();
                // Only an internal browser launch allows going back, and it records Scheme as the
                // project's load mode.
                if (appConfig.IsInternalBrowserScheme)
                {
                    editPage.IsGoBackEnabled = true;
                    ProjectManager.GetInstance().LoadMode = ProjectManager.LoadTemplateMode.Scheme;
                }
                else
                {
                    editPage.IsGoBackEnabled = false;
                }
                NavigationService.Navigate(editPage);
            }
            else if(pm.IsSelectedLayoutSelectSkipFunction())
            {
                var paperSizeIds = GetEnablePapaerSizeId(pm.SelectedCategoryData.CategoryId);
                
                var tId = new TemplateId(null, paperSizeIds, null, null, null, null, false, false);
                TemplateFileInfo.GetInstance().TemplateJsonInfo = tId;

                if (!ShowPaperSizeDialog())
                {
                    pm.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
                    NavigationService.Navigate(new TopPage());
                    _logUtil.I("E");
                    return;
                }

                var tfInfo = TemplateFileInfo.GetInstance();

                pm.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
                var editPage = new EditContentPage();
                editPage.IsGoBackEnabled = !IsFileOpened;
                NavigationService.Navigate(editPage);
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Returns false only for an explicit false result, so a null result counts as accepted.
        /// When the dialog gives no paper size value, PrintManager keeps its current
        /// MediaCategoryValue.
        /// </summary>
        private bool ShowPaperSizeDialog()
        {
            var selectPaperSizeDialog = new SelectPaperSizeDialog();
            selectPaperSizeDialog.Owner = GetOwnerWindow();
            var dialogResult = selectPaperSizeDialog.ShowDialog();
            if (dialogResult == false)
            {
                return false;
            }

            var selectedPaperValue = selectPaperSizeDialog.SelectedPaperSizeValue;

            PrintManager.MediaCategoryValue = selectedPaperValue ?? PrintManager.MediaCategoryValue;
            return true;
        }

        /// <summary>
        /// On acceptance the name the dialog saved under is kept for reselection after the lists
        /// are rebuilt.
        /// </summary>
        private bool ShowCustomTemplateDialog(CustomTemplateDialog.EditMode editMode )
        {
            var customTemplateDialog = new CustomTemplateDialog(editMode);
            customTemplateDialog.Owner = GetOwnerWindow();
            var dialogResult = customTemplateDialog.ShowDialog();
            if (dialogResult == false)
            {
                return false;
            }
            savedCustomTemplateName = customTemplateDialog.saveTemplateName;
            return true;
        }

        /// <summary>
        /// Collects the ids of all categories whose function equals the given category's, then the
        /// paper sizes of their printer-supported templates, without duplicates and in first-seen
        /// order. Example: templates with sizes [x, y] and [y, z] give [x, y, z].
        /// </summary>
        private List<string> GetEnablePapaerSizeId(string categoryId)
        {
            var category = TemplateCategoryManager.GetInstance().GetTemplateCategoryData(categoryId);
            var templateCategories = TemplateCategoryManager.GetInstance().TemplateCategories;
            List<string> categoryIds = new List<string>();
            foreach (TemplateCategory tc in templateCategories)
            {
                if (tc.function.Equals(category.Function))
                {
                    categoryIds.Add(tc.id);
                }
            }

            TemplateIdCollection templatesIds = new TemplateIdCollection();
            foreach (var tagegoryId in categoryIds)
            {
                var _templates = GetPrinterSupportTemplates(tagegoryId);
                foreach (var te in _templates)
                {
                    templatesIds.Add(te);
                }
            }
            
            List<string> paperSizeIds = new List<string>();
            foreach ( var temp in templatesIds)
            {
                foreach(var pasizeId in temp.TemplateSize)
                {
                    if (!paperSizeIds.Contains(pasizeId))
                    {
                        paperSizeIds.Add(pasizeId);
                    }
                }
            }
            return paperSizeIds;
        }
        #endregion

        #region Unloadedイベントハンドラ
        /// <summary>
        /// Undoes the subscription made in the Loaded handler.
        /// </summary>
        void SelectLayoutPage_Unloaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            PrintManager.SettingValueChanged -= PrintManager_SettingValueChanged;

            _logUtil.I("E");
        }
        #endregion

        #region フォーカス取得要求
        internal override void GetFocus()
        {
            _logUtil.I("S");

            base.GetFocus();

            _logUtil.I("E");
        }
        #endregion

        /// <summary>
        /// After the base handling, Cancel is set to false so navigation away from this page always
        /// continues.
        /// </summary>
        protected override void Page_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            _logUtil.I("S");

            base.Page_Navigating(sender, e);

            e.Cancel = false;

            _logUtil.I("E");
        }
        #endregion

        #region プリントマネージャイベントハンドラ
        /// <summary>
        /// Only a media category change rebuilds the paper size list; other setting types are
        /// ignored.
        /// </summary>
        private void PrintManager_SettingValueChanged(object sender, PrintManager.ListValueChangedEventArgs e)
        {
            _logUtil.I("S");

            switch (e.Type)
            {
                case PrintManager.ListValueType.MediaCategory:
                    UpdatePaperSizeList();
                    break;
            }

            _logUtil.I("E");
        }
        #endregion


        #region テンプレートブラウザイベントハンドラ
        /// <summary>
        /// A cleared selection or a disabled print driver clears the paper size list; otherwise the
        /// list is rebuilt for the new template.
        /// </summary>
        private void TemplateBrowser_SelectedTemplateChanged(object sender, TemplateBrowser.SelectedTemplateChangedEventArgs e)
        {
            _logUtil.I("S");

            if (e.TemplateId == null)
            {
                ClearSelectedInfo();
                return;
            }
            if (!PrintManager.IsPrintDriverEnabled(null))
            {
                ClearSelectedInfo();

                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                return;
            }

            UpdatePaperSizeList(e.TemplateId);

            _logUtil.I("E");
        }
        #endregion

        #region 用紙サイズドロップダウンリストイベントハンドラ
        private void UpdatePaperSizeList()
        {
            _logUtil.I("S");

            // Uses the item currently selected in the list box, which is null when nothing is
            // selected and leads to clearing.
            UpdatePaperSizeList(TemplateBrowser.TemplateListBox.SelectedItem as TemplateId);

            _logUtil.I("E");
        }

        /// <summary>
        /// Rebuilds the paper size list for the template's sizes and picks an item. The previous
        /// paper is kept when its MediaId is still listed. If not, outside the region "JP" the item
        /// with MediaId "KG" is preferred, and otherwise the first item is taken. With no listed
        /// sizes the selection is cleared.
        /// </summary>
        private void UpdatePaperSizeList(TemplateId templateId)
        {
            _logUtil.I("S");
            if (templateId == null)
            {
                ClearSelectedInfo();
                return;
            }

            // Read before the list is replaced, because rebuilding ItemsSource changes
            // SelectedItem.
            var selected = PaperSizeComboBox.SelectedItem as PrintManager.MediaCategory;
            PrintManager_UpdatePaperSizeList(templateId.TemplateSize.ToArray());

            // 対応する用紙がなかった
            if (PaperSizeComboBox.Items.Count <= 0)
            {
                ClearSelectedInfo();
                return;
            }


            PaperSizeComboBox.IsEnabled = true;
            // Relies on PrintManager_UpdatePaperSizeList having set an ObservableCollection of
            // MediaCategory as ItemsSource.
            var paperSizes = (ObservableCollection<PrintManager.MediaCategory>)PaperSizeComboBox.ItemsSource;
            PrintManager.MediaCategory itemToSelect = null;
            if ( selected != null )
            {
                itemToSelect = paperSizes.FirstOrDefault(x => x.MediaId == selected.MediaId);
            }
            // 前回選択された用紙は、無い場合
            if ( itemToSelect == null
                && System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName != "JP")
            {
                itemToSelect = paperSizes.FirstOrDefault(x => x.MediaId == "KG");
            }

            if (itemToSelect != null)
            {
                // Setting the selection raises PaperSizeComboBox_SelectionChanged, which updates
                // the existing TemplateFile before the call below rebuilds it from templateId.
                PaperSizeComboBox.SelectedItem = itemToSelect;
            }
            else
            {
                PaperSizeComboBox.SelectedIndex = 0;
            }

            //用紙サイズドロップダウンリストで先頭の項目が選択された後で
            //TemplateFileInfo情報に格納しておきたい。
            if (PaperSizeComboBox.SelectedIndex >= 0 && templateId != null)
            {
                SetTemplateFileInfo(templateId);
            }
            _logUtil.I("E");

        }

        /// <summary>
        /// Fills the combo box with the media categories enabled for the given ids and the current
        /// border type; ClearSelectedInfo passes null.
        /// </summary>
        private void PrintManager_UpdatePaperSizeList(string[] mediaIds = null)
        {
            _logUtil.I("S");

            if (_currentCategoryIndex < 0)
            {
                PaperSizeComboBox.ItemsSource = PrintManager.GetEnabledMediaCategories(mediaIds, PrintManager.CurrentBorderType);
            }
            else
            {
                PaperSizeComboBox.ItemsSource = PrintManager.GetEnabledMediaCategories(mediaIds, PrintManager.CurrentBorderType);
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// A new paper choice rebuilds the shared TemplateFile from the one already stored.
        /// </summary>
        private void PaperSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _logUtil.I("S");

            SetTemplateFileInfo(null);

            _logUtil.I("E");
        }
        #endregion

        /// <summary>
        /// Replaces the shared TemplateFile with a new one. Paths and flags come from tId, or from
        /// the current TemplateFile when tId is null. PaperSizeId and OrientationId are always
        /// copied from the current TemplateFile (null when there is none); the combo box value is
        /// only checked for being non-null.
        /// </summary>
        private void SetTemplateFileInfo(TemplateId tId = null)
        {
            _logUtil.I("S");

            if (PaperSizeComboBox.SelectedValue == null)
            {
                return;
            }

            string templateId;
            string templateFilePath;
            string categoryId;
            string thumbnailPath;
            bool isDownloaded;
            bool isCustomTemplate;

            var tfInfo = TemplateFileInfo.GetInstance();

            if ( tId == null )
            {
                //選択中ファイルが存在し用紙サイズリストが有効になっている事を前提とする
                if (!tfInfo.IsSelected || PaperSizeComboBox.SelectedValue == null)
                {
                    return;
                }

                templateId = tfInfo.TemplateFile.TemplateId;
                // Keeps the directory of the stored path and joins the template id to it; for
                // example "dir/a.ext" with id "b.ext" gives "dir/b.ext".
                templateFilePath = Path.Combine(Path.GetDirectoryName(tfInfo.TemplateFile.TemplateFilePath), templateId);
                categoryId = tfInfo.TemplateFile.CategoryId;
                thumbnailPath = tfInfo.TemplateFile.ThumbnailPath;
                isDownloaded = tfInfo.TemplateFile.IsDownloaded;
                isCustomTemplate = tfInfo.TemplateFile.IsCustomTemplate;
            }
            else
            {
                templateId = tId.TemplateFile;
                templateFilePath = Path.Combine(tId.TemplateDirPath, templateId);
                categoryId = tId.CategoryId;
                thumbnailPath = tId.ThumbnailPath;
                isDownloaded = tId.IsDownloaded;
                isCustomTemplate = tId.IsCustomTemplate;
            }

            TemplateFile tf = new TemplateFile(
                templateId,
                tfInfo.TemplateFile?.PaperSizeId,
                tfInfo.TemplateFile?.OrientationId,
                templateFilePath,
                categoryId,
                thumbnailPath,
                isDownloaded,
                isCustomTemplate);

            tfInfo.TemplateFile = tf;

            _logUtil.I("E");
        }

        /// <summary>
        /// Drops the shared TemplateFile, empties the paper size list and disables the combo box,
        /// so no paper can be picked until a supported template is selected again.
        /// </summary>
        private void ClearSelectedInfo()
        {
            _logUtil.I("S");

            TemplateFileInfo.GetInstance().TemplateFile = null;
            PrintManager_UpdatePaperSizeList(null);
            PaperSizeComboBox.IsEnabled = false;

            _logUtil.I("E");
        }

        private void NotSupportedPaperSizeAlertButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxUtil.ShowAlert(Properties.Resources.ERROR_MESSAGE_CANNOT_PAPERSIZE);
        }

        #region IPageGalleryFilter メソッド実装
        /// <summary>
        /// Picks the categories in the current list whose ids are given. If any of them has sub
        /// categories, all those sub categories become the list and SubCategoryView is shown.
        /// Otherwise the given categories that have at least one printable template are listed with
        /// the view hidden. Returns false, leaving everything unchanged, when neither set has
        /// entries.
        /// </summary>
        public bool Filter(IEnumerable<string> categoryIds, bool selectDefaultSubCategory = true)
        {
            // 印刷可能な用紙サイズがあるかどうか
            var hasPrintableTemplates = new ObservableCollection<TemplateCategoryData>(
                                        (from category in _categoriesListCollection
                                         where categoryIds.Contains(category.CategoryId)
                                         select new
                                         {
                                             category = category,
                                             collection = new TemplateIdCollection(category.CategoryId)
                                         })
                                         .Where(selectedData => selectedData.collection.Any( t => t.TemplateSize.Any(s => PrintManager.IsSupportedPaperSize(s))))
                                         .Select(data => data.category));

            var subCategories = new ObservableCollection<TemplateCategoryData>(
                (from category in _categoriesListCollection
                where categoryIds.Contains(category.CategoryId)
                    && category.HasSubCategories
                select new
                {
                    category = category,
                    subCategories = _templateCategoryManager.GetSubCategories(category.CategoryId)
                })
                .SelectMany(
                    selectedObject => selectedObject.subCategories,
                    (selectedObject, subCategory) => subCategory ));

            
            if (subCategories.Any())
            {
                _categoriesListCollection = subCategories;
                SubCategoryView.Visibility = Visibility.Visible;
            }
            else if (hasPrintableTemplates.Any())
            {
                _categoriesListCollection = hasPrintableTemplates;

                SubCategoryView.Visibility = Visibility.Collapsed;
            }
            else
            {
                // どちらも該当しない場合は、対象とするカテゴリがないため、イベントハンドラにて処理する
                return false;
            }

            // OrderBy is stable, so categories with equal Priority keep their previous order.
            _categoriesListCollection = new ObservableCollection<TemplateCategoryData>(_categoriesListCollection.OrderBy(n => n.Priority));

            SubCategoryView.ItemsSource = _categoriesListCollection;

            // Sub categories are not filtered for printability above; this disables those with no
            // printable template and gives them a tooltip.
            UpdateSubCategoryEnable();

            if (selectDefaultSubCategory == true)
            {
                // Selecting here raises SubCategoryView_SelectionChanged, which loads that
                // category's templates.
                SubCategoryView.SelectedIndex = GetEnableFirstSubcategoryNumber();
            }

            return true;
        }
        /// <summary>
        /// Wraps a single id for the main Filter overload.
        /// </summary>
        public bool Filter(string categoryId, bool selectDefaultSubCategory = true)
        {
            return Filter(new[] { categoryId }, selectDefaultSubCategory);
        }

        /**
         * 指定したカテゴリーとそのサブカテゴリをコンテンツ選択ページに表示する。
         * subCategoryIdに一致するカテゴリーがあればそれをSubCategoryView上で選択する。
         * これにより、対象のテンプレートの一覧が表示される。 
         */
        public bool Filter(string categoryId, string subCategoryId)
        {
            // Index 0 is used when no category with subCategoryId is in the filtered list.
            int subCategoryIndex = 0;
            var activated = Filter(categoryId, false); // subCategoryViewの選択は変更しない
            if (activated)
            {
                var subCategory = _categoriesListCollection.FirstOrDefault(
                    categoryData => categoryData.CategoryId == subCategoryId);
                if (subCategory != null)
                {
                    subCategoryIndex = _categoriesListCollection.IndexOf(subCategory);
                }
                SubCategoryView.SelectedIndex = subCategoryIndex;
            }

            return activated;
        }

        /// <summary>
        /// 指定キーワードを含むテンプレートを表示対象にする
        /// </summary>
        /// <param name="keyword"></param>コンテンツを絞込みキー
        public void Filter(Keyword keyword)
        {
            // テンプレートブラウザ上で表示されてないといけない場合
            List<TemplateId> templateIdlist = new List<TemplateId>();

            // Looks through the current categories, one level into sub categories where there are
            // any, and gathers the printable templates whose file name is in the keyword's file
            // list. Results follow category order, and the progress panel is hidden because the
            // list is set directly.
            foreach (TemplateCategoryData tcData in _categoriesListCollection)
            {
                if (tcData.HasSubCategories)
                {
                    var exTemplateIds = (from category in _templateCategoryManager.GetSubCategories(tcData.CategoryId)
                                        select new
                                        {
                                            subCategory = category,
                                            collection = GetPrinterSupportTemplates(category.CategoryId)
                        })
                                        .SelectMany(
                                            subSet => subSet.collection,
                                            (subSet, template) => new
                                            {
                                                subCategory = subSet,
                                                template = template
                                            }
                        ).Where(subSetTemplate => keyword.files.Contains(subSetTemplate.template.TemplateFile) ).Select( subSetTemplate => subSetTemplate.template).ToList();
                    if (exTemplateIds != null && exTemplateIds.Any())
                    {
                        templateIdlist.AddRange(exTemplateIds);
                    }
                }
                else
                {
                    var exTemplateIds = new TemplateIdCollection(tcData.CategoryId)
                        .Where(template => keyword.files.Contains(template.TemplateFile))
                        .Where(template => template.TemplateSize.Any( paperSizeId => PrintManager.IsSupportedPaperSize(paperSizeId)))
                        .ToList();
                    if (exTemplateIds != null && exTemplateIds.Any())
                    {
                        templateIdlist.AddRange(exTemplateIds);
                    }
                }
            }

            TemplateBrowser.ItemsSource = templateIdlist;

            ProgressPenel.Visibility = Visibility.Collapsed;
        }
        #endregion

        /// <summary>
        /// Read in the Loaded handler to decide whether the edit page offers going back.
        /// </summary>
        public bool IsFileOpened { get; set; }

        #region プロパティ実装
        /// <summary>
        /// Raises PropertyChanged only when the value really changes, with the shared event args.
        /// </summary>
        public bool IsGoBackEnabled
        {
            get { return this._isGoBackEnabled; }
            set
            {
                if (this._isGoBackEnabled != value)
                {
                    this._isGoBackEnabled = value;
                    this.PropertyChanged?.Invoke(this, IsGoBackEnabledChangedEventArgs);
                }
            }
        }
        private bool _isGoBackEnabled = true;
        #endregion

        #region INotifyPropertyChanged メンバの実装
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Each category is enabled when it has at least one printer-supported template; otherwise
        /// it is disabled and gets a tooltip with the cannot-print message.
        /// </summary>
        private void UpdateSubCategoryEnable()
        {
            foreach (var subCategoryData in _categoriesListCollection)
            {
                var collection = GetPrinterSupportTemplates(subCategoryData.CategoryId);
                if (collection?.Any() == true)
                {
                    subCategoryData.IsEnabled = true;
                    subCategoryData.ToolTip = null;
                }
                else
                {
                    subCategoryData.IsEnabled = false;
                    subCategoryData.ToolTip = new ToolTip() { Content = Properties.Resources.IDS_CANNOT_PRINT };
                }
            }
        }

        /// <summary>
        /// With no selected category the button's visibility is left unchanged.
        /// </summary>
        private void UpdateAddTemplateButtonVisibility(){
            if (ProjectManager.GetInstance().SelectedCategoryData?.CategoryId != null){
                if (TemplateCategoryManager.GetInstance().IsCategorySupportCustomTemplate(ProjectManager.GetInstance().SelectedCategoryData.CategoryId))
                {
                    AddTemplateButton.Visibility = Visibility.Visible;
                }else{
                    AddTemplateButton.Visibility = Visibility.Collapsed;
                }
            }
            
        }

        /// <summary>
        /// Keeps the templates of the category that list at least one paper size the printer
        /// supports; templates with a null or empty size list are left out.
        /// </summary>
        private TemplateIdCollection GetPrinterSupportTemplates(string categoryId)
        {
            TemplateIdCollection result = new TemplateIdCollection();
            foreach (var template in new TemplateIdCollection(categoryId))
            {
                List<string> paperIds = template.TemplateSize;
                if (paperIds != null && paperIds.Any())
                {
                    if (paperIds.Any(size => PrintManager.GetInstance().IsSupportedPaperSize(size)))
                    {
                        result.Add(template);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Templateが利用できる最初のサブカテゴリーを取得する
        /// </summary>
        /// <returns>0～サブカテゴリーの数の値。利用できるサブカテゴリーがない場合は0を返す</returns>
        private int GetEnableFirstSubcategoryNumber()
        {
            // Returns the index of the first enabled category; for example flags [false, true,
            // true] give 1.
            foreach (var enblecheck in _categoriesListCollection.Select((v, i) => new {v, i}))
            {
                if (enblecheck.v.IsEnabled)
                { return enblecheck.i; }
            }

            return 0;
        }

        /// <summary>
        /// Refreshes category availability each time the page loads, since printer support may have
        /// changed.
        /// </summary>
        protected override void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_categoriesListCollection != null)
            {
                UpdateSubCategoryEnable();
            }
        }

        /// <summary>
        /// The dialog works on the project that is loaded here; cancelling leaves the lists as they
        /// are.
        /// </summary>
        private void AddTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            //新規作成時はCustomTemplateの設定値と同じものを_customTemplateから作成
            ProjectManager.GetInstance().LoadCustomTemplate(
                PathUtil.GetBaseCustomTemplatePath(), 
                "");

            if (!ShowCustomTemplateDialog(CustomTemplateDialog.EditMode.Add))
            {
                return;
            }
            UpdateDisplayForCustomTemplate(CustomTemplateOperations.Add);
        }

        private void TemplateBrowser_DeleteTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer deletes; any other answer leaves the template untouched.
            if (MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_C15, Properties.Resources.IDS_DELETE, Properties.Resources.IDS_CANCEL) != MessageBoxResult.Yes)
            {
                return;
            }
            
            TemplateId selectedCustomTemplate = TemplateBrowser.SelectedFile;
            if (selectedCustomTemplate == null)
            {
                return;
            }
            // Removes the template file and its thumbnail, then reloads the catalog so the lists
            // are built without it.
            ProjectManager.GetInstance().DeleteCustomTemplate(
                selectedCustomTemplate.CategoryId,
                selectedCustomTemplate.TemplateFile,
                selectedCustomTemplate.ThumbnailPath );

            TemplateCategoryManager.GetInstance().LoadTemplate();
            UpdateDisplayForCustomTemplate(CustomTemplateOperations.Delete);
        }

        private void TemplateBrowser_EditTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            TemplateId selectedCustomTemplate = TemplateBrowser.SelectedFile;
            if (selectedCustomTemplate == null)
            {
                return;
            }

            // The selected template is loaded into the project for the dialog to edit; on cancel
            // the cache directory is removed and nothing else changes.
            ProjectManager.GetInstance().LoadCustomTemplate(
                selectedCustomTemplate.TemplateFilePath,
                "" );

            if (!ShowCustomTemplateDialog(CustomTemplateDialog.EditMode.Edit))
            {
                CacheManager.GetInstance().DeleteCacheDir();
                return;
            }
            UpdateDisplayForCustomTemplate(CustomTemplateOperations.Edit);
        }

        /// <summary>
        /// Rebuilds the sub category list and template list after a custom template change.
        /// SelectionChanged is detached while ItemsSource and SelectedIndex are set, so those
        /// changes do not start a second reload through the handler. When categoryId is given, the
        /// last matching category is selected. The list is reloaded forcibly without resetting the
        /// scroll position, the handler is attached again, and the saved template is selected by
        /// name.
        /// </summary>
        private async void UpdateTemplateSelectView(CustomTemplateOperations operation ,string categoryId = ""){
            SubCategoryView.SelectionChanged -= SubCategoryView_SelectionChanged;
            _categoriesListCollection= _templateCategoryManager.GetRootCategories();
            var temp = new ObservableCollection<TemplateCategoryData>(
                       from category in _categoriesListCollection
                       where category.CategoryId == ProjectManager.GetInstance().SelectedCategoryData.CategoryId
                       && category.HasSubCategories
                       select new
                       {
                           category = category,
                           subCategories = _templateCategoryManager.GetSubCategories(category.CategoryId)
                       }
                       into selectCategory
                       from subCategory in selectCategory.subCategories
                       select subCategory);
                                   
            // When the selected category has no children, the root categories remain the list.
            if (temp.Any()){
                _categoriesListCollection = temp;
            }
            _categoriesListCollection = new ObservableCollection<TemplateCategoryData>(_categoriesListCollection.OrderBy(n => n.Priority));

            SubCategoryView.ItemsSource = _categoriesListCollection;
            SubCategoryView.SelectedIndex = 0;
            if (!categoryId.Equals("")){
                var index = 0;
                foreach( var item in SubCategoryView.ItemsSource){
                    var data = item as TemplateCategoryData;
                    if (data != null && data.CategoryId.Equals(categoryId)){
                        SubCategoryView.SelectedIndex = index;
                    }
                    index++;
                }
            }

            // After an add, the list is scrolled to its end.
            if (operation == CustomTemplateOperations.Add ){
                await UpdateTemplateListBox(SubCategoryView.SelectedIndex, true, false);
                TemplateBrowser.ScrollListBoxEndPos();
            }else{
                await UpdateTemplateListBox(SubCategoryView.SelectedIndex, true, false);
            }

            SubCategoryView.SelectionChanged += SubCategoryView_SelectionChanged;

            SelectWithTemplateName(savedCustomTemplateName);
            savedCustomTemplateName = string.Empty;
        }
        /// <summary>
        /// Looks the name up in the printer-supported templates of the selected sub category. Its
        /// index there is used as the list box index because the browser was filled from the same
        /// GetPrinterSupportTemplates result in the same order. SubCategoryView must have a
        /// selection.
        /// </summary>
        private void SelectWithTemplateName(string tenplateName){
            var selectIndex = SubCategoryView.SelectedIndex;
            var templates = GetPrinterSupportTemplates(_categoriesListCollection[selectIndex].CategoryId);
            var addTemplate = templates.FirstOrDefault(template =>template.TemplateFile.Equals(tenplateName));
            if (addTemplate != null)
            {
                TemplateBrowser.TemplateListBox.SelectedIndex = templates.IndexOf(addTemplate);
                TemplateId newData = TemplateBrowser.TemplateListBox.SelectedItem as TemplateId;
                TemplateBrowser.TemplateListBox.ScrollIntoView(newData);
            }
        }

        /// <summary>
        /// Reloads the template catalog, then rebuilds the views; for the category id "IP" the sub
        /// category "IP_Custom" is preselected.
        /// </summary>
        private void UpdateDisplayForCustomTemplate(CustomTemplateOperations operation)
        {
            TemplateCategoryManager.GetInstance().LoadTemplate();

            //IPの場合は カテゴリーを "IP"　"IP_Custom"　で分けるため引数を指定する。
            if (ProjectManager.GetInstance().SelectedCategoryData.CategoryId.Equals("IP")){
                UpdateTemplateSelectView(operation, "IP_Custom");
            }else{
                UpdateTemplateSelectView(operation);
            }

            // UpdateTemplateSelectView is not awaited, so this runs when that method reaches its
            // first await, before the template list has been filled again.
            CacheManager.GetInstance().DeleteCacheDir();
        }
    }
}
