using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace EPPlus.Data
{
    /// <summary>
    /// One template of a category as the template browser lists it.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
    public class TemplateId : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <param name="templateFile">file name, which is also the template's id</param>
        /// <param name="templateSize">paper size ids the template supports</param>
        /// <param name="groupName">content group on the server (downloaded templates)</param>
        public TemplateId(string templateFile, List<string> templateSize, string templateDirPath, string categoryId, string groupName, string thumbnailPath, bool isDownloaded, bool isCustomTemplate)
        {
            TemplateFile = templateFile;
            TemplateSize = templateSize;
            TemplateDirPath = templateDirPath;
            CategoryId = categoryId;
            GroupName = groupName;
            ThumbnailPath = thumbnailPath;
            IsDownloaded = isDownloaded;
            IsCustomTemplate = isCustomTemplate;
        }

        private bool _isSelected;
        private Visibility _templateControlButtonsVisibility = Visibility.Collapsed;

        public string TemplateFile { get; }
        public List<string> TemplateSize { get; }
        public string TemplateDirPath { get; }
        public string TemplateFilePath => Path.Combine(TemplateDirPath, TemplateFile);
        public string CategoryId { get; }
        public string GroupName { get; }
        public string ThumbnailPath { get; }
        /// <summary>
        /// False while the template file still has to be fetched from the server.
        /// </summary>
        public bool IsDownloaded { get; set; }
        public bool IsCustomTemplate { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; NotifyPropertyChanged("IsSelected"); }
        }

        /// <summary>
        /// The edit and delete buttons of a custom template.
        /// </summary>
        public Visibility TemplateControlButtonsVisibility
        {
            get { return _templateControlButtonsVisibility; }
            set { _templateControlButtonsVisibility = value; NotifyPropertyChanged("TemplateControlButtonsVisibility"); }
        }

        /// <summary>
        /// The same file of the same category in the same folder, whichever list it came from.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as TemplateId;
            return other != null && other.TemplateFile == TemplateFile && other.CategoryId == CategoryId && other.TemplateDirPath == TemplateDirPath;
        }

        public override int GetHashCode()
        {
            return (TemplateFile ?? "").GetHashCode() ^ (CategoryId ?? "").GetHashCode();
        }
    }
}
