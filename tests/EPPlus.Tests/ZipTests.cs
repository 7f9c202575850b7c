/*
 * Tests two zip helpers against files in a fresh temporary folder. PasswordZip must write an
 * encrypted archive that extracts back to the same bytes. ZipUtil.CheckZipSlip must flag an entry
 * that escapes the target folder and an unreadable file, while passing a normal archive. xunit
 * builds a new instance for each test, so each test gets its own folder.
 */
using System;
using System.IO;
using EPPlus.Util;
using Ionic.Zip;
using PasswordZipLibrary;
using Xunit;

namespace EPPlus.Tests
{
    public class ZipTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EPPlusTests_" + Guid.NewGuid().ToString("N"));

        public ZipTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// The recursive delete removes every file and subfolder the test created.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void PasswordZip_SaveThenExtract_GivesBackTheFileAtTheRoot()
        {
            var source = Path.Combine(_dir, "src", "data.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            var bytes = new byte[] { 0, 1, 2, 250, 251, 42 };
            File.WriteAllBytes(source, bytes);
            var zipPath = Path.Combine(_dir, "out.zip");

            // The entry keeps only the file name, so extraction puts data.bin directly under
            // extractDir.
            PasswordZip.Save(source, zipPath);
            var extractDir = Path.Combine(_dir, "extracted");
            PasswordZip.ExtractAll(zipPath, extractDir);

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(extractDir, "data.bin")));
            using (var zip = ZipFile.Read(zipPath))
            {
                Assert.True(zip["data.bin"].UsesEncryption);
            }
        }

        [Fact]
        public void ZipUtil_FlagsAnEntryThatLeavesTheFolder_AndPassesACleanArchive()
        {
            var evil = Path.Combine(_dir, "evil.zip");
            using (var zip = new ZipFile())
            {
                // The leading ../ makes this entry resolve outside any extraction folder.
                zip.AddEntry("../x.txt", "x");
                zip.Save(evil);
            }
            var clean = Path.Combine(_dir, "clean.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("sub/x.txt", "x");
                zip.Save(clean);
            }
            var broken = Path.Combine(_dir, "broken.zip");
            File.WriteAllText(broken, "not an archive");
            var target = Path.Combine(_dir, "out");

            Assert.True(ZipUtil.CheckZipSlip(evil, target));
            Assert.False(ZipUtil.CheckZipSlip(clean, target));
            // A file that is not an archive is reported as unsafe too, rather than making the call
            // throw.
            Assert.True(ZipUtil.CheckZipSlip(broken, target));
        }
    }
}
