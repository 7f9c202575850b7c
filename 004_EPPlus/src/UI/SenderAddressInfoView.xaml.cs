/*
 * Code-behind for a Viewbox view that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.UI
{
	/// <summary>
	/// SenderAddressInfoView.xaml の相互作用ロジック
	/// </summary>
	public partial class SenderAddressInfoView : Viewbox
	{
		public SenderAddressInfoView()
		{
			InitializeComponent();
		}
	}
}
