using System.Windows.Controls;

namespace EPPlus.UI
{
	/// <summary>
	/// The sender's name set: the hit targets of the family, first and joint names that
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
