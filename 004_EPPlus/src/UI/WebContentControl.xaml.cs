/*
 * Shows the single WebView owned by WebContentManager inside this control. The view is attached to
 * the WebView panel on Loaded and detached on Unloaded.
 */
using EPPlus.Util;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EPPlus.UI
{
	public partial class WebContentControl : UserControl
    {
		public WebContentControl()
		{
			// Any exception from InitializeComponent or the handler wiring is swallowed, leaving
			// the control unwired.
			try
			{
				InitializeComponent();

				this.Loaded += WebContentControl_Loaded;
				this.Unloaded += WebContentControl_Unload;
			}
			catch { }
		}

		private void WebContentControl_Loaded(object sender, EventArgs e)
		{
			WebView.Children.Add(WebContentManager.GetInstance().WebView);
		}
		private void WebContentControl_Unload(object sender, EventArgs e)
		{
			// A WPF element can have only one parent, so the shared view must be removed here
			// before another instance can add it.
			WebView.Children.Clear();
		}


	}
}
