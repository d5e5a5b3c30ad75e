/*
 * Holds state shared between pages, plus the shapes of server replies. The three *thirdParameter
 * classes and ThirdPage keep everything in static fields, so every reader sees and changes the
 * same values; TwainWrapper reads ScanthirdParameter and ThirdPage.ThirdPageType. The other
 * classes are plain holders with nested classes for list entries and no logic. Newtonsoft.Json
 * binds members by name, so renaming a member changes which reply field fills it.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace OCRClientV3
{
    /// <summary>
    /// 签到界面全局变量，方便第三个界面对数据的接收
    /// </summary>
    public class ScanthirdParameter
    {
        /// <summary>
        /// The constructor does nothing and every member is static, so an instance carries no data
        /// of its own.
        /// </summary>
        public ScanthirdParameter()
        {
 
        }
        /// <summary>
        /// TwainWrapper writes this into a scan record's task column when ThirdPageValue is true;
        /// it is empty until some code sets it.
        /// </summary>
        public static string sendTaskNo = "";
        public static string sendSchoolID = "";
        public static string sendPaperID = "";
        public static string sendSubjectID = "";
        /// <summary>
        /// When true, TwainWrapper uses resolution code 2 and puts these ids in error records;
        /// false by default.
        /// </summary>
        public static bool ThirdPageValue = false;
    }
    /// <summary>
    /// 签到界面全局变量，方便第三个界面对数据的接收
    /// </summary>
    public class UploadthirdParameter
    {
        /// <summary>
        /// A separate class, so its values are independent of ScanthirdParameter's even though the
        /// field names match.
        /// </summary>
        public UploadthirdParameter()
        {

        }
        public static string sendTaskNo = "";
        public static string sendSchoolID = "";
        public static string sendPaperID = "";
        public static string sendSubjectID = "";
        public static bool ThirdPageValue = false;
    }

    /// <summary>
    /// 签到界面全局变量，方便第三个界面对数据的接收
    /// </summary>
    public class HistorythirdParameter
    {
        /// <summary>
        /// Unlike the other two parameter classes, it has no sendPaperID.
        /// </summary>
        public HistorythirdParameter()
        {

        }
        public static string sendTaskNo = "";
        public static string sendSchoolID = "";
        public static string sendSubjectID = "";
        public static bool ThirdPageValue = false;
    }
    /// <summary>
    /// 实现签到界面更新pdf的变量传输
    /// </summary>,
    internal class ThirdPage
    {
        /// <summary>
        /// All state is static; each DataTable starts empty, with no columns.
        /// </summary>
        public ThirdPage()
        {
       
        }
        public static System.Data.DataTable DataTb_Province = new DataTable();
        public static System.Data.DataTable DataTb_School = new DataTable();
        public static System.Data.DataTable DataTb_Grade = new DataTable();
        public static System.Data.DataTable DataTb_Exam = new DataTable();
        public static System.Data.DataTable DataTb_Subject = new DataTable();
        public static System.Data.DataTable DataTb_res = new DataTable();
        /// <summary>
        /// Lists come in name/id pairs such as Cmbox_School_list and Cmbox_Schoolid_list. Nothing
        /// here keeps a pair the same length, so code that uses one index for both must fill them
        /// together.
        /// </summary>
        public static List<string> Cmbox_Province_list = new List<string>();
        public static List<string> Cmbox_Provinceid_list = new List<string>();
        public static List<string> Cmbox_School_list = new List<string>();
        public static List<string> Cmbox_Schoolid_list = new List<string>();
        public static List<string> Cmbox_Grade_list = new List<string>();
        public static List<string> Cmbox_Gradeid_list = new List<string>();
        public static List<string> Cmbox_Exam_list = new List<string>();
        public static List<string> Cmbox_Examid_list = new List<string>();
        public static List<string> Cmbox_Paperid_list = new List<string>();
        public static List<string> Cmbox_Subject_list = new List<string>();
        public static List<string> Cmbox_Subjectid_list = new List<string>();
        public static List<string> examMatch_list = new List<string>();
        public static List<string> examMatchid_list = new List<string>();
        /// <summary>
        /// Shown in SelectFiles' message box and stored as the first value of the scan records
        /// TwainWrapper writes.
        /// </summary>
        public static string ThirdPageType = "";
    }
    /// <summary>
    /// 接收考试信息
    /// </summary>
    public class ThirdPageInfoReceive
    {
        /// <summary>
        /// Carries both a success flag and a numeric errorCode; a field missing from the reply
        /// keeps its default, false or 0.
        /// </summary>
        public string guid { get; set; }
        public bool success { get; set; }
        public List<MesData> mesdata { get; set; }
        public int errorCode { get; set; }

        #region taskCode信息

        /// <summary>
        /// One entry per task in mesdata, with every field as a string.
        /// </summary>
        public class MesData
        {
            public string taskNo { get; set; }
            public string province { get; set; }
            public string school { get; set; }
            public string grade { get; set; }
            public string exam { get; set; }
            public string subject { get; set; }
        }
        #endregion
    }
    /// <summary>
    /// 左侧3个界面OSS的角色登陆时Token获取
    /// </summary>
    public class OssGetTokenInfo
    {
        /// <summary>
        /// Public fields instead of properties; Newtonsoft.Json binds both.
        /// </summary>
        public int status;
        public string msg;
        public Data data;

        public class AssumedRoleUser
        {
            public string AssumedRoleId { get; set; }
            public string Arn { get; set; }
        }

        /// <summary>
        /// Temporary credential set. Expiration stays a string, so any expiry check must parse it
        /// first.
        /// </summary>
        public class Credentials
        {
            public string AccessKeySecret { get; set; }
            public string AccessKeyId { get; set; }
            public string Expiration { get; set; }
            public string SecurityToken { get; set; }
        }

        /// <summary>
        /// Names the upload target through endpoint, bucketName and objectName, next to the role
        /// and credentials to use.
        /// </summary>
        public class Data
        {
            public string RequestId;
            public AssumedRoleUser assumedRolerUser;
            public Credentials credentials;
            public string endpoint;
            public string bucketName;
            public string objectName;     
        }
    }

    #region 省市信息
    /// <summary>
    /// 省市的原始解析
    /// </summary>
    public class ThirdPageInfoProvince
    {
        public List<MesData> data { get; set; }
        public string msg { get; set; }
        public int status { get; set; }

        #region 省市信息

        public class MesData
        {
            public string regionId { get; set; }
            public string name { get; set; }
            public string geographyTypeCode { get; set; }
            public string geographyTypeName { get; set; }
            /// <summary>
            /// treeResponses is one string, not a nested list.
            /// </summary>
            public string treeResponses { get; set; }
        }
        #endregion
    }
    /// <summary>
    /// 学校的原始解析
    /// </summary>
    public class ThirdPageInfoSchool
    {
        /// <summary>
        /// Unlike the province and grade replies, data here is a single paging object whose result
        /// list holds the schools.
        /// </summary>
        public MesData data { get; set; }
        public string msg { get; set; }
        public int status { get; set; }



        #region 学校信息

        public class Result
        {
            public string schoolId { get; set; }
            public string schoolName { get; set; }

        }

        public class MesData
        {
            /// <summary>
            /// Paging counts arrive as strings, so they must be parsed before any arithmetic.
            /// </summary>
            public string pageNum { get; set; }
            public string pageSize { get; set; }
            public string total { get; set; }
            public List<Result> result { get; set; }
            public string pages { get; set; }
        }
        #endregion
    }
    /// <summary>
    /// 年级的原始解析
    /// </summary>
    public class ThirdPageInfoGrade
    {
        public List<MesData> data { get; set; }
        public string msg { get; set; }
        public int status { get; set; }

        #region 年级信息

        public class MesData
        {
            public string gradeName { get; set; }
            public string gradeId { get; set; }

        }
        #endregion
    }
    /// <summary>
    /// 考试名称的原始解析
    /// </summary>
    public class ThirdPageInfoExam
    {

        public List<MesData> data { get; set; }
        public string msg { get; set; }
        public int status { get; set; }

        #region 考试名称信息

        /// <summary>
        /// Each exam carries its own subject list; paperId and subjectCode are ints, unlike the
        /// string ids elsewhere in this file.
        /// </summary>
        public class MesData
        {
            public string examNo { get; set; }
            public string examName { get; set; }
            public List<ExamInfo> subjects { get; set; }

            #region 科目信息

            public class ExamInfo
            {
                public int paperId { get; set; }
                public int subjectCode { get; set; }
                public string subjectName { get; set; }

            }
            #endregion
        }
        #endregion
    }
    /// <summary>
    /// 返回的考号信息的原始解析
    /// </summary>
    public class ThirdPageCheckExam
    {
        /// <summary>
        /// data is a single object holding the task number, not a list.
        /// </summary>
        public TaskNumber data { get; set; }
        public string msg { get; set; }
        public int status { get; set; }

        #region 任务编号后台无值

        public class TaskNumber
        {
            public string taskNo { get; set; }

        }
        #endregion
    }


    #endregion
}
