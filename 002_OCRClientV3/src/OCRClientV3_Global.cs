/*
 * Keeps the client's process-wide state in public static fields that other classes read and write
 * directly, alongside shared helpers. Every request goes through CreateRequest, which applies the
 * proxy fields, and then HttpGet, which returns only the first line of the response.
 * HttpPageRequest, GetFileLen and GetTime build on HttpGet and turn its failures into log lines or
 * fallback values. HttpPageRequest fills ThirdPage's static tables or, for CheckExam, a task
 * number chosen by NMode. CheckPDF stores a PDF's page count and size in iUploadPdfNum and
 * iFileSizeByte.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using OCRClientV3.Communication;

namespace OCRClientV3
{
    /// <summary>
    /// 客户端模式，NMode的取值
    /// </summary>
    public enum eOCRClientVersion
    {
        normal = 1,
        upload = 2,
        history = 3
    }

    /// <summary>
    /// 全局变量与公共网络请求
    /// </summary>
    public static class OCRClientV3_Global
    {
        //本次运行的标识
        public static string processGuid = System.Guid.NewGuid().ToString().Replace("-", "");

        //界面广播
        public static EventHandler ehTabControlIndex;
        public static EventHandler ehPageIndex;
        public static EventHandler ehUploadPercent;
        public static EventHandler ehMessageBox;
        /// <summary>
        /// MiddleLayer subscribes here. These are plain delegate fields, not events, so code
        /// outside this class can invoke them as well as subscribe.
        /// </summary>
        public static EventHandler ehFormDarkClose;
        public static EventHandler ehInsert;

        //模式 1扫描 2上传 3历史记录
        public static int NMode = (int)eOCRClientVersion.normal;

        //扫描
        public static string ScanCount = "";
        public static string Guid = "";
        public static string PdfFilePath = "";
        public static string fiDeviceName = "";
        public static int iSaoMiaoYiType = 0;
        public static int iSaoMiaoSelValue = 0;
        public static bool bSaoMiaoYiContinue = true;
        public static bool bRorateNo = false;
        public static bool bProgressValue = false;

        //上传
        public static bool pause = false;
        public static bool bReUpload = false;
        public static bool bNoJumpPage = false;
        public static bool bViewMsgBox = true;
        public static int iUploadPdfNum = 0;
        public static long iFileSizeByte = 0;
        public static int iFileNewSize = 0;
        public static string StrPdfurl = "";
        public static string StrNetUploadSpeed1 = "0";
        public static string StrNetUploadSpeed2 = "0";
        public static string strScanchkBoxValueA3 = "0";
        public static string strUploadchkBoxValueA3 = "0";
        public static string strHistorychkBoxValueA3 = "0";

        //历史记录查看
        public static string strGuidValue = "";
        public static string pagetype = "";

        //用户
        public static string UserId = "";
        public static string UserName = "";

        //代理
        public static bool blProxyValue = false;
        public static string strProUserID = "";
        public static string strProUserKey = "";
        public static string strProDomain = "";

        //网卡
        public static int iNetCard1 = 0;
        public static int iNetCard2 = 0;
        public static bool iVirtualCard = false;

        /// <summary>
        /// 进度条与页数的颜色；冻结后可以跨线程使用
        /// </summary>
        public static System.Windows.Media.Brush Paint()
        {
            System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1E, 0x90, 0xFF));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// 显示半透明遮罩层，对话框关闭时由ehFormDarkClose关闭
        /// </summary>
        public static void ShowForm()
        {
            // Each call adds another maximized overlay that subscribes itself. One invocation of
            // ehFormDarkClose closes all overlays shown so far, because removing a handler during
            // an invocation does not change the list being invoked.
            MiddleLayer middle = new MiddleLayer() { WindowState = FormWindowState.Maximized };
            middle.Show();
        }

        /// <summary>
        /// 创建请求，按代理设置决定是否走代理
        /// </summary>
        internal static HttpWebRequest CreateRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // With the proxy flag set, the default proxy gets the stored user, key and domain as
            // credentials. UseDefaultCredentials applies to the target server, not to the proxy.
            if (blProxyValue)
            {
                WebProxy myProxy = WebProxy.GetDefaultProxy();
                myProxy.Credentials = new NetworkCredential(strProUserID, strProUserKey, strProDomain);
                request.Proxy = myProxy;
                request.UseDefaultCredentials = true;
            }
            else
            {
                // A null proxy makes the request connect directly, bypassing any system proxy.
                request.Proxy = null;
            }
            return request;
        }

        /// <summary>
        /// GET请求，返回第一行
        /// </summary>
        internal static string HttpGet(string url)
        {
            HttpWebRequest request = CreateRequest(url);
            request.Method = "GET";
            request.KeepAlive = false;
            // Timeout is in milliseconds, so 10 seconds for GetResponse. KeepAlive off closes the
            // connection after each request.
            request.Timeout = 10000;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                // ReadLine returns null for an empty body. Callers that Trim or deserialize the
                // result then throw and land in their own catch blocks.
                return reader.ReadLine();
            }
        }

        /// <summary>
        /// Reset drops the table's old rows and columns. Columns.Add with only a name creates
        /// string columns, so row numbers and ids are stored as text.
        /// </summary>
        private static void ResetTable(DataTable table, params string[] columns)
        {
            table.Reset();
            foreach (string column in columns)
            {
                table.Columns.Add(column);
            }
        }

        /// <summary>
        /// 第三方答题卡：请求省、学校、年级、考试信息填充ThirdPage的表，CheckExam取TaskNo
        /// </summary>
        public static void HttpPageRequest(string type, string url, string p1, string p2, string p3)
        {
            try
            {
                // An unknown type matches no case and does nothing. Each table branch resets its
                // tables before requesting, so a failed first request leaves them empty.
                switch (type)
                {
                    case "Province":
                        ResetTable(ThirdPage.DataTb_Province, "No", "regionId", "name");
                        ThirdPageInfoProvince province = JsonConvert.DeserializeObject<ThirdPageInfoProvince>(HttpGet(url));
                        foreach (ThirdPageInfoProvince.MesData item in province.data)
                        {
                            // No is the 1-based row position, Rows.Count before the add plus one,
                            // so the rows read 1, 2, 3.
                            ThirdPage.DataTb_Province.Rows.Add(ThirdPage.DataTb_Province.Rows.Count + 1, item.regionId, item.name);
                        }
                        break;
                    case "School":
                        ResetTable(ThirdPage.DataTb_School, "No", "schoolId", "schoolName");
                        // pages starts at 1 so the first page is always fetched, and each
                        // response's pages value then sets the loop bound. For example, pages "3"
                        // fetches pageNum 1, 2 and 3. An unparsable value sets pages to 0 and
                        // stops after the current page. url must already end with a query
                        // separator, since regionId is appended directly.
                        int pages = 1;
                        for (int pageNum = 1; pageNum <= pages; pageNum++)
                        {
                            ThirdPageInfoSchool school = JsonConvert.DeserializeObject<ThirdPageInfoSchool>(HttpGet(url + "regionId=" + p1 + "&pageNum=" + pageNum));
                            foreach (ThirdPageInfoSchool.Result item in school.data.result)
                            {
                                ThirdPage.DataTb_School.Rows.Add(ThirdPage.DataTb_School.Rows.Count + 1, item.schoolId, item.schoolName);
                            }
                            int.TryParse(school.data.pages, out pages);
                        }
                        break;
                    case "Grade":
                        ResetTable(ThirdPage.DataTb_Grade, "No", "gradeId", "gradeName");
                        ThirdPageInfoGrade grade = JsonConvert.DeserializeObject<ThirdPageInfoGrade>(HttpGet(url));
                        foreach (ThirdPageInfoGrade.MesData item in grade.data)
                        {
                            ThirdPage.DataTb_Grade.Rows.Add(ThirdPage.DataTb_Grade.Rows.Count + 1, item.gradeId, item.gradeName);
                        }
                        break;
                    case "Exam":
                        ResetTable(ThirdPage.DataTb_Exam, "No", "examNo", "examName");
                        // Subjects of all exams share one table. They are numbered across exams
                        // and tied to their exam by examNo.
                        ResetTable(ThirdPage.DataTb_Subject, "No", "examNo", "paperId", "subjectCode", "subjectName");
                        ThirdPageInfoExam exam = JsonConvert.DeserializeObject<ThirdPageInfoExam>(HttpGet(url));
                        foreach (ThirdPageInfoExam.MesData item in exam.data)
                        {
                            ThirdPage.DataTb_Exam.Rows.Add(ThirdPage.DataTb_Exam.Rows.Count + 1, item.examNo, item.examName);
                            foreach (ThirdPageInfoExam.MesData.ExamInfo subject in item.subjects)
                            {
                                ThirdPage.DataTb_Subject.Rows.Add(ThirdPage.DataTb_Subject.Rows.Count + 1, item.examNo, subject.paperId, subject.subjectCode, subject.subjectName);
                            }
                        }
                        break;
                    case "CheckExam":
                        ThirdPageCheckExam check = JsonConvert.DeserializeObject<ThirdPageCheckExam>(HttpGet(url));
                        // A task number is taken only when status is 0 and both data and taskNo
                        // are present. In history mode it passes this check but is stored nowhere.
                        if (check.status == 0 && check.data != null && check.data.taskNo != null)
                        {
                            if (NMode == (int)eOCRClientVersion.normal)
                            {
                                ScanthirdParameter.sendTaskNo = check.data.taskNo;
                            }
                            else if (NMode == (int)eOCRClientVersion.upload)
                            {
                                UploadthirdParameter.sendTaskNo = check.data.taskNo;
                            }
                        }
                        else
                        {
                            LocalLog.GetInstance().Info("CheckExam未获取到TaskNo：" + check.msg);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Request, JSON and null-data failures of every type end here. The type and url
                // are logged, and the caller gets no error.
                LocalLog.GetInstance().Info("第三方接口请求失败(" + type + ")：" + url + " " + ex.ToString());
            }
        }

        /// <summary>
        /// 读取PDF的页数与大小
        /// </summary>
        public static bool CheckPDF(string path)
        {
            try
            {
                // If the PDF cannot be opened, neither global changes and false is returned. The
                // page count is written before the file size is read.
                PdfReader reader = new PdfReader(path);
                iUploadPdfNum = reader.NumberOfPages;
                reader.Close();
                iFileSizeByte = new FileInfo(path).Length;
                return true;
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info("读取PDF失败：" + path + " " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 服务器上该上传地址已有的字节数，失败返回-1
        /// </summary>
        public static int GetFileLen(string url)
        {
            try
            {
                // url must already carry a query string, since the flag is added with &. No
                // response, an empty body, non-numeric text or a value beyond int range all return
                // -1, which differs from a real length of 0.
                return int.Parse(HttpGet(url + "&getfilelen=").Trim());
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info("获取服务器文件长度失败：" + ex.ToString());
                return -1;
            }
        }

        /// <summary>
        /// 服务器时间yyyyMMddHHmmss，取不到时用本地时间
        /// </summary>
        public static string GetTime(string url)
        {
            try
            {
                string strTime = HttpGet(url).Trim();
                DateTime time;
                // The trimmed server text is returned only if it parses exactly as year-to-second
                // digits under the invariant culture. Otherwise, or on a request error, the local
                // clock is formatted the same way.
                if (DateTime.TryParseExact(strTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    return strTime;
                }
                LocalLog.GetInstance().Info("服务器时间格式错误：" + strTime);
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info("获取服务器时间失败：" + ex.ToString());
            }
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// 名称或类型含name的网卡个数
        /// </summary>
        public static int InitNetworkInterface(string name)
        {
            try
            {
                // Contains is case-sensitive and ordinal. Matching the enum name lets a value such
                // as Ethernet or Wireless80211 count every interface of that type, and each
                // interface counts once even if several fields match. A failure to enumerate
                // returns 0.
                return NetworkInterface.GetAllNetworkInterfaces().Count(n => n.Name.Contains(name) || n.Description.Contains(name) || n.NetworkInterfaceType.ToString().Contains(name));
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info(ex.ToString());
                return 0;
            }
        }
    }
}
