using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OCRClientV3.Tests
{
    /// <summary>
    /// Loads the shipped OCRClientV3.ini and runs the stub server on the address it names.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string DownUrl = "http://127.0.0.1:18081/";
        public readonly OcrServer.StubServer Server;

        public ServerFixture()
        {
            Assert.True(OCRClientV3_Setting.GetInstance().Init());
            Server = new OcrServer.StubServer("http://127.0.0.1:18080/", Path.Combine(Path.GetTempPath(), "ocrserver-" + Guid.NewGuid().ToString("N")));
            Server.Start();
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Server.StoreDir, true);
            OCRClientV3_Setting.GetInstance().Init();
            // The upload queue's polling thread logs its abort when the test domain unloads, and
            // Mono's web requests hang by then, so that log posts nowhere.
            OCRClientV3_Setting.GetInstance().errorUrl = "";
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
