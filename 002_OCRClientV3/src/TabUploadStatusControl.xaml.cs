/*
 * Shows the upload queue kept by GlobalUpload and lets the user add PDFs, cancel uploads and
 * resume them. One shared instance comes from the static field. Its constructor captures the UI
 * synchronization context, picks the main button caption from the queue size and starts a
 * two-second DispatcherTimer. Each tick starts a worker thread that only posts Thread_Update's
 * body back to the dispatcher, where the panel is emptied and rebuilt with one UploadControl per
 * queued file. Files join the queue through drag-and-drop or a file dialog, each under a fresh
 * task id. Cancelling from the main button first copies the unfinished files into the cancelled
 * table, then GlobalUpload.CloseAll runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

namespace OCRClientV3
{
    /// <summary>
    /// TabUploadStatusControl.xaml 的交互逻辑
    /// </summary>
    public partial class TabUploadStatusControl : UserControl
    {
        /// <summary>
        /// Created when the type is first used, so the constructor below, including its timer, runs
        /// for this object; GetInstance returns this same object on every call.
        /// </summary>
        private static readonly TabUploadStatusControl instance = new TabUploadStatusControl();
        public static TabUploadStatusControl GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Holds whatever context is current on the constructing thread; it stays null if that
        /// thread has none.
        /// </summary>
        public SynchronizationContext m_SyncContext = null;
        private List<UploadControl> ucList = new List<UploadControl>();
        public TabUploadStatusControl()
        {
            InitializeComponent();
            m_SyncContext = SynchronizationContext.Current; 

            // Caption at construction: a non-empty queue shows "开始上传" and an empty one shows
            // "取消上传". button_quXiaoShangChuan_Click later branches on this exact text.
            List<tagFileInfo> fileInfo = GlobalUpload.GetInstance().GetFileInfo();
            if (fileInfo.Count > 0)
            {
                button_zanTingQuanBu.Content = "开始上传";
            }
            else
            {
                button_zanTingQuanBu.Content = "取消上传";
            }

            //持续更新数据显示
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            // The list is rebuilt every 2000 ms, so each row shows GlobalUpload's state from at
            // most about two seconds earlier.
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            timer.Tick += new EventHandler(timerEventHandler);
            timer.Start();
        }

        private void Thread_Update()
        {
            // Everything below runs on the UI thread through BeginInvoke, because stackPanel1 and
            // the button may only be touched there; the worker thread returns as soon as the work
            // is queued.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                List<tagFileInfo> tempInfo = GlobalUpload.GetInstance().GetFileInfo();
                if (tempInfo.Count > 0 && !OCRClientV3_Global.pause)
                {
                    // Only switches the caption to "取消上传" when the queue is non-empty and not
                    // paused; otherwise the caption is left as it was.
                    button_zanTingQuanBu.Content = "取消上传";
                }

                //线程中容易出现报错，这里改为复制的方式
                List<tagFileInfo> fileInfo = new List<tagFileInfo>();
                // The loop walks this local copy instead of the list GetFileInfo returned.
                fileInfo.AddRange(tempInfo);

                //此处执行界面刷新
                stackPanel1.Children.Clear();
                // Rows are recreated on every tick, so state held by an old UploadControl is
                // dropped; three queued files give three new controls every two seconds.
                for (int i = 0; i < fileInfo.Count; i++)
                {                    
                    UploadControl uc = new UploadControl(fileInfo[i]);
                    stackPanel1.Children.Add(uc);
                }//end for
            });
        }//end Thread_Update

        public void timerEventHandler(object sender, EventArgs e)
        {
            // A new thread per tick, which ends once BeginInvoke has queued the work.
            System.Threading.Thread tr = new Thread(Thread_Update);
            tr.Start();
        }

        /// <summary>
        /// Clears the panel, then closes every upload. The notice pointing to the history view
        /// appears only if the queue held files when clicked. This path writes nothing to the
        /// cancelled table.
        /// </summary>
        private void button_quanBuQuXiao_Click(object sender, RoutedEventArgs e)
        {
            ucList.Clear();
            stackPanel1.Children.Clear();

            List<tagFileInfo> fileInfoList = GlobalUpload.GetInstance().GetFileInfo();
            if (fileInfoList.Count != 0)
            {
                GlobalUpload.GetInstance().CloseAll();
                MessageBox.Show("取消后的文件可在历史记录中查询", "提示");
            }
            else
            {
                GlobalUpload.GetInstance().CloseAll();
            }
        }

        /// <summary>
        /// Files are queued as soon as a drag enters the image, not on drop. Only paths ending in
        /// .pdf in any letter case are kept, so "a.PDF" passes and "a.txt" is skipped. A path
        /// repeated within one drag is queued once; paths queued by earlier drags are not compared.
        /// </summary>
        private void image_accept_pdf_DragEnter(object sender, DragEventArgs e)
        {
            List<string> selectFileList = new List<string>();

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Array files = (Array)e.Data.GetData(DataFormats.FileDrop);
                for (int i = 0; i < files.Length; i++)
                {
                    string temp = files.GetValue(i).ToString();
                    bool bAddFile = true;

                    //筛选非PDF文件
                    string strExitName = Path.GetExtension(temp).ToLower();
                    if (strExitName != ".pdf")
                    {
                        continue;
                    }

                    //去除重复文件
                    for (int j = 0; j < selectFileList.Count; j++)
                    {
                        if (selectFileList[j] == temp)
                        {
                            bAddFile = false;
                            break;
                        }
                    }//end for

                    if (bAddFile)
                    {
                        selectFileList.Add(temp);
                    }
                }//end for
            }

            //存库统一处理                
            for (int i = 0; i < selectFileList.Count; i++)
            {
                // Removing the dashes leaves 32 hex characters; the same value goes on the log
                // entry and is passed as the task id.
                string strTaskGuid = Guid.NewGuid().ToString().Replace("-", "");
                tagLog log_same = new tagLog();
                log_same.guid = strTaskGuid;
                GlobalUpload.GetInstance().Add(log_same, strTaskGuid, selectFileList[i], "上传PDF");
            }//end for
        }

        private void image_accept_pdf_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectFiles();
        }

        public void AddItem()
        {

        }

        /// <summary>
        /// Shows the current ThirdPage.ThirdPageType, then queues each chosen file under its own
        /// task id. Closing the dialog without a choice adds nothing.
        /// </summary>
        private void SelectFiles()
        {
            System.Windows.MessageBox.Show("当前上传的是：" + ThirdPage.ThirdPageType);
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "PDF文件|*.pdf";
            dlg.Multiselect = true;
            if (dlg.ShowDialog() == true)
            {
                List<string> selectFileList = dlg.FileNames.ToList();

                for (int i = 0; i < selectFileList.Count; i++)
                {
                    string strTaskGuid = Guid.NewGuid().ToString().Replace("-", ""); ;
                    tagLog log_same = new tagLog();
                    log_same.guid = strTaskGuid;
                    GlobalUpload.GetInstance().Add(log_same, strTaskGuid, selectFileList[i], "上传PDF");
                }
            }
        }

        /// <summary>
        /// Branches on the caption text, so these literals must match the ones set elsewhere. With
        /// "开始上传" it resumes all uploads; otherwise it clears the view, records the unfinished
        /// files, closes all uploads and sets the caption back to "开始上传".
        /// </summary>
        private void button_quXiaoShangChuan_Click(object sender, RoutedEventArgs e)
        {
            if (button_zanTingQuanBu.Content.ToString() == "开始上传")
            {
                button_zanTingQuanBu.Content = "取消上传";
                GlobalUpload.GetInstance().ContinueAll();
            }
            else
            {
                ucList.Clear();
                stackPanel1.Children.Clear();
                button_zanTingQuanBu.Content = "开始上传";

                //取消未上传完成文件存库
                List<tagFileInfo> fileInfoList = GlobalUpload.GetInstance().GetFileInfo();
                SQLiteWrapper.GetInstance().ClearQuXiaoTable();
                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    SQLiteWrapper.GetInstance().InsertQuXiaoTable(fileInfoList[i].filePath, fileInfoList[i].guid);
                }//end for

                // bViewMsgBox is lowered before CloseAll runs, and bReUpload is lowered only after
                // the notice is dismissed.
                OCRClientV3_Global.bViewMsgBox = false;
                GlobalUpload.GetInstance().CloseAll();
                MessageBox.Show("取消后的文件可在历史记录中查询", "提示");
                OCRClientV3_Global.bReUpload = false;
            }            
        }

        /// <summary>
        /// Logs the call, then records unfinished files the same way as the manual cancel, without
        /// touching the panel, the caption or any message box.
        /// </summary>
        public void AutoCancelUpload()
        {
            LocalLog.GetInstance().Info("AutoCancelUpload自动取消上传");
            //取消未上传完成文件存库
            List<tagFileInfo> fileInfoList = GlobalUpload.GetInstance().GetFileInfo();
            SQLiteWrapper.GetInstance().ClearQuXiaoTable();
            for (int i = 0; i < fileInfoList.Count; i++)
            {
                SQLiteWrapper.GetInstance().InsertQuXiaoTable(fileInfoList[i].filePath, fileInfoList[i].guid);
            }//end for
            GlobalUpload.GetInstance().CloseAll();
        }

        /// <summary>
        /// These three labels and the image all call SelectFiles, so each opens the same dialog.
        /// </summary>
        private void label12_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectFiles();
        }

        private void label13_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectFiles();
        }

        private void label14_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectFiles();
        }
    }
}
