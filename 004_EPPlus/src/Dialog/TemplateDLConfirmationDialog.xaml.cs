/*
 * Confirmation dialog shown before a template download, with two bindable texts: the download size
 * and the list of categories to be updated. From Loaded until Closed it keeps AppConfig's
 * IsMultipleExecutionProhibited set, and it clears the flag whichever button closed it.
 */
using System;
using System.Windows;
using EPPlus.Util;

namespace EPPlus.Dialog;

/// <summary>
/// TemplateDLConfirmationDialog.xaml の相互作用ロジック
/// </summary>
public partial class TemplateDLConfirmationDialog : Window
{
    /// <summary>
    /// Dependency properties, so bindings pick up Message1 and Message2 even when they are set
    /// after construction.
    /// </summary>
    public static readonly DependencyProperty Message1Property = DependencyProperty.Register("Message1", typeof(string), typeof(TemplateDLConfirmationDialog));

    public static readonly DependencyProperty Message2Property = DependencyProperty.Register("Message2", typeof(string), typeof(TemplateDLConfirmationDialog));

    /// <summary>
    /// 確認メッセージ（ダウンロードサイズ）
    /// </summary>
    public string Message1
    {
        get { return (string)GetValue(Message1Property); }
        set { SetValue(Message1Property, value); }
    }

    /// <summary>
    /// 更新されるカテゴリの一覧
    /// </summary>
    public string Message2
    {
        get { return (string)GetValue(Message2Property); }
        set { SetValue(Message2Property, value); }
    }

    public TemplateDLConfirmationDialog()
    {
        // Loaded fires only once the window is shown, so a dialog that is created but never shown
        // never sets the flag.
        Loaded += TemplateDLConfirmationDialog_Loaded;
        Closed += TemplateDLConfirmationDialog_Closed;
        InitializeComponent();
    }

    private void TemplateDLConfirmationDialog_Loaded(object sender, RoutedEventArgs e)
    {
        AppConfig.GetInstance().IsMultipleExecutionProhibited = true;
    }

    private void TemplateDLConfirmationDialog_Closed(object sender, EventArgs e)
    {
        AppConfig.GetInstance().IsMultipleExecutionProhibited = false;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
