/*
 * Collects a proxy user name, password and domain, stores them in shared global fields, and tests
 * them by sending one GET request through the default proxy with those credentials. On success it
 * sets the global proxy flag, calls the shared close handler and closes the window. On failure it
 * clears both the inputs and the global fields. The top image also serves as a handle for dragging
 * the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.IO;

namespace OCRClientV3
{
    /// <summary>
    /// NetProxy.xaml 的交互逻辑
    /// </summary>
    public partial class NetProxy : Window
    {
        public NetProxy()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks name, then password, then domain, and stops at the first empty one. The password
        /// is not trimmed, so a password made only of spaces passes.
        /// </summary>
        private void btn_yes_Click(object sender, RoutedEventArgs e)
        {
            if (this.textBox_Name.Text.Trim() == "")
            {
                ErrorMsg("用户名不能为空");
                return;
            }
            if (this.passwordBox1.Password == "")
            {
                ErrorMsg("密码不能为空");
                return;
            }
            if (this.textBox_Domain.Text.Trim() == "")
            {
                ErrorMsg("域名不能为空");
                return;
            }
            // These must be set before CheckProxy, which reads the credentials from the globals,
            // not from the controls.
            OCRClientV3_Global.strProUserID = this.textBox_Name.Text.Trim();
            OCRClientV3_Global.strProUserKey = this.passwordBox1.Password;
            OCRClientV3_Global.strProDomain = this.textBox_Domain.Text.Trim();
            if (CheckProxy())
            {
                OCRClientV3_Global.blProxyValue = true;
                OCRClientV3_Global.ehFormDarkClose(this, null);
                this.Close();
                return;
            }
            ErrorMsg("上网失败,请输入正确的用户信息");
            this.textBox_Name.Text = "";
            this.passwordBox1.Password = "";
            this.textBox_Domain.Text = "";
            // Rejected credentials are cleared so they do not stay in shared state.
            OCRClientV3_Global.strProUserID = "";
            OCRClientV3_Global.strProUserKey = "";
            OCRClientV3_Global.strProDomain = "";
        }
        /// <summary>
        /// Returns true only when the first line of the response body is exactly "OK". Any
        /// exception, including one thrown by GetResponse, is logged and gives false.
        /// </summary>
        private bool CheckProxy()
        {
            try
            {
                string remoteAddr = "http://ocr.example/ruok";
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(remoteAddr));
                WebProxy myProxy = WebProxy.GetDefaultProxy();
                myProxy.Credentials = new NetworkCredential(OCRClientV3_Global.strProUserID, OCRClientV3_Global.strProUserKey, OCRClientV3_Global.strProDomain);
                httpWebRequest.Proxy = myProxy;
                httpWebRequest.UseDefaultCredentials = true;
                httpWebRequest.Method = "GET";
                using (HttpWebResponse httpWebResponse = (System.Net.HttpWebResponse)httpWebRequest.GetResponse())
                using (Stream stream = httpWebResponse.GetResponseStream())
                using (StreamReader stmRead = new StreamReader(stream))
                {
                    // ReadLine returns null on an empty body, which does not equal "OK", so the
                    // result is false.
                    if (stmRead.ReadLine() == "OK")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LocalLog.GetInstance().Info(e.ToString());
                return false;
            }
        }
        private void button_Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing this way calls the same handler as success but leaves blProxyValue
            // unchanged.
            OCRClientV3_Global.ehFormDarkClose(this, null);
            this.Close();
        }
        private void ErrorMsg(string Msg)
        {
            this.label_ErrorMsg.Content = "提示 ：" + Msg;
        }
        private void image_Pic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            System.Windows.Point point = e.GetPosition(this.image_top);
            // For example, a press at (10, 5) on a 200x30 image starts a drag, while a press at
            // (250, 5) does not.
            if (e.LeftButton == MouseButtonState.Pressed && point.X >= 0.0 && point.X < this.image_top.ActualWidth && point.Y >= 0.0 && point.Y < this.image_top.ActualHeight)
            {
                DragMove();
            }
        }
    }
}
