using EPPlus.Dialog;

namespace EPPlus.Data
{
    /// <summary>
    /// 保存形式の情報
    /// </summary>
    public class FormatInfo
    {
        /// <summary>
        /// 写真を含めて保存したか
        /// </summary>
        public SaveFormat saveFormat { get; set; }
    }
}
