/*
 * Queues local files for upload, starts a worker thread per file and follows each file until it
 * finishes, fails or is closed, writing state changes into the local SQLite history. A background
 * loop calls Process once a second. Process marks each pending entry "上传中" and starts one of two
 * workers: an OSS upload, whose progress comes back through ThreadCallBack into SetPercent, or,
 * for the "特殊答题卡" page type, Thread_OneFile_Upload directly. When SetPercent sees "上传完成", it drops
 * the entry and starts Thread_OneFile_Upload, which notifies the OCR server, records the result
 * and posts a JSON log. The file queue and the thread list are shared by UI calls and these
 * threads, and both are locked with the same lock object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using AliOss;


namespace OCRClientV3
{
    /// <summary>
    /// Singleton with a private constructor and one static instance, so every caller shares one
    /// queue, one thread list and one loop thread.
    /// </summary>
    class GlobalUpload
    {
        //全局唯一变量
        private static GlobalUpload instance = new GlobalUpload();
        /// <summary>
        /// Returns the shared instance. The static field initializer runs the private constructor,
        /// so the first use of the class also starts the background upload loop.
        /// </summary>
        public static GlobalUpload GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// One entry for each OSS upload thread that Process starts, keyed by file guid, so Close
        /// and CloseAll can abort it. Process clears the list whenever the file queue is empty.
        /// Threads started for the "特殊答题卡" page type are not added here.
        /// </summary>
        public List<OssUploadInfo> uploadThList;

        /// <summary>
        /// Guards listFileInfo and uploadThList. C# locks are reentrant, so a method holding this
        /// lock may call Add, which takes the lock again on the same thread.
        /// </summary>
        private Object listFileLock = new Object();
        /// <summary>
        /// Pending and running uploads. Entries are reference objects: the code assigns to their
        /// fields through the list indexer, which only compiles for a class. Changes made through a
        /// snapshot copy from GetFileInfo or SetPercent therefore reach the entry held here.
        /// Entries leave the list on completion or OSS failure in SetPercent, and in Close,
        /// CloseAll and CloseSuccess.
        /// </summary>
        private List<tagFileInfo> listFileInfo = new List<tagFileInfo>();

        #region 构造函数/析构函数/属性
        /// <summary>
        /// 构造函数
        /// </summary>
        private GlobalUpload()
        {
            // The loop thread is a background thread, so it does not keep the process alive once
            // foreground threads end.
            Thread pth = new Thread(new ThreadStart(Thread_Upload)); 
            pth.IsBackground = true;

            // The list is created before Start, so the first Process call never sees a null
            // uploadThList.
            uploadThList = new List<OssUploadInfo>();

            pth.Start();            
        }

        #endregion 构造函数/析构函数/属性

        /// <summary>
        /// Copies the current entries under the lock into a new list, so callers can enumerate it
        /// while worker threads add or remove items. The entries themselves are shared with the
        /// queue, not copied.
        /// </summary>
        public List<tagFileInfo> GetFileInfo()
        {
            List<tagFileInfo> FileInfoTemp;
            lock (listFileLock)
            {
                // ToArray runs inside the lock, so the copy never sees a list that is halfway
                // through an Add or Remove.
                FileInfoTemp = new List<tagFileInfo>(listFileInfo.ToArray());
            }

            return FileInfoTemp;
        }

        //单个添加
        public void Add(tagLog log, string guid, string filePath, string type)
        {
            // Queues an existing file and records it in the history as "未开始", with "0" for task,
            // school and subject. Process picks it up on its next tick. A path that does not exist
            // on disk is ignored without notice. A path that is already queued is also ignored, so
            // the first entry keeps its guid. The duplicate check is an exact, case-sensitive
            // string match.
            if (File.Exists(filePath))
            {
                lock (listFileLock)
                {
                    // The size is read once here. It is later sent as the length query value and
                    // stored in the history.
                    FileInfo info = new FileInfo(filePath);
                    long length = info.Length;

                    tagFileInfo fileInfo = new tagFileInfo(log, guid, filePath, length, type);

                    //去重
                    if (listFileInfo.Count > 0)
                    {
                        // Linear scan over the whole queue. It runs inside the lock, so no other
                        // thread can add the same path between this check and the Add below.
                        for (int i = 0; i < listFileInfo.Count; i++)
                        {
                            string tempt = listFileInfo[i].filePath.ToString();
                            if (tempt == filePath)
                            {
                                return;
                            }
                        }
                    }
                    // Only the newest "扫描答题卡" entry reports progress: its flag is set and every
                    // queued entry loses the flag. For example, adding scans A then B leaves only
                    // B with tellUploadPercent true. Adding an entry of another type leaves all
                    // flags as they are.
                    if (type == "扫描答题卡")
                    {
                        fileInfo.tellUploadPercent = true;
                        for (int i=0; i<listFileInfo.Count; i++)
                        {
                            listFileInfo[i].tellUploadPercent = false;
                        }
                    }

                    //数据库信息刷新
                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.time, fileInfo.type, fileInfo.guid, fileInfo.filePath, log.total, fileInfo.size.ToString(), "未开始", "0", "0", "0");

                    //添加队列
                    listFileInfo.Add(fileInfo);
                }
            }
        }

        //单个添加
        public void OnlyAdd(tagLog log, string guid, string filePath, string type)
        {
            // Same existence, duplicate and tellUploadPercent rules as Add, but no history row is
            // written, so the caller owns the database state for this file.
            if (File.Exists(filePath))
            {
                lock (listFileLock)
                {                   
                    FileInfo info = new FileInfo(filePath);
                    long length = info.Length;

                    tagFileInfo fileInfo = new tagFileInfo(log, guid, filePath, length, type);
                    if (listFileInfo.Count > 0)
                    {
                        for (int i = 0; i < listFileInfo.Count; i++)
                        {
                            string tempt = listFileInfo[i].filePath.ToString();
                            if (tempt == filePath)
                            {
                                return;
                            }
                        }
                    }
                    if (type == "扫描答题卡")
                    {
                        fileInfo.tellUploadPercent = true;
                        for (int i = 0; i < listFileInfo.Count; i++)
                        {
                            listFileInfo[i].tellUploadPercent = false;
                        }
                    }
                    //添加队列
                    listFileInfo.Add(fileInfo);
                }
            }
        }
		/// <summary>
        /// 暂停全部上传
        /// </summary>
        public void PauseAll()
        {
            // Sets only the shared pause flag; the queue and running threads are untouched. Close,
            // CloseAll and SetPercent also write this flag.
            OCRClientV3_Global.pause = true;
        }

        /// <summary>
        /// 需要继续上传
        /// </summary>
        public void ContinueAll()
        {
            // Clears the shared pause flag without touching the queue or threads.
            OCRClientV3_Global.pause = false;
        }
		//扫描界面关闭
        public void CloseSuccess()
        {           
            // Requeues every entry through Add as a fresh "上传PDF" upload under a new guid, each
            // with a new tagLog, so each gets a "未开始" row. Running threads and uploadThList are
            // not touched. A worker still reporting under an old guid gets false from SetPercent,
            // because that guid is no longer queued.
            lock (listFileLock)
            {
                // The queue is emptied first, so Add does not see the same paths as duplicates.
                List<tagFileInfo> closedList = new List<tagFileInfo>(listFileInfo);
                listFileInfo.Clear();
                for (int i = 0; i < closedList.Count; i++)
                {
                    // A 32-character hex string: the standard guid format with its four dashes
                    // removed.
                    string guid = Guid.NewGuid().ToString().Replace("-", "");
                    tagLog log = new tagLog();
                    log.guid = guid;

                    // Add locks listFileLock again while this thread already holds it; reentrancy
                    // lets that succeed. A file deleted from disk since it was queued is dropped
                    // by Add's existence check.
                    GlobalUpload.GetInstance().Add(log, guid, closedList[i].filePath, "上传PDF");
                }
            }
        }
        /// <summary>
        /// Cancels one upload by guid. It aborts the matching OSS thread, writes a "重新上传" row for
        /// the queue entry and removes the entry. After that, SetPercent returns false for this
        /// guid, which ends a "特殊答题卡" polling loop on its next report. The pause flag is set when
        /// the queue becomes empty.
        /// </summary>
        public void Close(string guid)
        {
            //删除对应上传线程
            lock (listFileLock)
            {
                // The matching entry stays in uploadThList with a null thread; CloseAll checks for
                // null before aborting, and Process clears the list once the queue empties.
                for(int i=0; i<uploadThList.Count; i++)
                {
                    if(uploadThList[i].guid == guid && uploadThList[i].uploadTh != null)
                    {
                        // Thread.Abort raises ThreadAbortException inside the OSS thread at
                        // whatever point it is running. Threads that are not in this list are not
                        // stopped here: those on the "特殊答题卡" path and the notify thread that
                        // SetPercent starts.
                        uploadThList[i].uploadTh.Abort();
                        uploadThList[i].uploadTh = null;
                    }
                }
            }
            //上传线程关闭后，对应文件列表也要修改，不管成功还是失败
            lock (listFileLock)
            {
                // Both lock blocks use the same object, so the thread list and the queue are each
                // changed atomically, but not together.
                for (int i = 0; i < listFileInfo.Count; i++)
                {
                    if (listFileInfo[i].guid == guid)
                    {
                        // When the current mode's third-party flag is on, task, school and subject
                        // come from that mode's parameter set; otherwise "0" is stored for all
                        // three. The time column keeps the entry's queue time, and the page count
                        // column is empty.
                        switch (OCRClientV3_Global.NMode)
                        {
                            case (int)eOCRClientVersion.normal:
                                if (ScanthirdParameter.ThirdPageValue)
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, listFileInfo[i].time, listFileInfo[i].type, listFileInfo[i].guid, listFileInfo[i].filePath, "", listFileInfo[i].size.ToString(), "重新上传", ScanthirdParameter.sendTaskNo, ScanthirdParameter.sendSchoolID, ScanthirdParameter.sendSubjectID);
                                }
                                else
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, listFileInfo[i].time, listFileInfo[i].type, listFileInfo[i].guid, listFileInfo[i].filePath, "", listFileInfo[i].size.ToString(), "重新上传", "0", "0", "0");
                                }
                                break;
                            case (int)eOCRClientVersion.upload:
                                if (UploadthirdParameter.ThirdPageValue)
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, listFileInfo[i].time, listFileInfo[i].type, listFileInfo[i].guid, listFileInfo[i].filePath, "", listFileInfo[i].size.ToString(), "重新上传", UploadthirdParameter.sendTaskNo, UploadthirdParameter.sendSchoolID, UploadthirdParameter.sendSubjectID);
                                }
                                else
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, listFileInfo[i].time, listFileInfo[i].type, listFileInfo[i].guid, listFileInfo[i].filePath, "", listFileInfo[i].size.ToString(), "重新上传", "0", "0", "0");
                                }
                                break;
                            case (int)eOCRClientVersion.history:
                                if (HistorythirdParameter.ThirdPageValue)
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, listFileInfo[i].time, listFileInfo[i].type, listFileInfo[i].guid, listFileInfo[i].filePath, "", listFileInfo[i].size.ToString(), "重新上传", HistorythirdParameter.sendTaskNo, HistorythirdParameter.sendSchoolID, HistorythirdParameter.sendSubjectID);
                                }
                                else
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, listFileInfo[i].time, listFileInfo[i].type, listFileInfo[i].guid, listFileInfo[i].filePath, "", listFileInfo[i].size.ToString(), "重新上传", "0", "0", "0");
                                }
                                break;
                        }
                        listFileInfo.RemoveAt(i);
                    }
                }
                // An empty queue sets the shared pause flag, as CloseAll does. SetPercent instead
                // clears the flag when the queue empties.
                if (listFileInfo.Count == 0)
                {
                    OCRClientV3_Global.pause = true;
                }
            }
        }
        /// <summary>
        /// Cancels everything. It aborts every tracked OSS thread, empties uploadThList, writes a
        /// "重新上传" row for each queued entry, empties the queue and sets the pause flag.
        /// </summary>
        public void CloseAll()
        {
            //删除对应上传线程
            lock (listFileLock)
            {
                for (int i = 0; i < uploadThList.Count; i++)
                {
                    // Close leaves a closed entry with a null thread.
                    if (uploadThList[i].uploadTh != null)
                    {
                        uploadThList[i].uploadTh.Abort();
                    }
                    uploadThList[i].uploadTh = null;
                }
                uploadThList.Clear();
            }
            //上传线程关闭后，对应文件列表也要修改，不管成功还是失败
            lock (listFileLock)
            {
                // Every remaining entry is written before the single Clear below. Nothing is
                // removed inside this loop, so indexes stay valid.
                for (int i = 0; i < listFileInfo.Count; i++)
                {
                    // Task, school and subject come from the upload-mode parameters whatever NMode
                    // is, unlike Close, which picks the set for the current mode.
                    if (UploadthirdParameter.ThirdPageValue)
                    {
                         SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, listFileInfo[i].time, listFileInfo[i].type, listFileInfo[i].guid, listFileInfo[i].filePath, "", listFileInfo[i].size.ToString(), "重新上传", UploadthirdParameter.sendTaskNo, UploadthirdParameter.sendSchoolID, UploadthirdParameter.sendSubjectID);
                    }
                    else
                    {
                         SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, listFileInfo[i].time, listFileInfo[i].type, listFileInfo[i].guid, listFileInfo[i].filePath, "", listFileInfo[i].size.ToString(), "重新上传", "0", "0", "0");
                    }
                }
                listFileInfo.Clear();
                OCRClientV3_Global.pause = true;
            }
        }

        /// <summary>
        /// Applies one progress report for guid and returns whether the guid was in the queue at
        /// the time of the snapshot. "上传完成" removes the entry and, except for the "特殊答题卡" page
        /// type, starts Thread_OneFile_Upload to notify the OCR server. "OSS断开" or "OSS Server
        /// error" writes a "重新上传" row, shows a message box and removes the entry. Any other status
        /// only updates status, percent and speed, so the entry stays queued.
        /// </summary>
        private bool SetPercent(string guid, string status, double percent, double speed = 0)
        {
            bool bol = false;
            //缓存列表，减小锁时间
            List<tagFileInfo> fileListTemp;
            lock (listFileLock)
            {
                // Works on a snapshot, so the lock is not held across database writes, message
                // boxes or thread starts. An entry that another thread removes after this copy is
                // still handled in this pass.
                fileListTemp = new List<tagFileInfo>(listFileInfo.ToArray());
            }
            //通知上层ui状态
            for (int i = 0; i < fileListTemp.Count; i++)
            {
                // A guid that is no longer queued leaves bol false. The "特殊答题卡" polling loop takes
                // that as its signal to stop.
                if (fileListTemp[i].guid == guid)
                {
                    // Only normal mode forwards the percent to the shared progress handler. It
                    // does so for every status, including the -1 that a "失败" report carries.
                    if (OCRClientV3_Global.NMode == (int)eOCRClientVersion.normal)
                    {
                        OCRClientV3_Global.ehUploadPercent(percent, null); 
                    }
                    bol = true;

                    if (status == "上传完成")
                    {
                        // For the "特殊答题卡" page type, Process starts Thread_OneFile_Upload
                        // directly, and that method reports "上传完成" here itself, so no second
                        // notify thread is started.
                        if (ThirdPage.ThirdPageType != "特殊答题卡")
                        {
                            // The notify thread gets the snapshot entry, which is the same object
                            // as the queue entry removed below, so it still has the log, guid,
                            // path and size after the removal.
                            Thread rth = new Thread(new ParameterizedThreadStart(Thread_UploadWindowsServer));
                            rth.Start(fileListTemp[i]);
                        }

                        tagFileInfo info;
                        // FirstOrDefault returns null if Close has already removed the guid;
                        // List.Remove(null) then finds nothing and returns false.
                        List<tagFileInfo> infoTemp = listFileInfo;
                        lock (listFileLock)
                        {
                            info = infoTemp.FirstOrDefault(s => s.guid == guid);
                            listFileInfo.Remove(info);
                        }
                    }
                    else if(status == "OSS断开" || status == "OSS Server error")//周期性：异常处理，数据库更新，无记录提交时间
                    {                        
                        // Records the file for a later retry from history. Task, school and
                        // subject follow the same mode and third-party rules as in Close.
                        switch (OCRClientV3_Global.NMode)
                        {
                            case (int)eOCRClientVersion.normal:
                                if (ScanthirdParameter.ThirdPageValue)
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileListTemp[i].time, fileListTemp[i].type, fileListTemp[i].guid, fileListTemp[i].filePath, "", fileListTemp[i].size.ToString(), "重新上传", ScanthirdParameter.sendTaskNo, ScanthirdParameter.sendSchoolID, ScanthirdParameter.sendSubjectID);
                                }
                                else
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileListTemp[i].time, fileListTemp[i].type, fileListTemp[i].guid, fileListTemp[i].filePath, "", fileListTemp[i].size.ToString(), "重新上传", "0", "0", "0");
                                }
                                break;
                            case (int)eOCRClientVersion.upload:
                                if (UploadthirdParameter.ThirdPageValue)
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileListTemp[i].time, fileListTemp[i].type, fileListTemp[i].guid, fileListTemp[i].filePath, "", fileListTemp[i].size.ToString(), "重新上传", UploadthirdParameter.sendTaskNo, UploadthirdParameter.sendSchoolID, UploadthirdParameter.sendSubjectID);
                                }
                                else
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileListTemp[i].time, fileListTemp[i].type, fileListTemp[i].guid, fileListTemp[i].filePath, "", fileListTemp[i].size.ToString(), "重新上传", "0", "0", "0");
                                }
                                break;
                            case (int)eOCRClientVersion.history:
                                if (HistorythirdParameter.ThirdPageValue)
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileListTemp[i].time, fileListTemp[i].type, fileListTemp[i].guid, fileListTemp[i].filePath, "", fileListTemp[i].size.ToString(), "重新上传", HistorythirdParameter.sendTaskNo, HistorythirdParameter.sendSchoolID, HistorythirdParameter.sendSubjectID);
                                }
                                else
                                {
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileListTemp[i].time, fileListTemp[i].type, fileListTemp[i].guid, fileListTemp[i].filePath, "", fileListTemp[i].size.ToString(), "重新上传", "0", "0", "0");
                                }
                                break;
                        }
                        // Either message box blocks this thread until the user closes it, and the
                        // entry is removed only after that.
                        if (status == "OSS Server error")
                        {
                            MessageBox.Show("OSS Server error!\n请检查网络畅通后在历史记录里重新选择上传", "提示");
                        }
                        else
                        {
                            MessageBox.Show("AliYun OSS ResumableUploadObject error !\n请检查网络畅通后在历史记录里重新选择上传", "提示");
                        }
                        tagFileInfo info;
                        List<tagFileInfo> infoTemp = listFileInfo;
                        lock (listFileLock)
                        {
                            info = infoTemp.FirstOrDefault(s => s.guid == guid);
                            listFileInfo.Remove(info);
                        }
                    }
                    else
                    {
                        // Progress reports and other statuses such as "失败" keep the entry queued.
                        // Every entry with this guid is updated.
                        lock (listFileLock)
                        {
                            for (int j = 0; j < listFileInfo.Count; j++)
                            {
                                if (listFileInfo[j].guid == guid)
                                {
                                    listFileInfo[j].status = status;
                                    listFileInfo[j].percent = percent;
                                    listFileInfo[j].speed = speed;
                                }
                            }
                        }
                    }
                }
            }

            lock (listFileLock)
            {
                // When the last entry has gone, the shared pause flag is cleared.
                if (listFileInfo.Count == 0)
                {
                    OCRClientV3_Global.pause = false;
                }
            }

            return bol;
        }

        /// <summary>
        /// Body of the loop thread started by the constructor: it runs Process and then waits one
        /// second. An exception from Process is written to the local log with a fixed prefix, and
        /// the loop carries on, so one failing tick does not stop later uploads.
        /// </summary>
        private void Thread_Upload()
        {
            while (true)
            {
                try
                {
                    Process();

                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    StringBuilder strBuf = new StringBuilder();
                    strBuf.Append("上传初始化失败：");
                    strBuf.Append(ex.ToString());

                    LocalLog.GetInstance().Info(strBuf.ToString());
                }
            }
        }

        /// <summary>
        /// Thread entry point that casts the object passed to Thread.Start back to the queue entry.
        /// Process uses it for the "特殊答题卡" page type, and SetPercent uses it after an OSS upload
        /// completes.
        /// </summary>
        private void Thread_UploadWindowsServer(object obj)
        { 
            tagFileInfo info = (tagFileInfo)obj;
            Thread_OneFile_Upload(info);
        }

        /// <summary>
        /// Tells the OCR server about one file and records the outcome. It stamps the start time,
        /// writes an "上传中" row, checks the PDF and sends one request whose URL depends on mode,
        /// page type, third-party flag and server kind. A ret of 1 writes "上传完成"; 0 shows an error
        /// and writes "重新上传"; any other value writes "缺少参数". For "特殊答题卡", the request carries the
        /// file and progress is polled each second; otherwise the shared speed counters are reset
        /// and the JSON log is posted.
        /// </summary>
        private void Thread_OneFile_Upload(tagFileInfo fileInfo)
        {
            LocalLog.GetInstance().Info("sScanControlOnline：" + OCRClientV3_Setting.GetInstance().sScanControlOnline);
            LocalLog.GetInstance().Info("sUploadControlOnline：" + OCRClientV3_Setting.GetInstance().sUploadControlOnline);
            LocalLog.GetInstance().Info("sHistoryControlOnline：" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline);

            // iszhixue is true when serverUrl contains "answer_sheet". Uploads on that server
            // kind, except third-party and "特殊答题卡" ones, take their start and end times from the
            // local clock instead of the server. Its requests also add a taskId parameter.
            bool iszhixue = OCRClientV3_Setting.GetInstance().serverUrl.Contains("answer_sheet");
            //文件上传开始 
            bool isThirdPage;
            // An unknown mode counts as not third-party here. Of the later mode switches, only the
            // request switch has a default branch, and that branch logs the invalid mode.
            switch (OCRClientV3_Global.NMode)
            {
                case (int)eOCRClientVersion.normal:
                    isThirdPage = ScanthirdParameter.ThirdPageValue;
                    break;
                case (int)eOCRClientVersion.upload:
                    isThirdPage = UploadthirdParameter.ThirdPageValue;
                    break;
                case (int)eOCRClientVersion.history:
                    isThirdPage = HistorythirdParameter.ThirdPageValue;
                    break;
                default:
                    isThirdPage = false;
                    break;
            }
            // Third-party and "特殊答题卡" uploads ask the third-party server's gettime endpoint for
            // the start time. Other uploads ask the main server, except that the iszhixue server
            // kind uses the local clock formatted as four-digit year, then month, day, hour,
            // minute and second, with no separators.
            if (isThirdPage || ThirdPage.ThirdPageType == "特殊答题卡")
            {
                string strTime = OCRClientV3_Global.GetTime(OCRClientV3_Setting.GetInstance().serverUrlThird + "?gettime=");
                fileInfo.log.begindt = strTime;
            }
            else
            {
                if (iszhixue)
                {
                    fileInfo.log.begindt = DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                else
                {
                    string strTime = OCRClientV3_Global.GetTime(OCRClientV3_Setting.GetInstance().serverUrl + "?gettime=");
                    fileInfo.log.begindt = strTime;
                }
            }

            //第三方接口-公共信息
            if (!ScanthirdParameter.ThirdPageValue)
            {
                // With third-party off, the scan and upload parameter sets are blanked, so their
                // task, school and subject go into URLs and history rows as empty strings. The
                // history parameter set is not blanked here.
                ScanthirdParameter.sendTaskNo = "";
                ScanthirdParameter.sendSchoolID = "";
                ScanthirdParameter.sendPaperID = "";
                ScanthirdParameter.sendSubjectID = "";
            }

            if (!UploadthirdParameter.ThirdPageValue)
            {
                UploadthirdParameter.sendTaskNo = "";
                UploadthirdParameter.sendSchoolID = "";
                UploadthirdParameter.sendPaperID = "";
                UploadthirdParameter.sendSubjectID = "";
            }

            //配置
            LocalLog.GetInstance().Info("sScanControlOnline：" + OCRClientV3_Setting.GetInstance().sScanControlOnline);
            LocalLog.GetInstance().Info("sUploadControlOnline：" + OCRClientV3_Setting.GetInstance().sUploadControlOnline);
            LocalLog.GetInstance().Info("sHistoryControlOnline：" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline);

            // Marks the file "上传中" with the current mode's parameters. No row is written for an
            // unknown mode.
            switch (OCRClientV3_Global.NMode)
            {
                case (int)eOCRClientVersion.normal:
                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.time, fileInfo.type, fileInfo.guid, fileInfo.filePath, "", fileInfo.size.ToString(), "上传中", ScanthirdParameter.sendTaskNo, ScanthirdParameter.sendSchoolID, ScanthirdParameter.sendSubjectID);
                    break;
                case (int)eOCRClientVersion.upload:
                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.time, fileInfo.type, fileInfo.guid, fileInfo.filePath, "", fileInfo.size.ToString(), "上传中", UploadthirdParameter.sendTaskNo, UploadthirdParameter.sendSchoolID, UploadthirdParameter.sendSubjectID);
                    break;
                case (int)eOCRClientVersion.history:
                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.time, fileInfo.type, fileInfo.guid, fileInfo.filePath, "", fileInfo.size.ToString(), "上传中", HistorythirdParameter.sendTaskNo, HistorythirdParameter.sendSchoolID, HistorythirdParameter.sendSubjectID);
                    break;
                }

            LocalLog.GetInstance().Info("sScanControlOnline：" + OCRClientV3_Setting.GetInstance().sScanControlOnline);
            LocalLog.GetInstance().Info("sUploadControlOnline：" + OCRClientV3_Setting.GetInstance().sUploadControlOnline);
            LocalLog.GetInstance().Info("sHistoryControlOnline：" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline);
            
            //OCR上传             
            UploadClass oUpload = new UploadClass();
            // ret stays 0 when no request is sent, and the result handling below treats 0 as a
            // failed post.
            int ret = 0;
            String userId = "0";

            LocalLog.GetInstance().Info("sScanControlOnline：" + OCRClientV3_Setting.GetInstance().sScanControlOnline);
            LocalLog.GetInstance().Info("sUploadControlOnline：" + OCRClientV3_Setting.GetInstance().sUploadControlOnline);
            LocalLog.GetInstance().Info("sHistoryControlOnline：" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline);

            // A file that fails CheckPDF shows a message and ends here, leaving its history row at
            // "上传中".
            if (OCRClientV3_Global.CheckPDF(fileInfo.filePath) == false)
            {
                MessageBox.Show("读取PDF错误");
                return;
            }
            // An empty global user id is sent as "0".
            if (OCRClientV3_Global.UserId != "")
            {
                userId = OCRClientV3_Global.UserId;
            }
            // All three per-page online values are overwritten with strAllOnLine before any URL is
            // built, so every branch sends the same online value whichever setting it reads.
            OCRClientV3_Setting.GetInstance().sScanControlOnline = OCRClientV3_Setting.GetInstance().strAllOnLine;
            OCRClientV3_Setting.GetInstance().sUploadControlOnline = OCRClientV3_Setting.GetInstance().strAllOnLine;
            OCRClientV3_Setting.GetInstance().sHistoryControlOnline = OCRClientV3_Setting.GetInstance().strAllOnLine;
            LocalLog.GetInstance().Info("strAllOnLine：" + OCRClientV3_Setting.GetInstance().strAllOnLine);
            LocalLog.GetInstance().Info("sScanControlOnline：" + OCRClientV3_Setting.GetInstance().sScanControlOnline);
            LocalLog.GetInstance().Info("sUploadControlOnline：" + OCRClientV3_Setting.GetInstance().sUploadControlOnline);
            LocalLog.GetInstance().Info("sHistoryControlOnline：" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline);

            // Set to false only in upload mode with third-party on and an empty school id. In that
            // case no request is made, ret stays 0 and the failure branch below runs.
            bool uploadAnswerCardData = true;
            switch (OCRClientV3_Global.NMode)
            {
                case (int)eOCRClientVersion.normal:
                    // The "特殊答题卡" branch in each mode sends the file itself with Upload_Request to
                    // serverUrlThird. It is the only branch that passes the path and file name;
                    // every other branch posts only a query string to serverUrl.
                    if (ThirdPage.ThirdPageType == "特殊答题卡")
                    {
                        // taskNumber, school and subject are chained with '^' inside one query
                        // value. For example, task T1, school S2 and subject S3 give
                        // taskNumber=T1^school=S2^subject=S3.
                        ret = oUpload.Upload_Request(OCRClientV3_Setting.GetInstance().serverUrlThird
                            + "?guid=" + fileInfo.guid + "&online=" + OCRClientV3_Setting.GetInstance().sScanControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strScanchkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strScanRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + ScanthirdParameter.sendTaskNo
                            + "^school=" + ScanthirdParameter.sendSchoolID
                            + "^subject=" + ScanthirdParameter.sendSubjectID, fileInfo.filePath, Path.GetFileName(fileInfo.filePath));
                    }
                    else if (ScanthirdParameter.ThirdPageValue)
                    {
                        // In normal mode with third-party on, online, type and judgeright are read
                        // from the history page settings, while task, school and subject come from
                        // the scan parameters.
                        ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                        + "?taskId=" + fileInfo.guid
                        + "&guid=" + fileInfo.guid
                        + "&online=" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline
                        + "&userid=" + userId
                        + "&type=" + OCRClientV3_Global.strHistorychkBoxValueA3
                        + "&judgeright=" + OCRClientV3_Setting.GetInstance().strHistoryRightchkBox
                        + "&length=" + fileInfo.size
                        + "&taskNumber=" + ScanthirdParameter.sendTaskNo
                        + "^school=" + ScanthirdParameter.sendSchoolID
                        + "^subject=" + ScanthirdParameter.sendSubjectID);

                    }
                    else if(iszhixue)
					{
                        // The iszhixue request puts taskId, equal to the guid, ahead of the same
                        // query that the plain request below sends.
                        ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                            + "?taskId=" + fileInfo.guid
                            + "&guid=" + fileInfo.guid
                            + "&online=" + OCRClientV3_Setting.GetInstance().sScanControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strScanchkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strScanRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + ScanthirdParameter.sendTaskNo
                            + "^school=" + ScanthirdParameter.sendSchoolID
                            + "^subject=" + ScanthirdParameter.sendSubjectID);
                    }
                    else
                    {
                        ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                            + "?guid=" + fileInfo.guid + "&online=" + OCRClientV3_Setting.GetInstance().sScanControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strScanchkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strScanRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + ScanthirdParameter.sendTaskNo
                            + "^school=" + ScanthirdParameter.sendSchoolID
                            + "^subject=" + ScanthirdParameter.sendSubjectID);
                    }
                    LocalLog.GetInstance().Info("sScanControlOnline：" + OCRClientV3_Setting.GetInstance().sScanControlOnline);
                    break;
                case (int)eOCRClientVersion.upload:
                    if (ThirdPage.ThirdPageType == "特殊答题卡")
                    {
                        ret = oUpload.Upload_Request(OCRClientV3_Setting.GetInstance().serverUrlThird
                            + "?guid=" + fileInfo.guid + "&online=" + OCRClientV3_Setting.GetInstance().sUploadControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strUploadchkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strUploadRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + UploadthirdParameter.sendTaskNo
                            + "^school=" + UploadthirdParameter.sendSchoolID
                            + "^subject=" + UploadthirdParameter.sendSubjectID, fileInfo.filePath, Path.GetFileName(fileInfo.filePath));
                    }
                    else if (UploadthirdParameter.ThirdPageValue)
                    {
                        // An empty school id is treated as lost data: the user is told to restart
                        // the client and no request is sent.
                        if (UploadthirdParameter.sendSchoolID == "")
                        {
                            uploadAnswerCardData = false;
                            MessageBox.Show("网络故障，丢失数据包，建议重启客户端");
                        }
                        else
                        {
                            // As in normal mode, the third-party request reads online, type and
                            // judgeright from the history page settings, here with the upload
                            // parameters for task, school and subject.
                            ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                            + "?taskId=" + fileInfo.guid
                            + "&guid=" + fileInfo.guid
                            + "&online=" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strHistorychkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strHistoryRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + UploadthirdParameter.sendTaskNo
                            + "^school=" + UploadthirdParameter.sendSchoolID
                            + "^subject=" + UploadthirdParameter.sendSubjectID);
                        }
                    }
                    else if (iszhixue)
                    {
                        ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                            + "?taskId=" + fileInfo.guid
                            + "&guid=" + fileInfo.guid
                            + "&online=" + OCRClientV3_Setting.GetInstance().sUploadControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strUploadchkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strUploadRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + UploadthirdParameter.sendTaskNo
                            + "^school=" + UploadthirdParameter.sendSchoolID
                            + "^subject=" + UploadthirdParameter.sendSubjectID);
                    }
                    else
                    {
                        ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                            + "?guid=" + fileInfo.guid + "&online=" + OCRClientV3_Setting.GetInstance().sUploadControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strUploadchkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strUploadRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + UploadthirdParameter.sendTaskNo
                            + "^school=" + UploadthirdParameter.sendSchoolID
                            + "^subject=" + UploadthirdParameter.sendSubjectID);
                    }
                    LocalLog.GetInstance().Info("sUploadControlOnline：" + OCRClientV3_Setting.GetInstance().sUploadControlOnline);
                    break;
                case (int)eOCRClientVersion.history:
                    if (ThirdPage.ThirdPageType == "特殊答题卡")
                    {
                        ret = oUpload.Upload_Request(OCRClientV3_Setting.GetInstance().serverUrlThird
                            + "?guid=" + fileInfo.guid + "&online=" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strHistorychkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strHistoryRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + HistorythirdParameter.sendTaskNo
                            + "^school=" + HistorythirdParameter.sendSchoolID
                            + "^subject=" + HistorythirdParameter.sendSubjectID, fileInfo.filePath, Path.GetFileName(fileInfo.filePath));
                    }
                    else if (HistorythirdParameter.ThirdPageValue)
                    {
                        ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                        + "?taskId=" + fileInfo.guid
                        + "&guid=" + fileInfo.guid
                        + "&online=" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline
                        + "&userid=" + userId
                        + "&type=" + OCRClientV3_Global.strHistorychkBoxValueA3
                        + "&judgeright=" + OCRClientV3_Setting.GetInstance().strHistoryRightchkBox
                        + "&length=" + fileInfo.size
                        + "&taskNumber=" + HistorythirdParameter.sendTaskNo
                        + "^school=" + HistorythirdParameter.sendSchoolID
                        + "^subject=" + HistorythirdParameter.sendSubjectID);
                    }
                    else if (iszhixue)
                    {
                        ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                            + "?taskId=" + fileInfo.guid
                            + "&guid=" + fileInfo.guid
                            + "&online=" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strHistorychkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strHistoryRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + HistorythirdParameter.sendTaskNo
                            + "^school=" + HistorythirdParameter.sendSchoolID
                            + "^subject=" + HistorythirdParameter.sendSubjectID);
                    }
                    else
                    {
                        ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                            + "?guid=" + fileInfo.guid + "&online=" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline
                            + "&userid=" + userId
                            + "&type=" + OCRClientV3_Global.strHistorychkBoxValueA3
                            + "&judgeright=" + OCRClientV3_Setting.GetInstance().strHistoryRightchkBox
                            + "&length=" + fileInfo.size
                            + "&taskNumber=" + HistorythirdParameter.sendTaskNo
                            + "^school=" + HistorythirdParameter.sendSchoolID
                            + "^subject=" + HistorythirdParameter.sendSubjectID);
                    }
                    LocalLog.GetInstance().Info("sHistoryControlOnline：" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline);
                    break;
                default:
                    {
                        // With an unknown mode, the tormelia request carries only taskId. The other
                        // request sends fixed zero values.
                        LocalLog.GetInstance().Info("OCRClientV3_Global.NMode无效");
                        if (iszhixue)
                        {
                            ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                            + "?taskId=" + fileInfo.guid);
                        }
                        else
                        {
                            ret = oUpload.post_ocrServer(OCRClientV3_Setting.GetInstance().serverUrl
                    + "?guid=" + fileInfo.guid + "&online=0&userid=" + userId + "&type=0&judgeright=0&length=0&taskNumber=0^school=0^subject=0");
                        }
                    }
                    break;
            }

            // The success row uses log.enddt and log.total as they stand at this point. The
            // "特殊答题卡" loop below writes another "上传完成" row after it has filled both.
            if (uploadAnswerCardData && ret == 1)          //上传成功
            {
                switch (OCRClientV3_Global.NMode)
                {
                    case (int)eOCRClientVersion.normal:
					 
                        SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "上传完成", ScanthirdParameter.sendTaskNo, ScanthirdParameter.sendSchoolID, ScanthirdParameter.sendSubjectID);
                        break;
                    case (int)eOCRClientVersion.upload:
                        SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "上传完成", UploadthirdParameter.sendTaskNo, UploadthirdParameter.sendSchoolID, UploadthirdParameter.sendSubjectID);
                        break;
                    case (int)eOCRClientVersion.history:
                        SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "上传完成", HistorythirdParameter.sendTaskNo, HistorythirdParameter.sendSchoolID, HistorythirdParameter.sendSubjectID);
                        break;
                }

            }
            else if (ret == 0)
            {
                // The message box blocks this worker thread until it is dismissed. The row is then
                // written as in Close: task, school and subject are "0" when third-party is off.
                MessageBox.Show("OCR Server Post error !\n请检查网络畅通后重新选择该文件上传", "提示");
                switch (OCRClientV3_Global.NMode)
                {
                    case (int)eOCRClientVersion.normal:
                        if (ScanthirdParameter.ThirdPageValue)
                        {
                            SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "重新上传", ScanthirdParameter.sendTaskNo, ScanthirdParameter.sendSchoolID, ScanthirdParameter.sendSubjectID);
                        }
                        else
                        {
                            SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "重新上传", "0", "0", "0");
                        }
                        break;
                    case (int)eOCRClientVersion.upload:
                        if (UploadthirdParameter.ThirdPageValue)
                        {
                            SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "重新上传", UploadthirdParameter.sendTaskNo, UploadthirdParameter.sendSchoolID, UploadthirdParameter.sendSubjectID);
                        }
                        else
                        {
                            SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "重新上传", "0", "0", "0");
                        }
                        break;
                    case (int)eOCRClientVersion.history:
                        if (HistorythirdParameter.ThirdPageValue)
                        {
                            SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "重新上传", HistorythirdParameter.sendTaskNo, HistorythirdParameter.sendSchoolID, HistorythirdParameter.sendSubjectID);
                        }
                        else
                        {
                            SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "重新上传", "0", "0", "0");
                        }
                        break;
                }
            }
            else                                                     //缺少参数
            {
                // Any other return code is stored as "缺少参数" with the upload-mode parameters,
                // whatever the current mode.
                SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "缺少参数", UploadthirdParameter.sendTaskNo, UploadthirdParameter.sendSchoolID, UploadthirdParameter.sendSubjectID);
            }
            
            //如果是特殊答题卡就进入循环
            if (ThirdPage.ThirdPageType == "特殊答题卡")
            {
                // Only a successful request starts the polling loop. Any other ret marks the entry
                // "失败" through SetPercent, which keeps it in the queue.
                if (ret == 1)
                {

                    // Each pass reads the progress of the transfer that Upload_Request started and
                    // either fails, finishes or reports progress, then sleeps one second.
                    bool bContinue = true;
                    while (bContinue)
                    {
                        //取进度
                        double percent = oUpload.GetPercent();

                        // Progress is pushed straight to the shared handler only for the entry
                        // that Add flagged as the newest scan, and only while UploadClass.ifilelen
                        // is zero or negative.
                        if ((fileInfo.tellUploadPercent)&&(UploadClass.ifilelen <= 0))
                        {
                            OCRClientV3_Global.ehUploadPercent(percent, null);
                        }

                        //异常
                        if (percent < 0)
                        {
                            // A negative percent is treated as a failure: the entry is marked "失败"
                            // and the method returns without a log post.
                            SetPercent(fileInfo.guid, "失败", -1);
                            return;
                        }
                       
                        //结束
                        if (percent >= 1)
                        {
                            // At 100% the remote length at StrPdfurl is fetched. A result of -1 is
                            // logged as a dropped connection, and the method returns before
                            // reporting completion, so the entry stays queued.
                            int fileLength;
                            if (isThirdPage || ThirdPage.ThirdPageType == "特殊答题卡")
                            {
                                fileLength = OCRClientV3_Global.GetFileLen(OCRClientV3_Global.StrPdfurl);
                            }
                            else
                            {
                                fileLength = OCRClientV3_Global.GetFileLen(OCRClientV3_Global.StrPdfurl);
                            }
                            if (fileLength == -1)
                            {
                                LocalLog.GetInstance().Info("文件上传过程中网络断开连接：" + fileInfo.guid);
                                return;
                            }

                            // The end time comes from the same sources as the start time above.
                            if (isThirdPage || ThirdPage.ThirdPageType == "特殊答题卡")
                            {
                                fileInfo.log.enddt = OCRClientV3_Global.GetTime(OCRClientV3_Setting.GetInstance().serverUrlThird + "?gettime=");
                            }
                            else
                            {
                                if (iszhixue)
                                {
                                    fileInfo.log.enddt = DateTime.Now.ToString("yyyyMMddHHmmss");
                                }
                                else
                                {
                                    string strTime = OCRClientV3_Global.GetTime(OCRClientV3_Setting.GetInstance().serverUrl + "?gettime=");
                                    fileInfo.log.enddt = strTime;
                                }                                
                            }

                            //返回完成
                            SetPercent(fileInfo.guid, "上传完成", 1);
                            // SetPercent has just removed the entry from the queue; the return
                            // below ends the loop in any case.
                            bContinue = false;

                            //自动日志上传
                            OCRClientV3_Global.CheckPDF(fileInfo.filePath);
                            // log.total is read from the global iUploadPdfNum right after CheckPDF
                            // runs on this file. It feeds both the history row and the log post.
                            fileInfo.log.total = OCRClientV3_Global.iUploadPdfNum.ToString();

                            switch (OCRClientV3_Global.NMode)
                            {
                                case (int)eOCRClientVersion.normal:
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "上传完成", ScanthirdParameter.sendTaskNo, ScanthirdParameter.sendSchoolID, ScanthirdParameter.sendSubjectID);
                                    break;
                                case (int)eOCRClientVersion.upload:
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "上传完成", UploadthirdParameter.sendTaskNo, UploadthirdParameter.sendSchoolID, UploadthirdParameter.sendSubjectID);
                                    break;
                                case (int)eOCRClientVersion.history:
                                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, fileInfo.log.enddt, fileInfo.type, fileInfo.guid, fileInfo.filePath, fileInfo.log.total, fileInfo.size.ToString(), "上传完成", HistorythirdParameter.sendTaskNo, HistorythirdParameter.sendSchoolID, HistorythirdParameter.sendSubjectID);
                                    break;
                            }


                            //速度清零
                            OCRClientV3_Global.StrNetUploadSpeed1 = "0";
                            // The shared speed, size and re-upload globals are zeroed once this
                            // transfer ends, before the log is posted.
                            OCRClientV3_Global.StrNetUploadSpeed2 = "0";
                            OCRClientV3_Global.iFileSizeByte = 0;
                            OCRClientV3_Global.iFileNewSize = 0;
                            UploadControl.IfileSize = 0;
                            TabScanUploadControl.ifileSize = 0;
                            TabScanUploadControl.ibytesSentSpeed = 0;
                            OCRClientV3_Global.bReUpload = false;

                            //上传答题详情
                            HttpLog(fileInfo.log);
                            LocalLog.GetInstance().Info("sScanControlOnline：" + OCRClientV3_Setting.GetInstance().sScanControlOnline);
                            LocalLog.GetInstance().Info("sUploadControlOnline：" + OCRClientV3_Setting.GetInstance().sUploadControlOnline);
                            LocalLog.GetInstance().Info("sHistoryControlOnline：" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline);
                            return;
                        }
                        else
                        {
                            //返回进度
                            bool bFlag = SetPercent(fileInfo.guid, "上传中", percent);

                            //如果文件列表中有项目被删除，就不需要再处理
                            if (bFlag == false)
                            {
                                // SetPercent returns false once Close, CloseAll or CloseSuccess
                                // has removed the guid. The request object is then closed and
                                // polling stops.
                                oUpload.Close();
                                return;
                            }
                        }
                        // Polls once a second, the same interval as the Process loop.
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    // A failed request leaves the entry queued with status "失败". Process only
                    // starts "未开始" entries, so it does not retry this one.
                    SetPercent(fileInfo.guid, "失败", -1);
                    return;
                }
            }
            else
            {
                // On this path the file already reached OSS before SetPercent started this thread.
                // The counters are reset and the log is posted whatever ret was.
                OCRClientV3_Global.StrNetUploadSpeed1 = "0";
                OCRClientV3_Global.StrNetUploadSpeed2 = "0";
                OCRClientV3_Global.iFileSizeByte = 0;
                OCRClientV3_Global.iFileNewSize = 0;
                UploadControl.IfileSize = 0;
                TabScanUploadControl.ifileSize = 0;
                TabScanUploadControl.ibytesSentSpeed = 0;
                OCRClientV3_Global.bReUpload = false;

                //上传答题详情
                HttpLog(fileInfo.log);
                LocalLog.GetInstance().Info("sScanControlOnline：" + OCRClientV3_Setting.GetInstance().sScanControlOnline);
                LocalLog.GetInstance().Info("sUploadControlOnline：" + OCRClientV3_Setting.GetInstance().sUploadControlOnline);
                LocalLog.GetInstance().Info("sHistoryControlOnline：" + OCRClientV3_Setting.GetInstance().sHistoryControlOnline);
            }           
        }


        /// <summary>
        /// Called once a second by the loop thread. Under the lock, it starts a worker for each
        /// entry still in "未开始": first all "扫描答题卡" entries, then the rest, so scans start first
        /// within one pass. Setting "上传中" before the thread starts keeps the next pass from
        /// starting the same entry twice.
        /// </summary>
        public void Process()
        {           
            lock (listFileLock)
            {
                //队列为空初始化线程管理
                if (listFileInfo.Count == 0)
                {
                    // With nothing queued, the thread list is reset, so it does not grow from one
                    // batch to the next.
                    uploadThList.Clear();
                }

                //阿里云上传初始化
                for (int i = 0; i < listFileInfo.Count; i++)
                {
                    // Entries are read by index while the lock is held, so Add and Close cannot
                    // change the list during either pass.
                    tagFileInfo fileInfo = listFileInfo[i];

                    // Only an exact "未开始" status starts a worker. Entries in "上传中", "失败" or any
                    // other state are skipped.
                    if (fileInfo.status == "未开始" && fileInfo.type == "扫描答题卡")
                    {
                        //状态修改 线程启动
                        listFileInfo[i].status = "上传中";
                   
                        //启动一个新线程
                        if (ThirdPage.ThirdPageType == "特殊答题卡")
                        {
                            // For "特殊答题卡", the request and progress polling run in
                            // Thread_OneFile_Upload, and the thread is not added to uploadThList.
                            Thread th = new Thread(new ParameterizedThreadStart(Thread_UploadWindowsServer));
                            th.Start(fileInfo);
                        }
                        else
                        {
                            //线程管理队列
                            OssUpload oossUpload = new OssUpload();
                            // The OSS worker reports through this callback into SetPercent. On
                            // "上传完成", SetPercent starts the thread that notifies the OCR server.
                            oossUpload.callBack = new ThreadCallBackDelegate(ThreadCallBack);               
                            Thread th = new Thread(new ParameterizedThreadStart(oossUpload.initOss));
                            th.Start(fileInfo);

                            // Recorded by guid so that Close can abort this thread.
                            OssUploadInfo oss = new OssUploadInfo();
                            oss.guid = fileInfo.guid;
                            oss.uploadTh = th;
                            uploadThList.Add(oss);
                        }
                    }
                }

                //其他上传
                for (int i = 0; i < listFileInfo.Count;i++)					 
                {
					// Second pass, for every type other than "扫描答题卡", such as the "上传PDF" entries
					// that CloseSuccess requeues.
					tagFileInfo fileInfo = listFileInfo[i];
					
                    if (fileInfo.status == "未开始" && fileInfo.type != "扫描答题卡"                       
                       )
                    {
                        //状态修改 线程启动
                        listFileInfo[i].status = "上传中";
                        
                        //启动一个新线程
                        if (ThirdPage.ThirdPageType == "特殊答题卡")
                        {
                            Thread th = new Thread(new ParameterizedThreadStart(Thread_UploadWindowsServer));
                            th.Start(fileInfo);
                        }
                        else
                        {
                            //线程管理队列
                            OssUpload oossUpload = new OssUpload();
                            oossUpload.callBack = new ThreadCallBackDelegate(ThreadCallBack);
                            Thread th = new Thread(new ParameterizedThreadStart(oossUpload.initOss));
                            th.Start(fileInfo);

                            OssUploadInfo oss = new OssUploadInfo();
                            oss.guid = fileInfo.guid;
                            oss.uploadTh = th;
                            uploadThList.Add(oss);
                        }
                        LocalLog.GetInstance().Info("----------new Thread(new ParameterizedThreadStart(Thread_OneFile_Upload))---------");
                    }
                }
            }
        }

        /// <summary>
        /// Adapter with the ThreadCallBackDelegate signature; the boolean that SetPercent returns
        /// is dropped.
        /// </summary>
        private void ThreadCallBack(string guid, string status, double percent, double speed)
        {
            SetPercent(guid, status, percent, speed);
        }

        #region 日志上报
        //url编码
        public string UrlEncode(String str)
        {
            StringBuilder result = new StringBuilder();
            // Every UTF-8 byte is percent-encoded, letters and digits included, in lowercase hex.
            // For example, "{" (byte 123) becomes "%7b".
            byte[] byts = System.Text.Encoding.UTF8.GetBytes(str);

            for (int i = 0; i < byts.Length; i++)
            {
                result.Append("%" + Convert.ToString(byts[i],16));  
            }

            return result.ToString();
        }
        //日志上传
        private bool HttpUpdateLog(string strResquestJson)
        {
            // Posts the encoded log to logUrl and returns true only when the response body is
            // non-empty. Any exception, including the WebException that GetResponse throws on an
            // HTTP error status, is written to the local log and returns false.
            try
            {
                //获取请求对象
                HttpWebRequest HttpRuquest = (HttpWebRequest)HttpWebRequest.Create(OCRClientV3_Setting.GetInstance().logUrl);
                // With the proxy option on, the system default proxy is used with the configured
                // user, key and domain. Otherwise the proxy is set to null so the request goes
                // direct.
                if (OCRClientV3_Global.blProxyValue)
                {
                    WebProxy myProxy = WebProxy.GetDefaultProxy();
                    myProxy.Credentials = new NetworkCredential(OCRClientV3_Global.strProUserID, OCRClientV3_Global.strProUserKey, OCRClientV3_Global.strProDomain);
                    HttpRuquest.Proxy = myProxy;
                    HttpRuquest.UseDefaultCredentials = true;
                }
                else
                {
                    HttpRuquest.Proxy = null;  //无代理
                }

                HttpRuquest.ContentType = "application/json";
                HttpRuquest.Method = "POST";
                // KeepAlive off closes the connection after this single request.
                HttpRuquest.KeepAlive = false;
                HttpRuquest.ProtocolVersion = HttpVersion.Version11;
                // The using block closes the request stream, which has to happen before
                // GetResponse sends the request.
                using (StreamWriter sw = new StreamWriter(HttpRuquest.GetRequestStream()))
                {                    
                    sw.Write(strResquestJson);
                    sw.Flush();
                    sw.Close();
                }

                //Get Response
                HttpWebResponse HttpResponse = (HttpWebResponse)HttpRuquest.GetResponse();
                using (StreamReader reader = new StreamReader(HttpResponse.GetResponseStream()))
                {
                    String strResponseResult = reader.ReadToEnd();
                    // An empty body counts as a failed upload even when the HTTP status was a
                    // success.
                    if (strResponseResult == String.Empty)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Writes the guid, start time, end time and page count to the local log, then serializes
        /// the whole tagLog with Json.NET, percent-encodes it and posts it. The result is returned,
        /// but the callers here ignore it.
        /// </summary>
        private bool HttpLog(tagLog log)
        {
            LocalLog.GetInstance().Info("上传文件："+log.guid+"开始时间："+log.begindt+"结束时间："+log.enddt +"总页数: "+log.total);
            // Serialization takes the log after Thread_OneFile_Upload has filled begindt and, on
            // the "特殊答题卡" path, enddt and total.
            string strRequestJson = JsonConvert.SerializeObject(log);
            string strRequestTempt = UrlEncode(strRequestJson);
            return HttpUpdateLog(strRequestTempt);
        }
        #endregion

        /// <summary>
        /// Records a paused scan as "重新上传", with the current local time and type "扫描答题卡", so it can
        /// be resumed from history. The row's guid is OCRClientV3_Global.Guid. Task, school and
        /// subject come from the scan parameters when third-party is on; otherwise they are "0".
        /// </summary>
        public void PauseUpload(string guid, string filePath, string fileSize)
        {
            if (ScanthirdParameter.ThirdPageValue)
            {
                SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, DateTime.Now.ToString("yyyyMMddHHmmss"), "扫描答题卡", OCRClientV3_Global.Guid, filePath, "", fileSize, "重新上传", ScanthirdParameter.sendTaskNo, ScanthirdParameter.sendSchoolID, ScanthirdParameter.sendSubjectID);
            }
            else
            {
                SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, DateTime.Now.ToString("yyyyMMddHHmmss"), "扫描答题卡", OCRClientV3_Global.Guid, filePath, "", fileSize, "重新上传", "0", "0", "0");
            }
        }
    }
       
}
