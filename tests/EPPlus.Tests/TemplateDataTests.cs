/*
 * Round-trips template JSON through Newtonsoft.Json. It checks that a correction level of 0
 * survives, and that setting Height on a clipart whose size array is empty yields [0, 40].
 */
using EPPlus.Data;
using Newtonsoft.Json;
using Xunit;

namespace EPPlus.Tests
{
    public class TemplateDataTests
    {
        [Fact]
        public void TemplateJson_KeepsACorrectionLevelOfZero_AndGrowsAnEmptySizeOnWrite()
        {
            var apf = JsonConvert.DeserializeObject<TemplateApfInfo>(JsonConvert.SerializeObject(new TemplateApfInfo { level = 0 }));
            Assert.Equal(0, apf.level);

            var clipart = JsonConvert.DeserializeObject<TemplateClipart>("{\"size\":[]}");
            clipart.Height = 40;
            Assert.Equal(new[] { 0, 40 }, clipart.size);
        }
    }
}
