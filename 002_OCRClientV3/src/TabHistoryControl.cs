/*
 * Shows upload history rows read from SQLite as a paged WPF list and acts on the rows. Each
 * refresh queries all rows through SQLiteWrapper, works out the page count from pageSize, and
 * takes one page of rows. InitPage builds the pager bar (page buttons, page-size box, jump box)
 * and Init fills the list. Both read the shared fields currentPageIndex, pageSize and pageCount.
 * Page-size changes, page jumps and the global insert event all lead back to these two.
 * Re-uploading a row copies its task, school and subject ids into shared static settings and
 * queues the file with GlobalUpload.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

using System.Windows.Threading;
using System.Globalization;
using System.IO;

namespace OCRClientV3
{
    /// <summary>
    /// TabHistoryControl.xaml 的交互逻辑
    /// </summary>
    public partial class TabHistoryControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Zero-based index of the page Init shows. Init starts its slice at currentPageIndex *
        /// pageSize, so that value must not pass the row count.
        /// </summary>
        private int currentPageIndex = 0;
        /// <summary>
        /// Returns the single static instance, which is created when the type is first used.
        /// </summary>
        public static TabHistoryControl GetInstance()
        {
            return instance;
        }
        private static readonly TabHistoryControl instance = new TabHistoryControl();

        /// <summary>
        /// One display row. Each string property holds one column of a SQLite history row, and the
        /// list shows these objects as item content.
        /// </summary>
        public class tagHistory
        {
            public string pagetype
            {
                get;
                set;
            }
            public string time
            {
                get;
                set;
            }
            public string type
            {
                get;
                set;
            }
            public string guid
            {
                get;
                set;
            }
            public string filePath
            {
                get;
                set;
            }
            public string scanCount
            {
                get;
                set;
            }
            public string size
            {
                get;
                set;
            }
            public string result
            {
                get;
                set;
            }
            public string taskNO
            {
                get;
                set;
            }
            public string schoolID
            {
                get;
                set;
            }
            public string subjectID
            {
                get;
                set;
            }

        }

        /// <summary>
        /// Rows per page. The page-size combo box sets it to 10, 20, 50 or 100.
        /// </summary>
        int pageSize = 10;              //每页的数据量
        int pageCount = 3;              //一共的页数 默认是3
        /// <summary>
        /// Both combo boxes are built in code rather than XAML. InitPage re-adds them to
        /// stackPanel_page each time it rebuilds the pager.
        /// </summary>
        ComboBox comboBoxPageSize = new ComboBox();
        ComboBox comboBoxPageIndex = new ComboBox();
        /// <summary>
        /// The constructor subscribes the page-size handler before it sets SelectedIndex to 0.
        /// Because WPF raises SelectionChanged for that change, the handler already computes
        /// pageCount and builds the pager once here.
        /// </summary>
        public TabHistoryControl()
        {
            InitializeComponent();

            label_currentDate.Content = System.DateTime.Now.ToShortDateString();

            comboBoxPageSize.Width = 83;
            comboBoxPageSize.Height = 20;
            comboBoxPageSize.Margin = new System.Windows.Thickness(5, 5, 5, 5);
            comboBoxPageSize.Background = new SolidColorBrush(Colors.Transparent);
            comboBoxPageSize.SelectionChanged += comboBoxPageSize_SelectionChanged;
            comboBoxPageSize.Items.Add("10条/页");
            comboBoxPageSize.Items.Add("20条/页");
            comboBoxPageSize.Items.Add("50条/页");
            comboBoxPageSize.Items.Add("100条/页");
            comboBoxPageSize.SelectedIndex = 0;

            comboBoxPageIndex.Width = 56;
            comboBoxPageIndex.Height = 20;
            comboBoxPageIndex.Margin = new System.Windows.Thickness(5, 5, 5, 5);
            comboBoxPageIndex.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            // The global insert event triggers ehInsert, which refreshes the page count, the pager
            // and the list.
            OCRClientV3_Global.ehInsert += ehInsert;

            
            listView_history.DataContext = new System.ComponentModel.BindingList<tagHistory>();


            // InitPage runs before Init so the pager reflects the pageCount computed above before
            // the rows are shown.
            InitPage();

            Init();

            InitComboxPageIndex();
        }


        /// <summary>
        /// Rebuilds the visible rows for currentPageIndex from a fresh full query. Each row must
        /// have at least 11 columns in this order: page type, timestamp, type, guid, full path,
        /// scan count, byte size, result, task number, school id, subject id.
        /// </summary>
        void Init()
        {
            List<List<string>> lst = SQLiteWrapper.GetInstance().Query();
         
            listView_history.Items.Clear();


            // Rows left from the page start onward. Example: 23 rows, pageSize 10, page index 2
            // gives start 20 and nCount 3, so GetRange(20, 3) takes the last three rows.
            int nCount = lst.Count - (currentPageIndex) * pageSize;
            List<List<string>> results = lst.GetRange(currentPageIndex * pageSize, nCount > pageSize ? pageSize : nCount);
            for (int i = 0; i < results.Count; i++)
            {
                ListViewItem item = new ListViewItem();
                // Each row takes one eleventh of the list's height.
                item.Height = this.listView_history.Height / 11;

                // Even positions on the page (first, third, …) get an AliceBlue background to
                // stripe the rows.
                if (i % 2 == 0)
                {
                    item.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.AliceBlue);
                }

                tagHistory history = new tagHistory();

                // Column 1 must be exactly yyyyMMddHHmmss, or ParseExact throws and the rebuild
                // stops.
                DateTime d = DateTime.ParseExact(results[i][1], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                
                history.pagetype = results[i][0];
                // "ddd" gives the culture's short day name. The Replace below turns a "星期" prefix
                // into "周" when the culture produces one.
                history.time = d.ToString("yyyy/MM/dd ddd HH:mm");
                history.time = history.time.Replace("星期", "周");
                history.type = results[i][2];
                history.guid = results[i][3];
                // The list shows only the file name. The full path goes in the ToolTip below, and
                // the re-upload code later reads it back from there.
                history.filePath = Path.GetFileName(results[i][4]);
                history.scanCount = results[i][5];
                // Column 6 is a byte count shown in megabytes. Example: 5242880 / 1024 / 1024 =
                // 5.00, shown as "5.00MB".
                double d_ = double.Parse(results[i][6]) / 1024.00 / 1024.00;
                string speed = d_.ToString("0.00") + "MB";
                history.size = speed;
                history.result = results[i][7];
                history.taskNO = results[i][8];
                history.schoolID = results[i][9];
                history.subjectID = results[i][10];

                item.Content = history;
                
                // The ToolTip is set only when there is a file name. Without one, the ToolTip
                // stays null, Convert.ToString later yields an empty path, and File.Exists fails.
                if (history.filePath.Length > 0)
                {
                    item.ToolTip = results[i][4];
                }
                listView_history.Items.Add(item);
            }
        }

        /// <summary>
        /// Walks only the rows of the current page, with the same slicing and row mapping as Init.
        /// Every row whose result is "重新上传" is queued again for upload. The method is async void,
        /// so callers cannot await it, and exceptions surface on the UI context.
        /// </summary>
        public async void HistoryTableReStartUpload()
        {
            List<List<string>> lst = SQLiteWrapper.GetInstance().Query();

            int nCount = lst.Count - (currentPageIndex) * pageSize;
            List<List<string>> results = lst.GetRange(currentPageIndex * pageSize, nCount > pageSize ? pageSize : nCount);
            for (int i = 0; i < results.Count; i++)
            {
                // This item is never added to the list. Its ToolTip only carries the full path to
                // the re-upload step below.
                ListViewItem item = new ListViewItem();
                item.Height = this.listView_history.Height / 11;

                if (i % 2 == 0)
                {
                    item.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.AliceBlue);
                }

                tagHistory history = new tagHistory();

                DateTime d = DateTime.ParseExact(results[i][1], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);

                history.pagetype = results[i][0];
                history.time = d.ToString("yyyy/MM/dd ddd HH:mm");
                history.time = history.time.Replace("星期", "周");
                history.type = results[i][2];
                history.guid = results[i][3];
                history.filePath = Path.GetFileName(results[i][4]);
                history.scanCount = results[i][5];
                double d_ = double.Parse(results[i][6]) / 1024.00 / 1024.00;
                string speed = d_.ToString("0.00") + "MB";
                history.size = speed;
                history.result = results[i][7];

                history.taskNO = results[i][8];
                history.schoolID = results[i][9];
                history.subjectID = results[i][10];

                
                item.Content = history;

                if (history.filePath.Length > 0)
                {
                    item.ToolTip = results[i][4];
                }
                LocalLog.GetInstance().Info("进入自动重新开始上传函数，result:" + history.result + "GUID:" + history.guid);

                if (history.result == "重新上传")
                {
                    // ThirdPageType and the HistorythirdParameter fields are static and shared.
                    // Each matching row overwrites the values set by the previous one.
                    ThirdPage.ThirdPageType = history.pagetype;

                    LocalLog.GetInstance().Info("当前自动重新上传的答题卡是：" + ThirdPage.ThirdPageType);
                    LocalLog.GetInstance().Info("当前自动重新上传的GUID是：" + history.guid);

                    // ThirdPageValue is true only for the "第三方答题卡" page type, and false otherwise.
                    if (history.pagetype == "第三方答题卡")
                    {
                        HistorythirdParameter.ThirdPageValue = true;
                    }
                    else
                    {
                        HistorythirdParameter.ThirdPageValue = false;
                    }
                    string path = Convert.ToString(item.ToolTip);


                    if (File.Exists(path))
                    {
                        // This flag is set only when the file is found and queued.
                        OCRClientV3_Global.bNoJumpPage = true;

                        HistorythirdParameter.sendTaskNo = history.taskNO;
                        HistorythirdParameter.sendSchoolID = history.schoolID;
                        HistorythirdParameter.sendSubjectID = history.subjectID;

                        tagLog log = new tagLog();

                        // A fresh tagLog goes with each queued job, along with the row's guid,
                        // full path and type. The global tab-index handler is then raised with 5.
                        GlobalUpload.GetInstance().Add(log, history.guid, path, history.type);
                        OCRClientV3_Global.ehTabControlIndex.Invoke(5, null);

                        // Waits 3 seconds after each queued job, so uploads start spaced apart,
                        // without blocking the UI thread this routine runs on.
                        await System.Threading.Tasks.Task.Delay(3000);
                    }
                    else
                    {
                        // A missing file is only logged. The loop moves on to the next row without
                        // waiting.
                        LocalLog.GetInstance().Info("自动重新上传时，未找到文件：" + path);
                    }

                }
            }
        }


        /// <summary>
        /// 根据每页的数据量计算出共有多少页
        /// </summary>
        private void InitComboxPageIndex()
        {
            // Page count is the row count divided by pageSize, rounded up. Example: 23 rows at 10
            // per page gives 3 pages, 20 rows gives 2, and 0 rows gives 0.
            List<List<string>> lst = SQLiteWrapper.GetInstance().Query();
            //计算总页数
            if (lst.Count % pageSize == 0)
            {
                pageCount = lst.Count / pageSize;
            }
            else
            {
                pageCount = lst.Count / pageSize + 1;
            }
            // Clearing the items raises SelectionChanged with index -1, which the page-index
            // handler ignores. Setting SelectedIndex to 0 afterwards, once the handler is
            // attached, resets currentPageIndex to 0 and redraws.
            comboBoxPageIndex.Items.Clear();
            for (int i = 0; i < pageCount; i++)
            {
                comboBoxPageIndex.Items.Add((i + 1).ToString());
            }
            comboBoxPageIndex.SelectedIndex = 0;
        }

        /// <summary>
        /// The rebuild runs through the control's Dispatcher, so the event may be raised from any
        /// thread. InitComboxPageIndex runs first because InitPage lays out its buttons from
        /// pageCount before it recomputes that value itself.
        /// </summary>
        public void ehInsert(Object sender, EventArgs e)
        {


            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                InitComboxPageIndex();
                InitPage();
                Init();
            }));

        }

        /// <summary>
        /// Maps the selected entry to 10, 20, 50 or 100 rows, using 10 for anything else. It then
        /// recomputes the pages and redraws the pager and the list.
        /// </summary>
        private void comboBoxPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // Index -1 comes from clearing or deselecting. Without this guard nothing is
            // recomputed for it.
            if (comboBox.SelectedIndex < 0)
            {
                return;
            }
            if (comboBox.SelectedIndex == 0)
            {
                pageSize = 10;
            }
            else if (comboBox.SelectedIndex == 1)
            {
                pageSize = 20;
            }
            else if (comboBox.SelectedIndex == 2)
            {
                pageSize = 50;
            }
            else if (comboBox.SelectedIndex == 3)
            {
                pageSize = 100;
            }
            else
            {
                pageSize = 10;
            }
            //初始化每页显示的条数
            List<List<string>> lst = SQLiteWrapper.GetInstance().Query();

            

            //计算总页数
            if (lst.Count % pageSize == 0)
            {
                // Same rounded-up page count as InitComboxPageIndex. Example: 23 rows at 20 per
                // page gives 2 pages.
                pageCount = lst.Count / pageSize;
            }
            else
            {
                pageCount = lst.Count / pageSize + 1;
            }
            comboBoxPageIndex.Items.Clear();
            for (int i = 0; i < pageCount; i++)
            {
                comboBoxPageIndex.Items.Add((i + 1).ToString());
            }
            // Once InitPage has attached the page-index handler, this selection resets
            // currentPageIndex to 0. That keeps the slice start inside the rows after the page
            // size grows.
            comboBoxPageIndex.SelectedIndex = 0;
            InitComboxPageIndex();

            InitPage();

            Init();

        }

        /// <summary>
        /// Drives the jump box: the zero-based selection becomes currentPageIndex, and Init shows
        /// that page.
        /// </summary>
        private void comboBoxPageIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ComboBox comboBox = sender as ComboBox;
            if (comboBox.SelectedIndex < 0)
            {
                return;
            }
            currentPageIndex = comboBox.SelectedIndex;

            //从数据库中查询当页的数据 展示查询信息
            Init();
        }

        /// <summary>
        /// Wired to the "&lt;" pager button. It jumps to the first page when at least one page
        /// exists, and the jump box keeps its current selection.
        /// </summary>
        private void button_pageFirst_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (pageCount > 0)
            {
                currentPageIndex = 0;
                Init();
            }
        }

        /// <summary>
        /// Wired to the "&gt;" pager button. It jumps to the last page (pageCount - 1) when at
        /// least one page exists.
        /// </summary>
        private void button_pageLast_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (pageCount > 0)
            {
                currentPageIndex = pageCount - 1;
                Init();

            }
        }

        private void button_chaKanJieGuo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens a fixed web address by starting explorer.exe with it.
            System.Diagnostics.Process.Start("explorer.exe", "http://www.dorrofen.com");
        }

        //当选择上传结果时查看选择的行，根据结果信息进行不同的文件
        private void listView_history_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this handler again with no selection. The null
            // check ends that second pass.
            ListViewItem item = (ListViewItem)this.listView_history.SelectedItem;
            if (item == null)
            {
                return;
            }
            tagHistory history = (tagHistory)item.Content;
            // Clearing the selection lets the same row be clicked again to repeat its action.
            this.listView_history.SelectedItem = null;
            // "上传完成" rows store the row's guid and page type in globals, call ShowForm, and then
            // block on a modal MissPage dialog.
            if (history.result == "上传完成")
            {
                OCRClientV3_Global.strGuidValue = "";
                OCRClientV3_Global.strGuidValue = history.guid;
                OCRClientV3_Global.pagetype = history.pagetype;
                OCRClientV3_Global.ShowForm();
                MissPage missPage = new MissPage();
                missPage.ShowDialog();

            }

            // "未扫完" rows raise the global tab-index handler with 0.
            if (history.result == "未扫完")     //当点击“未扫完”则跳转页面
            {
                OCRClientV3_Global.ehTabControlIndex.Invoke(0, null);
            }
            // Works like the re-upload step in HistoryTableReStartUpload. It also shows the page
            // type in a message box first, and when the file is missing it lets the user pick a
            // PDF instead.
            if (history.result == "重新上传")
            {
                ThirdPage.ThirdPageType = history.pagetype;
                System.Windows.MessageBox.Show("当前重新上传的答题卡是：" + ThirdPage.ThirdPageType);

                if (history.pagetype == "第三方答题卡")
                {
                    HistorythirdParameter.ThirdPageValue = true;
                }
                else 
                {
                    HistorythirdParameter.ThirdPageValue = false;
                }


                string path = Convert.ToString(item.ToolTip);


                if (File.Exists(path))
                {
                    OCRClientV3_Global.bNoJumpPage = true;

                    HistorythirdParameter.sendTaskNo = history.taskNO;
                    HistorythirdParameter.sendSchoolID = history.schoolID;
                    HistorythirdParameter.sendSubjectID = history.subjectID;
                    
                    tagLog log = new tagLog();
                    
                    GlobalUpload.GetInstance().Add(log, history.guid, path, history.type);
                    OCRClientV3_Global.ehTabControlIndex.Invoke(5, null);
                }
                else
                {
                    // If the user declines or cancels the dialog, nothing is queued. In the
                    // chosen-file branch, bNoJumpPage is left unchanged.
                    System.Windows.MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("文件未找到是否重新选择", "提示", System.Windows.MessageBoxButton.YesNo);
                    if (messageBoxResult == System.Windows.MessageBoxResult.Yes)
                    {
                        Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                        dialog.Filter = "PDF文件|*.pdf";
                        dialog.Multiselect = false;
                        if (dialog.ShowDialog() == true)
                        {
                            HistorythirdParameter.sendTaskNo = history.taskNO;
                            HistorythirdParameter.sendSchoolID = history.schoolID;
                            HistorythirdParameter.sendSubjectID = history.subjectID;
                            string path_pdf_ = dialog.FileName;
                            tagLog log = new tagLog();

                            GlobalUpload.GetInstance().Add(log, history.guid, path_pdf_, history.type);
                            OCRClientV3_Global.ehTabControlIndex.Invoke(5, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 分页栏的按钮集合
        /// </summary>
        void InitPage()
        {
            // Clearing first detaches the two reused combo boxes. A WPF element can have only one
            // parent, so without this they could not be re-added below.
            stackPanel_page.Children.Clear();
            // The panel widens by 40 per page. Example: 3 pages gives 3 * 40 + 500 = 620.
            stackPanel_page.Width = pageCount * 40 + 500;

            System.Windows.Controls.Button buttonlast = new System.Windows.Controls.Button();
            buttonlast.Width = 20;
            buttonlast.Height = 20; ;
            buttonlast.Margin = new System.Windows.Thickness(70, 5, 5, 5);
            buttonlast.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            buttonlast.Content = "<";
            buttonlast.Tag = "<";
            buttonlast.FontFamily = new System.Windows.Media.FontFamily("Kristen ITC");
            buttonlast.Click += button_pageFirst_Click;
            stackPanel_page.Children.Add(buttonlast);

            // Above 10 pages, only the first five and the last five numbers are shown, with a
            // "．．．" label between them. Example: 14 pages shows 1–5, then 10–14.
            if (pageCount > 10)
            {
                for (int i = 0; i < 5; i++)
                {
                    System.Windows.Controls.Button button = new System.Windows.Controls.Button();
                    button.Width = 20;
                    button.Height = 20; ;
                    button.Margin = new System.Windows.Thickness(5, 5, 5, 5);
                    button.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    button.Content = (i + 1).ToString();
                    // Tag holds the one-based page number as text, which buttonSelectPage_Click
                    // turns back into an index.
                    button.Tag = (i + 1).ToString();
                    button.Click += this.buttonSelectPage_Click;

                    stackPanel_page.Children.Add(button); ;
                }

                System.Windows.Controls.Label label = new System.Windows.Controls.Label();
                label.Width = 40;
                label.Height = 28;
                label.Margin = new System.Windows.Thickness(5, 5, 5, 5);
                label.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                label.Content = "．．．";
                stackPanel_page.Children.Add(label);

                for (int i = pageCount - 5; i < pageCount; i++)
                {
                    System.Windows.Controls.Button button = new System.Windows.Controls.Button();
                    button.Width = 20;
                    button.Height = 20; ;
                    button.Margin = new System.Windows.Thickness(5, 5, 5, 5);
                    button.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    button.Content = (i + 1).ToString();
                    button.Tag = (i + 1).ToString();
                    button.Click += this.buttonSelectPage_Click;

                    stackPanel_page.Children.Add(button);
                }
            }
            else
            {
                for (int i = 0; i < pageCount; i++)
                {
                    System.Windows.Controls.Button button = new System.Windows.Controls.Button();
                    button.Width = 20;
                    button.Height = 20; ;
                    button.Margin = new System.Windows.Thickness(5, 5, 5, 5);
                    button.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    button.Content = (i + 1).ToString();
                    button.Tag = (i + 1).ToString();
                    button.Click += this.buttonSelectPage_Click;

                    stackPanel_page.Children.Add(button);
                }
            }

            System.Windows.Controls.Button buttonnext = new System.Windows.Controls.Button();
            buttonnext.Width = 20;
            buttonnext.Height = 20; ;
            buttonnext.Margin = new System.Windows.Thickness(5, 5, 5, 5);
            buttonnext.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            buttonnext.Content = ">";
            buttonnext.Tag = ">";
            buttonnext.FontFamily = new System.Windows.Media.FontFamily("Kristen ITC");
            buttonnext.Click += button_pageLast_Click;
            stackPanel_page.Children.Add(buttonnext);

            stackPanel_page.Children.Add(comboBoxPageSize);

            System.Windows.Controls.Label label1 = new System.Windows.Controls.Label();
            label1.Width = 30;
            label1.Height = 28;
            label1.Margin = new System.Windows.Thickness(5, 5, 5, 5);
            label1.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            label1.Content = "跳至";
            stackPanel_page.Children.Add(label1);

            List<List<string>> lst = SQLiteWrapper.GetInstance().Query();
            //计算总页数
            if (lst.Count % pageSize == 0)
            {
                pageCount = lst.Count / pageSize;
            }
            else
            {
                pageCount = lst.Count / pageSize + 1;
            }
            comboBoxPageIndex.Items.Clear();
            for (int i = 0; i < pageCount; i++)
            {
                comboBoxPageIndex.Items.Add((i + 1).ToString());
            }
            comboBoxPageIndex.SelectedIndex = 0;
            // Removing the handler before adding it keeps exactly one subscription across repeated
            // rebuilds. Otherwise each rebuild would add another, and Init would run several times
            // per selection.
            comboBoxPageIndex.SelectionChanged -= comboBoxPageIndex_SelectionChanged;
            comboBoxPageIndex.SelectionChanged += comboBoxPageIndex_SelectionChanged;
            stackPanel_page.Children.Add(comboBoxPageIndex);

            System.Windows.Controls.Label label2 = new System.Windows.Controls.Label();
            label2.Width = 30;
            label2.Height = 28;
            label2.Margin = new System.Windows.Thickness(5, 5, 5, 5);
            label2.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            label2.Content = "页";
            stackPanel_page.Children.Add(label2);
        }


        /// <summary>
        /// Turns the button's one-based Tag into a zero-based index and shows that page if it is
        /// below pageCount. Example: Tag "3" gives index 2.
        /// </summary>
        private void buttonSelectPage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;

            int pageIndex = int.Parse(button.Tag.ToString()) - 1;
            if (pageIndex < pageCount)
            {
                currentPageIndex = pageIndex;
                //从数据库中查询当页的数据 展示查询信息
                Init();
            }
        }

        /// <summary>
        /// A3答题时，复选框的判定条件为1，单选为0
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkboxA3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it with true treats the indeterminate
            // state as unchecked and stores "0".
            if (true == chkboxA3.IsChecked)
            {
                OCRClientV3_Global.strHistorychkBoxValueA3 = "1";
            }
            else
            {
                OCRClientV3_Global.strHistorychkBoxValueA3 = "0";
            }
        }

        /// <summary>
        /// 阅卷版单选或者复选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkBox_CheckRight_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stores "1" or "0" on the shared settings instance, not on this control. An
            // indeterminate box counts as unchecked.
            if (true == chkBox_CheckRight.IsChecked)
            {
                OCRClientV3_Setting.GetInstance().strHistoryRightchkBox = "1";
            }
            else
            {
                OCRClientV3_Setting.GetInstance().strHistoryRightchkBox = "0";
            }
        }

    }
}
