using Xunit;
using EvtBaseLibrary;

namespace HttpLogBrowser.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Truncates()
        {
            Assert.Equal("ab", "abc".Truncate(2));
        }
    }
}
