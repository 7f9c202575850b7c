/*
 * Three background choices share a base that supplies INotifyPropertyChanged: a pattern image file
 * with its category, a solid color, or an original image file. Each property has a private setter
 * that is assigned only in its constructor, so nothing here raises PropertyChanged after
 * construction. NotifyPropertyChanged is virtual so subclasses can override how the event is
 * raised.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace EPPlus.Data
{
	public abstract class BackgroundPatternBase : INotifyPropertyChanged
	{
        public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }

    public class BackgroundPattern : BackgroundPatternBase
    {
        public string BgPatternFilePath { get; private set; }
        public string CategoryId { get; private set; }

        public BackgroundPattern(string bgPatternFilePath, string categoryId)
        {
            this.BgPatternFilePath = bgPatternFilePath;
            this.CategoryId = categoryId;
        }
    }

    public class SolidColorBackgroundPattern : BackgroundPatternBase
    {
        public Color Color { get; private set; }

        public SolidColorBackgroundPattern(Color color)
        {
            this.Color = color;
        }
    }

    public class OriginalBackgroundPattern : BackgroundPatternBase
    {
        public string BgPatternFilePath { get; private set; }

        public OriginalBackgroundPattern(string bgPatternFilePath)
        {
            this.BgPatternFilePath = bgPatternFilePath;
        }
    }
}
