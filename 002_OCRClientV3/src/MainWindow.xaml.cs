/*
 * Hosts the main window. Seven page controls are placed into the tab control's items, and every
 * tab item is hidden. The left-side images switch pages by setting SelectedIndex and record the
 * active section in OCRClientV3_Global.NMode (1 scan, 2 upload, 3 history). Background code
 * reaches the window through two global events: one selects a tab by index and one shows a message
 * box, and both are marshalled onto the UI thread. The top images act as the drag area and the
 * minimize and close buttons, and two check boxes write mutually exclusive option flags into the
 * settings singleton.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Saraff.Twain;
using AliOss;

namespace OCRClientV3
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            InitializeComponent();
            label_version.Content = OCRClientV3_Setting.GetInstance().version;

            // These subscriptions let other threads drive page changes and prompts; both handlers
            // hand the work back to the window's dispatcher.
            OCRClientV3_Global.ehTabControlIndex += ehTabControlIndex;
            OCRClientV3_Global.ehMessageBox += ehMessageBox;

            // This page index map is used throughout: 0 scan start, 1 scanning, 2 scan upload, 3
            // scan upload finished, 4 upload, 5 upload status, 6 history. Any code that sets
            // SelectedIndex or raises ehTabControlIndex must follow it.
            TabScanControl tabScan = new TabScanControl();
            TabItem tableItem = (TabItem)tabControl.Items[0];
            tableItem.Content = tabScan;

            TabHistoryControl tabHistory= new TabHistoryControl();
            tableItem = (TabItem)tabControl.Items[6];
            tableItem.Content = tabHistory;

            TabScanScaningControl tabScaning = new TabScanScaningControl();
            tableItem = (TabItem)tabControl.Items[1];
            tableItem.Content = tabScaning;

            TabScanUploadControl tabUpload = new TabScanUploadControl();
            tableItem = (TabItem)tabControl.Items[2];
            tableItem.Content = tabUpload;

            TabScanUploadFinishControl tabUploadFinish = new TabScanUploadFinishControl();
            tableItem = (TabItem)tabControl.Items[3];
            tableItem.Content = tabUploadFinish;

            TabUploadControl tabUploadControl = new TabUploadControl();
            tableItem = (TabItem)tabControl.Items[4];
            tableItem.Content = tabUploadControl;

            TabUploadStatusControl tabUploadStatusControl = new TabUploadStatusControl();
            tableItem = (TabItem)tabControl.Items[5];
            tableItem.Content = tabUploadStatusControl;

            // Hiding every TabItem takes the tab strip out of view, so pages change only when code
            // sets SelectedIndex.
            foreach (TabItem item in tabControl.Items)
            {
                item.Visibility = Visibility.Hidden;
            }

            //界面首次展示
            image_left_scan_MouseUp();
        }
        /// <summary>
        /// A drag starts only when the left button is still down and the pointer lies inside
        /// image_top's bounds. DragMove throws InvalidOperationException if it is called without
        /// the left button pressed.
        /// </summary>
        private void image_top_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point point = e.GetPosition(image_top);
            if (e.LeftButton == MouseButtonState.Pressed && point.X >= 0 && point.X < image_top.ActualWidth && point.Y >= 0 && point.Y < image_top.ActualHeight)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Highlights the scan icon and its arrow, greys out the other two sections, and shows page
        /// 0.
        /// </summary>
        private void image_left_scan_MouseUp()
        {
            image_left_scan.Source = new BitmapImage(new Uri(@"png\MainWindow\left_scan_blue.png", UriKind.Relative));
            image_left_upload.Source = new BitmapImage(new Uri(@"png\MainWindow\left_upload_black.png", UriKind.Relative));
            image_left_history.Source = new BitmapImage(new Uri(@"png\MainWindow\left_history_black.png", UriKind.Relative));


            image_left_arrow_1.Visibility = Visibility.Visible;
            image_left_arrow_2.Visibility = Visibility.Hidden;
            image_left_arrow_3.Visibility = Visibility.Hidden;




            tabControl.SelectedIndex = 0;
            OCRClientV3_Global.NMode = 1;
        }
        /// <summary>
        /// This event-handler overload delegates to the parameterless version, which the
        /// constructor also uses.
        /// </summary>
        private void image_left_scan_MouseUp(object sender, MouseButtonEventArgs e)
        {
            image_left_scan_MouseUp();
        }

        private void image_left_upload_MouseUp()
        {


            image_left_scan.Source = new BitmapImage(new Uri(@"png\MainWindow\left_scan_black.png", UriKind.Relative));
            image_left_upload.Source = new BitmapImage(new Uri(@"png\MainWindow\left_upload_blue.png", UriKind.Relative));
            image_left_history.Source = new BitmapImage(new Uri(@"png\MainWindow\left_history_black.png", UriKind.Relative));

            image_left_arrow_1.Visibility = Visibility.Hidden;
            image_left_arrow_2.Visibility = Visibility.Visible;
            image_left_arrow_3.Visibility = Visibility.Hidden;

            // The upload section picks its page by pending work. If GlobalUpload reports any file
            // entries, status page 5 is shown; otherwise the empty upload page 4 is shown. The
            // entries are copied into a new list before they are counted.
            List<OCRClientV3.tagFileInfo> items = GlobalUpload.GetInstance().GetFileInfo();
            List<OCRClientV3.tagFileInfo> list = new List<OCRClientV3.tagFileInfo>();
            list.AddRange(items);
            if (list.Count>0)
            {
                tabControl.SelectedIndex = 5;
            }
            else
            {
                tabControl.SelectedIndex = 4;
            }


            
            OCRClientV3_Global.NMode = 2;

        }
        private void image_left_upload_MouseUp(object sender, MouseButtonEventArgs e)
        {
            image_left_upload_MouseUp();
        }
        /// <summary>
        /// Highlights the history icon and its arrow and shows page 6 with NMode 3.
        /// </summary>
        private void image_left_history_MouseUp()
        {

            image_left_scan.Source = new BitmapImage(new Uri(@"png\MainWindow\left_scan_black.png", UriKind.Relative));
            image_left_upload.Source = new BitmapImage(new Uri(@"png\MainWindow\left_upload_black.png", UriKind.Relative));
            image_left_history.Source = new BitmapImage(new Uri(@"png\MainWindow\left_history_blue.png", UriKind.Relative));

            image_left_arrow_1.Visibility = Visibility.Hidden;
            image_left_arrow_2.Visibility = Visibility.Hidden;
            image_left_arrow_3.Visibility = Visibility.Visible;


            tabControl.SelectedIndex = 6;
            OCRClientV3_Global.NMode = 3;
        }
        private void image_left_history_MouseUp(object sender, MouseButtonEventArgs e)
        {

            image_left_history_MouseUp();
        }
        /// <summary>
        /// The sender carries the target page index as a boxed int, and any other type makes the
        /// cast throw inside the dispatcher callback. BeginInvoke queues the change and returns at
        /// once, so the raising thread does not wait.
        /// </summary>
        public void ehTabControlIndex(object sender, EventArgs e)
        {//主窗口展示子窗口广播
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                int nIndex = (int)sender;

                tabControl.SelectedIndex = nIndex;//加载TabItem控件才会有Load事件
            }));
        }

        /// <summary>
        /// The sender's ToString text becomes the message body. The box is shown on the UI thread
        /// while the raising thread carries on.
        /// </summary>
        public void ehMessageBox(object sender, EventArgs e)
        {//线程通知主界面提示框
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                MessageBox.Show(sender.ToString(), "提示");
            }));
        }

        private void image_top_min_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //图片的路径是项目路径
            image_top_min.Source = new BitmapImage(new Uri(@"png\MainWindow\top_min_down.png", UriKind.Relative));
        }

        /// <summary>
        /// Minimizes the window, then restores the normal image so the pressed look does not remain
        /// when the window is shown again.
        /// </summary>
        private void image_top_min_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            image_top_min.Source = new BitmapImage(new Uri(@"png\MainWindow\top_min.png", UriKind.Relative));
        }

        /// <summary>
        /// The enter and leave handlers swap between the hover image and the normal image.
        /// </summary>
        private void image_top_min_MouseEnter(object sender, MouseEventArgs e)
        {
            image_top_min.Source = new BitmapImage(new Uri(@"png\MainWindow\top_min_hover.png", UriKind.Relative));
        }
        private void image_top_min_MouseLeave(object sender, MouseEventArgs e)
        {
            image_top_min.Source = new BitmapImage(new Uri(@"png\MainWindow\top_min.png", UriKind.Relative));
        }
        private void image_top_close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            image_top_close.Source = new BitmapImage(new Uri(@"png\MainWindow\top_close_down.png", UriKind.Relative));
        }

        /// <summary>
        /// Closing runs Window_Closing, which ends the process.
        /// </summary>
        private void image_top_close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void image_top_close_MouseEnter(object sender, MouseEventArgs e)
        {
            image_top_close.Source = new BitmapImage(new Uri(@"png\MainWindow\top_close_hover.png", UriKind.Relative));
        }

        private void image_top_close_MouseLeave(object sender, MouseEventArgs e)
        {
            image_top_close.Source = new BitmapImage(new Uri(@"png\MainWindow\top_close.png", UriKind.Relative));
        }
 
        /// <summary>
        /// Hides the window first, then Environment.Exit(0) ends the whole process with exit code
        /// 0. Any background threads still scanning or uploading end with it, and the close is
        /// never cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            Environment.Exit(0);
        }

        /// <summary>
        /// The two check boxes are kept mutually exclusive. Setting the other box's IsChecked in
        /// code does not raise its Click event, so this handler writes the other box's settings
        /// itself. Unchecking clears only this box's three flags and leaves the online flags as
        /// they are.
        /// </summary>
        private void checkBox_CheckRight_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_CheckRight.IsChecked == true)
            {
                OCRClientV3_Setting.GetInstance().strScanRightchkBox = "1";
                OCRClientV3_Setting.GetInstance().strUploadRightchkBox = "1";
                OCRClientV3_Setting.GetInstance().strHistoryRightchkBox = "1";

                checkBox_Online.IsChecked = false;
                OCRClientV3_Setting.GetInstance().sScanControlOnline = "0";
                OCRClientV3_Setting.GetInstance().sUploadControlOnline = "0";
                OCRClientV3_Setting.GetInstance().sHistoryControlOnline = "0";
                OCRClientV3_Setting.GetInstance().strAllOnLine = "0";

                // Each toggle is logged to the local file and, through LocalLog, also posted to
                // the server.
                LocalLog.GetInstance().Info("checkBox_CheckRight_Click true");
            }
            else
            {
                OCRClientV3_Setting.GetInstance().strScanRightchkBox = "0";
                OCRClientV3_Setting.GetInstance().strUploadRightchkBox = "0";
                OCRClientV3_Setting.GetInstance().strHistoryRightchkBox = "0";
                LocalLog.GetInstance().Info("checkBox_CheckRight_Click false");
            }
        }

        /// <summary>
        /// Mirrors checkBox_CheckRight_Click. Checking sets the three online flags and strAllOnLine
        /// to "1", unchecks the other box and clears its three right flags. Unchecking resets only
        /// the online flags.
        /// </summary>
        private void checkBox_Online_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_Online.IsChecked == true)
            {
                OCRClientV3_Setting.GetInstance().sScanControlOnline = "1";
                OCRClientV3_Setting.GetInstance().sUploadControlOnline = "1";
                OCRClientV3_Setting.GetInstance().sHistoryControlOnline = "1";
                OCRClientV3_Setting.GetInstance().strAllOnLine = "1";

                checkBox_CheckRight.IsChecked = false;
                OCRClientV3_Setting.GetInstance().strScanRightchkBox = "0";
                OCRClientV3_Setting.GetInstance().strUploadRightchkBox = "0";
                OCRClientV3_Setting.GetInstance().strHistoryRightchkBox = "0";
                

                LocalLog.GetInstance().Info("checkBox_Online_Click true");
            }
            else
            {
                OCRClientV3_Setting.GetInstance().sScanControlOnline = "0";
                OCRClientV3_Setting.GetInstance().sUploadControlOnline = "0";
                OCRClientV3_Setting.GetInstance().sHistoryControlOnline = "0";
                OCRClientV3_Setting.GetInstance().strAllOnLine = "0";
                LocalLog.GetInstance().Info("checkBox_Online_Click false");
            }
        }

    }





}
