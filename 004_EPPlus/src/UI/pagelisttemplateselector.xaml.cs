using System.Windows;
using System.Windows.Controls;

namespace EPPlus.UI
{
	/// <summary>
	/// Defines the <see cref="PageListTemplateSelector" />
	/// </summary>
	internal class PageListTemplateSelector : ScaledItemTemplateSelector
	{
		/// <summary>
		/// 初期化を行います。
		/// </summary>
		public PageListTemplateSelector()
		{
		}
	}
}
