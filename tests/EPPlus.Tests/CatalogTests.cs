/*
 * Checks the catalog update code: reading updateinfo.json strictly and leniently, merging the
 * _search.json files of the local content folders, and downloading a file over HTTP with a
 * timeout. UpdateInfoManager is created with FormatterServices.GetUninitializedObject, so its
 * constructor never runs. Its private members are reached through reflection, and only the members
 * a test sets, such as _localBaseDir, hold values. Files go to a per-instance temp folder and are
 * written with a UTF-8 byte-order mark. Downloads are served by a one-shot TcpListener on the
 * loopback address.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using EPPlus.Data;
using EPPlus.Util;
using Newtonsoft.Json;
using Xunit;

namespace EPPlus.Tests
{
    public class CatalogTests : IDisposable
    {
        /// <summary>
        /// One folder per test, since xUnit creates the class anew for each test; Dispose deletes
        /// it recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EPPlusCatalogTests_" + Guid.NewGuid().ToString("N"));

        public CatalogTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        private string Write(string name, string json)
        {
            string path = Path.Combine(_dir, name);
            // UTF8Encoding(true) writes a byte-order mark, so the readers are exercised on files
            // that begin with one.
            File.WriteAllText(path, json, new UTF8Encoding(true));
            return path;
        }

        /// <summary>
        /// The reader the update check runs on updateinfo.json (UpdateInfoManager.ReadUpdateInfoJsonFile), with
        /// the MissingMemberHandling it passes; the manager is made without its constructor, which sets up
        /// the user's folders and touches nothing the reader uses.
        /// </summary>
        private static UpdateInfoRoot ReadUpdateInfo(string path, MissingMemberHandling handling)
        {
            MethodInfo read = typeof(UpdateInfoManager).GetMethod("ReadUpdateInfoJsonFile", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                // Invoked on an instance whose fields all hold default values; the method receives
                // the path and the handling as its two arguments.
                return (UpdateInfoRoot)read.Invoke(FormatterServices.GetUninitializedObject(typeof(UpdateInfoManager)), new object[] { path, handling });
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the reader's own exception so Assert.Throws can match its type, instead
                // of seeing the reflection wrapper.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Two directories: the first fills every field, with a size above Int32.MaxValue that only
        /// a 64-bit field can hold; the second sets notUpdate and leaves out countries.
        /// </summary>
        private const string UpdateInfoJson = @"{
  ""version"": 1,
  ""directories"": [
    { ""directory"": ""Seasonal"", ""version"": ""1.2"", ""countries"": [""JP"", ""US""], ""size"": 5000000000,
      ""names"": [ { ""lang"": ""EN"", ""name"": ""Seasonal"" } ] },
    { ""directory"": ""Old"", ""version"": ""1.0"", ""notUpdate"": true }
  ]
}";

        [Fact]
        public void UpdateInfo_StrictRead_TakesEveryFieldOfTheFile()
        {
            UpdateInfoRoot root = ReadUpdateInfo(Write("updateinfo.json", UpdateInfoJson), MissingMemberHandling.Error);

            // The file says version 1, which must equal CurrentVersion.
            Assert.Equal(UpdateInfoRoot.CurrentVersion, root.version);
            Assert.Equal(2, root.directories.Count);
            UpdateInfo seasonal = root.directories[0];
            Assert.Equal("Seasonal", seasonal.directory);
            Assert.Equal("1.2", seasonal.version);
            Assert.Equal(new[] { "JP", "US" }, seasonal.countries);
            Assert.Equal(5000000000L, seasonal.size);
            Assert.Equal("Seasonal", seasonal.names[0].name);
            Assert.False(seasonal.notUpdate);
            Assert.True(root.directories[1].notUpdate);
            // A field missing from the file stays null even in the strict read.
            Assert.Null(root.directories[1].countries);
        }

        [Fact]
        public void UpdateInfo_StrictRead_RejectsAnUnknownField_WhileTheLenientReadTakesIt()
        {
            // Adds a checksum field, which UpdateInfo has no member for, to the second directory.
            string path = Write("updateinfo.json", UpdateInfoJson.Replace(@"""notUpdate"": true", @"""notUpdate"": true, ""checksum"": ""ab12"""));

            Assert.Throws<JsonSerializationException>(() => ReadUpdateInfo(path, MissingMemberHandling.Error));
            Assert.Equal("Old", ReadUpdateInfo(path, MissingMemberHandling.Ignore).directories[1].directory);
        }

        [Fact]
        public void SearchJson_KeepsTheKeywordsOfEachGroupOnce_AndDeletesAFileOfAnotherVersion()
        {
            const string keywords = @"""keywords"": [ { ""key"": ""xmas"", ""names"": [ { ""lang"": ""EN"", ""name"": ""Christmas"" } ], ""files"": [""card01.etdx""] } ]";
            // Cards and Seasonal carry the same key with different files at format version 1; Old
            // uses format version 2 and a different key.
            foreach (string group in new[] { "Cards", "Seasonal", "Old" })
            {
                Directory.CreateDirectory(Path.Combine(_dir, group));
            }
            Write(@"Cards/_search.json", @"{ ""formatVersion"": 1, " + keywords + " }");
            Write(@"Seasonal/_search.json", @"{ ""formatVersion"": 1, " + keywords.Replace("card01", "card02") + " }");
            string old = Write(@"Old/_search.json", @"{ ""formatVersion"": 2, " + keywords.Replace("xmas", "new") + " }");
            // Only _localBaseDir is set, pointing the manager at the temp folder that holds the
            // three group folders.
            var manager = (UpdateInfoManager)FormatterServices.GetUninitializedObject(typeof(UpdateInfoManager));
            typeof(UpdateInfoManager).GetField("_localBaseDir", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, _dir);

            manager.LoadSearchJson();

            // Expects the xmas key once across both version 1 groups, with a single file in its
            // list, and nothing from the version 2 file.
            Keyword keyword = Assert.Single(manager.SearchRootData.keywords);
            Assert.Equal("xmas", keyword.key);
            Assert.Equal("Christmas", keyword.names[0].name);
            Assert.Single(keyword.files);
            // The _search.json whose formatVersion differs is removed from disk by LoadSearchJson.
            Assert.False(File.Exists(old));
        }

        /// <summary>
        /// Serves one connection with the given reply (null: accept and never answer).
        /// </summary>
        private static Uri Serve(string reply)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint to
            // build the returned address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // Consumes the request with one read of up to 4096 bytes before replying; the
                    // listener stops after this single connection.
                    stream.Read(new byte[4096], 0, 4096);
                    if (reply == null)
                    {
                        // Holds the connection open for 10 seconds without replying, longer than
                        // the downloader timeout in the test that uses it.
                        Task.Delay(10000).Wait();
                    }
                    else
                    {
                        byte[] bytes = Encoding.ASCII.GetBytes(reply);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                listener.Stop();
            });
            return new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/updateinfo.json");
        }

        [Fact]
        public void FileDownloader_SavesTheFile()
        {
            string dst = Path.Combine(_dir, "got.json");
            using (var downloader = new FileDownloader(5000))
            {
                // An HTTP/1.0 reply whose Content-Length of 2 matches the two-character body.
                downloader.DownloadFile(Serve("HTTP/1.0 200 OK\r\nContent-Length: 2\r\n\r\n{}"), dst);
            }

            Assert.Equal("{}", File.ReadAllText(dst));
        }

        [Fact]
        public async Task FileDownloader_GivesUpOnAServerThatNeverAnswers()
        {
            var completed = new TaskCompletionSource<Exception>();
            var downloader = new FileDownloader(300);
            // The handler may run on another thread, and TrySetResult keeps a second raise from
            // throwing.
            downloader.DownloadCompleted += (s, e) => completed.TrySetResult(e.Error);

            Task download = Task.Run(() => downloader.DownloadFile(Serve(null), Path.Combine(_dir, "never.json")));

            // Task.Delay(5000) bounds the wait, so a downloader that never gives up fails the test
            // instead of hanging it.
            Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(5000)));
            Assert.IsType<WebException>(await completed.Task);
            // Waits for DownloadFile itself to return before the downloader is disposed.
            await download;
            downloader.Dispose();
        }
    }
}
