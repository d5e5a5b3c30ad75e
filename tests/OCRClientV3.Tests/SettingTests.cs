/*
 * Checks that the settings singleton loads OCRClientV3.ini from the base directory and sees values
 * written back with WriteString. Each test restores the file and calls Init again, because every
 * class in the collection reads these settings.
 */
using System.IO;
using Xunit;

namespace OCRClientV3.Tests
{
    [Collection("server")]
    public class SettingTests
    {
        /// <summary>
        /// The shipped ini sits next to the test assembly.
        /// </summary>
        private static readonly string IniPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "OCRClientV3.ini");

        [Fact]
        public void InitReadsShippedFile()
        {
            OCRClientV3_Setting setting = OCRClientV3_Setting.GetInstance();
            Assert.True(setting.Init());
            // These values come from the shipped ini and point at the stub server's port.
            Assert.Equal("http://127.0.0.1:18080/upload", setting.serverUrl);
            Assert.Equal("http://127.0.0.1:18080/third/school?", setting.ThirdPageSchool);
            Assert.Equal("http://127.0.0.1:18080/oss/token", setting.ossTokenUrl);
            Assert.Equal("0", setting.sScanControlOnline);
            Assert.Equal("0", setting.strScanAutoRotate);
        }

        [Fact]
        public void WriteStringIsSeenByInit()
        {
            OCRClientV3_Setting setting = OCRClientV3_Setting.GetInstance();
            try
            {
                // WriteString must persist to the file, because Init re-reads it and the new value
                // shows while other keys stay the same.
                Assert.True(setting.WriteString("default", "ScanAutoRotate", "1"));
                Assert.True(setting.Init());
                Assert.Equal("1", setting.strScanAutoRotate);
                Assert.Equal("http://127.0.0.1:18080/upload", setting.serverUrl);
            }
            finally
            {
                // Restores "0", which InitReadsShippedFile expects.
                setting.WriteString("default", "ScanAutoRotate", "0");
                setting.Init();
            }
        }

        [Fact]
        public void InitWithoutFileFails()
        {
            // With the file renamed away, Init must return false. Finally moves it back and
            // reloads.
            File.Move(IniPath, IniPath + ".bak");
            try
            {
                Assert.False(OCRClientV3_Setting.GetInstance().Init());
            }
            finally
            {
                File.Move(IniPath + ".bak", IniPath);
                OCRClientV3_Setting.GetInstance().Init();
            }
        }
    }
}
