/*
 * Shows one file's upload as a WPF row with its name, size in MB, speed, page count and a progress
 * bar. The constructor fills these from a tagFileInfo and queues UpdateNetworkInterface on the
 * dispatcher. UpdateText later refreshes them from a newer tagFileInfo. The close button cancels
 * the upload through GlobalUpload using the stored guid. Both page counts are computed as the
 * progress fraction times OCRClientV3_Global.iUploadPdfNum.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Globalization;
using Aliyun.OSS;
using Aliyun.OSS.Common;

namespace OCRClientV3
{
    public partial class UploadControl : UserControl
    {
        /// <summary>
        /// This key identifies the upload when it is cancelled through GlobalUpload.
        /// </summary>
        public readonly string _guid;
        private int _bytesSentSpeed;
        public static int IfileSize;
        private readonly string _strpfilePath;
        /// <summary>
        /// Fixed at construction, so UpdateNetworkInterface always shows the page count for the
        /// initial progress.
        /// </summary>
        private readonly double _percent;
        public double _speed;
        public double _lastPercent;
        private readonly string _fileName;
        public string endpoint;
        public string accessKeyId;
        public string accessKeySecret;
        public string securityToken;
        public string bucketName;
        public string objectName;
        public string checkpointDir;
        public UploadControl(tagFileInfo fileInfo)
        {
            InitializeComponent();
            _strpfilePath = fileInfo.filePath;
            _percent = fileInfo.percent;
            _lastPercent = fileInfo.lastPercent;
            _speed = fileInfo.speed;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(UpdateNetworkInterface));
            string fileName = System.IO.Path.GetFileNameWithoutExtension(fileInfo.filePath);
            // Names longer than 32 characters are cut to 32 and end in "....pdf". Shorter names
            // get ".pdf" whatever the real extension was. A null path yields just ".pdf".
            if (fileName != null && fileName.Length > 32)
            {
                fileName = fileName.Substring(0, 32) + "....pdf";
            }
            else
            {
                fileName = fileName + ".pdf";
            }
            _fileName = fileName;
            this.label_filePath.Content = fileName;
            this.label_status.Content = fileInfo.status;
            label_status.Visibility = Visibility.Hidden;
            // The progress fraction is multiplied by 100 to set the bar value.
            progressBar1.Value = fileInfo.percent * 100;

            progressBar1.Foreground = OCRClientV3_Global.Paint();

            // Bytes are converted to megabytes, rounded to two places and printed with the
            // invariant culture, so the separator is always a dot. Example: 5,767,168 bytes gives
            // "5.5MB".
            double sizeMb = fileInfo.size / 1024.0 / 1024;
            sizeMb = Math.Round(sizeMb, 2);
            string strSize = sizeMb.ToString(CultureInfo.InvariantCulture);
            this.label_fileSize.Content = strSize + "MB";
            _guid = fileInfo.guid;
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            // Cancellation goes through the shared upload manager by guid; the message box follows
            // the request to close.
            GlobalUpload.GetInstance().Close(_guid);
            MessageBox.Show("取消后的文件可在历史记录中查询", "提示");
        }

        public void UpdateText(tagFileInfo fileInfo)
        {
            string fileName = System.IO.Path.GetFileNameWithoutExtension(fileInfo.filePath);
            if (fileName != null && fileName.Length > 32)
            {
                fileName = fileName.Substring(0, 32) + "....pdf";
            }
            else
            {
                fileName = fileName + ".pdf";
            }
            this.label_filePath.Content = fileName;
            this.label_status.Content = fileInfo.status;
            label_status.Visibility = Visibility.Hidden;

            progressBar1.Foreground = OCRClientV3_Global.Paint();

            double sizeMb = fileInfo.size / 1024.0 / 1024;
            sizeMb = Math.Round(sizeMb, 2);
            string strSize = sizeMb.ToString(CultureInfo.InvariantCulture);
            this.label_fileSize.Content = strSize + "MB";
            OCRClientV3_Global.CheckPDF(_strpfilePath);
            // Speed is divided by 1000 and shown with two decimals; a speed of 2500 shows "2.50
            // KB/s".
            txtbox_speed.Text = (fileInfo.speed / 1000).ToString("F2") + " KB/s";
            // The fraction times the total page count is truncated to an integer. With 0.45 and 20
            // pages the text is "9/20页".
            int num = (int)(fileInfo.percent * OCRClientV3_Global.iUploadPdfNum);
            txtbox_PageNum.Text = num + "/" + OCRClientV3_Global.iUploadPdfNum + "页";
        }


        /// <summary>
        /// Runs once on the UI thread, queued from the constructor. Each call adds a random amount
        /// between 0 and 0.99 to the stored speed, which is shown divided by 1000 as in UpdateText.
        /// </summary>
        private void UpdateNetworkInterface()
        {
            try
            {
                OCRClientV3_Global.CheckPDF(_strpfilePath);
                Random ran = new Random();
                // Next(100) gives 0 to 99, so the speed grows by 0 to 0.99 per call.
                int value = ran.Next(100);
                var bite = (float)(value * 0.01);
                _speed += bite;
                txtbox_speed.Text = (_speed / 1000).ToString("F2") + " KB/s";
                int num = (int)((_percent) * OCRClientV3_Global.iUploadPdfNum);
                txtbox_PageNum.Text = num + "/" + OCRClientV3_Global.iUploadPdfNum + "页";
              
            }
            catch (Exception exp)
            {
                LocalLog.GetInstance().Info(exp.ToString());
            }

        }
    }
}
