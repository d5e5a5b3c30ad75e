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
                // For type 1 a new ScanToFile handler is attached on every page event. Each extra
                // handler repeats the label update.
                if (OCRClientV3_Global.iSaoMiaoYiType == 1)
                {
                    Startup.fiscan.ScanToFile += fiscan_ScanToFile;
                    this.label_pageIndex.Foreground = OCRClientV3_Global.Paint();
                    // This reads the label before any fiscan event has updated it, so the stored
                    // count can lag by one event.
                    OCRClientV3_Global.ScanCount = this.label_pageIndex.Content.ToString();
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
            // Dispatcher call.
            label_pageIndex.Content = e.scanCount;
        }
    }
}
