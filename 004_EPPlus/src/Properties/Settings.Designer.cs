using System;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Media;
using EPPlus.Util;

namespace EPPlus.Properties;

[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.10.0.0")]
internal sealed class Settings : ApplicationSettingsBase
{
    private static Settings defaultInstance = (Settings)(object)SettingsBase.Synchronized((SettingsBase)(object)new Settings());

    public static Settings Default => defaultInstance;

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string InformationVersion
    {
        get
        {
            return (string)this["InformationVersion"];
        }
        set
        {
            this["InformationVersion"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string AddressLastBootTime
    {
        get
        {
            return (string)this["AddressLastBootTime"];
        }
        set
        {
            this["AddressLastBootTime"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string LastSaveDir
    {
        get
        {
            return (string)this["LastSaveDir"];
        }
        set
        {
            this["LastSaveDir"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("True")]
    public bool FirstLaunch
    {
        get
        {
            return (bool)this["FirstLaunch"];
        }
        set
        {
            this["FirstLaunch"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("False")]
    public bool UseSurvey
    {
        get
        {
            return (bool)this["UseSurvey"];
        }
        set
        {
            this["UseSurvey"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string GA_Printer
    {
        get
        {
            return (string)this["GA_Printer"];
        }
        set
        {
            this["GA_Printer"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string GA_Template
    {
        get
        {
            return (string)this["GA_Template"];
        }
        set
        {
            this["GA_Template"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("0")]
    public double GA_SendDate
    {
        get
        {
            return (double)this["GA_SendDate"];
        }
        set
        {
            this["GA_SendDate"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("50")]
    public int GA_RequestMax
    {
        get
        {
            return (int)this["GA_RequestMax"];
        }
        set
        {
            this["GA_RequestMax"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string GA_AnalyticsUserID
    {
        get
        {
            return (string)this["GA_AnalyticsUserID"];
        }
        set
        {
            this["GA_AnalyticsUserID"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string PrinterType
    {
        get
        {
            return (string)this["PrinterType"];
        }
        set
        {
            this["PrinterType"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    public int MediaType
    {
        get
        {
            return (int)this["MediaType"];
        }
        set
        {
            this["MediaType"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    public int PrintQuality
    {
        get
        {
            return (int)this["PrintQuality"];
        }
        set
        {
            this["PrintQuality"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string SenderInfo
    {
        get
        {
            return (string)this["SenderInfo"];
        }
        set
        {
            this["SenderInfo"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string SenderEditInfoList
    {
        get
        {
            return (string)this["SenderEditInfoList"];
        }
        set
        {
            this["SenderEditInfoList"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string PhotoDialogDir
    {
        get
        {
            return (string)this["PhotoDialogDir"];
        }
        set
        {
            this["PhotoDialogDir"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string LastSelectImageDirName
    {
        get
        {
            return (string)this["LastSelectImageDirName"];
        }
        set
        {
            this["LastSelectImageDirName"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("yyyy/MM/dd")]
    public string DateTimeFormat
    {
        get
        {
            return (string)this["DateTimeFormat"];
        }
        set
        {
            this["DateTimeFormat"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("False")]
    public bool TimeDisplays
    {
        get
        {
            return (bool)this["TimeDisplays"];
        }
        set
        {
            this["TimeDisplays"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("16744448")]
    public int DateTimeColor
    {
        get
        {
            return (int)this["DateTimeColor"];
        }
        set
        {
            this["DateTimeColor"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("True")]
    public bool IsTopBarExpanded
    {
        get
        {
            return (bool)this["IsTopBarExpanded"];
        }
        set
        {
            this["IsTopBarExpanded"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("True")]
    public bool IsBottomBarExpanded
    {
        get
        {
            return (bool)this["IsBottomBarExpanded"];
        }
        set
        {
            this["IsBottomBarExpanded"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("116")]
    public int DiscOutsideDiameter
    {
        get
        {
            return (int)this["DiscOutsideDiameter"];
        }
        set
        {
            this["DiscOutsideDiameter"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("43")]
    public int DiscInsideDiameter
    {
        get
        {
            return (int)this["DiscInsideDiameter"];
        }
        set
        {
            this["DiscInsideDiameter"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("0")]
    public double DiscVerticalOffset
    {
        get
        {
            return (double)this["DiscVerticalOffset"];
        }
        set
        {
            this["DiscVerticalOffset"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("0")]
    public double DiscHorizontalOffset
    {
        get
        {
            return (double)this["DiscHorizontalOffset"];
        }
        set
        {
            this["DiscHorizontalOffset"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("True")]
    public bool IsAutoPhotoLayout
    {
        get
        {
            return (bool)this["IsAutoPhotoLayout"];
        }
        set
        {
            this["IsAutoPhotoLayout"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("116")]
    public int DiscOutsideDiameter_Default
    {
        get
        {
            return (int)this["DiscOutsideDiameter_Default"];
        }
        set
        {
            this["DiscOutsideDiameter_Default"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("43")]
    public int DiscInsideDiameter_Default
    {
        get
        {
            return (int)this["DiscInsideDiameter_Default"];
        }
        set
        {
            this["DiscInsideDiameter_Default"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("7")]
    public int PaperFeeder
    {
        get
        {
            return (int)this["PaperFeeder"];
        }
        set
        {
            this["PaperFeeder"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("263")]
    public int MediaCategory
    {
        get
        {
            return (int)this["MediaCategory"];
        }
        set
        {
            this["MediaCategory"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("4")]
    public int DiscPaperFeeder
    {
        get
        {
            return (int)this["DiscPaperFeeder"];
        }
        set
        {
            this["DiscPaperFeeder"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("0")]
    public int DiscMediaCategory
    {
        get
        {
            return (int)this["DiscMediaCategory"];
        }
        set
        {
            this["DiscMediaCategory"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("0")]
    public int DiscPrintQuality
    {
        get
        {
            return (int)this["DiscPrintQuality"];
        }
        set
        {
            this["DiscPrintQuality"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("0")]
    public int DateTimeEdgeColor
    {
        get
        {
            return (int)this["DateTimeEdgeColor"];
        }
        set
        {
            this["DateTimeEdgeColor"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("True")]
    public bool IsDateTimeEdge
    {
        get
        {
            return (bool)this["IsDateTimeEdge"];
        }
        set
        {
            this["IsDateTimeEdge"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("0")]
    public int DiscMediaType
    {
        get
        {
            return (int)this["DiscMediaType"];
        }
        set
        {
            this["DiscMediaType"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string DateTimeFontFamily
    {
        get
        {
            return (string)this["DateTimeFontFamily"];
        }
        set
        {
            this["DateTimeFontFamily"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("8")]
    public int DateTimeFontSize
    {
        get
        {
            return (int)this["DateTimeFontSize"];
        }
        set
        {
            this["DateTimeFontSize"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<WINDOWPLACEMENT xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <length>0</length>\r\n  <flags>0</flags>\r\n  <showCmd>HIDE</showCmd>\r\n  <minPosition>\r\n    <X>0</X>\r\n    <Y>0</Y>\r\n  </minPosition>\r\n  <maxPosition>\r\n    <X>0</X>\r\n    <Y>0</Y>\r\n  </maxPosition>\r\n  <normalPosition>\r\n    <Left>0</Left>\r\n    <Top>0</Top>\r\n    <Right>0</Right>\r\n    <Bottom>0</Bottom>\r\n  </normalPosition>\r\n</WINDOWPLACEMENT>")]
    public WINDOWPLACEMENT WindowPlacement
    {
        get
        {
            return (WINDOWPLACEMENT)this["WindowPlacement"];
        }
        set
        {
            this["WindowPlacement"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("False")]
    public bool IsCutoffLine
    {
        get
        {
            return (bool)this["IsCutoffLine"];
        }
        set
        {
            this["IsCutoffLine"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("False")]
    public bool IsUpgraded
    {
        get
        {
            return (bool)this["IsUpgraded"];
        }
        set
        {
            this["IsUpgraded"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("True")]
    public bool ConfirmsTemplateUpdateOnLaunch
    {
        get
        {
            return (bool)this["ConfirmsTemplateUpdateOnLaunch"];
        }
        set
        {
            this["ConfirmsTemplateUpdateOnLaunch"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string SendeeFontName
    {
        get
        {
            return (string)this["SendeeFontName"];
        }
        set
        {
            this["SendeeFontName"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("#FF000000")]
    public Color SendeeFontColor
    {
        get
        {
            return (Color)this["SendeeFontColor"];
        }
        set
        {
            this["SendeeFontColor"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("False")]
    public bool IsShowPhotoFrameDateTime
    {
        get
        {
            return (bool)this["IsShowPhotoFrameDateTime"];
        }
        set
        {
            this["IsShowPhotoFrameDateTime"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("False")]
    public bool IsRulerVisible
    {
        get
        {
            return (bool)this["IsRulerVisible"];
        }
        set
        {
            this["IsRulerVisible"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("10")]
    public int GridInterval
    {
        get
        {
            return (int)this["GridInterval"];
        }
        set
        {
            this["GridInterval"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string DiscDiameterPresets
    {
        get
        {
            return (string)this["DiscDiameterPresets"];
        }
        set
        {
            this["DiscDiameterPresets"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string UseSurveyVersion
    {
        get
        {
            return (string)this["UseSurveyVersion"];
        }
        set
        {
            this["UseSurveyVersion"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string DownloadedDate
    {
        get
        {
            return (string)this["DownloadedDate"];
        }
        set
        {
            this["DownloadedDate"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string StoredUserColors
    {
        get
        {
            return (string)this["StoredUserColors"];
        }
        set
        {
            this["StoredUserColors"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string StoredColorDialogUserColors
    {
        get
        {
            return (string)this["StoredColorDialogUserColors"];
        }
        set
        {
            this["StoredColorDialogUserColors"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    public StringCollection NotDisplayMessageIDs
    {
        get
        {
            return (StringCollection)this["NotDisplayMessageIDs"];
        }
        set
        {
            this["NotDisplayMessageIDs"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    public StringCollection GA4_SendData
    {
        get
        {
            return (StringCollection)this["GA4_SendData"];
        }
        set
        {
            this["GA4_SendData"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("1")]
    public double CardLongSideAdjustment
    {
        get
        {
            return (double)this["CardLongSideAdjustment"];
        }
        set
        {
            this["CardLongSideAdjustment"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("1")]
    public double CardShortSideAdjustment
    {
        get
        {
            return (double)this["CardShortSideAdjustment"];
        }
        set
        {
            this["CardShortSideAdjustment"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    public DateTime UpdateDateOfContentCache
    {
        get
        {
            return (DateTime)this["UpdateDateOfContentCache"];
        }
        set
        {
            this["UpdateDateOfContentCache"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("ALL")]
    public string SelectedCategoryGroup
    {
        get
        {
            return (string)this["SelectedCategoryGroup"];
        }
        set
        {
            this["SelectedCategoryGroup"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("0")]
    public int SavePhotoFormat
    {
        get
        {
            return (int)this["SavePhotoFormat"];
        }
        set
        {
            this["SavePhotoFormat"] = (object)value;
        }
    }

    [UserScopedSetting]
    [DebuggerNonUserCode]
    [DefaultSettingValue("")]
    public string AppVersion
    {
        get
        {
            return (string)this["AppVersion"];
        }
        set
        {
            this["AppVersion"] = (object)value;
        }
    }
}
