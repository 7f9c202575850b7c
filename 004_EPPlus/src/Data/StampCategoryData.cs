/*
 * Carries one stamp category's id, name, sub-category flag and icon to bound views. Only the stamp
 * file list can change after construction, and setting it raises a change notice so bindings pick
 * up the new list.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace EPPlus.Data
{
    /// <summary>
    /// A stamp category as the stamp strip shows it; StampFiles is filled when it is opened.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
    public class StampCategoryData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The stamp file list may be null here and assigned later through StampFiles; the manager
        /// creates every category this way.
        /// </summary>
        internal StampCategoryData(string categoryId, string categoryName, StampFileCollection stampFiles, bool hasSubCategories, ImageSource imageSource)
        {
            CategoryId = categoryId;
            CategoryName = categoryName;
            _stampFiles = stampFiles;
            HasSubCategories = hasSubCategories;
            ImageSource = imageSource;
        }

        private StampFileCollection _stampFiles;

        public string CategoryId { get; }
        public string CategoryName { get; }
        public bool HasSubCategories { get; }
        public ImageSource ImageSource { get; }

        internal StampFileCollection StampFiles
        {
            get { return _stampFiles; }
            // The notice is raised on every assignment, even when the same collection is set
            // again, so views refresh each time.
            set { _stampFiles = value; NotifyPropertyChanged("StampFiles"); }
        }
    }
}
