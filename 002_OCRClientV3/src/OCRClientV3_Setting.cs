/*
 * Loads the client's settings from an INI file beside the executable into public string fields,
 * and writes single keys back to it. GetInstance returns the one shared instance, and Init must
 * run before the fields hold file values. Reading and writing both parse the file as a list of
 * lines and locate keys with FindKey, which scans a single section. Init reads only the default
 * section, while WriteString can target any section, and iniLock serializes file access within
 * this process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OCRClientV3
{
    /// <summary>
    /// 程序目录下OCRClientV3.ini的配置，键名为字段名去掉类型前缀
    /// </summary>
    public sealed class OCRClientV3_Setting
    {
        private static readonly OCRClientV3_Setting instance = new OCRClientV3_Setting();
        private readonly string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OCRClientV3.ini");
        private readonly object iniLock = new object();

        /// <summary>
        /// These defaults hold only until Init succeeds. Init assigns every field, and a key
        /// missing from the default section yields an empty string, so a "0" default becomes ""
        /// rather than staying "0".
        /// </summary>
        public string version = "";
        public string serverUrl = "";
        public string serverUrlThird = "";
        public string UserLogin = "";
        public string ossTokenUrl = "";
        public string ThirdPageProvince = "";
        public string ThirdPageSchool = "";
        public string ThirdPageGrade = "";
        public string ThirdPageExam = "";
        public string ThirdPageCheckExam = "";
        public string PageInfo = "";
        public string ThirdPageInfo = "";
        public string logUrl = "";
        public string errorUrl = "";
        public string updateUrl = "";
        public string sScanControlOnline = "0";
        public string sUploadControlOnline = "0";
        public string sHistoryControlOnline = "0";
        public string strAllOnLine = "0";
        public string strScanRightchkBox = "0";
        public string strUploadRightchkBox = "0";
        public string strHistoryRightchkBox = "0";
        public string strScanAutoRotate = "0";

        private OCRClientV3_Setting()
        {
        }

        public static OCRClientV3_Setting GetInstance()
        {
            return instance;
        }

        public bool Init()
        {
            // A missing file returns false before any field is touched, so the defaults remain.
            if (!File.Exists(iniPath))
            {
                LocalLog.GetInstance().Info("配置文件不存在：" + iniPath);
                return false;
            }
            List<string> lines;
            // Only the file read is locked. The fields are then assigned from the local copy of
            // the lines.
            lock (iniLock)
            {
                lines = new List<string>(File.ReadAllLines(iniPath, Encoding.UTF8));
            }
            version = ReadString(lines, "version");
            serverUrl = ReadString(lines, "serverUrl");
            serverUrlThird = ReadString(lines, "serverUrlThird");
            UserLogin = ReadString(lines, "UserLogin");
            ossTokenUrl = ReadString(lines, "ossTokenUrl");
            ThirdPageProvince = ReadString(lines, "ThirdPageProvince");
            ThirdPageSchool = ReadString(lines, "ThirdPageSchool");
            ThirdPageGrade = ReadString(lines, "ThirdPageGrade");
            ThirdPageExam = ReadString(lines, "ThirdPageExam");
            ThirdPageCheckExam = ReadString(lines, "ThirdPageCheckExam");
            PageInfo = ReadString(lines, "PageInfo");
            ThirdPageInfo = ReadString(lines, "ThirdPageInfo");
            logUrl = ReadString(lines, "logUrl");
            errorUrl = ReadString(lines, "errorUrl");
            updateUrl = ReadString(lines, "updateUrl");
            sScanControlOnline = ReadString(lines, "ScanControlOnline");
            sUploadControlOnline = ReadString(lines, "UploadControlOnline");
            sHistoryControlOnline = ReadString(lines, "HistoryControlOnline");
            strAllOnLine = ReadString(lines, "AllOnLine");
            strScanRightchkBox = ReadString(lines, "ScanRightchkBox");
            strUploadRightchkBox = ReadString(lines, "UploadRightchkBox");
            strHistoryRightchkBox = ReadString(lines, "HistoryRightchkBox");
            strScanAutoRotate = ReadString(lines, "ScanAutoRotate");
            return true;
        }

        /// <summary>
        /// 在[section]中找key所在的行，找不到返回-1；end为该节最后一行的下一行
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int end)
        {
            // end doubles as the in-section flag and stays -1 until the matching header is seen.
            // Example with lines [default], a=1, a blank line and [x], searching for a: the header
            // sets end to 1, a=1 sets end to 2 and found to 1, the blank leaves end at 2, and [x]
            // stops the scan, so a new key would go in at index 2, right after a=1.
            end = -1;
            int found = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Any header after the matching one ends the section, so only the first block
                    // with that name is searched.
                    if (end >= 0)
                    {
                        break;
                    }
                    // Lines are trimmed first, so indented headers count, and section names
                    // compare trimmed and case-insensitively.
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    {
                        end = i + 1;
                    }
                    continue;
                }
                if (end < 0)
                {
                    continue;
                }
                // Only non-blank lines advance end, so trailing blank lines stay below an inserted
                // key.
                if (line.Length > 0)
                {
                    end = i + 1;
                }
                int eq = line.IndexOf('=');
                // The first match wins. eq > 0 skips lines with no = or starting with =, and keys
                // compare trimmed and case-insensitively.
                if (found < 0 && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    found = i;
                }
            }
            return found;
        }

        private static string ReadString(List<string> lines, string key)
        {
            int end;
            int index = FindKey(lines, "default", key, out end);
            if (index < 0)
            {
                return "";
            }
            // The value is everything after the first =, trimmed, so a=b=c yields b=c.
            return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// 写回一个键，没有时加在该节末尾，没有该节时新建
        /// </summary>
        public bool WriteString(string section, string key, string value)
        {
            try
            {
                lock (iniLock)
                {
                    // Read, change and write happen under one lock, so two writers in this process
                    // cannot lose each other's change. A missing file starts as an empty list and
                    // takes the new-section branch.
                    List<string> lines = File.Exists(iniPath) ? new List<string>(File.ReadAllLines(iniPath, Encoding.UTF8)) : new List<string>();
                    int end;
                    int index = FindKey(lines, section, key, out end);
                    if (index >= 0)
                    {
                        // The whole line is replaced, so the key takes the spelling passed in and
                        // any spaces around = are dropped.
                        lines[index] = key + "=" + value;
                    }
                    else if (end >= 0)
                    {
                        // end points just past the section's last non-blank line, so a section
                        // holding only its header gets the key right after the header.
                        lines.Insert(end, key + "=" + value);
                    }
                    else
                    {
                        lines.Add("[" + section + "]");
                        lines.Add(key + "=" + value);
                    }
                    // Written as UTF-8 without a byte order mark. Init's UTF-8 read accepts the
                    // file with or without one.
                    File.WriteAllLines(iniPath, lines.ToArray(), new UTF8Encoding(false));
                }
                return true;
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info("写配置失败：" + ex.ToString());
                return false;
            }
        }
    }
}
