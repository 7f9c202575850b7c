/*
 * Wraps one FileSystemWatcher on a single folder and turns its raw events into ChangeType
 * notifications, keeping only names whose extension is in the configured photo-frame list,
 * compared without regard to case. Start replaces any earlier watcher and Stop disposes it;
 * `_path` keeps the watched folder so the error handler can check whether it still exists. Renames
 * are classified by whether the old and new names are images, and watcher errors become a
 * folder-deleted notice, a generic error, or a RequestBulk when the internal buffer overflowed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using EPPlus.Util;

namespace EPPlus.Data
{
    /// <summary>
    /// 1つのフォルダ直下の画像ファイル（AppConfig.SupportedPhotoFrameFileExtList の拡張子）の変化を通知する。
    /// 通知はファイル監視のスレッドから届く。
    /// </summary>
    class ImageFileWatcher
    {
        public enum ChangeType
        {
            Created,
            Deleted,
            Changed,
            Renamed,
            /// <summary>画像でない名前から画像の名前に変わった</summary>
            IncludeByRenamed,
            /// <summary>画像の名前から画像でない名前に変わった</summary>
            ExcludeByRenamed,
            /// <summary>監視しているフォルダがなくなった（FullPath はそのフォルダ）</summary>
            SelfFolderDeleted,
            Error,
        }

        public sealed class ChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Only rename notifications fill the old path and old name; the others leave them
            /// null.
            /// </summary>
            public ChangedEventArgs(ChangeType changeType, string fullPath, string name, string oldFullPath = null, string oldName = null)
            {
                ChangeType = changeType;
                FullPath = fullPath;
                Name = name;
                OldFullPath = oldFullPath;
                OldName = oldName;
            }
            public ChangeType ChangeType { get; }
            public string FullPath { get; }
            public string Name { get; }
            public string OldFullPath { get; }
            public string OldName { get; }
        }

        public event EventHandler<ChangedEventArgs> Changed;

        /// <summary>
        /// 変化が多すぎて個々に通知できなかったので、一覧を読み直してほしい
        /// </summary>
        public event EventHandler<RoutedEventArgs> RequestBulk;

        /// <summary>
        /// Used only as a prefix in log messages.
        /// </summary>
        private readonly string _name;
        /// <summary>
        /// Kept after Stop, since Watcher_Error checks it.
        /// </summary>
        private string _path;
        /// <summary>
        /// Null whenever nothing is being watched.
        /// </summary>
        private FileSystemWatcher _watcher;
        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <param name="name">ログに出す監視元の名前</param>
        public ImageFileWatcher(string name)
        {
            _name = name;
        }

        /// <summary>
        /// 指定フォルダの監視を始める（監視中なら止めてから切り替える）
        /// </summary>
        public void Start(string path)
        {
            // Stopping first ends the earlier folder's events before `_path` changes.
            Stop();
            _path = path;
            try
            {
                _watcher = new FileSystemWatcher(path)
                {
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size
                };
                _watcher.Created += Watcher_Changed;
                _watcher.Deleted += Watcher_Changed;
                _watcher.Changed += Watcher_Changed;
                _watcher.Renamed += Watcher_Renamed;
                _watcher.Error += Watcher_Error;
                // Raising starts only after every handler is attached, so no early event is
                // missed.
                _watcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                // A folder that is gone or unreachable is not watched.
                _logUtil.W(_name + " " + e.Message);
                // Disposes a partly built watcher and leaves `_watcher` null, so a later Stop does
                // nothing.
                Stop();
            }
        }

        public void Stop()
        {
            _watcher?.Dispose();
            _watcher = null;
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The check uses the name alone, so a deleted file, which no longer exists, is still
            // matched.
            if (!IsImageFile(e.FullPath))
            {
                return;
            }
            // Created and Deleted map directly; every other raw kind reaches the caller as
            // Changed.
            var changeType = (e.ChangeType == WatcherChangeTypes.Created) ? ChangeType.Created
                           : (e.ChangeType == WatcherChangeTypes.Deleted) ? ChangeType.Deleted
                           : ChangeType.Changed;
            Changed?.Invoke(this, new ChangedEventArgs(changeType, e.FullPath, e.Name));
        }

        private void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            bool wasImage = IsImageFile(e.OldFullPath);
            bool isImage = IsImageFile(e.FullPath);
            // Example, with .jpg in the list and .tmp not: "a.tmp" to "a.jpg" gives
            // IncludeByRenamed, "a.jpg" to "b.jpg" gives Renamed, and "a.tmp" to "b.tmp" is
            // dropped.
            if (!wasImage && !isImage)
            {
                return;
            }
            var changeType = (wasImage && isImage) ? ChangeType.Renamed
                           : isImage ? ChangeType.IncludeByRenamed
                           : ChangeType.ExcludeByRenamed;
            Changed?.Invoke(this, new ChangedEventArgs(changeType, e.FullPath, e.Name, e.OldFullPath, e.OldName));
        }

        private void Watcher_Error(object sender, ErrorEventArgs e)
        {
            _logUtil.W(_name + " " + e.GetException());
            // The folder check comes first, so a vanished folder is reported as such whatever the
            // error was; the watcher is not stopped here.
            if (!Directory.Exists(_path))
            {
                Changed?.Invoke(this, new ChangedEventArgs(ChangeType.SelfFolderDeleted, _path, Path.GetFileName(_path)));
            }
            else if (e.GetException() is InternalBufferOverflowException)
            {
                // Sends an argument object that carries no data; listeners re-read the whole
                // folder.
                RequestBulk?.Invoke(this, new RoutedEventArgs());
            }
            else
            {
                // For both folder notices, FullPath and Name describe the watched folder, not a
                // file.
                Changed?.Invoke(this, new ChangedEventArgs(ChangeType.Error, _path, Path.GetFileName(_path)));
            }
        }

        private static bool IsImageFile(string path)
        {
            // GetExtension returns the dot with the suffix, so the list entries are matched in
            // that form.
            return AppConfig.GetInstance().SupportedPhotoFrameFileExtList.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }
    }
}
