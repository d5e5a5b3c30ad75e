/*
 * Runs OssUpload against the stub server and records each status and percent passed to its
 * callback. The assertions read the lists as soon as initOss returns, so the tests rely on initOss
 * finishing its callbacks before it returns. xUnit builds a new instance for each test, so the
 * lists start empty every time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AliOss;
using Xunit;

namespace OCRClientV3.Tests
{
    [Collection("server")]
    public class OssUploadTests
    {
        private readonly ServerFixture fixture;
        private readonly List<string> statuses = new List<string>();
        private readonly List<double> percents = new List<double>();

        public OssUploadTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private void Upload(tagFileInfo fileInfo)
        {
            OssUpload upload = new OssUpload();
            upload.callBack = (guid, status, percent, speed) =>
            {
                // Every callback must carry the guid of the file being uploaded.
                Assert.Equal(fileInfo.guid, guid);
                statuses.Add(status);
                percents.Add(percent);
            };
            upload.initOss(fileInfo);
        }

        private static tagFileInfo NewFile(int size)
        {
            byte[] bytes = new byte[size];
            // Seeding Random with the size makes the bytes the same on every run.
            new Random(size).NextBytes(bytes);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            string guid = Guid.NewGuid().ToString("N");
            return new tagFileInfo(new tagLog { guid = guid }, guid, path, size, "扫描答题卡");
        }

        [Fact]
        public void UploadStoresTheFileAndEndsComplete()
        {
            // With 250 KiB the test expects three progress callbacks with rising fractions and
            // then a final one at 1 with the completion status.
            tagFileInfo fileInfo = NewFile(250 * 1024);
            Upload(fileInfo);

            Assert.Equal("上传完成", statuses[statuses.Count - 1]);
            Assert.Equal(1, percents[percents.Count - 1]);
            Assert.Equal(new[] { "上传中", "上传中", "上传中", "上传完成" }, statuses);
            Assert.True(percents[0] > 0 && percents[0] < percents[1]);
            // The stub server stores the upload as guid + ".pdf" in its store directory, and it
            // must match the local file byte for byte.
            Assert.Equal(File.ReadAllBytes(fileInfo.filePath), File.ReadAllBytes(Path.Combine(fixture.Server.StoreDir, fileInfo.guid + ".pdf")));
        }

        [Fact]
        public void NoTokenGivesOssServerError()
        {
            try
            {
                // Points the token URL at port 18081, where nothing listens. Init in finally
                // reloads the ini to restore it.
                OCRClientV3_Setting.GetInstance().ossTokenUrl = ServerFixture.DownUrl + "oss/token";
                Upload(NewFile(10));
            }
            finally
            {
                OCRClientV3_Setting.GetInstance().Init();
            }
            // The only callback expected is the single error status.
            Assert.Equal(new[] { "OSS Server error" }, statuses);
        }
    }
}
