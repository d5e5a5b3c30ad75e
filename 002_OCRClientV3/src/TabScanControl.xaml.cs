/*
 * Runs the scan tab. At construction it lists the scanner sources through a temporary
 * TwainWrapper, preselects one, and restores the auto-rotate checkbox from settings. Starting a
 * scan records the answer-sheet type from the selected tab. On the third-party tab it first checks
 * the cascading selections and fetches a task number. It then clears the image directory, switches
 * the main tab through a global handler and runs acquisition on a worker thread. The third-party
 * combo boxes chain province, school, grade, exam and subject: each step issues HttpPageRequest,
 * reads the matching ThirdPage DataTable, and rebuilds parallel name and id lists, so a name's
 * index selects its id.
 */
using System.Data;

namespace OCRClientV3
{
    using AxFiScnLib;
    using OCRClientV3.Communication;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using System.Windows.Interop;
    using System.Net.NetworkInformation;
    using Aliyun.OSS;
    using Microsoft.Win32;


    public partial class TabScanControl : System.Windows.Controls.UserControl
    {
        public TabScanControl()
        {
            InitializeComponent();

            // The proxy button is enabled only when the global proxy flag is true.
            if (OCRClientV3_Global.blProxyValue == false)
            {
                button_NetProxy.IsEnabled = false;
            }
            else
            {
                button_NetProxy.IsEnabled = true;
            }

            // This wrapper is used only to list sources and mark a default selection. It is
            // disposed right after the list is built, and each scan thread creates its own
            // wrapper.
            TwainWrapper twain = new TwainWrapper();
            List<string> retList = twain.GetSaoMiaoYi();
            if (retList.Count == 0)
            {
                // With no sources the combo box stays empty and SelectedIndex stays -1, so the
                // start button stops at its null-selection check.
                label_yiLianJieSaoMiaoYi.Content = "未找到扫描仪";
            }
            for (int i = 0; i < retList.Count; i++)
            {
                string strItem = retList[i];
                comboBox_saoMiaoYi.Items.Add(strItem);
                // Only the first entry equal to the preferred device name is selected. Later
                // duplicates are still added but not selected, because SelectedIndex is no longer
                // -1. Example: sources [A, X, X] select index 1.
                if (comboBox_saoMiaoYi.SelectedIndex == -1)
                {
                    if (strItem == "EPSON DS-760/860")
                    {
                        comboBox_saoMiaoYi.SelectedIndex = i;
                        twain.SetSelectedIndex(i);
                    }
                }
            }
            // Falls back to the first source when the preferred name is absent. Example: sources
            // [A, B] select index 0.
            if (comboBox_saoMiaoYi.SelectedIndex == -1 && retList.Count > 0)
            {
                comboBox_saoMiaoYi.SelectedIndex = 0;
                twain.SetSelectedIndex(0);
            }
            twain.Dispose();

            // Only the exact string "1" checks the box; any other stored value leaves it
            // unchecked.
            if (OCRClientV3_Setting.GetInstance().strScanAutoRotate == "1")
            {
                checkBox_ScanAutoRotate.IsChecked = true;
            }
            else
            {
                checkBox_ScanAutoRotate.IsChecked = false;
            }
        }

        private void button_kaiShiSaoMiao_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast assumes the selected item is a TabItem. If its Name matches none of the
                // three cases, ThirdPageType keeps whatever TabControlTotal_SelectionChanged last
                // set.
                TabItem selctedTabItem = (TabItem)TabControlTotal.SelectedItem;
                if (selctedTabItem.Name == "TabItem_HT")
                {
                    ThirdPage.ThirdPageType = "会课答题卡";
                }
                else if (selctedTabItem.Name == "tabitem_third")
                {
                    ThirdPage.ThirdPageType = "第三方答题卡";
                }
                else if (selctedTabItem.Name == "TabItem_HT_new")
                {
                    ThirdPage.ThirdPageType = "特殊答题卡";
                }
                MessageBox.Show("当前准备扫描上传的是：" + ThirdPage.ThirdPageType);

                // ThirdPageValue is true only after TabControlTotal_SelectionChanged has selected
                // tab index 1.
                if (ScanthirdParameter.ThirdPageValue)
                {
                    // All five third-party combo boxes must have text before a task number is
                    // requested.
                    if (this.cmbox_province.Text == "" || cmbox_school.Text == "" || cmbox_grade.Text == "" || cmbox_exam.Text == "" || cmbox_subject.Text == "")
                    {
                        MessageBox.Show("选项数据不能为空");
                        return;
                    }

                    // Clearing sendTaskNo first means a number left from an earlier scan cannot
                    // pass the check below; only a CheckExam request that writes a new value lets
                    // the scan continue.
                    ScanthirdParameter.sendTaskNo = "";
                    // paperId is the value stored by cmbox_subject_DropDownClosed for the chosen
                    // subject.
                    string URL_Head = OCRClientV3_Setting.GetInstance().ThirdPageCheckExam + "paperId=" + ScanthirdParameter.sendPaperID;
                    OCRClientV3_Global.HttpPageRequest("CheckExam", URL_Head, "", "", "");

                    if (ScanthirdParameter.sendTaskNo == "")
                    {
                        MessageBox.Show("没有获取到TaskNo");
                        return;
                    }
                }

                if (this.comboBox_saoMiaoYi.SelectedItem == null)
                {
                    MessageBox.Show("未找到扫描仪");
                    return;
                }

                // The progress flag and the emptied image directory are set up before the main tab
                // switches to index 1 and before any scan thread starts.
                OCRClientV3_Global.bProgressValue = true;
                GlobalDirectory directory = GlobalDirectory.GetInstance();
                directory.ClearJpgDirectory();
                OCRClientV3_Global.ehTabControlIndex(1, null);

                // Not null here: the check above has already returned when no scanner is selected,
                // for example when no scanner was found at startup.
                string strItem = (string)this.comboBox_saoMiaoYi.SelectedItem;
                // A name containing this device string takes the FSTSaoMiao7460 path and is stored
                // in fiDeviceName. Every other source takes the generic Thread_kaiShiSaoMiao path.
                if (strItem.Contains("PaperStream IP fi-7460"))
                {
                    OCRClientV3_Global.fiDeviceName = strItem;

                    Thread thread = new Thread(FSTSaoMiao7460);
                    // The index is read on the UI thread, stored globally and passed to the worker
                    // as a boxed int, which the thread method unboxes.
                    int saomiaoSel = this.comboBox_saoMiaoYi.SelectedIndex;
                    OCRClientV3_Global.iSaoMiaoSelValue = saomiaoSel;
                    thread.Start(saomiaoSel);
                }
                else
                {
                    // This device name only sets bRorateNo; acquisition still uses the generic
                    // thread.
                    if (strItem.Contains("EPSON DS-50000/60000/70000"))
                    {
                        OCRClientV3_Global.bRorateNo = true;
                    }

                    Thread thread = new Thread(Thread_kaiShiSaoMiao);
                    int saomiaoSel = this.comboBox_saoMiaoYi.SelectedIndex;
                    OCRClientV3_Global.iSaoMiaoSelValue = saomiaoSel;
                    thread.Start(saomiaoSel);
                }
            }
            catch (Exception ex)
            {
                // Only failures on the UI thread land here. Exceptions inside the scan threads are
                // caught by those threads.
                MessageBox.Show(ex.ToString());
                LocalLog.GetInstance().Info(ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the worker thread. iSaoMiaoYiType 0 makes TabScanScaningControl.ehPageIndex read
        /// the page count from the TwainWrapper sender.
        /// </summary>
        private void Thread_kaiShiSaoMiao(object obj)
        {
            OCRClientV3_Global.iSaoMiaoYiType = 0;
            try
            {
                int saomiaoSel = (int)obj;
                // The cancel button in TabScanScaningControl sets this flag to false.
                OCRClientV3_Global.bSaoMiaoYiContinue = true;
                TwainWrapper twain = new TwainWrapper();
                twain.SetSelectedIndex(saomiaoSel);
                // Dispose runs even if Acquire throws, so the wrapper is always released.
                try
                {
                    twain.Acquire();
                }
                finally
                {
                    twain.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The message box is shown from the worker thread, and the exception detail goes
                // only to the log.
                MessageBox.Show("获取扫描仪失败");
                LocalLog.GetInstance().Info(ex.ToString());
            }
        }

        /// <summary>
        /// fst扫描仪
        /// </summary>
        /// <param name="obj"></param>
        private void FSTSaoMiao7460(object obj)
        {
            try
            {
                // Type 1 makes the page-index handler attach fiscan_ScanToFile instead of reading
                // TwainWrapper.pageIndex. Apart from that and the error text, this path matches
                // Thread_kaiShiSaoMiao.
                OCRClientV3_Global.iSaoMiaoYiType = 1;
                int saomiaoSel = (int)obj;
                OCRClientV3_Global.bSaoMiaoYiContinue = true;
                TwainWrapper twain = new TwainWrapper();
                twain.SetSelectedIndex(saomiaoSel);
                try
                {
                    twain.Acquire();
                }
                finally
                {
                    twain.Dispose();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("获取fst扫描仪失败");
                LocalLog.GetInstance().Info(ex.ToString());
            }
        }

        private void scanControlOnline_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ChangeBtn()
        {
            // Subscribed to the login dialog's ChangeTextEvent so the button shows the logged-in
            // user name.
            btn_userlogin.Content = OCRClientV3_Global.UserName;
        }

        private void chkBox_CheckRight_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_userlogin_Click(object sender, RoutedEventArgs e)
        {
            // ShowForm runs before the login dialog, which is modal, so this handler returns only
            // after the dialog closes.
            OCRClientV3_Global.ShowForm();
            UserLogin userLogin = new UserLogin();
            userLogin.ChangeTextEvent += new UserLogin.ChangeTextHandler(ChangeBtn);
            userLogin.ShowDialog();
        }

        private void button_NetProxy_Click(object sender, RoutedEventArgs e)
        {
            // The maximized MiddleLayer is shown non-modally behind the modal NetProxy dialog and
            // is not closed by this handler.
            MiddleLayer middle = new MiddleLayer() { WindowState = System.Windows.Forms.FormWindowState.Maximized };
            middle.Show();
            {
                NetProxy netProxy = new NetProxy();
                netProxy.ShowDialog();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }


        #region 第三方试卷信息界面
        private void cmbox_province_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void combox_test_KeyUp(object sender, KeyEventArgs e)
        {
            List<string> results = new List<string>();
            // FindAll returns a list that is never null, so the dropdown always opens, even with
            // no matches. Empty or blank text matches every entry, because Contains("") is true.
            List<string> sList = new List<string>() { "世界", "世界亚洲", "世界亚洲东亚", "世界亚洲东亚中国", "世界亚洲东亚中国河南省", "世界亚洲东亚中国河南省开封市", "世界亚洲东亚中国河南省开封市开封县", "世界亚洲东亚中国河南省开封市开封县开封瓜" };
            results = sList.FindAll(s => s.Contains(combox_test.Text.Trim()));
            combox_test.ItemsSource = results;
            if (combox_test.ItemsSource != null)
            {
                combox_test.IsDropDownOpen = true;
            }
        }


        private void cmbox_province_KeyUp(object sender, KeyEventArgs e)
        {
            // The filtered list replaces ItemsSource while typing. Only an exact, untrimmed match
            // of a full province name loads its schools.
            cmbox_province.ItemsSource = ThirdPage.Cmbox_Province_list.FindAll(s => s.Contains(cmbox_province.Text.Trim()));
            if (cmbox_province.ItemsSource != null)
            {
                cmbox_province.IsDropDownOpen = true;
            }

            int index = ThirdPage.Cmbox_Province_list.FindIndex(item => item.Equals(cmbox_province.Text));
            if (index >= 0)
            {
                ProvinceData();
            }
        }

        private void cmbox_province_DropDownClosed(object sender, EventArgs e)
        {
            // Closing the dropdown reloads schools, and ProvinceData does nothing when the text
            // matches no province.
            ProvinceData();
        }

        private void cmbox_school_KeyUp(object sender, KeyEventArgs e)
        {
            cmbox_school.ItemsSource = ThirdPage.Cmbox_School_list.FindAll(s => s.Contains(cmbox_school.Text.Trim()));
            if (cmbox_school.ItemsSource != null)
            {
                cmbox_school.IsDropDownOpen = true;
            }

            // SchoolData runs when the province text matches exactly; SchoolData then checks the
            // school text itself.
            int index = ThirdPage.Cmbox_Province_list.FindIndex(item => item.Equals(cmbox_province.Text));
            if (index >= 0)
            {
                SchoolData();
            }
        }

        private void cmbox_school_DropDownClosed(object sender, EventArgs e)
        {
            SchoolData();
        }

        /// <summary>
        ///  cmbox_school
        /// </summary>
        public void ProvinceData()
        {
            // The name index picks the id at the same index, since SelectionChanged fills both
            // lists together. Example: names [P0, P1] and ids [10, 11] turn "P1" into id 11.
            int index = ThirdPage.Cmbox_Province_list.FindIndex(item => item.Equals(cmbox_province.Text));
            if (index >= 0)
            {
                string URL_Head = OCRClientV3_Setting.GetInstance().ThirdPageSchool;
                OCRClientV3_Global.HttpPageRequest("School", URL_Head, ThirdPage.Cmbox_Provinceid_list[index], "dd", "dd");

                // The school lists are rebuilt from column 1 (id) and column 2 (name) of
                // DataTb_School. The school text is cleared so a school from the previous province
                // cannot stay selected.
                ThirdPage.Cmbox_School_list.Clear();
                ThirdPage.Cmbox_Schoolid_list.Clear();
                for (int i = 0; i < ThirdPage.DataTb_School.Rows.Count; i++)
                {
                    ThirdPage.Cmbox_Schoolid_list.Add(ThirdPage.DataTb_School.Rows[i][1].ToString());
                    ThirdPage.Cmbox_School_list.Add(ThirdPage.DataTb_School.Rows[i][2].ToString());
                }

                cmbox_school.Text = "";
                cmbox_school.ItemsSource = ThirdPage.Cmbox_School_list;
                cmbox_school.Items.Refresh();
            }
        }

        public void SchoolData()
        {
            try
            {
                int index = ThirdPage.Cmbox_Province_list.FindIndex(item => item.Equals(cmbox_province.Text));
                int index2 = ThirdPage.Cmbox_School_list.FindIndex(item => item.Equals(cmbox_school.Text));
                // The grade request carries no school or province argument, and grades reload
                // whenever the school text matches a loaded school exactly.
                if (index2 >= 0)
                {
                    string URL_Head = OCRClientV3_Setting.GetInstance().ThirdPageGrade;
                    OCRClientV3_Global.HttpPageRequest("Grade", URL_Head, "", "", "");

                    ThirdPage.Cmbox_Gradeid_list.Clear();
                    ThirdPage.Cmbox_Grade_list.Clear();
                    for (int i = 0; i < ThirdPage.DataTb_Grade.Rows.Count; i++)
                    {
                        ThirdPage.Cmbox_Gradeid_list.Add(ThirdPage.DataTb_Grade.Rows[i][1].ToString());
                        ThirdPage.Cmbox_Grade_list.Add(ThirdPage.DataTb_Grade.Rows[i][2].ToString());
                    }

                    cmbox_grade.Text = "";
                    cmbox_grade.ItemsSource = ThirdPage.Cmbox_Grade_list;
                    cmbox_grade.Items.Refresh();

                    // sendSchoolID is written only after the grade list has been rebuilt, and only
                    // when the school text matched.
                    ScanthirdParameter.sendSchoolID = ThirdPage.Cmbox_Schoolid_list[index2];
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// cmbox_grade
        /// </summary>
        public void GradeData()
        {
            try
            {
                int index = ThirdPage.Cmbox_School_list.FindIndex(item => item.Equals(cmbox_school.Text));
                int index2 = ThirdPage.Cmbox_Grade_list.FindIndex(item => item.Equals(cmbox_grade.Text));
                if (index2 >= 0)
                {
                    // The exam URL joins the school id and grade id found at the matched indexes
                    // of their parallel id lists.
                    string URL_Head = OCRClientV3_Setting.GetInstance().ThirdPageExam + "schoolId=" + ThirdPage.Cmbox_Schoolid_list[index] + "&&gradeId=" + ThirdPage.Cmbox_Gradeid_list[index2];
                    OCRClientV3_Global.HttpPageRequest("Exam", URL_Head, "", "", "");

                    ThirdPage.Cmbox_Exam_list.Clear();
                    ThirdPage.Cmbox_Examid_list.Clear();
                    for (int i = 0; i < ThirdPage.DataTb_Exam.Rows.Count; i++)
                    {
                        // As in the other lists, column 2 holds the display name and column 1 the
                        // id.
                        ThirdPage.Cmbox_Exam_list.Add(ThirdPage.DataTb_Exam.Rows[i][2].ToString());
                        ThirdPage.Cmbox_Examid_list.Add(ThirdPage.DataTb_Exam.Rows[i][1].ToString());
                    }



                    cmbox_exam.Text = "";
                    cmbox_exam.ItemsSource = ThirdPage.Cmbox_Exam_list;
                    cmbox_exam.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        private void cmbox_grade_KeyUp(object sender, KeyEventArgs e)
        {
            cmbox_grade.ItemsSource = ThirdPage.Cmbox_Grade_list.FindAll(s => s.Contains(cmbox_grade.Text.Trim()));
            if (cmbox_grade.ItemsSource != null)
            {
                cmbox_grade.IsDropDownOpen = true;
            }

            int index = ThirdPage.Cmbox_Grade_list.FindIndex(item => item.Equals(cmbox_grade.Text));
            if (index >= 0)
            {
                GradeData();
            }
        }

        private void cmbox_grade_DropDownClosed(object sender, EventArgs e)
        {
            GradeData();
        }

        private void cmbox_exam_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void cmbox_exam_DropDownClosed(object sender, EventArgs e)
        {
            // cmbox_exam_KeyUp does nothing, so ItemsSource stays the full Cmbox_Exam_list and
            // SelectedIndex lines up with Cmbox_Examid_list.
            int selIndex = cmbox_exam.SelectedIndex;
            if (selIndex >= 0)
            {
                string examNo = ThirdPage.Cmbox_Examid_list[selIndex];
                // Single quotes are doubled, as DataTable.Select expressions require. Example:
                // exam id O'1 gives the filter examNo = 'O''1'. No request is made here; the rows
                // come from DataTb_Subject as already loaded.
                string _filter = string.Format("examNo = '{0}'", examNo.Replace("'", "''"));
                DataRow[] rows = ThirdPage.DataTb_Subject.Select(_filter);
                ThirdPage.Cmbox_Subject_list.Clear();
                ThirdPage.Cmbox_Subjectid_list.Clear();
                ThirdPage.Cmbox_Paperid_list.Clear();
                for (int i = 0; i < rows.Length; i++)
                {
                    // Columns 4, 3 and 2 fill three parallel lists, so one index later gives the
                    // paper name, subject number and paper id together.
                    string paperName = rows[i][4].ToString();
                    string subjectNo = rows[i][3].ToString();
                    string paperId = rows[i][2].ToString();

                    ThirdPage.Cmbox_Subject_list.Add(paperName);
                    ThirdPage.Cmbox_Subjectid_list.Add(subjectNo);
                    ThirdPage.Cmbox_Paperid_list.Add(paperId);
                }

                cmbox_subject.Text = "";
                cmbox_subject.ItemsSource = ThirdPage.Cmbox_Subject_list;
                cmbox_subject.Items.Refresh();
            }
        }

        private void cmbox_subject_DropDownClosed(object sender, EventArgs e)
        {
            // FindIndex returns the first exact match, so when two paper names repeat, the ids of
            // the first one are used.
            int index = ThirdPage.Cmbox_Subject_list.FindIndex(item => item.Equals(cmbox_subject.Text));
            if (index >= 0)
            {
                // These values feed the CheckExam request made when the scan starts.
                ScanthirdParameter.sendPaperID = ThirdPage.Cmbox_Paperid_list[index];
                ScanthirdParameter.sendSubjectID = ThirdPage.Cmbox_Subjectid_list[index];
            }
        }
        #endregion

        private void TabControlTotal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //model 第三方
            if (TabControlTotal.SelectedIndex == 1)
            {
                ScanthirdParameter.ThirdPageValue = true;
                ThirdPage.ThirdPageType = "第三方答题卡";
                OCRClientV3_Global.HttpPageRequest("Province", OCRClientV3_Setting.GetInstance().ThirdPageProvince, "", "", "");
                ThirdPage.Cmbox_Province_list.Clear();
                ThirdPage.Cmbox_Provinceid_list.Clear();
                for (int i = 0; i < ThirdPage.DataTb_Province.Rows.Count; i++)
                {
                    ThirdPage.Cmbox_Provinceid_list.Add(ThirdPage.DataTb_Province.Rows[i][1].ToString());
                    ThirdPage.Cmbox_Province_list.Add(ThirdPage.DataTb_Province.Rows[i][2].ToString());
                }
                cmbox_province.ItemsSource = ThirdPage.Cmbox_Province_list;
            }
            else if (TabControlTotal.SelectedIndex == 0)
            {
                // The other tabs turn off the third-party checks done when the scan starts.
                ScanthirdParameter.ThirdPageValue = false;
                ThirdPage.ThirdPageType = "会课答题卡";
            }
            else if (TabControlTotal.SelectedIndex == 2)
            {
                ScanthirdParameter.ThirdPageValue = false;
                ThirdPage.ThirdPageType = "特殊答题卡";
            }
        }

        private void image_scan_middle1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void image_scan_middle1_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Each available format, its data type and its text are appended to the builder. The
            // accumulated text is written to the log only when reading a format throws.
            StringBuilder output = new StringBuilder();

            foreach (string format in e.Data.GetFormats())
            {
                output.AppendLine("Format:" + format);

                try
                {
                    var data = e.Data.GetData(format);
                    output.AppendLine("Type:" + (data == null ? "[null]" : data.GetType().ToString()));
                    output.AppendLine("Data:" + data.ToString());
                }

                catch (Exception ex)
                {
                    output.AppendLine("!!CRASH!! " + ex.Message);
                    LocalLog.GetInstance().Info(output.ToString());
                }

                output.AppendLine("=====================================================");
            }
        }

        private void image_scan_middle1_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Marking the drag as a handled copy lets the image accept the drop.
            e.Effects = System.Windows.DragDropEffects.Copy;
            e.Handled = true;
        }

        /// <summary>
        /// 扫描仪自动旋转配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_ScanAutoRotate_Click(object sender, RoutedEventArgs e)
        {
            // The new value goes both to the in-memory setting and to the ScanAutoRotate key of
            // the default section, so the constructor restores it on the next start.
            if (checkBox_ScanAutoRotate.IsChecked == true)
            {
                OCRClientV3_Setting.GetInstance().strScanAutoRotate = "1";
                OCRClientV3_Setting.GetInstance().WriteString("default", "ScanAutoRotate", "1");
                MessageBox.Show("已经开启扫描仪自动旋转功能，重启软件生效。");
            }
            else
            {
                OCRClientV3_Setting.GetInstance().strScanAutoRotate = "0";
                OCRClientV3_Setting.GetInstance().WriteString("default", "ScanAutoRotate", "0");
                MessageBox.Show("已经关闭扫描仪自动旋转功能，重启软件生效。");
            }
        }
  }
}
