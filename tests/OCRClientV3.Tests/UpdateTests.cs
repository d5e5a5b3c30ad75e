/*
 * Checks the update steps: Startup_CheckUpdate compares the configured version with the stub's and
 * passes back the installer URL through a ref argument, and Startup_Update downloads in the
 * background and reports progress through GetPercent.
 */
using System.Diagnostics;
using Xunit;

namespace OCRClientV3.Tests
{
    [Collection("server")]
    public class UpdateTests
    {
        [Fact]
        public void CheckUpdateIsTrueOnlyForANewerVersion()
        {
            OCRClientV3_Setting setting = OCRClientV3_Setting.GetInstance();
            try
            {
                string url = "";
                // With the shipped version the stub offers nothing newer, so the result is false
                // and url is left unchanged.
                Assert.False(Startup_CheckUpdate.GetInstance().Init(ref url));
                Assert.Equal("", url);

                setting.version = "2.9.9";
                // Lowering the local version to 2.9.9 makes the stub's version newer, so the call
                // returns true and the installer URL is filled in.
                Assert.True(Startup_CheckUpdate.GetInstance().Init(ref url));
                Assert.Equal("http://127.0.0.1:18080/update/OCRClientV3Setup.exe", url);

                url = "";
                setting.updateUrl = ServerFixture.DownUrl + "update/version";
                // An unreachable update URL gives false and leaves url empty.
                Assert.False(Startup_CheckUpdate.GetInstance().Init(ref url));
                Assert.Equal("", url);
            }
            finally
            {
                // Init reloads the ini, restoring version and updateUrl.
                setting.Init();
            }
        }

        [Fact]
        public void UpdateReportsFailureWhenNothingAnswers()
        {
            Startup_Update.GetInstance().Init(ServerFixture.DownUrl + "update/OCRClientV3Setup.exe");
            string info = "";
            double percent = 0;
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 100 ms for up to 20 s until the reported percent turns negative.
            while (percent >= 0 && watch.ElapsedMilliseconds < 20000)
            {
                System.Threading.Thread.Sleep(100);
                percent = Startup_Update.GetInstance().GetPercent(ref info);
            }
            // -1 is the value that reports a failed download.
            Assert.Equal(-1, percent);
        }
    }
}
