using Xunit;

namespace Comrade.Tests
{
    public class BuildTests
    {
        [Fact]
        public void DownloaderAssemblyLoads()
        {
            Assert.Equal("BelbeTia.Downloader", System.Reflection.Assembly.Load("BelbeTia.Downloader").GetName().Name);
        }
    }
}
