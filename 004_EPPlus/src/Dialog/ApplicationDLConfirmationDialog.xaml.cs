using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using EPPlus.Util;

namespace EPPlus.Dialog;

/// <summary>
/// ApplicationDLConfirmationDialog.xaml の相互作用ロジック
/// </summary>
public class ApplicationDLConfirmationDialog : Window, IComponentConnector
{
    public static readonly DependencyProperty Message1Property = DependencyProperty.Register("Message1", typeof(string), typeof(ApplicationDLConfirmationDialog), new UIPropertyMetadata((PropertyChangedCallback)null));

    internal Button OkButton;

    internal Button CancelButton;

    private bool _contentLoaded;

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
        AppConfig.GetInstance().IsMultipleExecutionProhibited = false;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        base.DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        base.DialogResult = false;
        Close();
    }

    /// <summary>
    /// InitializeComponent
    /// </summary>
    [DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (!_contentLoaded)
        {
            _contentLoaded = true;
            Uri resourceLocator = new Uri("/EPPlus;component/dialog/applicationdlconfirmationdialog.xaml", UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
    }

    /// <summary>
    /// Connect
    /// </summary>
    [DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                OkButton = (Button)target;
                OkButton.Click += OkButton_Click;
                break;
            case 2:
                CancelButton = (Button)target;
                CancelButton.Click += CancelButton_Click;
                break;
            default:
                _contentLoaded = true;
                break;
        }
    }
}
