/*
 * Downloads the JSON at the configured update URL and reads its version and url. It reports an
 * update only when that version is greater than the configured local one; any error is logged and
 * reported as no update, leaving super_url unchanged.
 */
using System;
using Newtonsoft.Json;

namespace OCRClientV3
{
    /// <summary>
    /// 启动时检查是否有新版本
    /// </summary>
    public sealed class Startup_CheckUpdate
    {
        private static readonly Startup_CheckUpdate instance = new Startup_CheckUpdate();

        private class VersionInfo
        {
            public string version { get; set; }
            public string url { get; set; }
        }

        private Startup_CheckUpdate()
        {
        }

        public static Startup_CheckUpdate GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 服务器版本比本地version新时返回true，super_url为新版本的下载地址；其他情况返回false
        /// </summary>
        public bool Init(ref string super_url)
        {
            try
            {
                VersionInfo info = JsonConvert.DeserializeObject<VersionInfo>(OCRClientV3_Global.HttpGet(OCRClientV3_Setting.GetInstance().updateUrl));
                // System.Version compares part by part as numbers, so "1.10" beats "1.9". A null,
                // one-part or non-numeric version throws and is caught below, as does a null
                // result from the JSON.
                if (new Version(info.version) > new Version(OCRClientV3_Setting.GetInstance().version))
                {
                    super_url = info.url;
                    return true;
                }
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info("检查更新失败：" + ex.ToString());
            }
            return false;
        }
    }
}
