using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace EPPlusTool.Properties;

/// <summary>
/// The tool's user settings: the printer and print settings of each use (photo, document, clip).
/// </summary>
[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.10.0.0")]
internal sealed class Settings : ApplicationSettingsBase
{
    private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

    public static Settings Default => defaultInstance;

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Photo_QueueName { get => (string)this["Photo_QueueName"]; set => this["Photo_QueueName"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
    public bool Photo_NoMargin { get => (bool)this["Photo_NoMargin"]; set => this["Photo_NoMargin"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
    public int Photo_PaperSize_Value { get => (int)this["Photo_PaperSize_Value"]; set => this["Photo_PaperSize_Value"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Photo_PaperSize_Name { get => (string)this["Photo_PaperSize_Name"]; set => this["Photo_PaperSize_Name"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
    public int Photo_Feedsource_Value { get => (int)this["Photo_Feedsource_Value"]; set => this["Photo_Feedsource_Value"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Photo_Feedsource_Name { get => (string)this["Photo_Feedsource_Name"]; set => this["Photo_Feedsource_Name"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
    public int Photo_MediaType_Value { get => (int)this["Photo_MediaType_Value"]; set => this["Photo_MediaType_Value"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Photo_MediaType_Name { get => (string)this["Photo_MediaType_Name"]; set => this["Photo_MediaType_Name"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
    public int Photo_Quality_Value { get => (int)this["Photo_Quality_Value"]; set => this["Photo_Quality_Value"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Photo_Quality_Name { get => (string)this["Photo_Quality_Name"]; set => this["Photo_Quality_Name"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Clip_QueueName { get => (string)this["Clip_QueueName"]; set => this["Clip_QueueName"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
    public bool Clip_NoMargin { get => (bool)this["Clip_NoMargin"]; set => this["Clip_NoMargin"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
    public int Clip_PaperSize_Value { get => (int)this["Clip_PaperSize_Value"]; set => this["Clip_PaperSize_Value"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Clip_PaperSize_Name { get => (string)this["Clip_PaperSize_Name"]; set => this["Clip_PaperSize_Name"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
    public int Clip_Feedsource_Value { get => (int)this["Clip_Feedsource_Value"]; set => this["Clip_Feedsource_Value"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Clip_Feedsource_Name { get => (string)this["Clip_Feedsource_Name"]; set => this["Clip_Feedsource_Name"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
    public int Clip_MediaType_Value { get => (int)this["Clip_MediaType_Value"]; set => this["Clip_MediaType_Value"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Clip_MediaType_Name { get => (string)this["Clip_MediaType_Name"]; set => this["Clip_MediaType_Name"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
    public int Clip_Quality_Value { get => (int)this["Clip_Quality_Value"]; set => this["Clip_Quality_Value"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Clip_Quality_Name { get => (string)this["Clip_Quality_Name"]; set => this["Clip_Quality_Name"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
    public bool Clip_EditMode { get => (bool)this["Clip_EditMode"]; set => this["Clip_EditMode"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Clip_Type { get => (string)this["Clip_Type"]; set => this["Clip_Type"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
    public string Doc_QueueName { get => (string)this["Doc_QueueName"]; set => this["Doc_QueueName"] = value; }

    [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
    public bool IsUpgraded { get => (bool)this["IsUpgraded"]; set => this["IsUpgraded"] = value; }
}
