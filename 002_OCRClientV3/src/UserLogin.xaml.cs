/*
 * Shows a login window that checks that a name and password were entered, posts them as JSON to
 * the login URL from the settings, and reads the JSON reply. When the proxy flag is set, the
 * request goes through the default proxy using the proxy credentials held in global state;
 * otherwise no proxy is used. On success it stores the returned cookie value and real name
 * globally, calls the global ehFormDarkClose handler, raises ChangeTextEvent and closes. Failures
 * show a message in the error label, and exceptions are written to the local log.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.IO;
using Newtonsoft.Json;

namespace OCRClientV3
{
    /// <summary>
    /// UserLogin.xaml 的交互逻辑
    /// </summary>
    public partial class UserLogin : Window
    {
        /// <summary>
        /// Subscribers are notified only after a successful login, once the global user id and name
        /// are set.
        /// </summary>
        public delegate void ChangeTextHandler();
        public event ChangeTextHandler ChangeTextEvent;
 
        public UserLogin()
        {
            this.InitializeComponent();
        }

        private void btn_yes_Click(object sender, RoutedEventArgs e)
        {
            #region 用户验证
            // A name of only spaces counts as empty, but the password is checked untrimmed, so a
            // password of spaces is accepted.
            if (txt_name.Text.Trim() == "")
            {
                ErrorMsg("用户名不能为空");
                return;
            }
            else if (passwordBox1.Password == "")
            {
                ErrorMsg("密码不能为空");
                return;
            }

            string UserName = txt_name.Text.Trim();
            string Password = passwordBox1.Password;

            try
            {
                // Produces a body such as {"userName":"a","password":"b"}, using the trimmed name.
                string strPost = JsonConvert.SerializeObject(new { userName = UserName, password = Password });
                // UTF-8 keeps any non-ASCII character in the name or password as it was typed.
                UTF8Encoding encoding = new UTF8Encoding();
                Byte[] bytes = encoding.GetBytes(strPost);


                string strUserLogin = OCRClientV3_Setting.GetInstance().UserLogin;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(strUserLogin));
                request.Method = "POST";
                if (OCRClientV3_Global.blProxyValue)
                {
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    proxy.Credentials = new NetworkCredential(OCRClientV3_Global.strProUserID, OCRClientV3_Global.strProUserKey, OCRClientV3_Global.strProDomain);
                    request.Proxy = proxy;
                    request.UseDefaultCredentials = true;
                }
                else
                {
                    request.Proxy = null;
                }
                request.ContentType = "application/json";
                // ContentLength is the UTF-8 byte count, not the character count; a two-character
                // Chinese name adds six bytes.
                request.ContentLength = bytes.Length;

                // The body has to be written and the stream closed before GetResponse sends the
                // request.
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Flush();
                requestStream.Close();

                HttpWebResponse rsp = (HttpWebResponse)request.GetResponse();
                Stream sResponse = rsp.GetResponseStream();
                StreamReader readerResult = new StreamReader(sResponse);
                // Only the first line of the reply is read, so the whole JSON is expected on one
                // line.
                string strResult = readerResult.ReadLine();
                readerResult.Close();
                rsp.Close();

                JsonInfo jsLoginState = JsonConvert.DeserializeObject<JsonInfo>(strResult);

                // Both the message text and a status of 0 must match for the login to count as
                // successful.
                if (jsLoginState.msg == "操作成功." && jsLoginState.status == 0)
                {
                    OCRClientV3_Global.ehFormDarkClose(this, null);
                    // COOKIE_VALUE arrives as an int and is kept as text in UserId.
                    OCRClientV3_Global.UserId = jsLoginState.data.COOKIE_VALUE.ToString();
                    OCRClientV3_Global.UserName = jsLoginState.data.REAL_NAME.ToString();
                    this.StrikeEvent();//触发事件
                    this.Close();
                }
                else
                {
                    // Any other reply clears both inputs so that the user types them again.
                    ErrorMsg("用户名或密码错误");
                    txt_name.Text = "";
                    passwordBox1.Password = "";
                }
            }
            catch (Exception ee)
            {
                // Network, parse or missing-data errors all end here; the user sees a generic
                // message and the full exception text goes to the log.
                ErrorMsg("其他错误，请查看日志信息");
                LocalLog.GetInstance().Info(ee.ToString());
            }
            #endregion
        }

        private void ErrorMsg(string Msg)
        {
            label_ErrorMsg.Content = "提示 ：" + Msg;
        }

        private void StrikeEvent()
        {
            // The null check covers the case where no handler has subscribed.
            if (ChangeTextEvent != null)
                ChangeTextEvent();
        }


        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            OCRClientV3_Global.ehFormDarkClose(this, null);
        }

        private void image_top_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point pp = e.GetPosition(image_top);
            // The window is dragged only while the left button is down on a point inside the top
            // image's bounds.
            if (e.LeftButton == MouseButtonState.Pressed && pp.X >= 0 && pp.X < image_top.ActualWidth && pp.Y >= 0 && pp.Y < image_top.ActualHeight)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Mirrors the login reply; data is filled only when the server sends it.
        /// </summary>
        public class JsonInfo
        {
            public string msg { get; set; }
            public int status { get; set; }
            public data data { get; set; }
        }
        public class data
        {
            public string COOKIE_DOMAIN { get; set; }
            public int COOKIE_VALUE { get; set; }
            public string COOKIE_NAME { get; set; }
            public string REAL_NAME { get; set; }

        }
    }
}
