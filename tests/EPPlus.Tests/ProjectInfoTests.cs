/*
 * Checks that JsonUtil writes a ProjectInfo to disk and reads it back intact, into a fresh
 * temporary folder per test instance that Dispose deletes. The tests cover a full round trip, a
 * file with an extra field and one with cut-off JSON, and two failed writes that must leave the
 * earlier file untouched.
 */
using System;
using System.IO;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Util;
using Xunit;

namespace EPPlus.Tests
{
    public class ProjectInfoTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives the Guid as 32 hex digits without hyphens, so each instance gets
        /// its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EPPlusTests_" + Guid.NewGuid().ToString("N"));

        public ProjectInfoTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// The recursive delete also removes the JSON files the test wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ProjectInfo_WrittenAndReadBack_KeepsVersionFormatAndCardMode()
        {
            var path = Path.Combine(_dir, "projectInfo.json");
            var info = new ProjectInfo
            {
                appVersion = "2.1.0",
                formatInfo = new FormatInfo { saveFormat = SaveFormat.PhotoPath },
            };
            info.editInfo.cardEditInfo = new CardEditInfo { editMode = CardEditInfo.CardSide.TwoSide };
            info.editInfo.pageEditInfo = new PageEditInfo();

            Assert.True(JsonUtil.WriteData(info, path));
            var read = JsonUtil.ParseJsonContents<ProjectInfo>(path);

            Assert.Equal("2.1.0", read.appVersion);
            Assert.Equal(SaveFormat.PhotoPath, read.formatInfo.saveFormat);
            Assert.Equal(CardEditInfo.CardSide.TwoSide, read.editInfo.cardEditInfo.editMode);
            Assert.NotNull(read.editInfo.pageEditInfo);
            // The raw text shows the enum stored by its name, with a space after the colon.
            Assert.Contains("\"editMode\": \"TwoSide\"", File.ReadAllText(path));
        }

        [Fact]
        public void ProjectInfo_FromANewerVersion_LoadsAndABrokenFileGivesNull()
        {
            var newer = Path.Combine(_dir, "newer.json");
            File.WriteAllText(newer, "{\"appVersion\":\"9.0.0\",\"futureField\":1,\"formatInfo\":{\"saveFormat\":0}}");
            var broken = Path.Combine(_dir, "broken.json");
            // The JSON stops after the colon, so parsing it must fail and give null.
            File.WriteAllText(broken, "{\"appVersion\":");

            var read = JsonUtil.ParseJsonContents<ProjectInfo>(newer);

            Assert.Equal("9.0.0", read.appVersion);
            // The numeric 0 in the file is expected to read back as PhotoInclude.
            Assert.Equal(SaveFormat.PhotoInclude, read.formatInfo.saveFormat);
            Assert.Null(JsonUtil.ParseJsonContents<ProjectInfo>(broken));
        }

        [Fact]
        public void WriteData_ThatFails_LeavesTheExistingFileAsItWas()
        {
            var path = Path.Combine(_dir, "projectInfo.json");
            Assert.True(JsonUtil.WriteData(new ProjectInfo { appVersion = "2.1.0" }, path));
            var saved = File.ReadAllText(path);
            var loop = new System.Collections.Generic.Dictionary<string, object>();
            // The dictionary holds itself, so serialising it cannot finish, and WriteData must
            // return false.
            loop["self"] = loop;

            Assert.False(JsonUtil.WriteData(loop, path));
            Assert.False(JsonUtil.WriteData(new ProjectInfo(), path, null));

            // Neither failed write may change the file saved by the first one.
            Assert.Equal(saved, File.ReadAllText(path));
        }
    }
}
