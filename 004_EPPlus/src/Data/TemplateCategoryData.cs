/*
 * Carries one template category's id, name, function, sub-category flag, priority, icon and sample
 * image to bound views. These are fixed at construction; only IsEnabled and ToolTip can change,
 * and setting either raises a change notice with its name so bound controls update.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.Data
{
    /// <summary>
    /// A template category as the menus and category lists show it.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
    public class TemplateCategoryData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Either image may be null; the manager passes null when a file name is empty or the image
        /// file is missing.
        /// </summary>
        public TemplateCategoryData(string categoryId, string categoryName, string function, bool hasSubCategories, int priority, ImageSource imageSource, ImageSource sampleImageSource)
        {
            CategoryId = categoryId;
            CategoryName = categoryName;
            Function = function;
            HasSubCategories = hasSubCategories;
            Priority = priority;
            ImageSource = imageSource;
            SampleImageSource = sampleImageSource;
        }

        /// <summary>
        /// Every category starts enabled until IsEnabled is set to false.
        /// </summary>
        private bool _isEnabled = true;
        private ToolTip _toolTip;

        public string CategoryId { get; }
        public string CategoryName { get; }
        public string Function { get; }
        public bool HasSubCategories { get; }
        public int Priority { get; }
        public ImageSource ImageSource { get; }
        public ImageSource SampleImageSource { get; }

        /// <summary>
        /// False when the current printer can print none of the category's templates.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            // The notice is raised on every set, even when the value doesn't change.
            set { _isEnabled = value; NotifyPropertyChanged("IsEnabled"); }
        }

        public ToolTip ToolTip
        {
            get { return _toolTip; }
            set { _toolTip = value; NotifyPropertyChanged("ToolTip"); }
        }
    }
}
