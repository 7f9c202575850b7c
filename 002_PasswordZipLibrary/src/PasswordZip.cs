/*
 * Creates and extracts password-protected zip archives with Ionic.Zip. Both methods apply the same
 * compiled-in password, so an archive written by Save can be opened by ExtractAll.
 */
using System.Linq;
using Ionic.Zip;

namespace PasswordZipLibrary
{
    /// <summary>
    /// パスワード付きzipファイルを扱うライブラリ。
    /// パスワードを保持する値は変更の可能性が大きい為、プロパティを公開せずにライブラリ内に組み込む想定とする。
    /// </summary>
    public static class PasswordZip
    {
        /// <summary>
        /// Both methods share this value, so archives saved under an earlier value will no longer
        /// extract here.
        /// </summary>
        private const string s_PassWord = "ZIP_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// 解凍。Ionic.Zip(http://dotnetzip.codeplex.com/)で実装。
        /// </summary>
        public static void ExtractAll(string zipPath, string destinationPath)
        {
            // The password is set in the initializer, before extraction, so encrypted entries are
            // decrypted with it.
            using (var zip = new ZipFile(zipPath) { Password = s_PassWord })
            {
                zip.ExtractAll(destinationPath);
            }
        }

        /// <summary>
        /// 指定ファイルをパスワード付きzipとして保存する。
        /// </summary>
        public static void Save(string addingFilePath, string destinationPath)
        {
            using (ZipFile zip = new ZipFile() { Password = s_PassWord })
            {
                // An empty in-archive directory stores the file at the archive root, without its
                // original folders.
                zip.AddFile(addingFilePath, string.Empty);
                // The password was set before AddFile, so the added entry is written encrypted.
                zip.Save(destinationPath);
            }
        }
    }
}
