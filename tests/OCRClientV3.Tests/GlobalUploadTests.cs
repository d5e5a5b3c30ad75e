/*
 * Tests for the shared GlobalUpload queue: files go in through Add, CloseSuccess and Close, and
 * the tests check what GetFileInfo, uploadThList and the SQLite history show afterwards. The queue
 * lock is a private field read by reflection. Every test calls CloseAll before it releases that
 * lock, because all classes in the "server" collection share the one instance. The history test
 * also changes the static mode and third-party parameters and puts them back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AliOss;
using Xunit;

namespace OCRClientV3.Tests
{
    /// <summary>
    /// Each test holds the queue lock, so the scheduler starts no upload, and empties the queue
    /// before letting it go.
    /// </summary>
    [Collection("server")]
    public class GlobalUploadTests
    {
        /// <summary>
        /// The process-wide singleton, so anything left in its queue or thread list would be seen
        /// by later tests.
        /// </summary>
        private readonly GlobalUpload upload = GlobalUpload.GetInstance();

        private object QueueLock()
        {
            // Reads the private instance field listFileLock by reflection. If that field is
            // renamed or made static, GetField returns null and GetValue throws
            // NullReferenceException.
            return typeof(GlobalUpload).GetField("listFileLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(upload);
        }

        private static string NewPdf()
        {
            string path = Path.GetTempFileName();
            // GetTempFileName creates an empty file, and the 100 zero bytes give it content
            // without making it a real PDF.
            File.WriteAllBytes(path, new byte[100]);
            return path;
        }

        private static string NewGuid()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void AddQueuesAPathOnceAndTheNewestScanKeepsReporting()
        {
            lock (QueueLock())
            {
                try
                {
                    string first = NewPdf();
                    upload.Add(new tagLog(), NewGuid(), first, "扫描答题卡");
                    upload.Add(new tagLog(), NewGuid(), NewPdf(), "扫描答题卡");
                    // Adds the first path again under a new guid. The test expects the queue to
                    // still hold two entries and the entry at index 1 to have tellUploadPercent
                    // set.
                    upload.Add(new tagLog(), NewGuid(), first, "扫描答题卡");

                    List<tagFileInfo> queue = upload.GetFileInfo();
                    Assert.Equal(2, queue.Count);
                    Assert.True(queue[1].tellUploadPercent);
                }
                finally
                {
                    // Runs while the lock is still held, so the scheduler never sees the entries
                    // added above.
                    upload.CloseAll();
                }
            }
        }

        [Fact]
        public void CloseSuccessRequeuesEachFileUnderANewGuid()
        {
            lock (QueueLock())
            {
                try
                {
                    string guid = NewGuid();
                    string pdf = NewPdf();
                    upload.Add(new tagLog(), guid, pdf, "扫描答题卡");
                    // CloseSuccess is expected to put each queued file back under a fresh guid,
                    // keeping its path and switching its type to the PDF-upload string used below.
                    upload.CloseSuccess();

                    tagFileInfo queued = Assert.Single(upload.GetFileInfo());
                    Assert.NotEqual(guid, queued.guid);
                    Assert.Equal(pdf, queued.filePath);
                    Assert.Equal("上传PDF", queued.type);
                }
                finally
                {
                    upload.CloseAll();
                }
            }
        }

        [Fact]
        public void CloseInHistoryModeRecordsTheHistoryIds()
        {
            // NMode is static, so the original is saved and restored in finally to keep later
            // tests in their usual mode.
            int mode = OCRClientV3_Global.NMode;
            lock (QueueLock())
            {
                try
                {
                    // History mode, with ThirdPageValue and sendTaskNo set, makes Close write a
                    // history row that carries the task number "H1".
                    OCRClientV3_Global.NMode = (int)eOCRClientVersion.history;
                    HistorythirdParameter.ThirdPageValue = true;
                    HistorythirdParameter.sendTaskNo = "H1";
                    string guid = NewGuid();
                    upload.Add(new tagLog(), guid, NewPdf(), "上传PDF");
                    upload.Close(guid);

                    Assert.Empty(upload.GetFileInfo());
                    // Column 3 is the guid, as in HistoryDbTests. Single fails unless exactly one
                    // row matches. Columns 7 and 8 are then the status and the task number.
                    List<string> row = SQLiteWrapper.GetInstance().Query().Single(r => r[3] == guid);
                    Assert.Equal("重新上传", row[7]);
                    Assert.Equal("H1", row[8]);
                }
                finally
                {
                    OCRClientV3_Global.NMode = mode;
                    HistorythirdParameter.ThirdPageValue = false;
                    HistorythirdParameter.sendTaskNo = "";
                    upload.CloseAll();
                }
            }
        }

        [Fact]
        public void CloseAllAfterCloseStopsTheOtherUploads()
        {
            // Two background threads that sleep forever act as running uploads. IsBackground keeps
            // them from holding the process open if they are not stopped.
            Thread closed = new Thread(() => Thread.Sleep(Timeout.Infinite)) { IsBackground = true };
            Thread other = new Thread(() => Thread.Sleep(Timeout.Infinite)) { IsBackground = true };
            closed.Start();
            other.Start();
            lock (QueueLock())
            {
                upload.uploadThList.Add(new OssUploadInfo { guid = "closed", uploadTh = closed });
                upload.uploadThList.Add(new OssUploadInfo { guid = "other", uploadTh = other });
                upload.Close("closed");
                // Closing the same guid a second time must be harmless, and CloseAll must still
                // reach the "other" thread.
                upload.Close("closed");
                upload.CloseAll();
            }

            // The thread sleeps forever unless CloseAll ends it, so Join returning true within 5 s
            // shows that it was stopped.
            Assert.True(other.Join(5000));
            Assert.Empty(upload.uploadThList);
        }
    }
}
