/*
 * Edits a TemplateSender in a modal dialog, with a live preview. A SenderInfo wraps the template
 * as the binding source and reports each changed property name back to UpdateTemplateSender. That
 * method builds a copy of the current result, with the palette colour applied, and hands it to the
 * SenderPreviewEditView. On OK the text boxes are copied into SenderInfo, the palette colour is
 * written to the result font, and the dialog closes with true. While the dialog is open,
 * AppConfig's IsMultipleExecutionProhibited flag is held true.
 */
using EPPlus.Data;
using EPPlus.UI;
using EPPlus.Util;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.Dialog
{
    public partial class SenderEditDialog : Window
    {
        /// <summary>
        /// Win32 system-menu command IDs for Size, Minimize, Maximize and Restore, removed from the
        /// window's system menu in OnSourceInitialized.
        /// </summary>
        private const uint SC_SIZE = 0xF000;
        private const uint SC_MINIMIZE = 0xF020;
        private const uint SC_MAXIMIZE = 0xF030;
        private const uint SC_RESTORE = 0xF120;

        private SenderInfo _senderInfo;
        private SenderPreviewEditView _senderPreviewEditView;

        private bool _initialized = false;

        /// <summary>
        /// Reading this is not side-effect free: each read rewrites Result.show and
        /// Result.senderEditInfoList, then returns the same Result object, not a copy.
        /// </summary>
        public TemplateSender ResultTemplateSender
        {
            get
            {
                TemplateSender result = _senderInfo.Result;
                result.show = ShowSenderToggleSwitch.IsChecked == true;

                bool isMatch = false;
                // Merges the preview's edit info by dataRootID. With existing ids [1, 2] and
                // preview id 2, the result is [copy of 1, preview]; with preview id 3 it is [copy
                // of 1, copy of 2, preview]. A null from the preview leaves the list empty,
                // clearing the stored entries.
                TemplateSenderEditInfo resultSenderEditInfo = _senderPreviewEditView.ResultSenderEditInfo();
                List<TemplateSenderEditInfo> senderEditInfoList = new List<TemplateSenderEditInfo>();
                if (resultSenderEditInfo != null)
                {
                    if (_senderInfo.Result.senderEditInfoList != null)
                    {
                        foreach (TemplateSenderEditInfo senderEditInfo in _senderInfo.Result.senderEditInfoList)
                        {
                            // Every existing entry with the matching id is replaced, so duplicate
                            // ids each become a copy of the preview's info.
                            if (senderEditInfo.dataRootID != resultSenderEditInfo.dataRootID)
                            {
                                senderEditInfoList.Add(new TemplateSenderEditInfo(senderEditInfo));
                            }
                            else
                            {
                                senderEditInfoList.Add(new TemplateSenderEditInfo(resultSenderEditInfo));
                                isMatch = true;
                            }
                        }
                    }
                    if (!isMatch)
                    {
                        senderEditInfoList.Add(new TemplateSenderEditInfo(resultSenderEditInfo));
                    }
                }

                _senderInfo.Result.senderEditInfoList = senderEditInfoList;

                return _senderInfo.Result;
            }
        }

        public SenderEditDialog(TemplateSender templateSender)
        {
            InitializeComponent();

            // The method group resolves to the string overload, so SenderInfo calls back with the
            // name of each changed property.
            _senderInfo = new SenderInfo(templateSender, UpdateTemplateSender);
            RootGrid.DataContext = _senderInfo;
            ShowSenderToggleSwitch.IsChecked = _senderInfo.Show;

            // The preview gets the window that hosts this dialog.
            _senderPreviewEditView = new SenderPreviewEditView(templateSender, GetWindow(this));
            SenderPreviewRootGrid.Children.Add(_senderPreviewEditView);

            // The flag is set while the dialog is loaded and cleared on Closed.
            Loaded += SenderEditDialog_Loaded;
            Closed += SenderEditDialog_Closed;

            _initialized = true;
        }

        private void SenderEditDialog_Loaded(object sender, RoutedEventArgs e)
        {
            AppConfig.GetInstance().IsMultipleExecutionProhibited = true;
        }

        private void SenderEditDialog_Closed(object sender, System.EventArgs e)
        {
            AppConfig.GetInstance().IsMultipleExecutionProhibited = false;
        }

        /// <summary>
        /// The native window handle exists only from this point, so the Win32-based helpers that
        /// strip the icon, the caption buttons and the menu items are called here and not in the
        /// constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowHelper.RemoveIcon(this);
            WindowHelper.HideMinimizeAndMaximizeButtons(this);
            WindowHelper.DeleteSystemMenu(this, SC_RESTORE);
            WindowHelper.DeleteSystemMenu(this, SC_SIZE);
            WindowHelper.DeleteSystemMenu(this, SC_MAXIMIZE);
            WindowHelper.DeleteSystemMenu(this, SC_MINIMIZE);
        }

        /// <summary>
        /// Copies every field's current text into SenderInfo, so its values match what the boxes
        /// show when the dialog returns.
        /// </summary>
        private void UpdatePropertyChange()
        {
            _senderInfo.Postcode = PostcodeTextBox.Text;
            _senderInfo.Address1 = Address1TextBox.Text;
            _senderInfo.Address2 = Address2TextBox.Text;
            _senderInfo.FamilyName = FamilyNameTextBox.Text;
            _senderInfo.FirstName = FirstNameTextBox.Text;
            _senderInfo.JointFamilyName1 = JointFamilyName1TextBox.Text;
            _senderInfo.JointFirstName1 = JointFirstName1TextBox.Text;
            _senderInfo.JointFamilyName2 = JointFamilyName2TextBox.Text;
            _senderInfo.JointFirstName2 = JointFirstName2TextBox.Text;
            _senderInfo.JointFamilyName3 = JointFamilyName3TextBox.Text;
            _senderInfo.JointFirstName3 = JointFirstName3TextBox.Text;
            _senderInfo.JointFamilyName4 = JointFamilyName4TextBox.Text;
            _senderInfo.JointFirstName4 = JointFirstName4TextBox.Text;
            _senderInfo.JointFamilyName5 = JointFamilyName5TextBox.Text;
            _senderInfo.JointFirstName5 = JointFirstName5TextBox.Text;
            _senderInfo.Phone = PhoneTextBox.Text;
            _senderInfo.EMail = EMailTextBox.Text;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            UpdatePropertyChange();

            // The preview updates apply the palette colour only to copies; Result's font info
            // gets it from the bound FontColor and here.
            _senderInfo.Result.fontInfo.Color = ColorPalette.SelectedColor;

            // The caller is expected to read ResultTemplateSender after a true result.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Dispatches by exact property name: FontColor and Postcode get targeted preview updates,
        /// the listed text and font fields trigger a full refresh, and any other name is ignored.
        /// </summary>
        private void UpdateTemplateSender(string propertyName)
        {
            if(propertyName == "FontColor")
            {
                UpdateFontColor();
            }
            else if (propertyName == "Postcode")
            {
                UpdatePostCode();
            }
            else if (propertyName == "FontName" ||
                     propertyName == "Address1" ||
                     propertyName == "Address2" ||
                     propertyName == "FamilyName" ||
                     propertyName == "FirstName" ||
                     propertyName == "JointFamilyName1" ||
                     propertyName == "JointFirstName1" ||
                     propertyName == "JointFamilyName2" ||
                     propertyName == "JointFirstName2" ||
                     propertyName == "JointFamilyName3" ||
                     propertyName == "JointFirstName3" ||
                     propertyName == "JointFamilyName4" ||
                     propertyName == "JointFirstName4" ||
                     propertyName == "JointFamilyName5" ||
                     propertyName == "JointFirstName5" ||
                     propertyName == "Phone" ||
                     propertyName == "EMail")
            {
                UpdateTemplateSender();
            }
        }

        private void UpdateFontColor()
        {
            // Works on a copy with the palette colour, so the preview changes colour without
            // touching Result's font until OK. Reading ResultTemplateSender here still rewrites
            // Result's show flag and edit list.
            TemplateSender ts = new TemplateSender(ResultTemplateSender);
            ts.fontInfo.Color = ColorPalette.SelectedColor;
            _senderPreviewEditView.UpdateFontColor(ts);
        }

        private void UpdatePostCode()
        {
            TemplateSender ts = new TemplateSender(ResultTemplateSender);
            ts.fontInfo.Color = ColorPalette.SelectedColor;
            _senderPreviewEditView.UpdatePostCode(ts);
        }

        private void UpdateTemplateSender()
        {
            TemplateSender ts = new TemplateSender(ResultTemplateSender);
            ts.fontInfo.Color = ColorPalette.SelectedColor;
            _senderPreviewEditView.UpdateTemplateSender(ts);
        }
    }
}
