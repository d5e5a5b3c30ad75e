/*
 * Shows, for the upload identified by the global guid, which pages each student is missing,
 * fetched from a server when the window opens. The constructor queues Init on the dispatcher, and
 * Init sends a synchronous HTTP GET, reads a one-line JSON reply and deserializes it into the
 * private reply classes. For the third-party card page type, only the server's message is shown.
 * Otherwise each student entry is turned into a PageInfo2 display row in listView1, or an error
 * code is shown as a message box. The two copy buttons share one timer that briefly shows a hint
 * label.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Threading;

namespace OCRClientV3
{
    /// <summary>
    /// missPage.xaml 的交互逻辑
    /// </summary>
    public partial class MissPage : Window
    {
        public MissPage()
        {
            InitializeComponent();
            // Appends the guid to the button's text from the XAML, separated by a space.
            button_guid.Content = button_guid.Content + " " + OCRClientV3_Global.strGuidValue;
            // Queued rather than called directly, so Init runs on the UI thread after the
            // constructor has returned and the window exists.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(Init));
        }

        /// <summary>
        /// One timer shared by both copy buttons, used to hide the copy hint again.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Reply shape for the third-party card query; only msg is shown to the user.
        /// </summary>
        private class ThirdPageInfo
        {
            public string msg { get; set; }

            public int statusCode { get; set; }
        }

        /// <summary>
        /// Reply shape for the page-info query, matched to the JSON keys by property name when
        /// Json.NET deserializes it.
        /// </summary>
        private class PageInfo1
        {
            public string guid { get; set; }

            public bool success { get; set; }

            public List<StudentStatisticsList> studentStatisticsList { get; set; }

            public int errorCode { get; set; }

            public class StudentStatisticsList
            {
                public string taskNo { get; set; }
                public string taskName { get; set; }
                public string groupName { get; set; }
                public string studentname { get; set; }
                public string userAccount { get; set; }
                public List<int> uploadpageNOs { get; set; }
                public List<int> absentpageNOs { get; set; }
                public int totalPageCount { get; set; }
            }

        }

        /// <summary>
        /// One list row, with the absent pages and the page count already turned into display
        /// strings.
        /// </summary>
        private class PageInfo2
        {
            public string taskNo { get; set; }
            public string taskName { get; set; }
            public string groupName { get; set; }
            public string studentname { get; set; }
            public string userAccount { get; set; }
            public List<int> uploadpageNOs { get; set; }
            public string absentpageNOs { get; set; }

            public string totalPageCount { get; set; }

        }

        private void Init()
        {
            listView1.Items.Clear();

            try
            {
                string pagetype = OCRClientV3_Global.pagetype;

                // The third-party card type takes a separate endpoint and only gets a message box,
                // never list rows.
                if (pagetype == "第三方答题卡")
                {
                    string url = OCRClientV3_Setting.GetInstance().ThirdPageInfo + "guid=" + OCRClientV3_Global.strGuidValue;

                    HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(url);

                    // With the proxy option on, the system default proxy is used with the
                    // configured user, key and domain. Otherwise Proxy is set to null so the
                    // request goes direct.
                    if (OCRClientV3_Global.blProxyValue)
                    {
                        WebProxy myProxy = WebProxy.GetDefaultProxy();
                        myProxy.Credentials = new NetworkCredential(OCRClientV3_Global.strProUserID, OCRClientV3_Global.strProUserKey, OCRClientV3_Global.strProDomain);

                        myRequest.Proxy = myProxy;
                        myRequest.UseDefaultCredentials = true;
                    }
                    else
                        myRequest.Proxy=null;



                    myRequest.ContentType = "application/json";
                    myRequest.Method = "Get";
                    myRequest.KeepAlive = false;
                    myRequest.ProtocolVersion = HttpVersion.Version11;
                    // The request blocks the UI thread until a reply arrives or this 5000 ms
                    // timeout ends, and a timeout throws into the catch below.
                    myRequest.Timeout = 5000;

                    //GetResponse
                    WebResponse wResp = myRequest.GetResponse();
                    System.IO.Stream stream = wResp.GetResponseStream();
                    System.IO.StreamReader sr = new System.IO.StreamReader(stream);
                    // Only the first line of the body is read, so the server's JSON must arrive on
                    // a single line.
                    string res = sr.ReadLine();
                    sr.Close();
                    wResp.Close();
                    ThirdPageInfo thirdpageinfo = JsonConvert.DeserializeObject<ThirdPageInfo>(res);
                    MessageBox.Show(thirdpageinfo.msg);
                    return;
                }

                string url1 = OCRClientV3_Setting.GetInstance().PageInfo + "guid=" + OCRClientV3_Global.strGuidValue;

                HttpWebRequest myRequest1 = (HttpWebRequest)WebRequest.Create(url1);

                if (OCRClientV3_Global.blProxyValue)
                {
                    WebProxy myProxy = WebProxy.GetDefaultProxy();
                    myProxy.Credentials = new NetworkCredential(OCRClientV3_Global.strProUserID, OCRClientV3_Global.strProUserKey, OCRClientV3_Global.strProDomain);

                    myRequest1.Proxy = myProxy;
                    myRequest1.UseDefaultCredentials = true;
                }
                else
                    myRequest1.Proxy = null;


                myRequest1.ContentType = "application/json";
                myRequest1.Method = "Get";
                myRequest1.KeepAlive = false;
                myRequest1.ProtocolVersion = HttpVersion.Version11;
                myRequest1.Timeout = 5000;

                //GetResponse
                WebResponse wResp1 = myRequest1.GetResponse();
                System.IO.Stream stream1 = wResp1.GetResponseStream();
                System.IO.StreamReader sr1 = new System.IO.StreamReader(stream1);
                string res1 = sr1.ReadLine();
                sr1.Close();
                wResp1.Close();
                PageInfo1 pageinfo1 = JsonConvert.DeserializeObject<PageInfo1>(res1);

                // Rows are built only when success is true and errorCode is 0. Any other
                // combination that the branches below don't match leaves the list empty without a
                // message.
                if (pageinfo1.success &&  pageinfo1.errorCode == 0)
                {
                    ListViewItem newitem = new ListViewItem();

                    for (int i = 0; i < pageinfo1.studentStatisticsList.Count; i++)
                    {
                        PageInfo2 pageinfo = new PageInfo2();
                        newitem.Height = listView1.Height / 10;
                        pageinfo.taskName = pageinfo1.studentStatisticsList[i].taskName;
                        pageinfo.groupName = pageinfo1.studentStatisticsList[i].groupName;
                        pageinfo.studentname = pageinfo1.studentStatisticsList[i].studentname;
                        pageinfo.userAccount = pageinfo1.studentStatisticsList[i].userAccount;

                        // abc ends up equal to the number of absent page numbers.
                        int abc = 0;
                        if (pageinfo1.studentStatisticsList[i].absentpageNOs.Count != 0)
                        {
                            for (int k = 0; k < pageinfo1.studentStatisticsList[i].absentpageNOs.Count; k++)
                            {
                                abc++;
                            }
                        }
                        // The received count is total minus absent. For example, a total of 8 with
                        // absent pages [3,5] gives "6/8", and no absent pages gives "8/8".
                        pageinfo.totalPageCount = (pageinfo1.studentStatisticsList[i].totalPageCount - abc).ToString() + "/" + pageinfo1.studentStatisticsList[i].totalPageCount.ToString();

                        // An empty list shows "0". Otherwise the numbers are joined with commas
                        // and the trailing comma is trimmed, so [3,5] becomes "3,5".
                        if (pageinfo1.studentStatisticsList[i].absentpageNOs.Count == 0)
                        {
                            pageinfo.absentpageNOs = "0";
                        }
                        else
                        {
                            for (int j = 0; j < pageinfo1.studentStatisticsList[i].absentpageNOs.Count; j++)
                            {
                                pageinfo.absentpageNOs += pageinfo1.studentStatisticsList[i].absentpageNOs[j] + ",";
                            }
                            pageinfo.absentpageNOs = pageinfo.absentpageNOs.TrimEnd(',');
                        }
                        newitem.Content = pageinfo;
                        // The PageInfo2 object itself is added as the item, so the list view's
                        // columns read its properties.
                        listView1.Items.Add(pageinfo);
                    }
                }

                else if (!pageinfo1.success && pageinfo1.errorCode == 3)
                {
                    MessageBox.Show("文件正在处理中，请等待");
                }
                else if (!pageinfo1.success && pageinfo1.errorCode == 2)
                {
                    MessageBox.Show("本次上传文件的所有记录未识别");
                }
                else if (!pageinfo1.success && pageinfo1.errorCode == 1)
                {
                    MessageBox.Show("暂未收到这次上传的记录");
                }
                else if (!pageinfo1.success && pageinfo1.errorCode == 4)
                {
                    MessageBox.Show("服务器处理错误");
                }
            }
            catch(Exception e1)
            {
                // Any network, parse or null failure ends up here. The full exception is logged
                // together with the guid, and the user only sees a general error box.
                LocalLog.GetInstance().Info(e1.ToString()+ OCRClientV3_Global.strGuidValue + " 查询信息失败");
                MessageBox.Show("查询错误异常，请查看日志信息");
            }
        }

       
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Raises the shared close event with this window as the sender, after the window has
            // closed.
            OCRClientV3_Global.ehFormDarkClose.Invoke(this, null);
        }

        private void imageTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point mousePoint = e.GetPosition(image_top);
            // The check keeps dragging to presses inside the top image. DragMove throws
            // InvalidOperationException unless the left button is down.
            if (e.LeftButton == MouseButtonState.Pressed && (mousePoint.X >= 0 && mousePoint.X < image_top.ActualWidth && mousePoint.Y >= 0 && mousePoint.Y < image_top.ActualHeight))
            {
                this.DragMove();
            }
        }

        private void button_guid_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons copy the same guid and show the same hint.
            Clipboard.SetDataObject(OCRClientV3_Global.strGuidValue);
            LableShow();
        }

        private void button_copy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetDataObject(OCRClientV3_Global.strGuidValue);
            LableShow();
        }

        /// <summary>
        /// Shows the copy hint and starts a one-second timer, whose tick handler hides it again.
        /// </summary>
        private void LableShow()
        {
            label_TiShi.Visibility = Visibility.Visible;
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += new EventHandler(timerEventHandler);
            timer.Start();
        }

        public void timerEventHandler(object sender, EventArgs e)
        {
            // Stopping first makes the tick run once, so the hint disappears one second after it
            // is shown.
            timer.Stop();
            label_TiShi.Visibility = Visibility.Hidden;

        }
    }
}
