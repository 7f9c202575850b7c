/*
 * Lazily creates a single cached instance. On construction it looks for DEBUG.txt in the user data
 * directory and deserializes it as XML into DebugItem. Debug mode turns on only when the file
 * exists and deserialization yields an object. A missing file leaves it off silently, while a read
 * or parse error shows an error dialog and also leaves it off. Because the instance is cached, the
 * file is read once per process. Callers such as CreatePlus read the overrides through
 * GetInstance.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EPPlus.Util
{
    // デバッグモードのとき、DEBUG.TXTファイルから情報を取得する
    public class DebugUtil
    {
        private static DebugUtil _instance;

        // デバッグファイル名
        private const string DEBUG_TEXT_NAME = "DEBUG.txt";

        /// <summary>
        /// DebugUtil(デバッグモードのみ有効。DEBUG.TXTを参照する)
        /// </summary>
        public static DebugUtil GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DebugUtil();
            }

            return _instance;
        }

        /// <summary>
        /// デバックモードかどうか
        /// </summary>
        public bool IsDebugMode { get; private set; } = false;

        /// <summary>
        /// デバックモードで利用できる、デバッグ情報
        /// </summary>
        public DebugItem DebugItemData
        {
            get;
            private set;
        }

        private DebugUtil()
        {
            var debugTxtPath = Path.Combine(PathUtil.GetUserDataDirPath(), DEBUG_TEXT_NAME);

            if (File.Exists(debugTxtPath))
            {
                // Loading must finish before the null check below, since that check is the only
                // thing that sets IsDebugMode.
                LoadXMLFile(debugTxtPath);

                if(DebugItemData != null)
                {
                    IsDebugMode = true;
                }
            }
        }

        private void LoadXMLFile(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // DTD processing is prohibited and no resolver is set, so the reader rejects a
                    // DTD and fetches no external resources.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (var reader = XmlReader.Create(stream, settings))
                    {
                        var serializer = new XmlSerializer(typeof(DebugItem));
                        DebugItemData = (DebugItem)serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure DebugItemData stays null, so the constructor keeps debug mode
                // off.
                MessageBoxUtil.ShowError(ex.ToString());
            }
        }

        /// <summary>
        /// The XML must use these element names under a debugItem root. Elements that are absent
        /// leave strings null and the flag false. CreatePlus treats empty strings the same as
        /// absent ones.
        /// </summary>
        [XmlRoot("debugItem")]
        public class DebugItem
        {
            [XmlElement("goMivolixRegionName")]
            public string goMivolixRegionName;

            [XmlElement("stgMivolixHelpUriFlag")]
            public bool stgMivolixHelpUriFlag = false;

            [XmlElement("createPlusURL")]
            public string createPlusURL;

            [XmlElement("publicTemplateListURL")]
            public string publicTemplateListURL;

            [XmlElement("createPlusLocale")]
            public string createPlusLocale;
        }
    }
}
