/*
 * Downloads an installer on a background thread while a caller polls GetPercent; the byte counters
 * and the failure flag are shared between the two threads under percentLock. When the download is
 * complete, the file is started and the whole process exits with code 0. Any error instead sets
 * the flag, which GetPercent reports as -1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace OCRClientV3
{
    /// <summary>
    /// 下载新版本安装程序，完成后启动它并退出本程序
    /// </summary>
    public sealed class Startup_Update
    {
        private static readonly Startup_Update instance = new Startup_Update();
        private readonly object percentLock = new object();
        private long received = 0;
        private long total = 0;
        private bool failed = false;

        private Startup_Update()
        {
        }

        public static Startup_Update GetInstance()
        {
            return instance;
        }

        public void Init(string super_url)
        {
            lock (percentLock)
            {
                // The counters are reset before the new thread starts, so a poll right after Init
                // shows no figures from an earlier run.
                received = 0;
                total = 0;
                failed = false;
            }
            Thread thread = new Thread(new ParameterizedThreadStart(Thread_Download));
            // A background thread does not keep the process alive if the rest of the program exits
            // first.
            thread.IsBackground = true;
            thread.Start(super_url);
        }

        /// <summary>
        /// 已下载比例0..1，失败时为-1
        /// </summary>
        public double GetPercent(ref string info)
        {
            lock (percentLock)
            {
                if (failed)
                {
                    info = "下载失败";
                    return -1;
                }
                info = "已下载 " + (received / 1024.0 / 1024).ToString("0.00") + "MB / " + (total / 1024.0 / 1024).ToString("0.00") + "MB";
                // ContentLength is -1 when the server sends no length, so total stays not positive
                // and the ratio stays 0. Example: 3 MB of 6 MB gives 0.5 and the text "已下载 3.00MB
                // / 6.00MB".
                return total > 0 ? (double)received / total : 0;
            }
        }

        private void Thread_Download(object obj)
        {
            string url = obj.ToString();
            try
            {
                string fileName = Path.GetFileName(new Uri(url).LocalPath);
                // The name is the last segment of the URL path; a path ending in '/' gives an
                // empty name and the fixed fallback. An existing file of that name in the temp
                // folder is overwritten.
                string filePath = Path.Combine(Path.GetTempPath(), fileName == "" ? "OCRClientV3Setup.exe" : fileName);
                HttpWebRequest request = OCRClientV3_Global.CreateRequest(url);
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    lock (percentLock)
                    {
                        total = response.ContentLength;
                    }
                    byte[] buffer = new byte[65536];
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, count);
                        lock (percentLock)
                        {
                            received += count;
                        }
                    }
                }
                // Read does not treat a stream that ends early as an error, so the byte count is
                // compared with the declared length here. The check is skipped when no length was
                // sent.
                if (total > 0 && received != total)
                {
                    throw new IOException("下载不完整：" + received + "/" + total);
                }
                LocalLog.GetInstance().Info("升级文件下载完成：" + filePath);
                // If starting the file throws, the catch below marks the download failed.
                // Otherwise Exit ends every thread of this process, the poller included.
                Process.Start(filePath);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info("下载升级文件失败：" + url + " " + ex.ToString());
                lock (percentLock)
                {
                    failed = true;
                }
            }
        }
    }
}
