/*
 * Lets the user walk a shell folder hierarchy starting at Computer and reports image files
 * changing in the current folder. The path is held as an array of ShellItems, and every navigation
 * replaces the whole array in ChangeFolder. ChangeFolder raises PrepareFolderChange, swaps the
 * array, lists the children and restarts or stops the file watcher, then raises
 * CurrentFolderChanged. Watcher events arrive off the UI thread and are re-raised through the
 * Dispatcher. Only navigation the user triggers is saved as the folder to open next time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// 写真を探すフォルダを選ぶビュー。今のフォルダのサブフォルダを並べ、その画像ファイルの変化を通知する
    /// </summary>
    public partial class FolderView : UserControl
    {
        /// <summary>
        /// Routed command for going up one level; it is enabled only when the path has more than
        /// one entry.
        /// </summary>
        public static RoutedCommand GoBackFolderCommand = new RoutedCommand();

        /// <summary>
        /// Event kinds seen by listeners; the watcher's more detailed kinds are folded into these
        /// in Watcher_Changed.
        /// </summary>
        public enum ImageFileChangeType
        {
            Created,
            Deleted,
            Changed,
            Renamed,
            Error
        }

        /// <summary>
        /// OldFullPath is set only for Renamed; every other kind carries just FullPath.
        /// </summary>
        public sealed class ImageFileChangedEventArgs : RoutedEventArgs
        {
            public ImageFileChangedEventArgs(ImageFileChangeType changeType, string fullPath, string oldFullPath = null)
            {
                ChangeType = changeType;
                FullPath = fullPath;
                OldFullPath = oldFullPath;
            }
            public ImageFileChangeType ChangeType { get; }
            public string FullPath { get; }
            public string OldFullPath { get; }
        }

        /// <summary>
        /// フォルダを切り替える前（CurrentFolderChanged が後に続く）
        /// </summary>
        public event EventHandler<RoutedEventArgs> PrepareFolderChange;
        /// <summary>
        /// Raised after the array, list source and watcher have all been updated, so handlers can
        /// read the new folder.
        /// </summary>
        public event EventHandler<RoutedEventArgs> CurrentFolderChanged;
        /// <summary>
        /// 今のフォルダの画像ファイルが変わった（UI スレッドで通知する）
        /// </summary>
        public event EventHandler<ImageFileChangedEventArgs> ImageFileChanged;
        /// <summary>
        /// Ctrl+A が押された
        /// </summary>
        public event KeyEventHandler PreKeyDown;
        /// <summary>
        /// Forwarded from the watcher onto the UI thread with the watcher's own event args.
        /// </summary>
        public event EventHandler<RoutedEventArgs> RequestBulk;

        /// <summary>
        /// 今のフォルダまでの階層（先頭はコンピュータ）
        /// </summary>
        private ShellItem[] _shellItems = { ShellItem.Computer };
        /// <summary>
        /// One watcher serves the whole view; Start is called again with each new folder path, and
        /// it is stopped for folders with no file system path.
        /// </summary>
        private ImageFileWatcher _watcher = new ImageFileWatcher("FolderView");

        public FolderView()
        {
            InitializeComponent();

            _watcher.Changed += Watcher_Changed;
            // BeginInvoke queues the event instead of blocking the watcher thread; handlers run
            // later on the UI thread.
            _watcher.RequestBulk += (sender, e) => Dispatcher.BeginInvoke(new Action(() => RequestBulk?.Invoke(this, e)));
        }

        /// <summary>
        /// 表示名の並びのフォルダを開く。たどるのに timeout ミリ秒以上かかればコンピュータを開く
        /// </summary>
        public void SetFolder(string[] names, int timeout)
        {
            // Resolving names can be slow, so it runs on a worker thread. If it misses the
            // timeout, the view falls back to Computer and the task's result is ignored.
            var task = Task.Run(() => ShellItem.FromNames(ShellItem.Computer, names));
            ChangeFolder(task.Wait(timeout) ? task.Result : new[] { ShellItem.Computer });
        }

        /// <summary>
        /// 階層の depth 段目（0 はコンピュータ）のフォルダに戻る
        /// </summary>
        public void SetFolderLayer(int depth)
        {
            // Take(depth + 1) keeps Computer plus depth levels. For example, depth 0 gives
            // [Computer] and depth 2 keeps three entries. A depth past the end keeps the whole
            // array.
            ChangeFolder(_shellItems.Take(depth + 1).ToArray());
        }

        /// <summary>
        /// 今のフォルダを読み直す
        /// </summary>
        public void Refresh()
        {
            // Reuses the same array, but still raises both folder events and restarts the watcher.
            ChangeFolder(_shellItems);
        }

        public ShellItem[] GetShellItemsArray()
        {
            // Returns the field itself, not a copy.
            return _shellItems;
        }

        public string[] GetShellItemsNameArray()
        {
            return _shellItems.Select(item => item.DisplayName).ToArray();
        }

        public void FocusGoBackButton()
        {
            Keyboard.Focus(GoBackButton);
        }

        /// <summary>
        /// 今のフォルダの画像ファイル
        /// </summary>
        public ImageItems GetImageItems()
        {
            // A ShellItem without a Path, such as Computer, has no files to list, so an empty
            // collection is returned.
            var items = new ImageItems();
            string path = _shellItems.Last().Path;
            if (path == null)
            {
                return items;
            }

            var extensions = AppConfig.GetInstance().SupportedPhotoFrameFileExtList;
            try
            {
                // Path.GetExtension includes the leading dot, and the comparison ignores case, so
                // ".JPG" matches ".jpg" when the configured list uses that form.
                foreach (var file in Directory.EnumerateFiles(path)
                    .Where(file => extensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)))
                {
                    var item = new ImageItem(file);
                    item.UpdateFileInfoSync();
                    items.Add(item);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // IO and access errors are only logged, and items gathered before the failure are
                // still returned; other exception types propagate.
                LogUtil.GetInstance().W(e.Message);
            }
            return items;
        }

        private void ChangeFolder(ShellItem[] shellItems)
        {
            // Raised before _shellItems changes, so handlers still see the old folder.
            PrepareFolderChange?.Invoke(this, new RoutedEventArgs());

            _shellItems = shellItems;
            var current = _shellItems.Last();
            // Only the last item's children are listed; earlier entries serve as the breadcrumb
            // for going back.
            FolderListBox.ItemsSource = current.GetChildren();
            if (current.Path == null)
            {
                _watcher.Stop();
            }
            else
            {
                _watcher.Start(current.Path);
            }

            CurrentFolderChanged?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>
        /// 利用者が開いたフォルダを、次の起動で開くように記録する
        /// </summary>
        private void OpenFolder(ShellItem[] shellItems)
        {
            // SetFolder, SetFolderLayer and Refresh do not go through here, so only user
            // navigation updates the remembered folder.
            ChangeFolder(shellItems);
            AppConfig.SetLastSelectImageDirName(GetShellItemsNameArray());
        }

        private void OpenSelectedFolder()
        {
            var item = FolderListBox.SelectedItem as ShellItem;
            if (item != null)
            {
                // Appends the selected child to a new array; the current array is never mutated in
                // place.
                OpenFolder(_shellItems.Concat(new[] { item }).ToArray());
            }
        }

        private void FolderListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedFolder();
        }

        private void FolderListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OpenSelectedFolder();
            }
        }

        private void FolderView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+A does not match.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                PreKeyDown?.Invoke(this, e);
                // Marked handled so the list box's own select-all does not also run.
                e.Handled = true;
            }
        }

        private void GoBackFolderCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _shellItems.Length > 1;
        }

        private void GoBackFolderCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Drops the last entry and records the result like any other user navigation.
            OpenFolder(_shellItems.Take(_shellItems.Length - 1).ToArray());
        }

        private void FolderView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded stops the watcher, so loading the view again resumes watching the current
            // folder if it has a path.
            if (_shellItems.Last().Path != null)
            {
                _watcher.Start(_shellItems.Last().Path);
            }
        }

        private void FolderView_Unloaded(object sender, RoutedEventArgs e)
        {
            _watcher.Stop();
        }

        /// <summary>
        /// 監視のスレッドから届いた変化を UI スレッドで通知する。今のフォルダがなくなれば一つ上に戻る
        /// </summary>
        private void Watcher_Changed(object sender, ImageFileWatcher.ChangedEventArgs e)
        {
            // The args are built on the watcher's thread and only the raise is queued to the UI
            // thread.
            ImageFileChangedEventArgs args;
            switch (e.ChangeType)
            {
                case ImageFileWatcher.ChangeType.Created:
                // A file renamed so that it now has an image extension is reported to listeners as
                // newly created.
                case ImageFileWatcher.ChangeType.IncludeByRenamed:
                    args = new ImageFileChangedEventArgs(ImageFileChangeType.Created, e.FullPath);
                    break;
                case ImageFileWatcher.ChangeType.Deleted:
                    args = new ImageFileChangedEventArgs(ImageFileChangeType.Deleted, e.FullPath);
                    break;
                case ImageFileWatcher.ChangeType.ExcludeByRenamed:
                    // A file renamed away from an image extension is reported as deleted under its
                    // old path, which is the path listeners already know.
                    args = new ImageFileChangedEventArgs(ImageFileChangeType.Deleted, e.OldFullPath);
                    break;
                case ImageFileWatcher.ChangeType.Changed:
                    args = new ImageFileChangedEventArgs(ImageFileChangeType.Changed, e.FullPath);
                    break;
                case ImageFileWatcher.ChangeType.Renamed:
                    args = new ImageFileChangedEventArgs(ImageFileChangeType.Renamed, e.FullPath, e.OldFullPath);
                    break;
                case ImageFileWatcher.ChangeType.SelfFolderDeleted:
                    // Length - 2 is the parent's depth. For example, a 3-entry path gives depth 1,
                    // and Take(2) keeps Computer and the first folder. The length is read when the
                    // queued action runs.
                    Dispatcher.BeginInvoke(new Action(() => SetFolderLayer(_shellItems.Length - 2)));
                    return;
                default:
                    // Any other watcher kind is passed on as Error with whatever FullPath it had.
                    args = new ImageFileChangedEventArgs(ImageFileChangeType.Error, e.FullPath);
                    break;
            }
            Dispatcher.BeginInvoke(new Action(() => ImageFileChanged?.Invoke(this, args)));
        }
    }
}
