/*
 * Holds the print settings for the photo screen in the Photo_* entries of the application
 * Settings, following the same pattern as the clip settings. The constructor seeds the fields
 * directly from the stored values. LoadSettings moves each value onto an entry of its option list,
 * and SaveSettings writes the values and their names without committing. Unlike the clip settings,
 * a load here restores the stored borderless flag, and there is no edit mode, so the printer check
 * is the base one.
 */
using System.Linq;
using EPPlusTool.Properties;

namespace EPPlusTool.Data
{
    internal class SettingDataPhoto : SettingWindowData
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingDataPhoto()
        {
            // プロパティの値を保存設定の値で初期化
            _mediaCategoryValue = Settings.Default.Photo_PaperSize_Value;
            // The media id is set only for a paper size value the table knows; an unknown value
            // leaves _mediaId unchanged.
            if (_categoryToMediaIdTable.ContainsKey(_mediaCategoryValue))
            {
                _mediaId = _categoryToMediaIdTable[_mediaCategoryValue];
            }

            // These are field assignments, so property setters are bypassed while the object is
            // built.
            _isBorderless = Settings.Default.Photo_NoMargin;
            _paperFeederValue = Settings.Default.Photo_Feedsource_Value;
            _mediaTypeValue = Settings.Default.Photo_MediaType_Value;
            _printQualityValue = Settings.Default.Photo_Quality_Value;
        }

        /// <summary>
        /// 保存されているプリンター名を取得
        /// </summary>
        /// <returns></returns>
        public override string GetSavedPrinterName()
        {
            return Settings.Default.Photo_QueueName;
        }

        /// <summary>
        /// 設定読み込み
        /// </summary>
        public override void LoadSettings()
        {
            // 基底クラスのメソッドを呼ぶ
            base.LoadSettings();

            // 用紙サイズ(文字列で保存されているので、Valueの方を取得)
            var mcValue = Settings.Default.Photo_PaperSize_Value;
            // A stored value that is missing from the list falls back to the first entry, or to 0
            // when the list is empty. For example, a stored 9 with list values {4, 5} becomes 4.
            var targetMc = MediaCategories.FirstOrDefault(o => o.Value == mcValue);
            MediaCategoryValue = targetMc != null ? targetMc.Value : (MediaCategories.FirstOrDefault() != null ? MediaCategories.FirstOrDefault().Value : 0);

            // 縁無し印刷(boolなのでそのまま取得)
            IsBorderless = Settings.Default.Photo_NoMargin;

            // 給紙方法
            var pfValue = Settings.Default.Photo_Feedsource_Value;
            // The feed source uses the same rule: the stored value if it is listed, else the first
            // entry, else 0.
            var targetPF = PaperFeeders.FirstOrDefault(o => o.Value == pfValue);
            PaperFeederValue = targetPF != null ? targetPF.Value : (PaperFeeders.FirstOrDefault() != null ? PaperFeeders.FirstOrDefault().Value : 0);

            // 用紙種類
            var mtValue = Settings.Default.Photo_MediaType_Value;
            var targetMT = MediaTypes.FirstOrDefault(o => o.Value == mtValue);
            MediaTypeValue = targetMT != null ? targetMT.Value : (MediaTypes.FirstOrDefault() != null ? MediaTypes.FirstOrDefault().Value : 0);

            // 印刷品質
            var pqValue = Settings.Default.Photo_Quality_Value;
            var targetPQ = PrintQualities.FirstOrDefault(o => o.Value == pqValue);
            // Quality falls back to the last entry rather than the first, or 0 when the list is
            // empty, like the other fallbacks.
            PrintQualityValue = targetPQ != null ? targetPQ.Value : (PrintQualities.LastOrDefault() != null ? PrintQualities.LastOrDefault().Value : 0);
        }

        /// <summary>
        /// 設定書き込み
        /// </summary>
        public override void SaveSettings()
        {
            // Without a selected printer nothing is written, and all stored Photo_* values stay as
            // they were.
            if (PrinterTypeValue == null) return;

            Settings.Default.Photo_QueueName = PrinterTypeValue;
            Settings.Default.Photo_NoMargin = IsBorderless;
            // The paper size name is taken from MediaCategoryName in the base class, next to its
            // value.
            Settings.Default.Photo_PaperSize_Value = MediaCategoryValue;
            Settings.Default.Photo_PaperSize_Name = MediaCategoryName;
            Settings.Default.Photo_Feedsource_Value = PaperFeederValue;
            // Each name is looked up from the current value; a value missing from its list stores
            // an empty name.
            var targetPF = PaperFeeders.FirstOrDefault(x => x.Value == PaperFeederValue);
            Settings.Default.Photo_Feedsource_Name = targetPF != null ? targetPF.Name : string.Empty;
            Settings.Default.Photo_MediaType_Value = MediaTypeValue;
            var targetMT = MediaTypes.FirstOrDefault(x => x.Value == MediaTypeValue);
            Settings.Default.Photo_MediaType_Name = targetMT != null ? targetMT.Name : string.Empty;
            Settings.Default.Photo_Quality_Value = PrintQualityValue;
            var targetPQ = PrintQualities.FirstOrDefault(x => x.Value == PrintQualityValue);
            Settings.Default.Photo_Quality_Name = targetPQ != null ? targetPQ.Name : string.Empty;
        }
    }
}
