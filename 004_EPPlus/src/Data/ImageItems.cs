/*
 * Keeps image items in an observable list so bound views follow adds and removals, and looks an
 * item up by its path.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace EPPlus.Data
{
    /// <summary>
    /// フォルダ内の画像ファイルの一覧
    /// </summary>
    public class ImageItems : ObservableCollection<ImageItem>
    {
        /// <summary>
        /// 指定したパスのアイテムを返す（なければ null）
        /// </summary>
        public ImageItem GetItemFromPath(string path)
        {
            // Exact, case-sensitive string match; when paths repeat, the first item wins.
            return this.FirstOrDefault(x => x.ThumbnailPath == path);
        }
    }
}
