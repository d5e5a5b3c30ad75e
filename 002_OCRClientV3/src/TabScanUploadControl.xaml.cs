/*
 * Shows a scanned PDF's upload progress and lets the user start, cancel or defer that upload, or
 * rescan. Upload progress arrives as a fraction on the global ehUploadPercent event and is stored
 * under percentLock. A 2-second timer later reads that value and queues two dispatcher jobs: one
 * computes the upload speed and page count, and the other moves the progress bar and handles
 * completion. ehPageIndex resets the panel to its ready-to-upload state. The buttons call
 * GlobalUpload to add, close or pause uploads and switch tabs through ehTabControlIndex.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Threading;
using System.Diagnostics;


using System.IO;
using System.Windows.Threading;
using iTextSharp.text;
using iTextSharp.text.pdf;



namespace OCRClientV3
{
    public partial class TabScanUploadControl : UserControl
    {
        /// <summary>
        /// Latest upload fraction from ehUploadPercent, where 1 means finished; it is read and
        /// written under percentLock.
        /// </summary>
        private double _percent;//扫描进度值
        /// <summary>
        /// Fraction seen on the previous timer tick, used as the baseline for the speed estimate;
        /// it is reset to 0 when an upload completes.
        /// </summary>
        private double _lastpercent;//扫描进度值
        /// <summary>
        /// Set by each progress report and cleared on completion, so the timer stays idle until an
        /// upload reports.
        /// </summary>
        bool scan_state = false;

        public static int ifileSize;
        public static int ibytesSentSpeed;

        /// <summary>
        /// Guards _percent and scan_state, which the event thread, the timer thread and the
        /// dispatcher thread all touch.
        /// </summary>
        private object percentLock = new object();
        private DateTime lastUpdateTime = DateTime.Now;
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);
        /// <summary>
        /// Its Elapsed handler runs on a thread-pool thread, so every control access from it goes
        /// through the Dispatcher.
        /// </summary>
        System.Timers.Timer percentTimer;

        public TabScanUploadControl()
        {
            InitializeComponent();

            // Both handlers stay subscribed to the static global events for the life of the
            // process.
            OCRClientV3_Global.ehPageIndex += new EventHandler(this.ehPageIndex);
            OCRClientV3_Global.ehUploadPercent += new EventHandler(this.ehUploadPercent);

            progressBar1.Foreground = OCRClientV3_Global.Paint();

            //每2秒钟刷新一次进度
            percentTimer = new System.Timers.Timer(2000);
            //到达时间的时候执行事件；
            percentTimer.Elapsed += new System.Timers.ElapsedEventHandler(ehUploadPercent_delegate);
            //设置是执行一次（false）还是一直执行(true)；
            percentTimer.AutoReset = true;
            //是否执行System.Timers.Timer.Elapsed事件；
            percentTimer.Enabled = true;
        }

        /// <summary>
        /// Opens the PDF with its associated application through the shell.
        /// </summary>
        private void button_chaKanPDF_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(OCRClientV3_Global.PdfFilePath);
            System.Diagnostics.Process.Start(psi);
        }

        #region "【数据扫描进度】"

        /// <summary>
        /// The caption is switched to "ready to upload" and the start button is shown, because this
        /// is called once scanning has produced the file.
        /// </summary>
        public void ehPageIndex(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                label_percent.Visibility = Visibility.Hidden;
                btn_upload.Visibility = Visibility.Visible;
                label5.Content="页,准备上传";
                label_guid.Content = OCRClientV3_Global.Guid;
                label_pageIndex.Content = OCRClientV3_Global.ScanCount.ToString();
                label_pageIndex.Foreground = OCRClientV3_Global.Paint();

                txtbox_speed.Text = "";
                txtbox_PageNum.Text = "";
            });
        }
        /// <summary>
        /// sender must be a boxed double. When bProgressValue was set by a rescan, the value is
        /// forced to 0 and the flag is consumed, so the first report after a rescan is ignored.
        /// </summary>
        private void ehUploadPercent(object sender, EventArgs e)
        {
            lock (percentLock)
            {
                if (OCRClientV3_Global.bProgressValue == true)
                {
                    _percent = 0;
                    OCRClientV3_Global.bProgressValue = false;
                }
                else
                {
                    _percent = (double)sender;
                }
                scan_state = true;
            }
        }

        /// <summary>
        /// Takes a snapshot under the lock, then does the UI work outside it so the dispatcher jobs
        /// never hold percentLock while they run.
        /// </summary>
        private void ehUploadPercent_delegate(object sender, EventArgs e)
        {
            double lPercent = 0;
            lock (percentLock)
            {
                if (scan_state == false)
                {
                    return;
                }
                lPercent = _percent;
                
                // A zero fraction means nothing to show, so the tick is skipped. This includes the
                // forced reset after a rescan.
                if (lPercent == 0)
                {
                    return;
                }
                lPercent = _percent;
            }
            // The speed update is queued at Normal priority, so it normally runs before the
            // Background-priority progress job below.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
             {
                 UpdateNetworkInterface();//网络速率函数
             });

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
             {

                 label_guid.Content = OCRClientV3_Global.Guid;
                 label_pageIndex.Content = OCRClientV3_Global.ScanCount.ToString();
                 label_pageIndex.Foreground = OCRClientV3_Global.Paint();
                 Console.WriteLine("_percent " + lPercent.ToString());
                
                // The fraction is scaled and truncated, e.g. 0.537 → 53 for the bar and the
                // percentage label.
                int nPercent = (Int32)(lPercent * 100);
                progressBar1.Value = nPercent;
                progressBar1.Foreground = OCRClientV3_Global.Paint();
                label_percent.Content = nPercent + "%";

                Console.WriteLine("nPercent " + nPercent.ToString());
                // Completion clears scan_state so later ticks stop, and zeroes _lastpercent for
                // the next upload's speed baseline.
                if (lPercent >= 1)
                {
                  
                      lock (percentLock)
                    {
                        scan_state = false;
                    }
                     _lastpercent = 0;
                    //上传完成----获取点击【取消上传】状态
                    if (OCRClientV3_Global.bNoJumpPage == true)
                    {
                        //重置状态
                        OCRClientV3_Global.bNoJumpPage = false;
                        button_quXiaoShangChuan.Content = "开始上传";
                        progressBar1.Value = 0;
                        label_percent.Content = "0%";
                        return;
                    }

                    // Unless a cancel set bNoJumpPage, a finished upload moves on by passing 3 to
                    // the tab-switch handler.
                    OCRClientV3_Global.ehTabControlIndex.Invoke(3, null);
                    button_quXiaoShangChuan.Content = "开始上传";
                    progressBar1.Value = 0;
                    label_percent.Content = "0%";
                }
            });
        }

        #endregion

        /// <summary>
        /// PauseUpload is given the file length from iTextSharp as a string, so the upload is
        /// recorded in history and can be resumed later; then the view returns to tab 0.
        /// </summary>
        private void button_jiXuSaoMiao_Click(object sender, RoutedEventArgs e)
        {
            PdfReader reader = new PdfReader(OCRClientV3_Global.PdfFilePath);
            long fileSizeBytes = reader.FileLength;
            reader.Close();
            GlobalUpload.GetInstance().PauseUpload(OCRClientV3_Global.Guid, OCRClientV3_Global.PdfFilePath, fileSizeBytes.ToString());
            
            System.Windows.MessageBox.Show("扫描文件已经保存在历史记录，GUID:" + OCRClientV3_Global.Guid, "提示");
            OCRClientV3_Global.ehTabControlIndex.Invoke(0, null);
            progressBar1.Value = 0;
            label_percent.Content = "0%";
        }

        private void button_quXiaoShangChuan_Click(object sender, RoutedEventArgs e)
        {
            // The button's caption holds the state: "开始上传" starts the upload and "取消上传" cancels
            // it.
            if (button_quXiaoShangChuan.Content.ToString() == "开始上传")
            {
                LocalLog.GetInstance().Info("扫描后，手动点击开始上传");
                btn_upload.Visibility = Visibility.Hidden;
                label_percent.Visibility = Visibility.Visible;
                label5.Content = "页,开始上传";
                button_quXiaoShangChuan.Content = "取消上传";
                txtbox_speed.Visibility = Visibility.Visible;
                txtbox_PageNum.Visibility = Visibility.Visible;

                GlobalUpload.GetInstance().Add(TwainWrapper.log, OCRClientV3_Global.Guid,OCRClientV3_Global.PdfFilePath,"扫描答题卡");

            }
            else if (button_quXiaoShangChuan.Content.ToString() == "取消上传")
            {
                LocalLog.GetInstance().Info("扫描后，手动点击取消上传");
                OCRClientV3_Global.bViewMsgBox = false;
                button_quXiaoShangChuan.Content = "开始上传";
                label5.Content = "页,准备上传";
                // Both the displayed GUID and the global GUID are closed, in case the label was
                // not refreshed since the GUID changed.
                GlobalUpload.GetInstance().Close(label_guid.Content.ToString());
                GlobalUpload.GetInstance().Close(OCRClientV3_Global.Guid);

                PdfReader reader = new PdfReader(OCRClientV3_Global.PdfFilePath);
                long fileSizeBytes = reader.FileLength;
                reader.Close();
              
                GlobalUpload.GetInstance().PauseUpload(OCRClientV3_Global.Guid, OCRClientV3_Global.PdfFilePath, fileSizeBytes.ToString());

                System.Windows.MessageBox.Show("取消后的文件可在历史记录中查询", "提示");
                OCRClientV3_Global.ehTabControlIndex.Invoke(0, null);
                progressBar1.Value = 0;
                label_percent.Content = "0%";

            }
        }

        #region--[1、获取网络上传速度]
           /// <summary>
           /// Speed is estimated from the change in the fraction over one 2-second tick. Any
           /// exception is logged, and the baseline is still advanced afterwards.
           /// </summary>
           private void UpdateNetworkInterface()
            {
                
                double lPercent = 0;
                lock (percentLock)
                {
                    lPercent = _percent;
                }
                try
                {
                    OCRClientV3_Global.CheckPDF(OCRClientV3_Global.PdfFilePath);
                    // Bytes sent are size × fraction delta, converted to KB and divided by the
                    // 2-second period: a 2,048,000-byte file going from 0.25 to 0.5 gives 512,000
                    // / 1024 / 2 = 250 KB/s. The absolute value is shown, because the fraction can
                    // drop.
                    ibytesSentSpeed = (int)((double)((OCRClientV3_Global.iFileSizeByte * lPercent - OCRClientV3_Global.iFileSizeByte * _lastpercent) / 1024.0 / 2.0));
                    txtbox_speed.Text = Math.Abs(ibytesSentSpeed) + " KB/s";
                    Console.WriteLine(" txtbox_test.Text" + txtbox_test.Text);

                    // A reported new size takes precedence and is used once. For example, 600/1000
                    // rounds to 0.60, and 0.60 × 12 pages gives 7.2, which truncates to 7; the
                    // size is then zeroed.
                    if (OCRClientV3_Global.iFileNewSize != 0)
                    {
                        decimal dPg = Math.Round((decimal)OCRClientV3_Global.iFileNewSize / (decimal)OCRClientV3_Global.iFileSizeByte, 2);
                        int page = (int)(dPg * OCRClientV3_Global.iUploadPdfNum);
                        txtbox_PageNum.Text = page + "/" + OCRClientV3_Global.iUploadPdfNum + "页";
                        OCRClientV3_Global.iFileNewSize = 0;
                    }

                    else
                    {
                        // With no measured progress the count shows 0. Otherwise the pages are the
                        // fraction × total, truncated.
                        if(ibytesSentSpeed==0)
                        {
                            txtbox_PageNum.Text = "0/"+ OCRClientV3_Global.iUploadPdfNum;
                        }
                        else
                        {
                            int page = (int)(lPercent * OCRClientV3_Global.iUploadPdfNum);
                            txtbox_PageNum.Text = page + "/" + OCRClientV3_Global.iUploadPdfNum + "页";
                        }
                    
                    }
                    Console.WriteLine(" txtbox_PageNum.Text" + txtbox_PageNum.Text);
                }
                catch (Exception ex)
                {
                   LocalLog.GetInstance().Info(ex.ToString());
                }

                // The fraction read at the top of this method becomes the baseline even if the try
                // failed.
                _lastpercent = lPercent;
            }

        #endregion

        /// <summary>
        /// Starts the upload the same way as the start branch of button_quXiaoShangChuan_Click,
        /// minus the log entry.
        /// </summary>
        private void btn_upload_Click(object sender, RoutedEventArgs e)
            {
                btn_upload.Visibility = Visibility.Hidden;
                label_percent.Visibility = Visibility.Visible;
                label5.Content="页,开始上传";
                button_quXiaoShangChuan.Content = "取消上传";
                txtbox_speed.Visibility = Visibility.Visible;
                txtbox_PageNum.Visibility = Visibility.Visible;
                GlobalUpload.GetInstance().Add(TwainWrapper.log, OCRClientV3_Global.Guid,OCRClientV3_Global.PdfFilePath,"扫描答题卡");
            }

        /// <summary>
        /// Deletes the current PDF and scan images, then rescans on a worker thread so the UI stays
        /// responsive.
        /// </summary>
        private void button_CXsaomiao_Click(object sender, RoutedEventArgs e)
        {
            File.Delete(OCRClientV3_Global.PdfFilePath);
    
            System.Windows.MessageBox.Show("扫描文件已删除,请重新扫描，GUID:" + OCRClientV3_Global.Guid, "提示");
            progressBar1.Value = 0;
            label_percent.Content = "0%";

            // Makes the next progress report read as 0, so the old upload's fraction cannot leak
            // into the new run.
            OCRClientV3_Global.bProgressValue = true;
            GlobalDirectory.GetInstance().ClearJpgDirectory();
            OCRClientV3_Global.ehTabControlIndex.Invoke(1, null);

            //开线程扫描
            Thread workerThread = new Thread(Thread_kaiShiSaoMiao);
            // The selected scanner index is passed boxed and unboxed as int in
            // Thread_kaiShiSaoMiao.
            workerThread.Start(OCRClientV3_Global.iSaoMiaoSelValue);
        }

        /// <summary>
        /// Any failure to create, select or run the scanner is reported with a message box and
        /// logged.
        /// </summary>
        private void Thread_kaiShiSaoMiao(Object obj)
        {
            try
            {
                int selValue = (int)obj;
                OCRClientV3_Global.bSaoMiaoYiContinue = true;

                TwainWrapper twainCapture = new TwainWrapper();
                twainCapture.SetSelectedIndex(selValue);

                try
                {
                    twainCapture.Acquire();
                }
                finally
                {
                    // Runs even if Acquire throws; the catch only reports and logs.
                    twainCapture.Dispose();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("获取扫描仪失败");
                LocalLog.GetInstance().Info(ex.ToString());
            }

        }
    }
}
