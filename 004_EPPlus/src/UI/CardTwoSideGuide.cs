using EPPlus.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EPPlus.UI
{
	public partial class CardTwoSideGuide : UserControl
	{
		public ImageSource GuideImageSource { get; set; }

		public CardTwoSideGuide(bool isVertical)
		{
			InitializeComponent();
			InitializeControls(isVertical);
			// The image binds to GuideImageSource on this control. It is set once the image is
			// filled in, as GuideImageSource raises no change notification.
			base.DataContext = this;
		}

		private void InitializeControls(bool isVertical)
		{
			// Both images must be built as application resources under Resources, or loading the
			// pack URI fails.
			string uriString = (isVertical ? "btn_card_duplexguide_vertical.png" : "btn_card_duplexguide_horizontal.png");
			BitmapImage bitmapImage = new BitmapImage(new Uri("pack://application:,,,/Resources/" + uriString));
			if (bitmapImage != null)
			{
				GuideImageSource = bitmapImage;
			}
			GuideTextBlock.Text = string.Format(Properties.Resources.CONF_IDCARD_DUPLEX_STEP, Properties.Resources.CONTINUE_PRINTING);
			NoteTextBlock.Text = string.Format("{0}\n{1}", Properties.Resources.CONF_IDCARD_DUPLEX_STEP_NOTE, Properties.Resources.CONF_IDCARD_PRINT_MESSAGE_STAIN);
		}
	}
}
