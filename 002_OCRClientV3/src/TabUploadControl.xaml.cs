/*
 * Turns PDF files picked by drag-and-drop or a file dialog into upload entries, each tagged with a
 * fresh 32-character GUID and passed to the GlobalUpload singleton. The selected tab sets the
 * answer-sheet type string in ThirdPage.ThirdPageType and whether
 * UploadthirdParameter.ThirdPageValue is on. On the third-party tab, a chain of combo boxes
 * (province, school, grade, exam, subject) is filled one step at a time. Each choice issues an
 * HttpPageRequest, then copies id and name columns from a shared ThirdPage DataTable into parallel
 * id and name lists. The final subject choice sets the paper and subject ids that SelectPdfUpload
 * checks before it opens the file dialog.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using System.Data;
using System.Threading;

namespace OCRClientV3
{
    /// <summary>
    /// TabUploadControl.xaml 的交互逻辑
    /// </summary>
    public partial class TabUploadControl : UserControl
    {
        public TabUploadControl()
        {
            InitializeComponent();
        }

    

        private void image_accept_pdf_DragEnter(object sender, DragEventArgs e)
        {
            // The cast assumes SelectedItem is a TabItem. The name comparisons are exact and
            // case-sensitive, so a tab whose name matches none of the three leaves
            // ThirdPage.ThirdPageType as it was.
            System.Windows.Controls.TabItem tempTabItem =(System.Windows.Controls.TabItem)TabControlTotal.SelectedItem;
            if (tempTabItem.Name == "TabItem_HT")
            {
                ThirdPage.ThirdPageType = "会课答题卡";
              
            }
            else if (tempTabItem.Name == "tabitem_third")
            {
                ThirdPage.ThirdPageType = "第三方答题卡";
            }
            else if (tempTabItem.Name == "TabItem_HT_new")
            {
                ThirdPage.ThirdPageType = "特殊答题卡";
            } 
            List<String> filelist = new List<string>();
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                System.Array array = (System.Array)e.Data.GetData(System.Windows.DataFormats.FileDrop);
                for (int i = 0; i < array.Length; i++)
                {
                    String str = array.GetValue(i).ToString();
                    bool bHasFile = true;
                    // Lower-casing the extension lets "Scan.PDF" pass the ".pdf" test. A path
                    // already in filelist is skipped by the inner scan, so dropping a.pdf, a.pdf
                    // and b.txt leaves only a.pdf.
                    string extension = System.IO.Path.GetExtension(str).ToLower();
                    if (extension == ".pdf")
                    {
                        for (int j = 0; j < filelist.Count; j++)
                        {
                            if (filelist[j] == str)
                            {
                                bHasFile = false;
                            }
                        }
                        if (bHasFile)
                        {
                            filelist.Add(str);
                        }
                    }
                }
            }

            OCRClientV3_Global.ehTabControlIndex(5, null);
            for (int i = 0; i < filelist.Count; i++)
            {
                // Guid.ToString() gives the hyphenated 36-character form, and removing the four
                // hyphens leaves 32 hex digits. The same value is used as the log's guid and as
                // the upload key, which keeps the two linked.
                string guid = System.Guid.NewGuid().ToString().Replace("-", "");
                tagLog log = new tagLog();
                log.guid = guid;
                GlobalUpload.GetInstance().Add(log, guid, filelist[i], "上传PDF");
            }
        }

        private void image_accept_pdf_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectPdfUpload();            
        }

        /// <summary>
        /// This is a thread entry point. Its untyped argument must be the List&lt;string&gt; of
        /// paths given to Thread.Start, or the cast throws on the worker thread.
        /// </summary>
        private void Thread_SelectFiles(object obj)
        {
            List<String> files = (List<String>)obj;
            for (int i = 0; i < files.Count; i++)
            {
                string guid = System.Guid.NewGuid().ToString().Replace("-", "");
                tagLog log = new tagLog();
                log.guid = guid;
                GlobalUpload.GetInstance().Add(log, guid, files[i], "上传PDF");
            }
        }

        private void SelectFiles()
        {
            //打开文件 
            OpenFileDialog ofd = new OpenFileDialog();
            // The filter shows only *.pdf files in the dialog. Cancelling makes ShowDialog return
            // false, so nothing is queued and the global tab handler is not called.
            ofd.Filter = "PDF文件|*.pdf";
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == true)
            {
                List<String> files = ofd.FileNames.ToList();
                for (int i = 0; i < files.Count; i++)
                {
                    string guid = System.Guid.NewGuid().ToString().Replace("-", "");
                    tagLog log = new tagLog();
                    log.guid = guid;
                    GlobalUpload.GetInstance().Add(log, guid, files[i], "上传PDF");
                }
                Thread thTreateUpload = new Thread(Thread_SelectFiles);
                thTreateUpload.Start(files);
                OCRClientV3_Global.ehTabControlIndex(5, null);
            }
        }

        /// <summary>
        /// 选择上传pdf文件
        /// </summary>
        private void SelectPdfUpload()
        {
            // This repeats the tab-name mapping from the drag handler, so the message box below
            // reports the type of the tab currently shown.
            System.Windows.Controls.TabItem tempTabItem = (System.Windows.Controls.TabItem)TabControlTotal.SelectedItem;
            if (tempTabItem.Name == "TabItem_HT")
            {
                ThirdPage.ThirdPageType = "会课答题卡";
             
            }
            else if (tempTabItem.Name == "tabitem_third")
            {
                ThirdPage.ThirdPageType = "第三方答题卡";
            }
            else if (tempTabItem.Name == "TabItem_HT_new")
            {
                ThirdPage.ThirdPageType = "特殊答题卡";
            }
            MessageBox.Show("当前上传的是：" + ThirdPage.ThirdPageType);
            // Only the third-party path checks the inputs and asks the server for a task number.
            // The other tabs go straight to the file dialog.
            if (UploadthirdParameter.ThirdPageValue)   //判断第三方答题卡
            {
                // This compares combo Text, so typed text that matches no list item still passes.
                // The paper id used next comes only from a subject chosen in cmbox_subject.
                if (cmbox_province.Text == "" || cmbox_school.Text == "" || cmbox_grade.Text == "" || cmbox_exam.Text == "" || cmbox_subject.Text == "")   //判断选项不为空
                {
                    MessageBox.Show("选项数据不能为空");
                    return;
                }
                // Clearing sendTaskNo first stops a value left from an earlier exam from
                // satisfying the check below. The upload goes on only if the value is set again
                // during the CheckExam request.
                UploadthirdParameter.sendTaskNo = ""; //清空
                //调用接口，判断考试是定改卡还是网阅考试
                string StrUrlExam = OCRClientV3_Setting.GetInstance().ThirdPageCheckExam + "paperId=" + UploadthirdParameter.sendPaperID;   //调用接口,判断考试是定改卡还是网阅考试
                // The URL is the configured base followed by "paperId=" and the stored id, so a
                // paper id of 77 is appended as paperId=77.
                OCRClientV3_Global.HttpPageRequest("CheckExam", StrUrlExam, "", "", "");

                if (UploadthirdParameter.sendTaskNo == "")
                {
                    MessageBox.Show("没有获取到TaskNo");
                    return;
                }
                SelectFiles();
            }
            else {
                SelectFiles();
            }
        }

        /// <summary>
        /// Three labels share the same action as the image.
        /// </summary>
        private void label12_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectPdfUpload();
        }

        private void label13_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectPdfUpload();
        }

        private void label14_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectPdfUpload();
        }

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {          
        }

        private void chkboxA3_Click(object sender, RoutedEventArgs e)
        {
            // Stores the A3 checkbox state as the string "1" or "0" in a global. A null
            // (indeterminate) IsChecked counts as "0".
            if (chkboxA3.IsChecked == true)
            {
                OCRClientV3_Global.strUploadchkBoxValueA3 = "1";
            }
            else
            {
                OCRClientV3_Global.strUploadchkBoxValueA3 = "0";
            }
        }

        private void chkBox_CheckRight_Click(object sender, RoutedEventArgs e)
        {

        }

        //第三方答题需要
        private void cmbox_province_KeyUp(object sender, KeyEventArgs e)
        {
            // Filters the full province list by substring on the trimmed text. FindAll returns an
            // empty list rather than null, so the drop-down opens on every key, even with no
            // match. The filtered list is only a view: ProvinceData looks the name up in the full
            // list, so its index still lines up with Cmbox_Provinceid_list.
            cmbox_province.ItemsSource = ThirdPage.Cmbox_Province_list.FindAll(s => s.Contains(cmbox_province.Text.Trim()));
            if (cmbox_province.ItemsSource != null)
            {
                cmbox_province.IsDropDownOpen = true;
            }
            string str = cmbox_province.Text;
            // Schools are loaded only once the typed text exactly equals a province name.
            if (ThirdPage.Cmbox_Province_list.Contains(str))
            {
                ProvinceData();
            }
        }

        private void cmbox_province_DropDownClosed(object sender, EventArgs e)
        {
            // This also runs when the list closes without a choice, but ProvinceData does nothing
            // unless the text matches a province.
            ProvinceData();
        }

        private void cmbox_school_KeyUp(object sender, KeyEventArgs e)
        {
            // Applies the same substring filter as the province box, here to the school names.
            cmbox_school.ItemsSource = ThirdPage.Cmbox_School_list.FindAll(s => s.Contains(cmbox_school.Text.Trim()));
            if (cmbox_school.ItemsSource != null)
            {
                cmbox_school.IsDropDownOpen = true;
            }
            string str = cmbox_province.Text;
            if (ThirdPage.Cmbox_Province_list.Contains(str))
            {
                SchoolData();
            }
        }

        private void cmbox_school_DropDownClosed(object sender, EventArgs e)
        {
            SchoolData();
        }

        /// <summary>
        /// Finds the province by exact name and requests that province's schools using the id at
        /// the same index. It then rebuilds the school lists from DataTb_School, reading column 1
        /// as the id and column 2 as the name. Both lists are cleared and refilled in one loop, so
        /// index i names the school whose id is at i. The school text is cleared so a school from
        /// another province cannot stay selected.
        /// </summary>
        public void ProvinceData()
        {
            // FindIndex returns the first match, so if two provinces share a name, the first one's
            // id is used. A result of -1 (no match) skips the whole refresh.
            int intProvince = ThirdPage.Cmbox_Province_list.FindIndex(item => item.Equals(cmbox_province.Text));
            if (intProvince >= 0)
            {
                string StrUrlSchool = OCRClientV3_Setting.GetInstance().ThirdPageSchool;  //省里学校列表响应分析
                OCRClientV3_Global.HttpPageRequest("School", StrUrlSchool, ThirdPage.Cmbox_Provinceid_list[intProvince], "", "");
                ThirdPage.Cmbox_School_list.Clear();
                ThirdPage.Cmbox_Schoolid_list.Clear();
                for (int i = 0; i < ThirdPage.DataTb_School.Rows.Count; i++)
                {
                    ThirdPage.Cmbox_Schoolid_list.Add(ThirdPage.DataTb_School.Rows[i][1].ToString());
                    ThirdPage.Cmbox_School_list.Add(ThirdPage.DataTb_School.Rows[i][2].ToString());
                }
                cmbox_school.Text = "";
                cmbox_school.ItemsSource = ThirdPage.Cmbox_School_list;
                // Refresh is needed because the same List instance is assigned again, and
                // reassigning an unchanged reference does not make the combo re-read the new
                // contents.
                cmbox_school.Items.Refresh();
            }
         
        }



        /// <summary>
        /// Once a school name matches exactly, fetches the grade list and fills the parallel grade
        /// id and name lists from columns 1 and 2 of DataTb_Grade. It also records the chosen
        /// school's id in UploadthirdParameter.sendSchoolID. Any exception, such as an index past
        /// the end of the id list, is shown in a message box instead of leaving the UI event.
        /// </summary>
        public void SchoolData() {
            //年级
            try
            {
                int intProvince = ThirdPage.Cmbox_Province_list.FindIndex(item => item.Equals(cmbox_province.Text));
                int intSchool = ThirdPage.Cmbox_School_list.FindIndex(item => item.Equals(cmbox_school.Text));
                if (intSchool >= 0)
                {
                    string StrUrlGrade = OCRClientV3_Setting.GetInstance().ThirdPageGrade;  //学校里年级列表响应分析
                    OCRClientV3_Global.HttpPageRequest("Grade", StrUrlGrade, "", "", "");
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

                    // sendSchoolID is set only after the grade list is rebuilt. If the school text
                    // matches nothing, the earlier id stays.
                    UploadthirdParameter.sendSchoolID = ThirdPage.Cmbox_Schoolid_list[intSchool];

                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Builds the exam URL from the selected school and grade ids; for example, school id 12
        /// and grade id 3 give "schoolId=12&amp;&amp;gradeId=3". If the school text no longer
        /// matches, intSchool is -1, the list index throws ArgumentOutOfRangeException, and the
        /// catch reports it.
        /// </summary>
        public void GradeData() {
            //考试
            try {
                int intSchool = ThirdPage.Cmbox_School_list.FindIndex(item => item.Equals(cmbox_school.Text));
                int intGrade = ThirdPage.Cmbox_Grade_list.FindIndex(item => item.Equals(cmbox_grade.Text));
                if (intGrade >= 0)
                {
                    string StrUrlExam = OCRClientV3_Setting.GetInstance().ThirdPageExam + "schoolId=" + ThirdPage.Cmbox_Schoolid_list[intSchool] + "&&gradeId=" + ThirdPage.Cmbox_Gradeid_list[intGrade];  //年级里考试列表响应分析
                    OCRClientV3_Global.HttpPageRequest("Exam", StrUrlExam, "", "", "");
                    ThirdPage.Cmbox_Exam_list.Clear();
                    ThirdPage.Cmbox_Examid_list.Clear();
                    for (int i = 0; i < ThirdPage.DataTb_Exam.Rows.Count; i++)
                    {
                        // Exam names come from column 2 and ids from column 1. They are added in
                        // name-then-id order, but both still share index i.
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
                MessageBox.Show(ex.ToString());
            }
        }

       

        private void cmbox_grade_KeyUp(object sender, KeyEventArgs e)
        {
            // Filters grades like the other boxes. On an exact match it loads that grade's exams.
            cmbox_grade.ItemsSource = ThirdPage.Cmbox_Grade_list.FindAll(s => s.Contains(cmbox_grade.Text.Trim()));
            if (cmbox_grade.ItemsSource != null)
            {
                cmbox_grade.IsDropDownOpen = true;
            }
            string str = cmbox_grade.Text;
            if (ThirdPage.Cmbox_Grade_list.Contains(str))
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
            // SelectedIndex lines up with Cmbox_Examid_list because the exam box's ItemsSource is
            // always the full exam list; no typing filter replaces it. Subjects are then filtered
            // locally, with no request.
            int intExam = cmbox_exam.SelectedIndex;
            if (intExam >= 0)  
            {
                string str = ThirdPage.Cmbox_Examid_list[intExam];
                // For exam id "E5" the filter is "examNo = 'E5'". DataTable.Select returns the
                // matching rows, or an empty array when none match, which leaves the subject box
                // empty.
                string strFilter = String.Format("examNo = '{0}'", str);
                DataRow[] foundRows = ThirdPage.DataTb_Subject.Select(strFilter);
                ThirdPage.Cmbox_Subject_list.Clear();
                ThirdPage.Cmbox_Subjectid_list.Clear();
                ThirdPage.Cmbox_Paperid_list.Clear();
                for (int i = 0; i < foundRows.Length; i++)
                {
                    // Column 4 is read as the subject name, column 3 as the subject id, and column
                    // 2 goes into the paper id list. All three are appended together, so one index
                    // reaches all three.
                    string strSubjectName = foundRows[i][4].ToString();
                    string strSubjectID = foundRows[i][3].ToString();
                    string strExamID = foundRows[i][2].ToString();
                    ThirdPage.Cmbox_Subject_list.Add(strSubjectName);
                    ThirdPage.Cmbox_Subjectid_list.Add(strSubjectID);
                    ThirdPage.Cmbox_Paperid_list.Add(strExamID);
                } 
                cmbox_subject.Text = "";
                cmbox_subject.ItemsSource = ThirdPage.Cmbox_Subject_list;
                cmbox_subject.Items.Refresh();
            }
        }

        private void cmbox_subject_DropDownClosed(object sender, EventArgs e)
        {
            // Records the paper and subject ids for the subject whose name matches exactly. If
            // nothing matches, the earlier ids stay, so SelectPdfUpload may check an earlier
            // paper.
            int intSubjectList = ThirdPage.Cmbox_Subject_list.FindIndex(item => item.Equals(cmbox_subject.Text));
            if (intSubjectList >= 0)
            {            
                UploadthirdParameter.sendPaperID = ThirdPage.Cmbox_Paperid_list[intSubjectList];
                UploadthirdParameter.sendSubjectID = ThirdPage.Cmbox_Subjectid_list[intSubjectList];
            }
        }

        private void TabControlTotal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 turns on third-party mode and reloads the provinces on every switch to it,
            // reading column 1 as the id and column 2 as the name. Indexes 0 and 2 turn the mode
            // off, and any other index changes nothing.
            if(TabControlTotal.SelectedIndex==1)   //第三方
            {
                ThirdPage.ThirdPageType = "第三方答题卡";  //标志是第三方答题卡
                UploadthirdParameter.ThirdPageValue = true;  //标志分发接口
                string StrUrlProvince = OCRClientV3_Setting.GetInstance().ThirdPageProvince;    //请求省接口
                OCRClientV3_Global.HttpPageRequest("Province", StrUrlProvince, "", "", "");    //省请求
                ThirdPage.Cmbox_Province_list.Clear();
                ThirdPage.Cmbox_Provinceid_list.Clear();
                for (int i = 0; i < ThirdPage.DataTb_Province.Rows.Count; i++)
                {
                    ThirdPage.Cmbox_Provinceid_list.Add(ThirdPage.DataTb_Province.Rows[i][1].ToString());
                    ThirdPage.Cmbox_Province_list.Add(ThirdPage.DataTb_Province.Rows[i][2].ToString());
                }
                cmbox_province.ItemsSource = ThirdPage.Cmbox_Province_list;
               
            }
            else if (TabControlTotal.SelectedIndex == 0)   //dortatra
            {
                UploadthirdParameter.ThirdPageValue = false;
                ThirdPage.ThirdPageType = "会课答题卡";        
            }
            else if (TabControlTotal.SelectedIndex == 2)   //特殊
            {
                UploadthirdParameter.ThirdPageValue = false;
                ThirdPage.ThirdPageType = "特殊答题卡";
            }
        }

        private void image_accept_pdf_Drop(object sender, DragEventArgs e)
        {
            // Marks the drop as a copy when file data is present, then applies the same .pdf
            // filter and duplicate check as the DragEnter handler. The loop condition tolerates
            // data with no file list; in that case nothing is queued, but ehTabControlIndex(5,
            // null) is still called.
            List<String> filelist = new List<string>();
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            System.Array array = (Array)e.Data.GetData(System.Windows.DataFormats.FileDrop);
            for (int i = 0; array != null && i < array.Length; i++)
            {
                String str = array.GetValue(i).ToString();
                bool bHasFile = true;
                string extension = System.IO.Path.GetExtension(str).ToLower();
                if (extension == ".pdf")
                {

                    for (int j = 0; j < filelist.Count; j++)
                    {
                        if (filelist[j] == str)
                        {
                            bHasFile = false;
                        }
                    }
                    if (bHasFile)
                    {
                        filelist.Add(str);
                    }
                }


            }
            OCRClientV3_Global.ehTabControlIndex(5, null);
            for (int i = 0; i < filelist.Count; i++)
            {
                string guid = System.Guid.NewGuid().ToString().Replace("-", "");
                tagLog log = new tagLog();
                log.guid = guid;
                GlobalUpload.GetInstance().Add(log, guid, filelist[i], "上传PDF");
            }
        }

        private void image_accept_pdf_DragOver(object sender, DragEventArgs e)
        {
            // Sets the effect to Copy on every DragOver so the cursor shows a copy. Handled keeps
            // later handlers in the route from replacing that effect.
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }
    }
}
