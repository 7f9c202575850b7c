/*
 * Checks a zip archive for entries that would be written outside a chosen extraction folder when
 * extracted. It returns true, meaning unsafe, for an escaping entry or for any error, and false
 * only when every entry resolves inside the folder.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace EPPlus.Util
{
    internal static class ZipUtil
    {
        /// <summary>
        /// 指定した対象Zip内ファイル展開Pathに"../"などの相対経路を使用しているか確認
        /// </summary>
        /// <param name="targetZipFile">対象のZipパス</param>
        /// <param name="extractPath">展開先パス</param>
        /// <returns>チェック結果</returns>
        public static bool CheckZipSlip(string targetZipFile, string extractPath)
        {
            try
            {
                using (var zip = ZipFile.Read(targetZipFile))
                {
                    // Resolving to a full path turns relative folders and any .. segments into the
                    // same absolute form as the entry paths built below.
                    var path = Path.GetFullPath(extractPath);

                    // システムにより、Path.DirectorySeparatorCharは '/' か '\' である。
                    // 1文字きりのStringではなくcharで比較が行わているのでEndsWith前に変換。
                    if (!path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    {
                        // The trailing separator makes the prefix test folder-exact. For example,
                        // with an extraction folder of C:\out, an entry resolving to C:\out2\a.txt
                        // would pass a test against C:\out but fails against C:\out\.
                        path += Path.DirectorySeparatorChar;
                    }
                    foreach (var entry in zip)
                    {
                        // An entry named ..\evil.txt joined to C:\out gives C:\out\..\evil.txt,
                        // which resolves to C:\evil.txt and fails the prefix test. An absolute
                        // entry name replaces the folder in Path.Combine and is caught the same
                        // way.
                        var combinedPathName = Path.Combine(extractPath, entry.FileName);

                        var fullPath = Path.GetFullPath(combinedPathName);
                        // Ordinal comparison means a difference only in letter case also counts as
                        // outside the folder.
                        if (!fullPath.StartsWith(path, StringComparison.Ordinal))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                /* zipファイル不正時やパス解決に失敗した場合は安全と判断できないためZipSlipとして扱う */
                return true;
            }

            return false;
        }
    }
}
