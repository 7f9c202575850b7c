/*
 * Plain red, green and blue values of one user color.
 */
namespace EPPlus.Data
{
    /// <summary>
    /// 設定に保存するユーザーカラー
    /// </summary>
    public class StoredUserColor
    {
        public int r { get; set; }
        public int g { get; set; }
        public int b { get; set; }
    }
}
