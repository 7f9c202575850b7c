/*
 * Checks how ShellItem maps a saved list of folder names back to folders under a top item, and how
 * it lists a folder's subfolders, using real directories in a per-test temp folder. FromNames
 * matches the first name against the top item and takes each following name one level further
 * down. GetChildren supplies each folder's visible subfolders in name order.
 */
using System;
using System.IO;
using System.Linq;
using EPPlus.Util;
using Xunit;

namespace EPPlus.Tests
{
    public class PagesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EPPlusTests_" + Guid.NewGuid().ToString("N"));

        public PagesTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ShellItem_FromNames_WalksTheSavedFolderNamesDownFromTheTop()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Photos", "2024"));
            var top = new ShellItem("top", _dir);

            // The first name is the top's display name, and each later name goes one level deeper.
            var items = ShellItem.FromNames(top, new[] { "top", "Photos", "2024" });

            Assert.Equal(new[] { _dir, Path.Combine(_dir, "Photos"), Path.Combine(_dir, "Photos", "2024") },
                items.Select(item => item.Path));
        }

        [Fact]
        public void ShellItem_FromNames_StopsBeforeTheFirstFolderThatIsGone()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Photos", "2023"));
            var top = new ShellItem("top", _dir);

            // 2024 does not exist under Photos, so the walk ends after Photos even though a later
            // name exists on disk.
            var items = ShellItem.FromNames(top, new[] { "top", "Photos", "2024", "2023" });

            Assert.Equal(new[] { "top", "Photos" }, items.Select(item => item.DisplayName));
        }

        [Fact]
        public void ShellItem_GetChildren_ListsVisibleSubfoldersByNameWithoutFilesOrHiddenFolders()
        {
            foreach (var name in new[] { "b", "A", "c" })
            {
                Directory.CreateDirectory(Path.Combine(_dir, name));
            }
            var hidden = Directory.CreateDirectory(Path.Combine(_dir, ".hidden"));
            hidden.Attributes |= FileAttributes.Hidden;
            File.WriteAllText(Path.Combine(_dir, "photo.jpg"), "");

            var children = new ShellItem("top", _dir).GetChildren();

            // Sorted without regard to case, so A comes before b; the hidden folder and the file
            // are left out.
            Assert.Equal(new[] { "A", "b", "c" }, children.Select(item => item.DisplayName));
        }

        [Fact]
        public void ShellItem_GetChildren_OfAFolderThatIsGone_IsEmpty()
        {
            // A path that does not exist yields an empty list and no exception.
            Assert.Empty(new ShellItem("gone", Path.Combine(_dir, "gone")).GetChildren());
        }
    }
}
