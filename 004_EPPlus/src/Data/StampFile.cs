/*
 * Holds a stamp image file path and the category id it was found under; the constructor sets both,
 * and NotifyPropertyChanged is a hook for subclasses.
 */
using System.ComponentModel;

namespace EPPlus.Data
{
    public class StampFile : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged( string propertyName )
        {
            if (PropertyChanged != null)
            {
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }
        public string StampFilePath { get; private set; }
        public string CategoryId { get; private set; }
        public StampFile( string stampFilePath, string categoryId )
        {
            StampFilePath = stampFilePath;
            CategoryId = categoryId;
        }
    }
}
