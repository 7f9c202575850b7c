/*
 * Confirmation window that shows the bound Message1 text and reports true from OK or false from
 * Cancel. While it is open, the shared AppConfig instance has IsMultipleExecutionProhibited set:
 * it is raised on Loaded and cleared on Closed.
 */
using System;
using System.Windows;
using EPPlus.Util;

namespace EPPlus.Dialog;

/// <summary>
/// ApplicationDLConfirmationDialog.xaml の相互作用ロジック
/// </summary>
public partial class ApplicationDLConfirmationDialog : Window
{
    /// <summary>
    /// Message1 is a dependency property so XAML can bind to it. It has no change callback.
    /// </summary>
    public static readonly DependencyProperty Message1Property = DependencyProperty.Register("Message1", typeof(string), typeof(ApplicationDLConfirmationDialog), new UIPropertyMetadata((PropertyChangedCallback)null));

    public string Message1
    {
        get
        {
            return (string)GetValue(Message1Property);
        }
        set
        {
            SetValue(Message1Property, value);
        }
    }

    public ApplicationDLConfirmationDialog()
    {
        Loaded += ApplicationDLConfirmationDialog_Loaded;
        Closed += ApplicationDLConfirmationDialog_Closed;
        InitializeComponent();
    }

    private void ApplicationDLConfirmationDialog_Loaded(object sender, RoutedEventArgs e)
    {
        AppConfig.GetInstance().IsMultipleExecutionProhibited = true;
    }

    private void ApplicationDLConfirmationDialog_Closed(object sender, EventArgs e)
    {
        // Clearing the flag on Closed, not in a button handler, resets it however the window ends,
        // including the title-bar close.
        AppConfig.GetInstance().IsMultipleExecutionProhibited = false;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        // DialogResult can be set only on a window opened with ShowDialog, and the value becomes
        // that call's return value.
        base.DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        base.DialogResult = false;
        Close();
    }
}
