/*
 * Code-behind for a control that exposes its XAML name views as three ordered groups of five and
 * sizes its root canvas to match the control itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EPPlus.Util;

namespace EPPlus.UI
{
	/// <summary>
	/// SendeeAddressNameSetView.xaml の相互作用ロジック
	/// </summary>
	public partial class SendeeAddressNameSetView : UserControl
	{
		public SendeeAddressNameSetView()
		{
			InitializeComponent();

			// Posted to the dispatcher because Width and Height may still be 0 right after
			// InitializeComponent; it polls every 10 ms while both are 0, then copies them to
			// NameSetRootCanvas.
			this.Dispatcher.BeginInvoke(new Action(async () =>
			{
				while (Width == 0.0 && Height == 0.0)
				{
					await EPPlus.Util.TaskUtil.Delay(10);
				}

				NameSetRootCanvas.Width = Width;
				NameSetRootCanvas.Height = Height;

			}));
		}

		/// <summary>
		/// Each get builds a new list in slot order 1 to 5, so changing the returned list does not
		/// change the control.
		/// </summary>
		public List<SendeeNameTextView> JointFamilyNameTextViews
		{
			get
			{
				return new List<SendeeNameTextView>(){ jointFamilyName1TextView, jointFamilyName2TextView, jointFamilyName3TextView, jointFamilyName4TextView, jointFamilyName5TextView };
			}
		}

		public List<SendeeNameTextView> JointFirstNameTextViews
		{
			get
			{
				return new List<SendeeNameTextView>(){ jointFirstName1TextView, jointFirstName2TextView, jointFirstName3TextView, jointFirstName4TextView, jointFirstName5TextView };
			}
		}

		public List<SendeeNameTextView> HonorificTextView
		{
			get
			{
				return new List<SendeeNameTextView>() { honorific1TextView, honorific2TextView, honorific3TextView, honorific4TextView, honorific5TextView };
			}
		}
	}
}
