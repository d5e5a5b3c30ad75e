/*
 * Plain data holders: tagLog holds a guid, begin and end times and a total as strings, and each
 * tagFileInfo points to its tagLog and carries status and progress fields with starting values.
 */
using System;

namespace OCRClientV3
{
    /// <summary>
    /// 上传日志：开始、结束时间与总页数
    /// </summary>
    public class tagLog
    {
        public string guid;
        public string begindt;
        public string enddt;
        public string total;
    }

    /// <summary>
    /// 上传队列中的一个文件
    /// </summary>
    public class tagFileInfo
    {
        public tagLog log;
        public string guid;
        public string filePath;
        public long size;
        public string type;
        /// <summary>
        /// Set when the object is created, as local time in the 14-digit yyyyMMddHHmmss form that
        /// SQLiteWrapper.Insert also fills in.
        /// </summary>
        public string time = DateTime.Now.ToString("yyyyMMddHHmmss");
        public string status = "未开始";
        public double percent = 0;
        public double lastPercent = 0;
        public double speed = 0;
        //是否通知扫描界面上传进度
        public bool tellUploadPercent = false;

        public tagFileInfo(tagLog log, string guid, string filePath, long size, string type)
        {
            this.log = log;
            this.guid = guid;
            this.filePath = filePath;
            this.size = size;
            this.type = type;
        }
    }
}
