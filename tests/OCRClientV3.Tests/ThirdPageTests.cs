/*
 * Checks HttpPageRequest, which fetches province, school, grade and exam lists into static
 * DataTables on ThirdPage. For "CheckExam" it sets the task number of the parameter class that
 * matches the current NMode. Column 1 holds codes and column 2 names. The expected values come
 * from the stub server's fixed data.
 */
using System.Data;
using Xunit;

namespace OCRClientV3.Tests
{
    [Collection("server")]
    public class ThirdPageTests
    {
        private readonly OCRClientV3_Setting setting = OCRClientV3_Setting.GetInstance();

        [Fact]
        public void TablesAreFilledAsTheComboBoxesReadThem()
        {
            // The trailing empty strings are unused by the Province request. Row 0 is the first
            // province the stub returns.
            OCRClientV3_Global.HttpPageRequest("Province", setting.ThirdPageProvince, "", "", "");
            Assert.Equal(2, ThirdPage.DataTb_Province.Rows.Count);
            Assert.Equal("11", ThirdPage.DataTb_Province.Rows[0][1].ToString());
            Assert.Equal("北京市", ThirdPage.DataTb_Province.Rows[0][2].ToString());

            // Region 11 has three schools, served two to a page.
            OCRClientV3_Global.HttpPageRequest("School", setting.ThirdPageSchool, ThirdPage.DataTb_Province.Rows[0][1].ToString(), "dd", "dd");
            Assert.Equal(3, ThirdPage.DataTb_School.Rows.Count);
            Assert.Equal("1103", ThirdPage.DataTb_School.Rows[2][1].ToString());
            Assert.Equal("北京第三中学", ThirdPage.DataTb_School.Rows[2][2].ToString());

            OCRClientV3_Global.HttpPageRequest("Grade", setting.ThirdPageGrade, "", "", "");
            Assert.Equal(3, ThirdPage.DataTb_Grade.Rows.Count);
            Assert.Equal("7", ThirdPage.DataTb_Grade.Rows[0][1].ToString());
            Assert.Equal("七年级", ThirdPage.DataTb_Grade.Rows[0][2].ToString());

            // The exam request also fills DataTb_Subject. The "&&" in the URL is passed exactly as
            // written.
            OCRClientV3_Global.HttpPageRequest("Exam", setting.ThirdPageExam + "schoolId=1101&&gradeId=7", "", "", "");
            Assert.Equal(2, ThirdPage.DataTb_Exam.Rows.Count);
            Assert.Equal("E1001", ThirdPage.DataTb_Exam.Rows[0][1].ToString());
            Assert.Equal("期中考试", ThirdPage.DataTb_Exam.Rows[0][2].ToString());
            // DataTable.Select filters subjects by examNo. Row 1 then has the subject id in column
            // 2, a number in column 3 and the name in column 4.
            DataRow[] rows = ThirdPage.DataTb_Subject.Select(string.Format("examNo = '{0}'", "E1001"));
            Assert.Equal(2, rows.Length);
            Assert.Equal("502", rows[1][2].ToString());
            Assert.Equal("2", rows[1][3].ToString());
            Assert.Equal("数学", rows[1][4].ToString());
        }

        [Fact]
        public void CheckExamSetsTheTaskNumberOfTheCurrentMode()
        {
            try
            {
                ScanthirdParameter.sendTaskNo = "";
                // Both task numbers start empty so each request's effect can be seen on its own.
                UploadthirdParameter.sendTaskNo = "";
                OCRClientV3_Global.NMode = (int)eOCRClientVersion.normal;
                // In normal mode only ScanthirdParameter receives the task.
                OCRClientV3_Global.HttpPageRequest("CheckExam", setting.ThirdPageCheckExam + "paperId=501", "", "", "");
                Assert.Equal("TASK-501", ScanthirdParameter.sendTaskNo);
                Assert.Equal("", UploadthirdParameter.sendTaskNo);

                OCRClientV3_Global.NMode = (int)eOCRClientVersion.upload;
                // Upload mode writes UploadthirdParameter and leaves the scan task as it was.
                OCRClientV3_Global.HttpPageRequest("CheckExam", setting.ThirdPageCheckExam + "paperId=601", "", "", "");
                Assert.Equal("TASK-601", UploadthirdParameter.sendTaskNo);
                Assert.Equal("TASK-501", ScanthirdParameter.sendTaskNo);

                UploadthirdParameter.sendTaskNo = "";
                // paperId 999 has no task on the stub, so the task number stays empty.
                OCRClientV3_Global.HttpPageRequest("CheckExam", setting.ThirdPageCheckExam + "paperId=999", "", "", "");
                Assert.Equal("", UploadthirdParameter.sendTaskNo);
            }
            finally
            {
                // Resets NMode to normal for later tests.
                OCRClientV3_Global.NMode = (int)eOCRClientVersion.normal;
            }
        }

        [Fact]
        public void ServerDownLeavesTablesEmpty()
        {
            // Filled first so that the later emptying can be seen.
            OCRClientV3_Global.HttpPageRequest("Province", setting.ThirdPageProvince, "", "", "");
            Assert.NotEqual(0, ThirdPage.DataTb_Province.Rows.Count);
            OCRClientV3_Global.HttpPageRequest("Province", ServerFixture.DownUrl + "third/province", "", "", "");
            // A failed request clears the table instead of keeping the old rows.
            Assert.Equal(0, ThirdPage.DataTb_Province.Rows.Count);
            OCRClientV3_Global.HttpPageRequest("Exam", ServerFixture.DownUrl + "third/exam?schoolId=1101&&gradeId=7", "", "", "");
            Assert.Equal(0, ThirdPage.DataTb_Exam.Rows.Count);
            // The subject table is emptied along with the exams.
            Assert.Equal(0, ThirdPage.DataTb_Subject.Rows.Count);

            ScanthirdParameter.sendTaskNo = "";
            OCRClientV3_Global.HttpPageRequest("CheckExam", ServerFixture.DownUrl + "third/checkexam?paperId=501", "", "", "");
            Assert.Equal("", ScanthirdParameter.sendTaskNo);
        }
    }
}
