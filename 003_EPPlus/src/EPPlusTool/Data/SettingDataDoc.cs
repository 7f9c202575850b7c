/*
 * Keeps only the printer queue name for the document screen in Doc_QueueName. Loading is left
 * entirely to the base class, and saving stores the selected printer only when one is set.
 */
using EPPlusTool.Properties;

namespace EPPlusTool.Data
{
    internal class SettingDataDoc : SettingWindowData
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingDataDoc()
        {
        }

        /// <summary>
        /// 保存されているプリンター名を取得
        /// </summary>
        /// <returns></returns>
        public override string GetSavedPrinterName()
        {
            return Settings.Default.Doc_QueueName;
        }

        /// <summary>
        /// 設定読み込み
        /// </summary>
        public override void LoadSettings()
        {
            // 基底クラスのメソッドを呼ぶ
            base.LoadSettings();
        }

        /// <summary>
        /// 設定書き込み
        /// </summary>
        public override void SaveSettings()
        {
            // A null PrinterTypeValue leaves the previously stored queue name in place.
            if (PrinterTypeValue == null) return;

            Settings.Default.Doc_QueueName = PrinterTypeValue;
        }
    }
}
