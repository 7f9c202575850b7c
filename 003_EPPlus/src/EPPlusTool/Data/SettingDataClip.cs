/*
 * Holds the print settings for the clip screen and stores them in the Clip_* entries of the
 * application Settings, with the shared behaviour coming from SettingWindowData. The constructor
 * fills the backing fields straight from the stored values. LoadSettings reads them again through
 * the public properties and moves each value onto an entry that exists in the current option
 * lists. SaveSettings writes the values and their display names back but does not call
 * Settings.Default.Save itself. Edit mode also makes the printer-existence check pass.
 */
using System.Linq;
using EPPlusTool.Properties;

namespace EPPlusTool.Data
{
    internal class SettingDataClip : SettingWindowData
    {
        /// <summary>
        /// 編集モードかどうか
        /// </summary>
        private bool _isEditMode;

        /// <summary>
        /// When true, CheckCurrentPrinter(true) reports success whatever the base check found.
        /// </summary>
        public bool IsEditMode
        {
            get { return _isEditMode; }
            set { _isEditMode = value; }
        }

        /// <summary>
        /// 対応している用紙の一覧
        /// </summary>
        private static readonly string[] _supportPaperSize = new[]
        {
            "LB",
            "2L",
            "HG",
            "KG",
            "A5",
            "A4",
            "A3",
            "6G",
            "HV",
            "5A",
            "CA",
            "MS",
            "3A",
            "4G",
            "LT",
            "LG",
            "S1",
            "S2"
        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingDataClip()
        {
            // プロパティの値を保存設定の値で初期化
            _isEditMode = Settings.Default.Clip_EditMode;

            // The stored paper size is turned into a media id only when the table has that key;
            // otherwise _mediaId keeps the value it already had.
            _mediaCategoryValue = Settings.Default.Clip_PaperSize_Value;
            if (_categoryToMediaIdTable.ContainsKey(_mediaCategoryValue))
            {
                _mediaId = _categoryToMediaIdTable[_mediaCategoryValue];
            }

            // These assignments go to the backing fields, so no property setter runs during
            // construction.
            _isBorderless = Settings.Default.Clip_NoMargin;
            _paperFeederValue = Settings.Default.Clip_Feedsource_Value;
            _mediaTypeValue = Settings.Default.Clip_MediaType_Value;
            _printQualityValue = Settings.Default.Clip_Quality_Value;
        }

        /// <summary>
        /// 保存されているプリンター名を取得
        /// </summary>
        /// <returns></returns>
        public override string GetSavedPrinterName()
        {
            // This is the queue name that SaveSettings last wrote from PrinterTypeValue.
            return Settings.Default.Clip_QueueName;
        }

        /// <summary>
        /// プリンターが存在するかのチェック
        /// </summary>
        /// <returns></returns>
        public override bool CheckCurrentPrinter(bool checkOnlyExist = false)
        {
            // The base result is kept unless both checkOnlyExist and IsEditMode are true. For
            // example, if the base returns false with checkOnlyExist true and edit mode on, the
            // result is true; with checkOnlyExist false, it stays false.
            var ret = base.CheckCurrentPrinter(checkOnlyExist);

            // クリップ登録画面
            if(checkOnlyExist && this.IsEditMode)
                ret = true;

            return ret;
        }

        /// <summary>
        /// 設定読み込み
        /// </summary>
        public override void LoadSettings()
        {
            // 基底クラスのメソッドを呼ぶ
            base.LoadSettings();

            // クリップ編集モード
            IsEditMode = Settings.Default.Clip_EditMode;

            // 用紙サイズ(文字列で保存されているので、Valueの方を取得)
            var mcValue = Settings.Default.Clip_PaperSize_Value;
            // Each lookup keeps the stored value if the list contains it, otherwise takes the
            // first entry's value, or 0 for an empty list. For example, a stored 7 with list
            // values {2, 3} gives 2.
            var targetMc = MediaCategories.FirstOrDefault(o => o.Value == mcValue);
            MediaCategoryValue = targetMc != null ? targetMc.Value : (MediaCategories.FirstOrDefault() != null ? MediaCategories.FirstOrDefault().Value : 0);
            // Borderless is turned off on every load whatever Clip_NoMargin holds, so a
            // SaveSettings that follows stores false.
            IsBorderless = false;

            // 給紙方法
            var pfValue = Settings.Default.Clip_Feedsource_Value;
            var targetPF = PaperFeeders.FirstOrDefault(o => o.Value == pfValue);
            PaperFeederValue = targetPF != null ? targetPF.Value : (PaperFeeders.FirstOrDefault() != null ? PaperFeeders.FirstOrDefault().Value : 0);

            // 用紙種類
            var mtValue = Settings.Default.Clip_MediaType_Value;
            var targetMT = MediaTypes.FirstOrDefault(o => o.Value == mtValue);
            MediaTypeValue = targetMT != null ? targetMT.Value : (MediaTypes.FirstOrDefault() != null ? MediaTypes.FirstOrDefault().Value : 0);

            // 印刷品質
            var pqValue = Settings.Default.Clip_Quality_Value;
            var targetPQ = PrintQualities.FirstOrDefault(o => o.Value == pqValue);
            PrintQualityValue = targetPQ != null ? targetPQ.Value : (PrintQualities.FirstOrDefault() != null ? PrintQualities.FirstOrDefault().Value : 0);
        }

        /// <summary>
        /// 設定書き込み
        /// </summary>
        public override void SaveSettings()
        {
            // With no printer selected nothing is written, so every stored Clip_* value, edit mode
            // included, stays as it was.
            if (PrinterTypeValue == null) return;

            Settings.Default.Clip_EditMode = IsEditMode;

            Settings.Default.Clip_QueueName = PrinterTypeValue;
            Settings.Default.Clip_NoMargin = IsBorderless;
            Settings.Default.Clip_PaperSize_Value = MediaCategoryValue;
            // The paper size name comes from the base's MediaCategoryName, not from a lookup here.
            Settings.Default.Clip_PaperSize_Name = MediaCategoryName;
            Settings.Default.Clip_Feedsource_Value = PaperFeederValue;
            // FirstOrDefault can return null here if the current value is not in the list, and
            // an empty name is then stored; LoadSettings normally keeps the value inside the list.
            var targetPF = PaperFeeders.FirstOrDefault(x => x.Value == PaperFeederValue);
            Settings.Default.Clip_Feedsource_Name = targetPF != null ? targetPF.Name : string.Empty;
            Settings.Default.Clip_MediaType_Value = MediaTypeValue;
            var targetMT = MediaTypes.FirstOrDefault(x => x.Value == MediaTypeValue);
            Settings.Default.Clip_MediaType_Name = targetMT != null ? targetMT.Name : string.Empty;
            Settings.Default.Clip_Quality_Value = PrintQualityValue;
            var targetPQ = PrintQualities.FirstOrDefault(x => x.Value == PrintQualityValue);
            Settings.Default.Clip_Quality_Name = targetPQ != null ? targetPQ.Name : string.Empty;
        }
    }
}
