using System.ComponentModel;

namespace EPPlus.Data
{
    public partial class TemplateDataManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Values are fixed explicitly, so stored or serialized orientations keep meaning if
        /// members are reordered.
        /// </summary>
        public enum PaperOrientation
        {
            Vertical = 0,
            Horizontal = 1
        }
    }
}
