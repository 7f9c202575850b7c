/*
 * Stands for one image file in the photo picker and notifies bindings through
 * INotifyPropertyChanged. Name and ThumbnailDirName are computed from ThumbnailPath on each read
 * rather than stored. DateTimeOrigin is not read when the item is built; it keeps its default
 * value until UpdateFileInfoSync is called.
 */
using System;
using System.ComponentModel;
using System.IO;
using EPPlus.Util;

namespace EPPlus.Data
{
    /// <summary>
    /// 写真選択で扱う画像ファイル
    /// </summary>
    public class ImageItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The event argument objects are created once and reused for every notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs ThumbnailPathChangedEventArgs = new PropertyChangedEventArgs(nameof(ThumbnailPath));
        private static readonly PropertyChangedEventArgs NameChangedEventArgs = new PropertyChangedEventArgs(nameof(Name));
        private static readonly PropertyChangedEventArgs IsSelectedChangedEventArgs = new PropertyChangedEventArgs(nameof(IsSelected));

        private string _thumbnailPath;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public ImageItem(string path)
        {
            // Sets the field directly, so building an item raises no event.
            _thumbnailPath = path;
        }

        /// <summary>
        /// 画像ファイルのフルパス
        /// </summary>
        public string ThumbnailPath
        {
            get { return _thumbnailPath; }
            set
            {
                // Assigning the same path raises nothing.
                if (_thumbnailPath != value)
                {
                    _thumbnailPath = value;
                    PropertyChanged?.Invoke(this, ThumbnailPathChangedEventArgs);
                    // Name is computed from the path, so it changes whenever the path does.
                    PropertyChanged?.Invoke(this, NameChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string Name => Path.GetFileName(ThumbnailPath);

        /// <summary>
        /// 画像ファイルのあるフォルダ
        /// </summary>
        public string ThumbnailDirName => Path.GetDirectoryName(ThumbnailPath);

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Setting the same value again raises no event, which stops bound controls from
                // looping.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, IsSelectedChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// 撮影日時（Exif になければファイルの更新日時）。UpdateFileInfoSync で読む
        /// </summary>
        public DateTime DateTimeOrigin { get; private set; }

        /// <summary>
        /// ファイルの情報をその場で読み直す
        /// </summary>
        public void UpdateFileInfoSync()
        {
            // Reads the file on the calling thread and blocks it until the date is read.
            DateTimeOrigin = ImageUtil.GetDateTime(ThumbnailPath);
        }
    }
}
