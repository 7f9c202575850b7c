/*
 * Keeps the shared list of selected image items and, for each directory that holds a selected
 * item's thumbnail, an ImageFileWatcher that reports file changes there. Single adds and removes
 * raise ordinary collection events, while AddRange, RemoveItems and Clear raise one Reset.
 * SelectedImageItems_CollectionChanged turns each kind of event into AddWatcher or RemoveWatcher
 * calls, so the watcher map follows the items' directories. Watcher reports come back through
 * ImageFileWatcher_Changed, which forwards as FileChanged only those touching a selected path, and
 * RequestBulk is passed straight on. IsFileWatchStarted starts or stops every watcher at once, and
 * changes and lookups lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace EPPlus.Data
{
    class SelectedImageItems : ObservableCollection<ImageItem>
    {
        /// <summary>
        /// Shared instance; GetInstance creates it on first call and SetInstance replaces it, so
        /// passing null to SetInstance makes the next GetInstance build a fresh, empty list.
        /// </summary>
        private static SelectedImageItems _instance;

        public static SelectedImageItems GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SelectedImageItems();
            }
            return _instance;
        }
        public static void SetInstance( SelectedImageItems instance )
        {
            _instance = instance;
        }

        /// <summary>
        /// The handler is attached here so that every later change keeps the watcher map in step
        /// with the items.
        /// </summary>
        public SelectedImageItems()
        {
            CollectionChanged += SelectedImageItems_CollectionChanged;
        }
        /// <summary>
        /// Items copied here are added before the handler is attached, so these adds create no
        /// watchers; only changes made after construction reach
        /// SelectedImageItems_CollectionChanged.
        /// </summary>
        public SelectedImageItems( SelectedImageItems imageItems )
        {
            // 指定したコレクションの各要素を、選択中アイテムリストに追加する
            foreach (var item in imageItems) Add( item );
            CollectionChanged += SelectedImageItems_CollectionChanged;
        }

        #region ObservableCollection override methods
        /// <summary>
        /// コレクションにアイテムを追加します（テスト済１回目のみ）
        /// </summary>
        /// <param name="item"></param>
        new public void Add( ImageItem item )
        {
            // ObservableCollection raises CollectionChanged synchronously inside base.Add, so the
            // lock covers the change and its handlers run while the lock is held.
            lock (this)
            {
                base.Add( item );
            }
        }
        /// <summary>
        /// コレクションからアイテムを削除します（テスト済）
        /// </summary>
        /// <param name="item"></param>
        new public bool Remove( ImageItem item )
        {
            // The Remove event is raised after the item has left the list, so RemoveWatcher counts
            // only the remaining items when it checks the directory.
            lock (this)
            {
                return base.Remove( item );
            }
        }
        /// <summary>
        /// すべてのアイテムをコレクションからクリアします（テスト済１回目のみ）
        /// </summary>
        new public void Clear()
        {
            // Clear raises a single Reset event, and by then the list is empty, so the Reset
            // branch removes every watcher.
            lock (this)
            {
                base.Clear();
            }
        }
        /// <summary>
        /// まとめて追加し、変更は Reset として1回だけ通知する
        /// </summary>
        public void AddRange( IEnumerable<ImageItem> items )
        {
            lock (this)
            {
                // Writing to the inner Items list skips the per-item Add events, so the one Reset
                // from OnBulkChanged is the only notice and watchers are reconciled once for the
                // whole batch.
                foreach (var item in items) Items.Add( item );
                OnBulkChanged();
            }
        }
        /// <summary>
        /// まとめて削除し、変更は Reset として1回だけ通知する
        /// </summary>
        public void RemoveItems( IEnumerable<ImageItem> items )
        {
            lock (this)
            {
                // Items that are not in the list are skipped quietly, because List.Remove just
                // returns false for them.
                foreach (var item in items) Items.Remove( item );
                OnBulkChanged();
            }
        }
        private void OnBulkChanged()
        {
            // Sends the same Count and Item[] property notices that ObservableCollection sends on
            // its own changes, so bindings refresh after the direct Items edits, and then one
            // Reset.
            OnPropertyChanged( new PropertyChangedEventArgs( "Count" ) );
            OnPropertyChanged( new PropertyChangedEventArgs( "Item[]" ) );
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }
        #endregion

        /// <summary>
        /// Maps a directory path, as given by Path.GetDirectoryName for an item's ThumbnailPath, to
        /// its watcher; there is at most one watcher per path.
        /// </summary>
        private Dictionary<string, ImageFileWatcher> _watchFolders = new Dictionary<string, ImageFileWatcher>();
        /// <summary>
        /// Starts as true, so watchers made by AddWatcher begin watching at once until
        /// IsFileWatchStarted is set to false.
        /// </summary>
        private bool _isFileWatchStarted = true;

        private void SelectedImageItems_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // アイテム数にかかわらず追加アイテムの監視を開始する
                foreach (var item in e.NewItems)
                {
                    // A watcher that already exists for the directory is kept, so adding a second
                    // item from the same folder changes nothing.
                    string directoryPath = Path.GetDirectoryName( (item as ImageItem).ThumbnailPath );
                    AddWatcher( directoryPath );
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // 指定したディレクトリにおいて、選択項目数が０になったら監視を終了する
                foreach (var item in e.OldItems)
                {
                    // RemoveWatcher keeps the watcher while any other item in the same directory
                    // remains.
                    string directoryPath = Path.GetDirectoryName( (item as ImageItem).ThumbnailPath );
                    RemoveWatcher( directoryPath );
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // 不整合を整理するため、一時的な選択項目リストを求めてから調整を行う
                var itemPaths = sender
                    as ObservableCollection<ImageItem>;
                // Groups the current items by directory; for example, items in two folders give
                // two keys. The grouping is lazy and is computed again by each First call below.
                var itemPathGroup = itemPaths.GroupBy(
                    x => Path.GetDirectoryName(x.ThumbnailPath) );

                // 監視ディレクトリに対応する選択アイテムが既になければ、監視を終了する
                // （最初に全削除する場合に該当）
                List<string> toRemoveWatchers = new List<string>();
                // Keys are collected first and removed afterwards, because RemoveWatcher removes
                // entries from _watchFolders and changing a Dictionary while enumerating it
                // throws.
                foreach (var watch in _watchFolders)
                {
                    try
                    {
                        // First throws when no group has this key, so reaching the catch means no
                        // current item is in that directory.
                        var itemPath = itemPathGroup.First(
                            x => x.Key == watch.Key );
                    }
                    catch
                    {
                        toRemoveWatchers.Add( watch.Key );
                    }
                }
                foreach (var key in toRemoveWatchers)
                {
                    // RemoveWatcher checks the items again and, with none left in the directory,
                    // stops the watcher and drops its entry.
                    RemoveWatcher( key );
                }

                // 選択項目から、監視ディレクトリの項目が見つからなければ、
                // 監視ディレクトリを追加する（一括更新用）
                foreach (var itemPath in itemPathGroup)
                {
                    try
                    {
                        // In the same way, the catch runs only when no watcher exists for this
                        // directory, and a new one is created for it.
                        var watch = _watchFolders.First(
                            x => x.Key == itemPath.Key );
                    }
                    catch
                    {
                        AddWatcher( itemPath.Key );
                    }
                }
            }
        }

        /// <summary>
        /// 指定したパスに該当するアイテムを取得する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public ImageItem GetItemFromPath( string path )
        {
            // Compares ThumbnailPath by exact, case-sensitive string equality and returns null
            // when no item matches.
            lock (this)
            {
                var itemPath = this.FirstOrDefault( x => x.ThumbnailPath == path );
                return itemPath;
            }
        }

        /// <summary>
        /// 対象フォルダ毎にファイルの更新通知を行う(現在開始済のみ)
        /// </summary>
        private void StartFileWatcher()
        {
            // Each watcher is started again on its own key, the directory it was created for.
            foreach (string key in _watchFolders.Keys)
            {
                _watchFolders[key].Start( key );
            }
        }
        /// <summary>
        /// 対象フォルダ毎にファイルの更新通知の解除を行う(現在開始済のみ)
        /// </summary>
        private void StopFileWatcher()
        {
            foreach (string key in _watchFolders.Keys)
            {
                _watchFolders[key].Stop();
            }
        }

        /// <summary>
        /// 指定したパスのファイルウォッチャーを作成する（指定したファイルウォッチャーがなければ）
        /// </summary>
        /// <param name="path"></param>
        private void AddWatcher( string path )
        {
            // Changed and RequestBulk are subscribed before the watcher is stored, and it starts
            // only while watching is enabled; otherwise the IsFileWatchStarted setter starts it
            // later.
            if (_watchFolders.ContainsKey( path ) == false)
            {
                var watch = new ImageFileWatcher( "SelectedImageItems" );
                watch.Changed += ImageFileWatcher_Changed;
                watch.RequestBulk += ImageFileWatcher_RequestBulk;
                if (IsFileWatchStarted) watch.Start( path );
                _watchFolders.Add( path, watch );
            }

        }
        /// <summary>
        /// 指定したパスのファイルウォッチャーを破棄する（指定対象が零であれば）
        /// </summary>
        /// <param name="path"></param>
        private void RemoveWatcher( string path )
        {
            // Where is lazy, so the directory comparison runs when Count is called below, not
            // inside this try.
            IEnumerable<ImageItem> itemPath = null;
            try
            {
                // 参照するディレクトリのアイテムが無ければノーチェック
                itemPath = this
                    .Where( x => path == Path.GetDirectoryName( x.ThumbnailPath ) );
            }
            catch
            {
                // ignored
            }

            // 参照ディレクトリのアイテムが存在しなくなったので監視を終了させる
            if (itemPath != null && itemPath.Count() == 0)
            {
                // Reached only when no item still has a thumbnail in this directory; for example,
                // with two items in one folder, removing the first keeps the watcher and removing
                // the second stops it.
                ImageFileWatcher watch;
                if (_watchFolders.TryGetValue( path, out watch ))
                {
                    watch.Stop();
                }
                // The entry is removed even when no watcher was found, which Dictionary.Remove
                // allows.
                _watchFolders.Remove( path );
            }
        }

        /// <summary>
        /// Setting true starts all existing watchers and false stops them, even when the value does
        /// not change; the flag also decides whether watchers created later start at once.
        /// </summary>
        public bool IsFileWatchStarted
        {
            get
            {
                return _isFileWatchStarted;
            }
            set
            {
                if (value)
                {
                    StartFileWatcher();
                    _isFileWatchStarted = true;
                }
                else
                {
                    StopFileWatcher();
                    _isFileWatchStarted = false;
                }
            }
        }

        #region WatchFolderディレクトリの更新
        /// <summary>
        /// Kinds of change that listeners receive through FileChanged.
        /// </summary>
        public enum FileChangeType
        {
            Deleted,
            Changed,
            Renamed,
            Error,
        }

        /// <summary>
        /// 更新イベントを格納するクラス
        /// </summary>
        public sealed class FileChangedEventArgs : System.Windows.RoutedEventArgs
        {
            /// <summary>
            /// Used for deletions and content changes; OldFullPath and OldName stay null.
            /// </summary>
            public FileChangedEventArgs(FileChangeType changeType, string fullPath, string name)
            {
                this.ChangeType = changeType;
                this.FullPath = fullPath;
                this.Name = name;
            }
            /// <summary>
            /// Used for renames and carries both the new and the previous path and name.
            /// </summary>
            public FileChangedEventArgs(FileChangeType changeType, string fullPath, string name, string oldFullPath, string oldName)
            {
                this.ChangeType = changeType;
                this.FullPath = fullPath;
                this.Name = name;
                this.OldFullPath = oldFullPath;
                this.OldName = oldName;
            }
            public FileChangeType ChangeType { get; private set; }
            public string FullPath { get; private set; }
            public string Name { get; private set; }
            public string OldFullPath { get; private set; }
            public string OldName { get; private set; }
        }
        public delegate void FileChangedEventHandler( object sender, FileChangedEventArgs e );
        /// <summary>
        /// Raised only for changes whose path belongs to a selected item.
        /// </summary>
        public event FileChangedEventHandler FileChanged;

        /// <summary>
        /// Passes on the watchers' RequestBulk, with the watcher that raised it as sender.
        /// </summary>
        public event EventHandler<System.Windows.RoutedEventArgs> RequestBulk;

        private void ImageFileWatcher_Changed( object sender, ImageFileWatcher.ChangedEventArgs e )
        {
            // Each case first looks the path up among the selected items, so changes to unselected
            // files in a watched folder are dropped.
            switch (e.ChangeType)
            {
                case ImageFileWatcher.ChangeType.Deleted:
                    if (this.GetItemFromPath( e.FullPath ) != null && FileChanged != null)
                    {
                        FileChanged( this, new FileChangedEventArgs( FileChangeType.Deleted, e.FullPath, e.Name ) );
                    }
                    break;

                case ImageFileWatcher.ChangeType.Changed:
                    if (this.GetItemFromPath( e.FullPath ) != null && FileChanged != null)
                    {
                        FileChanged( this, new FileChangedEventArgs( FileChangeType.Changed, e.FullPath, e.Name ) );
                    }
                    break;

                case ImageFileWatcher.ChangeType.Renamed:
                    // A rename is matched on the old path, because the item still holds the path
                    // it had before the rename.
                    if (this.GetItemFromPath( e.OldFullPath ) != null && FileChanged != null)
                    {
                        FileChanged( this, new FileChangedEventArgs( FileChangeType.Renamed, e.FullPath, e.Name, e.OldFullPath, e.OldName ) );
                    }
                    break;
                case ImageFileWatcher.ChangeType.ExcludeByRenamed:
                    // ExcludeByRenamed is passed on to listeners as Deleted, with the old path and
                    // name.
                    if (this.GetItemFromPath( e.OldFullPath ) != null && FileChanged != null)
                    {
                        FileChanged( this, new FileChangedEventArgs( FileChangeType.Deleted, e.OldFullPath, e.OldName ) );
                    }
                    break;
                case ImageFileWatcher.ChangeType.SelfFolderDeleted:
                    // Here e.FullPath is compared with each item's directory, so every selected
                    // item in that folder is reported as Deleted.
                    IEnumerable<ImageItem> selectedItems;
                    try
                    {
                        lock (this)
                        {
                            // ToList takes a snapshot under the lock, so FileChanged handlers can
                            // change the collection while the loop below runs.
                            selectedItems = this
                                .Where( x => e.FullPath == Path.GetDirectoryName( x.ThumbnailPath ) ).ToList();
                        }
                    }
                    catch
                    {
                        return;
                    }
                    if (selectedItems != null && FileChanged != null)
                    {
                        foreach (var item in selectedItems)
                        {
                            FileChanged( this, new FileChangedEventArgs( FileChangeType.Deleted, item.ThumbnailPath, item.Name ) );
                        }
                    }
                    break;
                case ImageFileWatcher.ChangeType.IncludeByRenamed:
                    // 該当しないので通知しない
                    break;
            }
        }

        private void ImageFileWatcher_RequestBulk( object sender, System.Windows.RoutedEventArgs e )
        {
            // Copying the delegate first means an unsubscribe on another thread cannot leave a
            // null between the check and the call.
            var handler = RequestBulk;
            if (handler != null) handler( sender, e );
        }
        #endregion
    }

}
