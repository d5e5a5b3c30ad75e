/*
 * Calls the static server helpers against the stub on port 18080 and against DownUrl on port
 * 18081, where nothing listens. Each test checks the success result and the failure result. Files
 * the stub writes in its store directory show what reached it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace OCRClientV3.Tests
{
    [Collection("server")]
    public class ServerCallTests
    {
        private readonly ServerFixture fixture;

        public ServerCallTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static void AssertTime(string time)
        {
            DateTime parsed = DateTime.ParseExact(time, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            // Same five-minute window used for database times.
            Assert.True(Math.Abs((parsed - DateTime.Now).TotalMinutes) < 5);
        }

        [Fact]
        public void GetFileLenReportsTheBytesTheServerHolds()
        {
            string guid = Guid.NewGuid().ToString("N");
            string url = OCRClientV3_Setting.GetInstance().serverUrlThird + "?guid=" + guid + "&online=0";
            // The test expects 0 before the stub holds the file, the byte count once it does, and
            // -1 when the server cannot be reached.
            Assert.Equal(0, OCRClientV3_Global.GetFileLen(url));
            File.WriteAllBytes(Path.Combine(fixture.Server.StoreDir, guid + ".pdf"), new byte[1234]);
            Assert.Equal(1234, OCRClientV3_Global.GetFileLen(url));
            Assert.Equal(-1, OCRClientV3_Global.GetFileLen(ServerFixture.DownUrl + "upload3?guid=" + guid));
        }

        [Fact]
        public void GetTimeFallsBackToLocalTime()
        {
            AssertTime(OCRClientV3_Global.GetTime(OCRClientV3_Setting.GetInstance().serverUrl + "?gettime="));
            // Both calls must return a current time string; when the server is down it has to come
            // from the local clock.
            AssertTime(OCRClientV3_Global.GetTime(ServerFixture.DownUrl + "upload?gettime="));
        }

        [Fact]
        public void PostOcrServerNotifiesTheServer()
        {
            UploadClass upload = new UploadClass();
            string guid = Guid.NewGuid().ToString("N");
            // 1 means the post succeeded, and the stub logs the guid in received.log. 0 is
            // returned when the server is down.
            Assert.Equal(1, upload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl + "?guid=" + guid + "&online=0"));
            Assert.Contains(guid, File.ReadAllText(Path.Combine(fixture.Server.StoreDir, "received.log")));
            Assert.Equal(0, upload.post_ocrServer(ServerFixture.DownUrl + "upload?guid=" + guid));

            // More posts than the two connections a host gets must not wait for a held one.
            Task<bool> repeated = Task.Run(() => Enumerable.Range(0, 3).All(i => upload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl + "?guid=" + guid + "&online=0") == 1));
            Assert.True(repeated.Wait(10000) && repeated.Result);
        }

        [Fact]
        public void LocalLogPostsTheErrorToTheServer()
        {
            string marker = "marker" + Guid.NewGuid().ToString("N");
            LocalLog.GetInstance().Info(marker);
            // Info is expected to post the message to the error URL, and the stub writes it to
            // error.txt in URL-encoded form.
            Assert.Contains(HttpLog.UrlEncode(marker), File.ReadAllText(Path.Combine(fixture.Server.StoreDir, "error.txt")));
        }
    }
}
