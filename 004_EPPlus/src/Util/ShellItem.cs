/*
 * Models one level of the photo-picker folder tree: the computer at the top, then ready drives,
 * then visible subfolders. GetChildren lists the next level from the live file system on every
 * call. FromNames rebuilds a path by walking GetChildren level by level, matching display names.
 * An item is a plain name/path pair, with a null path marking the computer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EPPlus.Util
{
    /// <summary>
    /// 写真選択のフォルダ階層の1段（コンピュータ、ドライブ、フォルダ）
    /// </summary>
    public class ShellItem
    {
        public ShellItem(string displayName, string path)
        {
            DisplayName = displayName;
            Path = path;
        }

        /// <summary>
        /// 表示名（ドライブ名、フォルダ名）
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// フォルダのパス。コンピュータは null
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// 階層の一番上。子は使えるドライブ
        /// </summary>
        public static ShellItem Computer => new ShellItem(Environment.MachineName, null);

        /// <summary>
        /// 子の階層。コンピュータは使えるドライブ、フォルダは隠しでもシステムでもないサブフォルダを名前順に返す。
        /// 読めないフォルダは子なしとする
        /// </summary>
        public ShellItem[] GetChildren()
        {
            try
            {
                if (Path == null)
                {
                    // Drives that are not ready, such as an empty optical drive, are left out.
                    // Their root paths would fail to read.
                    return DriveInfo.GetDrives()
                        .Where(drive => drive.IsReady)
                        .Select(drive => new ShellItem(drive.Name, drive.RootDirectory.FullName))
                        .ToArray();
                }
                return new DirectoryInfo(Path).GetDirectories()
                    .Where(dir => (dir.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                    .OrderBy(dir => dir.Name, StringComparer.CurrentCultureIgnoreCase)
                    .Select(dir => new ShellItem(dir.Name, dir.FullName))
                    .ToArray();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return new ShellItem[0];
            }
        }

        /// <summary>
        /// top から表示名をたどった階層（先頭が top）。names[0] は top 自身の名前で、
        /// 見つからない名前があればその手前までを返す
        /// </summary>
        public static ShellItem[] FromNames(ShellItem top, string[] names)
        {
            var items = new List<ShellItem> { top };
            // names[0] is skipped without being compared to top. Empty or one-element names return
            // just [top].
            foreach (var name in names.Skip(1))
            {
                // The match is exact and case-sensitive on DisplayName. Example: ["PC", "C:\",
                // "Users"] yields top, the C:\ drive, then its Users folder.
                var child = items.Last().GetChildren().FirstOrDefault(item => item.DisplayName == name);
                if (child == null)
                {
                    break;
                }
                items.Add(child);
            }
            return items.ToArray();
        }
    }
}
