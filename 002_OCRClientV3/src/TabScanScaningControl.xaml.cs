namespace OCRClientV3
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// TabScanScaningControl.xaml 的交互逻辑
    /// </summary>
    public partial class TabScanScaningControl : UserControl
    {
        public TabScanScaningControl()
        {
            InitializeComponent();

            this.label_pageIndex.Content = "0";
            OCRClientV3_Global.ehPageIndex += ehPageIndex;
        }

        public void ehPageIndex(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                // For type 1 the ScanToFile handler is detached before it is attached, so repeated
                // page events leave only one handler updating the label and the count.
                if (OCRClientV3_Global.iSaoMiaoYiType == 1)
                {
                    Startup.fiscan.ScanToFile -= fiscan_ScanToFile;
                    Startup.fiscan.ScanToFile += fiscan_ScanToFile;
                    this.label_pageIndex.Foreground = OCRClientV3_Global.Paint();
                }
                else
                {
                    // For type 0 the sender must be the TwainWrapper that raised the event. It
                    // carries the current page index.
                    TwainWrapper twain = (TwainWrapper)sender;
                    this.label_pageIndex.Content = twain.pageIndex.ToString();
                    this.label_pageIndex.Foreground = OCRClientV3_Global.Paint();
                }
            }));
        }

        private void button_quXiaoSaoMiao_Click(object sender, RoutedEventArgs e)
        {
            // This only clears the flag. The scan thread checks it and stops, and nothing here
            // waits for that.
            OCRClientV3_Global.bSaoMiaoYiContinue = false;
        }

        /// <summary>
        /// fst扫描仪进度变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void fiscan_ScanToFile(object sender, AxFiScnLib._DFiScnEvents_ScanToFileEvent e)
        {
            // This is raised by the fiscan control and updates the label directly, with no
            // Dispatcher call. The count is stored here, when it arrives.
            label_pageIndex.Content = e.scanCount;
            OCRClientV3_Global.ScanCount = e.scanCount.ToString();
        }
    }
}
