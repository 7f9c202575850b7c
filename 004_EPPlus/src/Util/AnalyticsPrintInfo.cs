/*
 * Turns one print job's settings into the flat parameter map of the analytics "print" event.
 * Callers set the public properties and then call sendParams. sendParams converts the enums and
 * the border ID into fixed strings and adds every value under its key, skipping nulls. The printer
 * name and the template ID are each sent under one of several keys, chosen by the prefix rules in
 * GetCustomParamKeyForPrinterName and GetCustomParamKeyForTemplateID. Nothing is cached, so each
 * call reflects the current property values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EPPlus.Util
{
    /// <summary>
    /// 印刷情報
    /// </summary>
    public class AnalyticsPrintInfo
    {
        #region "送信用パラメーターキー"

        /// <summary>
        /// Parameter names used in the print event. The printer-name and template-ID groups each
        /// have several keys, and the GetCustomParamKeyFor methods pick exactly one key of each
        /// group per event.
        /// </summary>
        private static string CustomParamKey_PrinterName        = "printer_name";
        private static string CustomParamKey_PrinterName2       = "printer_name2";
        private static string CustomParamKey_PrinterName3       = "printer_name3";
        private static string CustomParamKey_PrinterDriver      = "printer_driver";
        private static string CustomParamKey_TemplateID         = "template_id";
        private static string CustomParamKey_TemplateID2        = "template_id2";
        private static string CustomParamKey_TemplateID3        = "template_id3";
        private static string CustomParamKey_TemplateID4        = "template_id4";
        private static string CustomParamKey_PrintType          = "print_type";
        private static string CustomParamKey_PrintCunt          = "print_count";
        private static string CustomParamKey_PaperSize          = "paper_size";
        private static string CustomParamKey_BorderType         = "border_type";
        private static string CustomParamKey_FeedSource         = "feed_source";
        private static string CustomParamKey_MediaType          = "media_type";
        private static string CustomParamKey_PrintQuality       = "print_quality";
        private static string CustomParamKey_Duplex             = "duplex";
        private static string CustomParamKey_PrintPage          = "print_page";
        private static string CustomParamKey_CustomParam1       = "custom_param1";
        private static string CustomParamKey_CustomParam2       = "custom_param2";
        private static string CustomParamKey_CustomParam3       = "custom_param3";

        /// <summary>
        /// Strings written for print_type. PrintTypeString maps each PrintType member to one of
        /// these and falls back to NewEdit.
        /// </summary>
        private static string PrintType_NewEdit                 = "NewEdit";
        private static string PrintType_ReEdit                  = "ReEdit";
        private static string PrintType_DiscTest                = "DiscTest";
        private static string PrintType_CardTest                = "CardTest";
        private static string PrintType_ToolClipEdit            = "ToolClipEdit";
        private static string PrintType_ToolPrintDrop           = "ToolPrintDrop";
        private static string PrintType_ToolPrintClip           = "ToolPrintClip";
        private static string PrintType_GalleryPrint            = "GalleryPrint";
        private static string PrintType_CreatePlus              = "CreatePlus";
        /// <summary>
        /// Border or Borderless is chosen only by whether borderTypeID is zero; its other values
        /// make no difference.
        /// </summary>
        private static string MarginSelect_Border               = "Border";
        private static string MarginSelect_Borderless           = "Borderless";
        private static string PrintPage_AllPages                = "AllPages";
        private static string PrintPage_CurrentPage             = "CurrentPage";

        /// <summary>
        /// Default value given to printerDriver, so the printer_driver key is sent unless a caller
        /// sets the property to null.
        /// </summary>
        private static string PrinterDriver_Epson               = "EpsonDriver";

        /// <summary>
        /// Printer-name prefixes are tested with StartsWith in this order: CIJ, then BIJ/CISS, then
        /// LFP. The first group that matches picks the key. The one-letter entries "L" and "M"
        /// match any name beginning with those letters, e.g. "M123" gets printer_name2.
        /// </summary>
        private static string[] PrinterNamePrefix_CIJ           = new string[] { "EP-", "EW-", "XP-", "E-" };
        private static string[] PrinterNamePrefix_BIJ_CISS      = new string[] { "PX-", "WF-", "ET-", "ST-", "L", "M" };
        private static string[] PrinterNamePrefix_LFP           = new string[] { "SC-" };
        /// <summary>
        /// Postcard prefixes and the year-card test (isNenga) are checked before DesignPaper and
        /// Dedicated. A dedicated-looking ID that also passes the year-card test therefore still
        /// goes to template_id2.
        /// </summary>
        private static string[] TemplatePrefix_PostCard         = new string[] { "LA_PC", "PA_" };
        private static string[] TemplatePrefix_Nenga            = new string[] { "LA_" };
        /// <summary>
        /// These suffixes are compared with the sixth character of the template ID, not its last
        /// one, because isNenga looks only at the first six characters.
        /// </summary>
        private static string[] TemplateSuffix_Nenga            = new string[] { "J", "E", "P", "C" };
        private static string[] TemplatePrefix_DesignPaper      = new string[] { "LA_DP" };
        private static string[]  TemplatePrefix_Dedicated       = new string[] { "DL_", "DC_", "PB_", "IC_", "IN_", "LA_BN", "LA_BU" };

        #endregion

        #region "プロパティ"

        // プリンター名
        public string printerName                               { get; set; }
        // テンプレNO
        public string templateID                                { get; set; }
        // プリンタードライバのプロダクト
        public string printerDriver                             { get; set; } = PrinterDriver_Epson;
        // 印刷の種類
        public PrintType printType                              { get; set; }
        // 印刷枚数
        public int printCount                                   { get; set; }
        // 用紙サイズ
        public string paperSizeSN                               { get; set; }
        // 印刷設定マージン：フチ有り
        public int borderTypeID                                 { get; set; }
        // 印刷設定排紙先：SI_
        public int feedSourceID                                 { get; set; }
        // 印刷設定用紙種類：MT_
        public int mediaTypeID                                  { get; set; }
        // 印刷設定印刷品質：QU_MQ
        public int printQualityID                               { get; set; }
        // 印刷設定両面設定：DP_Off
        public int duplexID                                     { get; set; }
        // 印刷対象ページ
        public PrintPage printPage                              { get; set; }

        // カスタムパラメーター１
        public string customParam1                              { get; set; }
        // カスタムパラメーター２
        public string customParam2                              { get; set; }
        // カスタムパラメーター３
        public string customParam3                              { get; set; }

        #endregion

        #region "送信内容"
        /// <summary>
        /// 送信パラメータ
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> sendParams()
        {
            // Each value goes under its own key, and every key here is distinct, so Add never
            // meets a duplicate. Null strings are dropped by AddIfNotNull. The int settings are
            // always sent as decimal text, so 0 is sent as "0" rather than being left out.
            var eventParams     = new CustomDictionary<string, object>();
            // When printerName is null the base key is returned, but the entry is skipped anyway
            // because its value is null.
            eventParams.AddIfNotNull(this.GetCustomParamKeyForPrinterName() , this.printerName);               // プリンター名
            eventParams.AddIfNotNull(this.GetCustomParamKeyForTemplateID()  , this.templateID);                // テンプレNO
            eventParams.AddIfNotNull(CustomParamKey_PrinterDriver       , this.printerDriver);              // プリンタードライバのプロダクト
            eventParams.AddIfNotNull(CustomParamKey_PrintType           , this.PrintTypeString());          // 印刷の種類
            eventParams.AddIfNotNull(CustomParamKey_PrintCunt           , this.printCount.ToString());      // 印刷枚数
            eventParams.AddIfNotNull(CustomParamKey_PaperSize           , this.paperSizeSN);                // 用紙サイズ
            eventParams.AddIfNotNull(CustomParamKey_BorderType          , this.BorderTypeString());         // 印刷設定マージン：0=ふちなし、その他がふち有り
            eventParams.AddIfNotNull(CustomParamKey_FeedSource          , this.feedSourceID.ToString());    // 印刷設定排紙先：SI_
            eventParams.AddIfNotNull(CustomParamKey_MediaType           , this.mediaTypeID.ToString());     // 印刷設定用紙種類：MT_
            eventParams.AddIfNotNull(CustomParamKey_PrintQuality        , this.printQualityID.ToString());  // 印刷設定印刷品質：QU_MQ
            eventParams.AddIfNotNull(CustomParamKey_Duplex              , this.duplexID.ToString());        // 印刷設定両面設定：DP_Off
            eventParams.AddIfNotNull(CustomParamKey_PrintPage           , this.PrintPageString());          // 印刷対象ページ
            eventParams.AddIfNotNull(CustomParamKey_CustomParam1        , this.customParam1);               // カスタムパラメーター１
            eventParams.AddIfNotNull(CustomParamKey_CustomParam2        , this.customParam2);               // カスタムパラメーター２
            eventParams.AddIfNotNull(CustomParamKey_CustomParam3        , this.customParam3);               // カスタムパラメーター３

            return eventParams;
        }

        /// <summary>
        /// 印刷の種類文字列
        /// </summary>
        /// <returns></returns>
        private string PrintTypeString()
        {
            // Enum values outside PrintType, such as a cast integer, fall through to default and
            // are reported as NewEdit.
            switch (this.printType)
            {
                case PrintType.NewEdit:         return PrintType_NewEdit;
                case PrintType.ReEdit:          return PrintType_ReEdit;
                case PrintType.DiscTest:        return PrintType_DiscTest;
                case PrintType.CardTest:        return PrintType_CardTest;
                case PrintType.ToolClipEdit:    return PrintType_ToolClipEdit;
                case PrintType.ToolPrintDrop:   return PrintType_ToolPrintDrop;
                case PrintType.ToolPrintClip:   return PrintType_ToolPrintClip;
                case PrintType.GalleryPrint:    return PrintType_GalleryPrint;
                case PrintType.CreatePlus:      return PrintType_CreatePlus;
                default:                        return PrintType_NewEdit;
            }
        }
        /// <summary>
        /// ボーダータイプ文字列
        /// </summary>
        /// <returns></returns>
        private string BorderTypeString()
        {
            // Only exactly 0 means borderless. Negative and positive IDs both report Border.
            if (this.borderTypeID == 0)
            {
                return MarginSelect_Borderless;
            }
            return MarginSelect_Border;
        }
        /// <summary>
        /// 印刷ページ文字列
        /// </summary>
        /// <returns></returns>
        private string PrintPageString()
        {
            // Every printPage value other than CurrentPage, including undefined ones, is reported
            // as AllPages.
            var printPageStr    = PrintPage_AllPages;
            if (this.printPage == PrintPage.CurrentPage)
            {
                printPageStr    = PrintPage_CurrentPage;
            }
            return printPageStr;
        }
        /// <summary>
        /// プリンター名の送信キー取得
        /// </summary>
        /// <returns></returns>
        private string GetCustomParamKeyForPrinterName()
        {
            // A null name gets the base key, and sendParams then drops the entry because its value
            // is null.
            if (this.printerName == null)
            {
                return CustomParamKey_PrinterName;
            }
            // CIJ
            if (PrinterNamePrefix_CIJ.Any((prefix) => { return this.printerName.StartsWith(prefix); }))
            {
                // Example: "EP-880A" matches "EP-" and stays on printer_name.
                return CustomParamKey_PrinterName;
            }
            // BIJ CISS
            if (PrinterNamePrefix_BIJ_CISS.Any((prefix) => { return this.printerName.StartsWith(prefix); }))
            {
                // Example: "PX-S160", or any name starting with "L" or "M", lands here as
                // printer_name2.
                return CustomParamKey_PrinterName2;
            }
            // LFP
            if (PrinterNamePrefix_LFP.Any((prefix) => { return this.printerName.StartsWith(prefix); }))
            {
                // Example: "SC-P700" gives printer_name3.
                return CustomParamKey_PrinterName3;
            }
            // Names matching no prefix are still sent, under the base printer_name key.
            return CustomParamKey_PrinterName;
        }
        /// <summary>
        /// テンプレートIDの送信キー取得
        /// </summary>
        /// <returns></returns>
        private string GetCustomParamKeyForTemplateID()
        {
            if (this.templateID == null)
            {
                // A null ID gets the base key, and sendParams then skips the entry because its
                // value is null.
                return CustomParamKey_TemplateID;
            }
            // はがき（横）
            if (TemplatePrefix_PostCard.Any((prefix) => { return this.templateID.StartsWith(prefix); }) || isNenga())
            {
                // Example: "LA_PC001" matches a postcard prefix. "LA_01J9" fails those prefixes
                // but passes isNenga, since its first six characters "LA_01J" start with "LA_" and
                // end with "J". Both use template_id2.
                return CustomParamKey_TemplateID2;
            }
            // 設計図
            if (TemplatePrefix_DesignPaper.Any((prefix) => { return this.templateID.StartsWith(prefix); }))
            {
                // Reached only when the ID is neither a postcard nor a year-card template.
                // Example: "LA_DP01" fails isNenga because its sixth character is "0", so it gives
                // template_id3.
                return CustomParamKey_TemplateID3;
            }
            // 専用紙
            if (TemplatePrefix_Dedicated.Any((prefix) => { return this.templateID.StartsWith(prefix); }))
            {
                // Example: "DL_0001" gives template_id4. "LA_BNJ1" would already have been taken
                // by isNenga above.
                return CustomParamKey_TemplateID4;
            }
            // IDs matching no prefix are sent under the base template_id key.
            return CustomParamKey_TemplateID;

            // Function
            bool isNenga()
            {
                if (this.templateID == null)
                {
                    return false;
                }
                // IDs shorter than six characters can never match. This check also keeps
                // Substring(0, 6) from throwing ArgumentOutOfRangeException.
                if (this.templateID.Length < 6)
                {
                    return false;
                }
                // プレフィックス判定
                var nengaPrefix = this.templateID.Substring(0, 6);
                // nengaPrefix holds only the first six characters, so StartsWith tests its start
                // and EndsWith tests its sixth character.
                if (TemplatePrefix_Nenga.Any((prefix) => { return nengaPrefix.StartsWith(prefix); }) == false)
                {
                    return false;
                }
                // サフィックス判定
                if (TemplateSuffix_Nenga.Any((suffix) => { return nengaPrefix.EndsWith(suffix); }) == false)
                {
                    return false;
                }
                return true;
            }
            // Function End
        }
       #endregion
    }
}
