/*
 * Appends timestamped lines to OCRClientV3.log in the application base directory and mirrors each
 * line to the server through HttpLog.AppError. The singleton opens the file once, seeks to its end
 * so earlier content is kept, and writes a startup line. Info and Error differ only in the prefix
 * of the remote copy.
 */
using System;
using System.Text;
using System.IO;
namespace OCRClientV3
{
    public sealed class LocalLog
    {
        private static readonly LocalLog instance =  new LocalLog();
        private static FileStream g_fileLog;
        private LocalLog()
        {
            g_fileLog = File.Open(AppDomain.CurrentDomain.BaseDirectory + "OCRClientV3.log",FileMode.OpenOrCreate,FileAccess.ReadWrite);
            g_fileLog.Seek(0, SeekOrigin.End);
            Info("-----------程序启动");
        }

        public static LocalLog GetInstance()
        {
            return instance;
        }

        public void Info(String strLog)
        {
            // Each line holds the process guid, the time as yyyyMMddHHmmss, the message and CRLF.
            // The flush puts the line on disk before the blocking HTTP post runs.
            byte[] info = Encoding.UTF8.GetBytes(OCRClientV3_Global.processGuid + " " + DateTime.Now.ToString("yyyyMMddHHmmss") + " " + strLog + "\r\n");
            g_fileLog.Write(info,0, info.Length);
            g_fileLog.Flush();
            HttpLog.GetInstance().AppError("Info: " + OCRClientV3_Global.processGuid + " " + DateTime.Now.ToString("yyyyMMddHHmmss") + " " + strLog);
        }

        public void Error(String strLog)
        {
            byte[] info = Encoding.UTF8.GetBytes(OCRClientV3_Global.processGuid + " " + DateTime.Now.ToString("yyyyMMddHHmmss") + " " + strLog + "\r\n");
            g_fileLog.Write(info, 0, info.Length);
            g_fileLog.Flush();
            HttpLog.GetInstance().AppError("Error: " + OCRClientV3_Global.processGuid + " " + DateTime.Now.ToString("yyyyMMddHHmmss") + " " + strLog);
        }
    }
}
