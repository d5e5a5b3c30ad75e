/*
 * Shows a borderless, half-opaque black form that subscribes to OCRClientV3_Global.ehFormDarkClose
 * and closes itself when that delegate is invoked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OCRClientV3.Communication
{
    /// <summary>
    /// 弹出对话框时的半透明黑色遮罩，对话框关闭时触发ehFormDarkClose将其关闭
    /// </summary>
    public class MiddleLayer : Form
    {
        public MiddleLayer()
        {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.Black;
            Opacity = 0.5;
            ShowInTaskbar = false;
            OCRClientV3_Global.ehFormDarkClose += ehFormDarkClose;
        }

        private void ehFormDarkClose(object sender, EventArgs e)
        {
            // Unsubscribing before Close keeps the static delegate from holding the closed form
            // and calling it again later.
            OCRClientV3_Global.ehFormDarkClose -= ehFormDarkClose;
            Close();
        }
    }
}
