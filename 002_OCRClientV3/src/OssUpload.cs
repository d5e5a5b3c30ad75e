/*
 * Uploads one file to OSS as the body of an upload thread. initOss takes the file's guid and path,
 * fetches temporary credentials from the token URL, then runs a resumable multipart upload.
 * Progress, failure and completion all go to callBack as the guid, a status text, a fraction and a
 * speed. When IsCancel recognises a cancel, the method returns without calling callBack.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using OCRClientV3;
using Aliyun.OSS;

namespace AliOss
{
    /// <summary>
    /// 上传线程，按guid登记，GlobalUpload.Close取消时中止
    /// </summary>
    public class OssUploadInfo
    {
        public string guid;
        public Thread uploadTh;
    }

    /// <summary>
    /// 取OSS临时凭证后断点续传一个文件，进度与结果通过callBack通知GlobalUpload
    /// </summary>
    public class OssUpload
    {
        /// <summary>
        /// Must be set before initOss runs, since it is called without a null check.
        /// </summary>
        public ThreadCallBackDelegate callBack;

        /// <summary>
        /// The parameter is object so the method fits a parameterized thread start. It must be a
        /// tagFileInfo.
        /// </summary>
        public void initOss(object obj)
        {
            tagFileInfo fileInfo = (tagFileInfo)obj;
            OssGetTokenInfo token = null;
            try
            {
                token = JsonConvert.DeserializeObject<OssGetTokenInfo>(OCRClientV3_Global.HttpGet(OCRClientV3_Setting.GetInstance().ossTokenUrl + "?guid=" + fileInfo.guid));
            }
            catch (Exception ex)
            {
                if (IsCancel(ex))
                {
                    LocalLog.GetInstance().Info("OSS上传已取消：" + fileInfo.guid);
                    return;
                }
                // A failed token request that is not a cancel is logged and falls through with
                // token still null. The check below then reports it as a server error.
                LocalLog.GetInstance().Info("获取OSS Token失败：" + fileInfo.guid + " " + ex.ToString());
            }
            if (token == null || token.status != 0 || token.data == null || token.data.credentials == null)
            {
                LocalLog.GetInstance().Info("OSS Token无效：" + fileInfo.guid);
                callBack(fileInfo.guid, "OSS Server error", 0, 0);
                return;
            }

            // startTime is taken after the token step, so the speed covers only the transfer.
            DateTime startTime = DateTime.Now;
            double speed = 0;
            try
            {
                OssGetTokenInfo.Credentials credentials = token.data.credentials;
                OssClient client = new OssClient(token.data.endpoint, credentials.AccessKeyId, credentials.AccessKeySecret, credentials.SecurityToken);
                UploadObjectRequest request = new UploadObjectRequest(token.data.bucketName, token.data.objectName, fileInfo.filePath);
                // Each part is 100 * 1024 = 102400 bytes.
                request.PartSize = 100 * 1024;
                request.StreamTransferProgress = (sender, args) =>
                {
                    double seconds = (DateTime.Now - startTime).TotalSeconds;
                    // Average bytes per second since startTime; for example, 512000 bytes after 2
                    // seconds gives 256000. The cast makes the fraction a floating-point division.
                    speed = seconds > 0 ? args.TransferredBytes / seconds : 0;
                    callBack(fileInfo.guid, "上传中", (double)args.TransferredBytes / args.TotalBytes, speed);
                };
                client.ResumableUploadObject(request);
            }
            catch (Exception ex)
            {
                if (IsCancel(ex))
                {
                    LocalLog.GetInstance().Info("OSS上传已取消：" + fileInfo.guid);
                    return;
                }
                LocalLog.GetInstance().Info("AliYun OSS ResumableUploadObject error：" + fileInfo.guid + " " + ex.ToString());
                callBack(fileInfo.guid, "OSS断开", 0, 0);
                return;
            }
            // Completion reports fraction 1 and the last speed computed, which is 0 if no progress
            // event fired.
            callBack(fileInfo.guid, "上传完成", 1, speed);
        }

        /// <summary>
        /// 取消(Thread.Abort)不算失败；Mono会把请求中的ThreadAbortException包在WebException里
        /// </summary>
        private static bool IsCancel(Exception ex)
        {
            // A pending abort sets AbortRequested on the current thread, which detects a cancel
            // even when the caught exception is of another type.
            if ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
            {
                return true;
            }
            // Otherwise the InnerException chain is walked to find a wrapped ThreadAbortException.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is ThreadAbortException)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
