/*
 * A Viewbox that scales its markup-defined content, loaded by InitializeComponent.
 */
using EPPlus.Data;
using EPPlus.Util;
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.UI
{
	public partial class SendeeAddressInfoView : Viewbox
	{
		public SendeeAddressInfoView()
		{
			InitializeComponent();
		}
	}
}
