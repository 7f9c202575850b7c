/*
 * Checks, without extracting anything, whether any entry of a zip archive would resolve outside
 * the given extraction directory. It returns true for an escaping entry, an entry whose path
 * cannot be resolved, or an archive that cannot be read, and false when every entry stays inside.
 */
using Ionic.Zip;
using System;
using System.IO;

namespace EPPlus.Util
{
    /// <summary>
    /// 読み込んだzipのチェック用Clsss
    /// </summary>
    static class ZipUtil
    {
        /// <summary>
        /// 指定したZipファイルがZipSlip脆弱性を含んでいるかどうかチェック
        /// </summary>
        /// <param name="targetZipFile">インプットのZipファイルパス</param>
        /// <param name="extractPath">指定した展開先ディレクトリ</param>
        /// <returns>falseで正常、trueで脆弱性あり</returns>
        public static bool CheckZipSlip(string targetZipFile, string extractPath)
        {
            try
            {
                using (var zip = ZipFile.Read(targetZipFile))
                {
                    var basePath = Path.GetFullPath(extractPath);
                    // The trailing separator stops a sibling folder from passing the prefix test.
                    // With base C:\out\, an entry that resolves to C:\out2\a.txt fails the test,
                    // whereas it would pass against C:\out.
                    if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    {
                        basePath += Path.DirectorySeparatorChar;
                    }

                    foreach (var entry in zip)
                    {
                        string destinationPath;
                        try
                        {
                            // GetFullPath collapses ".." segments, so an entry named ../x.txt
                            // resolves beside the target folder. A rooted entry name replaces
                            // extractPath in Path.Combine. Both fail the prefix test.
                            destinationPath = Path.GetFullPath(Path.Combine(extractPath, entry.FileName));
                        }
                        catch (Exception)
                        {
                            return true; // 展開先を確定できないエントリ
                        }
                        if (!destinationPath.StartsWith(basePath, StringComparison.Ordinal))
                        {
                            return true; // 脆弱性が発見された
                        }
                    }
                }
            }
            catch (Exception)
            {
                // An archive that cannot be read can't be shown to be safe, so it is reported as
                // an escape too.
                return true;
            }

            // チェックに異常があった場合にアラートが上がる。アラートが上がっても継続させるためにはfalseを返す必要がある。そのため正常に通過した場合と条件は変わらない。
            return false; // 脆弱性が発見されなかった
        }
    }
}
