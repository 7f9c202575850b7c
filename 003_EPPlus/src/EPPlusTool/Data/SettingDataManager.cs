/*
 * Holds one object each for the photo, document and clip settings, and passes every check, load
 * and save on to all three in the same order: photo, document, clip. GetInstance creates the
 * shared instance on its first call, although the public constructor still allows other instances.
 * Building the manager builds the three settings objects, and the photo and clip objects read
 * Settings in their constructors. SaveSettings lets each object write its entries, then commits
 * all of them with a single Settings.Default.Save.
 */
namespace EPPlusTool.Data
{
    internal class SettingDataManager
    {
        /// <summary>
        /// インスタンス
        /// </summary>
        private static SettingDataManager _instance;

        /// <summary>
        /// インスタンスの取得
        /// </summary>
        /// <returns></returns>
        public static SettingDataManager GetInstance()
        {
            // The instance is created on the first call and the same one is returned afterwards.
            if (_instance == null)
            {
                _instance = new SettingDataManager();
            }
            return _instance;
        }

        /// <summary>
        /// 写真用紙の設定を取得
        /// </summary>
        private SettingDataPhoto _settingDataPhoto;

        public SettingDataPhoto SettingDataPhoto
        {
            get { return _settingDataPhoto; }
            private set { _settingDataPhoto = value; }
        }

        /// <summary>
        /// ドキュメントの設定を取得
        /// </summary>
        private SettingDataDoc _settingDataDoc;

        public SettingDataDoc SettingDataDoc
        {
            get { return _settingDataDoc; }
            private set { _settingDataDoc = value; }
        }

        /// <summary>
        /// クリップの設定を取得
        /// </summary>
        private SettingDataClip _settingDataClip;

        public SettingDataClip SettingDataClip
        {
            get { return _settingDataClip; }
            private set { _settingDataClip = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingDataManager()
        {
            _settingDataPhoto = new SettingDataPhoto();
            _settingDataDoc = new SettingDataDoc();
            _settingDataClip = new SettingDataClip();
        }

        /// <summary>
        /// プリンターが存在するかのチェック
        /// </summary>
        /// <returns></returns>
        public bool CheckCurrentPrinter(bool checkOnlyExist, int checkMode)
        {
            var result = false;

            // All three checks run before checkMode is looked at, whichever mode is asked for.
            var retPhoto = _settingDataPhoto.CheckCurrentPrinter(checkOnlyExist);
            var retDoc = _settingDataDoc.CheckCurrentPrinter(checkOnlyExist);
            var retClip = _settingDataClip.CheckCurrentPrinter(checkOnlyExist);

            // Mode 0 needs all three printers, mode 1 needs photo and document, and mode 2 needs
            // clip only; any other mode returns false. For example, with the clip screen in edit
            // mode, checkOnlyExist true and the photo printer missing, mode 2 gives true and mode
            // 0 gives false.
            switch (checkMode)
            {
                case 0:
                    result = (retPhoto && retDoc && retClip);
                    break;
                case 1:
                    result = (retPhoto && retDoc);
                    break;
                case 2:
                    result = (retClip);
                    break;
            }

            return result;
        }

        /// <summary>
        /// 現在のプリンタ名をデフォルトプリンタにマーキング
        /// </summary>
        /// <param name="printerName"></param>
        public void SetDefaultPrinter(string printerName)
        {
            // Each settings object is marked first, and then everything is saved and committed at
            // once.
            _settingDataPhoto.SetDefaultPrinter(printerName);
            _settingDataDoc.SetDefaultPrinter(printerName);
            _settingDataClip.SetDefaultPrinter(printerName);

            SaveSettings();
        }

        /// <summary>
        /// 設定読み込み
        /// </summary>
        public void LoadSettings()
        {
            _settingDataPhoto.LoadSettings();
            _settingDataDoc.LoadSettings();
            _settingDataClip.LoadSettings();
        }

        /// <summary>
        /// 設定書き込み
        /// </summary>
        public void SaveSettings()
        {
            _settingDataPhoto.SaveSettings();
            _settingDataDoc.SaveSettings();
            _settingDataClip.SaveSettings();
            // Committing once after all three writes stores them together. An object that returned
            // early because it had no printer keeps its old stored values.
            Properties.Settings.Default.Save();
        }
    }
}
