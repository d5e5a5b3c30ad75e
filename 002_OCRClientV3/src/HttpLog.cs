/*
 * Sends client log records to a remote endpoint. A private record type is filled with a status
 * code and a few fields, serialized to JSON with Newtonsoft, percent-encoded byte by byte, and
 * posted by HttpUpdateLog to the errorUrl held by the settings singleton. StartTask posts status
 * "0" with a task guid, and AppError posts status "2" with an error text. Proxy use and its
 * credentials are read from OCRClientV3_Global at the moment of each call. Every failure is
 * swallowed, so logging never throws to the caller.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Data.SQLite;
using System.Data;
using Saraff.Twain;
using System.Windows.Controls;
namespace OCRClientV3
{
    public sealed class HttpLog
    {
        /// <summary>
        /// JsonConvert serializes this type as it stands. Under Newtonsoft's default settings,
        /// fields left unset are written as JSON null, so every message carries all eleven keys.
        /// </summary>
        private sealed class tagLog
        {
            public String status;
            public String guid;
            public String suanfaReturn;
            public String erweima;
            public String xuehao;
            public String yema;
            public String lujing;
            public String error;
            public String errorString;
            public String totalInfo;

            /// <summary>
            /// This is the only field with a default, so every record is tagged "client" without
            /// callers having to set it.
            /// </summary>
            public String source = "client";
        }
        /// <summary>
        /// The singleton is created eagerly, and the private constructor prevents any other
        /// instance.
        /// </summary>
        private static readonly HttpLog instance = new HttpLog();
        private HttpLog()
        {
        }

        public static HttpLog GetInstance()
        {
            return instance;
        }
        //操作流程log
        //扫描开始
        public void StartTask(String guid)
        {

            tagLog log = new tagLog();
            log.status = "0";
            log.guid = guid;
            String jsonLog = JsonConvert.SerializeObject(log);
            String strParam = UrlEncode(jsonLog);
            HttpUpdateLog(strParam);
        }

        //程序严重错误log
        public void AppError(String strError)
        {
            tagLog log = new tagLog();
            log.status = "2";
            log.errorString = strError;
            String jsonLog = JsonConvert.SerializeObject(log);
            String strParam = UrlEncode(jsonLog);
            HttpUpdateLog(strParam);
        }

        /// <summary>
        /// Blocks the calling thread until the server answers or the request fails. It returns true
        /// only when the response body is non-empty. Any exception yields false, including network
        /// errors and the error HTTP statuses that GetResponse raises as WebException. Both public
        /// callers discard the result.
        /// </summary>
        private static bool HttpUpdateLog(String strResquestJson)
        {
            //创建请求
            try
            {
                HttpWebRequest request = WebRequest.Create(OCRClientV3_Setting.GetInstance().errorUrl) as HttpWebRequest;
                //代理认证 
                if (OCRClientV3_Global.blProxyValue == true)
                {
                    // When the proxy flag is on, the system default proxy is used with the
                    // configured user, key and domain as its credentials.
                    WebProxy proxy = System.Net.WebProxy.GetDefaultProxy();
                    proxy.Credentials = new System.Net.NetworkCredential(OCRClientV3_Global.strProUserID, OCRClientV3_Global.strProUserKey, OCRClientV3_Global.strProDomain);
                    request.Proxy = proxy;
                    request.UseDefaultCredentials = true;
                }
                else
                {
                    //不使用代理
                    request.Proxy = null;
                }
                //配置body
                request.ContentType = "application/json";
                request.Method = "POST";
                // With keep-alive off, each post opens a fresh connection instead of reusing one.
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(strResquestJson);
                    writer.Flush();
                    writer.Close();
                }
                //发送请求
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                //读取返回包
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    String strResponse = reader.ReadToEnd();
                    if (strResponse == String.Empty)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Turns every UTF-8 byte, letters and digits included, into % followed by its lowercase
        /// hex digits. For example, "A" (byte 65) becomes "%41", and "é" (bytes 195, 169) becomes
        /// "%c3%a9".
        /// </summary>
        public static String UrlEncode(String str)
        {
            StringBuilder sb = new StringBuilder();
            byte[] byStr = System.Text.Encoding.UTF8.GetBytes(str); //默认是System.Text.Encoding.Default.GetBytes(str) 
            for (int i = 0; i < byStr.Length; i++)
            {
                sb.Append(@"%" + Convert.ToString(byStr[i], 16));
            }

            return (sb.ToString());
        }
    }
}
