using System.Windows.Controls;

namespace EPPlus.UI
{
	/// <summary>
	/// The sender's name set: the family, first and joint names and their hit targets that
	/// SenderPreviewEditView selects.
	/// </summary>
	public partial class SenderAddressNameSetView : UserControl
	{
		public SenderAddressNameSetView()
		{
			InitializeComponent();
		}
	}
}
