using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EPPlusCatalogTests_" + Guid.NewGuid().ToString("N"));

        public CatalogTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        private string Write(string name, string json)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, json, new UTF8Encoding(true));
            return path;
        }

        /// <summary>
        /// The program's JSON file reader with the MissingMemberHandling the update check passes.
        /// </summary>
        private static T ReadJsonFile<T>(string path, MissingMemberHandling handling)
        {
            MethodInfo read = typeof(JsonUtil).GetMethod("ReadJsonFile", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(T));
            try
            {
                return (T)read.Invoke(null, new object[] { path, handling });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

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
            UpdateInfoRoot root = ReadJsonFile<UpdateInfoRoot>(Write("updateinfo.json", UpdateInfoJson), MissingMemberHandling.Error);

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
            Assert.Null(root.directories[1].countries);
        }

        [Fact]
        public void UpdateInfo_StrictRead_RejectsAnUnknownField_WhileTheLenientReadTakesIt()
        {
            string path = Write("updateinfo.json", UpdateInfoJson.Replace(@"""notUpdate"": true", @"""notUpdate"": true, ""checksum"": ""ab12"""));

            Assert.Throws<JsonSerializationException>(() => ReadJsonFile<UpdateInfoRoot>(path, MissingMemberHandling.Error));
            Assert.Equal("Old", JsonUtil.ParseJsonContents<UpdateInfoRoot>(path).directories[1].directory);
        }

        [Fact]
        public void UpdateInfo_WrittenBackAsTheProgramDoes_PassesTheStrictReadAgain()
        {
            UpdateInfoRoot root = ReadJsonFile<UpdateInfoRoot>(Write("updateinfo.json", UpdateInfoJson), MissingMemberHandling.Error);
            string path = Write("saved.json", JsonConvert.SerializeObject(root, Formatting.Indented));

            UpdateInfoRoot again = ReadJsonFile<UpdateInfoRoot>(path, MissingMemberHandling.Error);

            Assert.Equal("Old", again.directories[1].directory);
            Assert.Equal(5000000000L, again.directories[0].size);
        }

        [Fact]
        public void UpdatePostcode_StrictRead_KeepsTheDataVersionAsText()
        {
            string path = Write("updatepostcode.json", @"{ ""formatVersion"": 1, ""version"": ""2.10"", ""countries"": [""JP""], ""size"": 1048576,
                ""names"": [ { ""lang"": ""JA"", ""name"": ""郵便番号"" } ] }");

            UpdatepostcodeRoot root = ReadJsonFile<UpdatepostcodeRoot>(path, MissingMemberHandling.Error);

            Assert.Equal(UpdatepostcodeRoot.CurrentVersion, root.formatVersion);
            Assert.Equal("2.10", root.version);
            Assert.Equal(1048576L, root.size);
            Assert.Equal("郵便番号", root.names[0].name);
        }

        [Fact]
        public void SearchJson_ReadsKeywordsWithTheirNamesAndFiles()
        {
            string path = Write("_search.json", @"{ ""formatVersion"": 1, ""keywords"": [
                { ""key"": ""xmas"", ""names"": [ { ""lang"": ""EN"", ""name"": ""Christmas"" } ], ""files"": [""card01.etdx"", ""card02.etdx""] } ] }");

            SearchRoot root = JsonUtil.ParseJsonContents<SearchRoot>(path);

            Assert.Equal(SearchRoot.CurrentFormatVersion, root.formatVersion);
            Keyword keyword = Assert.Single(root.keywords);
            Assert.Equal("xmas", keyword.key);
            Assert.Equal("Christmas", keyword.names[0].name);
            Assert.Contains("card02.etdx", keyword.files);
        }

        /// <summary>
        /// Serves one connection with the given reply (null: accept and never answer).
        /// </summary>
        private static Uri Serve(string reply)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.Read(new byte[4096], 0, 4096);
                    if (reply == null)
                    {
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
                downloader.DownloadFile(Serve("HTTP/1.0 200 OK\r\nContent-Length: 2\r\n\r\n{}"), dst);
            }

            Assert.Equal("{}", File.ReadAllText(dst));
        }

        [Fact]
        public async Task FileDownloader_GivesUpOnAServerThatNeverAnswers()
        {
            var completed = new TaskCompletionSource<Exception>();
            var downloader = new FileDownloader(300);
            downloader.DownloadCompleted += (s, e) => completed.TrySetResult(e.Error);

            Task download = Task.Run(() => downloader.DownloadFile(Serve(null), Path.Combine(_dir, "never.json")));

            Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(5000)));
            Assert.IsType<WebException>(await completed.Task);
            await download;
            downloader.Dispose();
        }
    }
}
