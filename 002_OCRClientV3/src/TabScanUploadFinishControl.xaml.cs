/*
 * Mirrors the current scan's GUID and page count on the upload-finished tab, refreshing them
 * whenever the global page-index or upload-percent events fire. Both handlers marshal their work
 * onto the Dispatcher because those events can come from other threads, and the back button passes
 * 0 to the tab-switch handler.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;


namespace OCRClientV3
{
    public partial class TabScanUploadFinishControl : UserControl
    {
        public TabScanUploadFinishControl()
        {
            InitializeComponent();

            // Subscriptions to the static global events last as long as the process.
            OCRClientV3_Global.ehUploadPercent += new EventHandler(this.ehUploadPercent);
            OCRClientV3_Global.ehPageIndex += new EventHandler(this.ehPageIndex);
        }

        #region "【按钮事件】"

        private void button_chaKanPDF_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(OCRClientV3_Global.PdfFilePath);
            System.Diagnostics.Process.Start(psi);
        }

        #endregion

        #region "【数据扫描进度】"

        public void ehPageIndex(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                label_guid.Content = OCRClientV3_Global.Guid;
                label_pageIndex.Content = OCRClientV3_Global.ScanCount.ToString();
                label_pageIndex.Foreground = OCRClientV3_Global.Paint();
            });
        }

        /// <summary>
        /// The cast inside requires sender to be a boxed double; any other boxed type throws inside
        /// the queued delegate instead of here.
        /// </summary>
        private void ehUploadPercent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                label_guid.Content = OCRClientV3_Global.Guid;
                label_pageIndex.Content = OCRClientV3_Global.ScanCount.ToString();
                label_pageIndex.Foreground = OCRClientV3_Global.Paint();

                double nPercent = (double)(sender);
            });
        }

        #endregion

        /// <summary>
        /// Returns to the first tab by passing 0 to the global tab-switch handler.
        /// </summary>
        private void button_jiXuSaoMiao_Click(object sender, RoutedEventArgs e)
        {
            OCRClientV3_Global.ehTabControlIndex.Invoke(0, null);
        }

    }
}
