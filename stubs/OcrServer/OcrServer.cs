// Stand-in for the marking server and the OSS storage, for local runs and tests.
// A small HttpListener server that answers the calls the client makes (login, OSS token and
// append upload, upload notifications, direct upload, third-party exam data, page info, logs,
// update check and download, proxy check) from data.json and from the files it keeps in its store
// folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OcrServer
{
    public class StubServer
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private static readonly Regex PageRegex = new Regex(@"/Type\s*/Page(?![s])", RegexOptions.Compiled);

        private readonly string prefix;
        private readonly string basePath;
        private readonly DataFile data;
        private readonly object fileLock = new object();
        private readonly object stateLock = new object();
        private readonly Dictionary<string, IssuedToken> tokens = new Dictionary<string, IssuedToken>();
        private readonly HashSet<string> received = new HashSet<string>();
        private HttpListener listener;
        private Thread thread;
        private ManualResetEvent stopping;

        public StubServer(string prefix, string storeDir)
        {
            if (string.IsNullOrEmpty(prefix) || !prefix.EndsWith("/"))
            {
                throw new ArgumentException("The prefix must end with '/'.", "prefix");
            }
            this.prefix = prefix;
            basePath = new Uri(prefix.Replace("+", "localhost").Replace("*", "localhost")).AbsolutePath;
            StoreDir = Path.GetFullPath(storeDir);
            Directory.CreateDirectory(StoreDir);
            string dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            data = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(dataPath, Encoding.UTF8));
        }

        public string StoreDir { get; private set; }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            stopping = new ManualResetEvent(false);
            thread = new Thread(AcceptLoop);
            thread.IsBackground = true;
            thread.Name = "StubServer";
            thread.Start(listener);
        }

        public void Stop()
        {
            if (stopping != null)
            {
                stopping.Set();
            }
            if (thread != null)
            {
                thread.Join(5000);
                thread = null;
            }
            if (listener != null)
            {
                try
                {
                    listener.Close();
                }
                catch (Exception)
                {
                }
                listener = null;
            }
        }

        /// <summary>
        /// Takes requests until Stop; each one is handled on the ThreadPool. GetContext does not
        /// always return when the listener closes under Mono, so the loop waits on the pending
        /// BeginGetContext and on the stop event together.
        /// </summary>
        private void AcceptLoop(object state)
        {
            HttpListener l = (HttpListener)state;
            WaitHandle stop = stopping;
            while (true)
            {
                IAsyncResult pending;
                try
                {
                    pending = l.BeginGetContext(null, null);
                }
                catch (Exception)
                {
                    return;
                }
                if (WaitHandle.WaitAny(new WaitHandle[] { stop, pending.AsyncWaitHandle }) == 0)
                {
                    return;
                }
                HttpListenerContext ctx;
                try
                {
                    ctx = l.EndGetContext(pending);
                }
                catch (Exception)
                {
                    if (!l.IsListening)
                    {
                        return;
                    }
                    continue;
                }
                ThreadPool.QueueUserWorkItem(Handle, ctx);
            }
        }

        private void Handle(object state)
        {
            HttpListenerContext ctx = (HttpListenerContext)state;
            try
            {
                Dispatch(ctx);
            }
            catch (Exception ex)
            {
                try
                {
                    Reply(ctx, 500, "Internal error: " + ex.GetType().Name + ": " + ex.Message);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private void Dispatch(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string method = req.HttpMethod.ToUpperInvariant();
            string rawQuery;
            string path = SplitRawUrl(req.RawUrl, out rawQuery);
            Dictionary<string, string> q = ParseQuery(rawQuery);
            // A request in proxy form carries the absolute URL in its request line.
            bool proxied = (req.RawUrl ?? "").IndexOf("://", StringComparison.Ordinal) >= 0;

            if (proxied && Is(path, "ruok") && method == "GET")
            {
                Reply(ctx, 200, "OK");
            }
            else if (Is(path, "user/login") && method == "POST")
            {
                Login(ctx);
            }
            else if (Is(path, "oss/token") && method == "GET")
            {
                OssToken(ctx, q);
            }
            else if (path.StartsWith("oss/", StringComparison.OrdinalIgnoreCase) && method == "PUT")
            {
                OssPut(ctx, path.Substring(4), q);
            }
            else if ((Is(path, "upload") || Is(path, "upload3")) && method == "GET" && q.ContainsKey("gettime"))
            {
                Reply(ctx, 200, DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            }
            else if (Is(path, "upload") && method == "POST")
            {
                Notify(ctx, q, rawQuery);
            }
            else if (Is(path, "upload3") && method == "GET" && q.ContainsKey("getfilelen"))
            {
                FileLen(ctx, q);
            }
            else if (Is(path, "upload3") && method == "POST")
            {
                DirectUpload(ctx, q, rawQuery);
            }
            else if (Is(path, "third/province") && method == "GET")
            {
                Provinces(ctx);
            }
            else if (Is(path, "third/school") && method == "GET")
            {
                Schools(ctx, q);
            }
            else if (Is(path, "third/grade") && method == "GET")
            {
                Grades(ctx);
            }
            else if (Is(path, "third/exam") && method == "GET")
            {
                Exams(ctx, q);
            }
            else if (Is(path, "third/checkexam") && method == "GET")
            {
                CheckExam(ctx, q);
            }
            else if (Is(path, "pageinfo") && method == "GET")
            {
                PageInfo(ctx, q);
            }
            else if (Is(path, "thirdpageinfo") && method == "GET")
            {
                ThirdPageInfo(ctx, q);
            }
            else if ((Is(path, "log") || Is(path, "error")) && method == "POST")
            {
                byte[] body = ReadBody(ctx.Request);
                string file = Path.Combine(StoreDir, Is(path, "log") ? "log.txt" : "error.txt");
                lock (fileLock)
                {
                    using (FileStream fs = new FileStream(file, FileMode.Append, FileAccess.Write))
                    {
                        fs.Write(body, 0, body.Length);
                        fs.WriteByte((byte)'\n');
                    }
                }
                Reply(ctx, 200, "OK");
            }
            else if (Is(path, "update/version") && method == "GET")
            {
                ReplyJson(ctx, 200, new { version = data.version, url = data.updateUrl });
            }
            else if (path.StartsWith("update/", StringComparison.OrdinalIgnoreCase) && method == "GET")
            {
                UpdateFile(ctx, path.Substring(7));
            }
            else
            {
                Reply(ctx, 404, "Not found: " + method + " /" + path);
            }
        }

        private void Login(HttpListenerContext ctx)
        {
            string body = Utf8.GetString(ReadBody(ctx.Request));
            string userName = null;
            string password = null;
            try
            {
                JObject o = JObject.Parse(body);
                userName = (string)o["userName"];
                password = (string)o["password"];
            }
            catch (Exception)
            {
            }
            DataUser user = null;
            if (userName != null && password != null && data.users != null)
            {
                user = data.users.FirstOrDefault(u => u.userName == userName && u.password == password);
            }
            if (user == null)
            {
                ReplyJson(ctx, 200, new { msg = "用户名或密码错误", status = 1, data = (object)null });
                return;
            }
            ReplyJson(ctx, 200, new
            {
                msg = "操作成功.",
                status = 0,
                data = new
                {
                    COOKIE_DOMAIN = "",
                    COOKIE_VALUE = user.cookieValue,
                    COOKIE_NAME = "",
                    REAL_NAME = user.realName
                }
            });
        }

        private void OssToken(HttpListenerContext ctx, Dictionary<string, string> q)
        {
            string guid = Get(q, "guid");
            if (string.IsNullOrEmpty(guid))
            {
                ReplyJson(ctx, 200, new { status = 1, msg = "缺少guid", data = (object)null });
                return;
            }
            string keyId = "STS." + NewId().Substring(0, 20);
            string secret = NewId();
            string token = "CAIS" + NewId() + NewId();
            string objectName = guid + ".pdf";
            lock (stateLock)
            {
                // The reply below names an expiration an hour ahead, but this stub keeps every
                // issued key id until the server stops and never checks the time, unlike OSS,
                // which refuses STS credentials once they expire.
                tokens[keyId] = new IssuedToken { SecurityToken = token, ObjectName = objectName };
            }
            ReplyJson(ctx, 200, new
            {
                status = 0,
                msg = "ok",
                data = new
                {
                    RequestId = NewId().ToUpperInvariant(),
                    assumedRolerUser = new
                    {
                        AssumedRoleId = "3000" + NewId().Substring(0, 12) + ":" + guid,
                        Arn = "acs:ram::1000000000000000:role/ocr-upload/" + guid
                    },
                    credentials = new
                    {
                        AccessKeySecret = secret,
                        AccessKeyId = keyId,
                        Expiration = DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                        SecurityToken = token
                    },
                    endpoint = prefix + "oss",
                    bucketName = data.bucket,
                    objectName = objectName
                }
            });
        }

        private void OssPut(HttpListenerContext ctx, string rest, Dictionary<string, string> q)
        {
            int slash = rest.IndexOf('/');
            string bucket = slash < 0 ? rest : rest.Substring(0, slash);
            string objectName = slash < 0 ? "" : rest.Substring(slash + 1);
            if (bucket != data.bucket)
            {
                Reply(ctx, 404, "NoSuchBucket: " + bucket);
                return;
            }
            // IsSafeName refuses any '/', so only flat object names are accepted here and stored
            // directly in StoreDir, unlike OSS, where object keys may contain '/'.
            if (!IsSafeName(objectName))
            {
                Reply(ctx, 400, "InvalidObjectName: " + objectName);
                return;
            }
            string keyId = ctx.Request.Headers["x-oss-access-key-id"];
            string token = ctx.Request.Headers["x-oss-security-token"];
            IssuedToken issued = null;
            lock (stateLock)
            {
                if (keyId != null)
                {
                    tokens.TryGetValue(keyId, out issued);
                }
            }
            // Only the key id and token are compared. This stub checks no request signature, so
            // the AccessKeySecret it hands out is never used, whereas OSS requires each request to
            // be signed with that secret.
            if (issued == null || issued.SecurityToken != token)
            {
                Reply(ctx, 403, "AccessDenied: the access key id and security token were not issued by this server");
                return;
            }
            if (issued.ObjectName != objectName)
            {
                Reply(ctx, 403, "AccessDenied: the token was issued for " + issued.ObjectName + ", not " + objectName);
                return;
            }
            long position = 0;
            // Here a PUT with a position query appends. OSS appends through POST with both the
            // append and position parameters, and treats a PUT as a whole-object upload.
            string posText = Get(q, "position");
            if (posText != null && !long.TryParse(posText, NumberStyles.None, CultureInfo.InvariantCulture, out position))
            {
                Reply(ctx, 400, "InvalidArgument: position " + posText);
                return;
            }
            byte[] body = ReadBody(ctx.Request);
            string file = Path.Combine(StoreDir, objectName);
            long length;
            lock (fileLock)
            {
                long current = File.Exists(file) ? new FileInfo(file).Length : 0;
                if (posText != null && position != current)
                {
                    ctx.Response.AddHeader("x-oss-next-append-position", current.ToString(CultureInfo.InvariantCulture));
                    // The 409 status and the next-append-position header match OSS, but the stub's
                    // error body is plain text, where OSS sends an XML error document.
                    Reply(ctx, 409, "PositionNotEqualToLength: position " + position + ", current length " + current);
                    return;
                }
                // No position means a plain put of the whole object.
                FileMode mode = position == 0 ? FileMode.Create : FileMode.Open;
                using (FileStream fs = new FileStream(file, mode, FileAccess.Write))
                {
                    fs.Seek(position, SeekOrigin.Begin);
                    fs.Write(body, 0, body.Length);
                    length = fs.Length;
                }
            }
            ctx.Response.AddHeader("x-oss-next-append-position", length.ToString(CultureInfo.InvariantCulture));
            Reply(ctx, 200, "OK");
        }

        private void Notify(HttpListenerContext ctx, Dictionary<string, string> q, string rawQuery)
        {
            ReadBody(ctx.Request);
            string guid = Get(q, "guid");
            if (string.IsNullOrEmpty(guid))
            {
                guid = Get(q, "taskId");
            }
            if (string.IsNullOrEmpty(guid))
            {
                Reply(ctx, 400, "missing guid");
                return;
            }
            MarkReceived(guid, rawQuery);
            Reply(ctx, 200, "OK");
        }

        /// <summary>
        /// Sends a file of the "update" folder beside data.json, as the update download.
        /// </summary>
        private void UpdateFile(HttpListenerContext ctx, string name)
        {
            string file = IsSafeName(name) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update", name) : null;
            if (file == null || !File.Exists(file))
            {
                Reply(ctx, 404, "Not found: update/" + name);
                return;
            }
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                HttpListenerResponse res = ctx.Response;
                res.StatusCode = 200;
                res.ContentType = "application/octet-stream";
                res.ContentLength64 = fs.Length;
                fs.CopyTo(res.OutputStream);
                res.OutputStream.Close();
            }
        }

        private void FileLen(HttpListenerContext ctx, Dictionary<string, string> q)
        {
            string guid = Get(q, "guid");
            if (!IsSafeName(guid))
            {
                Reply(ctx, 400, "missing or invalid guid");
                return;
            }
            string file = Path.Combine(StoreDir, guid + ".pdf");
            long length;
            lock (fileLock)
            {
                length = File.Exists(file) ? new FileInfo(file).Length : 0;
            }
            Reply(ctx, 200, length.ToString(CultureInfo.InvariantCulture));
        }

        private void DirectUpload(HttpListenerContext ctx, Dictionary<string, string> q, string rawQuery)
        {
            string guid = Get(q, "guid");
            if (!IsSafeName(guid))
            {
                ReadBody(ctx.Request);
                Reply(ctx, 400, "missing or invalid guid");
                return;
            }
            byte[] body = ReadBody(ctx.Request);
            string contentType = ctx.Request.ContentType ?? "";
            bool multipart = contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase);
            int start = 0;
            int count = body.Length;
            if (multipart)
            {
                if (!FindFilesPart(body, contentType, out start, out count))
                {
                    Reply(ctx, 400, "no complete multipart field named files");
                    return;
                }
            }
            string file = Path.Combine(StoreDir, guid + ".pdf");
            lock (fileLock)
            {
                using (FileStream fs = new FileStream(file, FileMode.Append, FileAccess.Write))
                {
                    fs.Write(body, start, count);
                }
            }
            MarkReceived(guid, rawQuery);
            Reply(ctx, 200, multipart ? "POST success." : "OK");
        }

        private void Provinces(HttpListenerContext ctx)
        {
            var list = data.provinces.Select(p => new
            {
                regionId = p.regionId,
                name = p.name,
                geographyTypeCode = (string)null,
                geographyTypeName = (string)null,
                treeResponses = (string)null
            }).ToList();
            ReplyJson(ctx, 200, new { data = list, msg = "操作成功", status = 0 });
        }

        private void Schools(HttpListenerContext ctx, Dictionary<string, string> q)
        {
            string regionId = Get(q, "regionId");
            int pageNum;
            if (!int.TryParse(Get(q, "pageNum"), NumberStyles.Integer, CultureInfo.InvariantCulture, out pageNum) || pageNum < 1)
            {
                pageNum = 1;
            }
            int size = data.schoolPageSize > 0 ? data.schoolPageSize : 10;
            List<DataSchool> all = data.schools.Where(s => s.regionId == regionId).ToList();
            int total = all.Count;
            int pages = Math.Max(1, (total + size - 1) / size);
            var result = all.Skip((pageNum - 1) * size).Take(size)
                .Select(s => new { schoolId = s.schoolId, schoolName = s.schoolName }).ToList();
            ReplyJson(ctx, 200, new
            {
                data = new
                {
                    pageNum = pageNum.ToString(CultureInfo.InvariantCulture),
                    pageSize = size.ToString(CultureInfo.InvariantCulture),
                    total = total.ToString(CultureInfo.InvariantCulture),
                    pages = pages.ToString(CultureInfo.InvariantCulture),
                    result = result
                },
                msg = "操作成功",
                status = 0
            });
        }

        private void Grades(HttpListenerContext ctx)
        {
            var list = data.grades.Select(g => new { gradeName = g.gradeName, gradeId = g.gradeId }).ToList();
            ReplyJson(ctx, 200, new { data = list, msg = "操作成功", status = 0 });
        }

        private void Exams(HttpListenerContext ctx, Dictionary<string, string> q)
        {
            string schoolId = Get(q, "schoolId");
            string gradeId = Get(q, "gradeId");
            var list = data.exams
                .Where(e => (schoolId == null || e.schoolId == schoolId) && (gradeId == null || e.gradeId == gradeId))
                .Select(e => new
                {
                    examNo = e.examNo,
                    examName = e.examName,
                    subjects = e.subjects.Select(s => new
                    {
                        paperId = s.paperId,
                        subjectCode = s.subjectCode,
                        subjectName = s.subjectName
                    }).ToList()
                }).ToList();
            ReplyJson(ctx, 200, new { data = list, msg = "操作成功", status = 0 });
        }

        private void CheckExam(HttpListenerContext ctx, Dictionary<string, string> q)
        {
            int paperId;
            DataSubject found = null;
            if (int.TryParse(Get(q, "paperId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out paperId))
            {
                found = data.exams.SelectMany(e => e.subjects).FirstOrDefault(s => s.paperId == paperId);
            }
            if (found == null)
            {
                ReplyJson(ctx, 200, new { data = (object)null, msg = "试卷不存在", status = 1 });
                return;
            }
            ReplyJson(ctx, 200, new { data = new { taskNo = found.taskNo }, msg = "操作成功", status = 0 });
        }

        private void PageInfo(HttpListenerContext ctx, Dictionary<string, string> q)
        {
            string guid = Get(q, "guid");
            if (!WasReceived(guid))
            {
                ReplyJson(ctx, 200, new { guid = guid, success = false, studentStatisticsList = (object)null, errorCode = 1 });
                return;
            }
            int pages = CountPages(guid);
            if (pages < 0)
            {
                ReplyJson(ctx, 200, new { guid = guid, success = false, studentStatisticsList = (object)null, errorCode = 3 });
                return;
            }
            List<int> uploaded = new List<int>();
            for (int i = 1; i <= pages; i++)
            {
                uploaded.Add(i);
            }
            DataPageInfo p = data.pageInfo ?? new DataPageInfo();
            var entry = new
            {
                taskNo = p.taskNo,
                taskName = p.taskName,
                groupName = p.groupName,
                studentname = p.studentname,
                userAccount = p.userAccount,
                uploadpageNOs = uploaded,
                absentpageNOs = new List<int>(),
                totalPageCount = pages
            };
            ReplyJson(ctx, 200, new { guid = guid, success = true, studentStatisticsList = new[] { entry }, errorCode = 0 });
        }

        private void ThirdPageInfo(HttpListenerContext ctx, Dictionary<string, string> q)
        {
            string guid = Get(q, "guid");
            if (!WasReceived(guid))
            {
                ReplyJson(ctx, 200, new { msg = "暂未收到这次上传的记录", statusCode = 1 });
                return;
            }
            int pages = Math.Max(0, CountPages(guid));
            ReplyJson(ctx, 200, new { msg = "已收到本次上传，共" + pages + "页", statusCode = 0 });
        }

        private void MarkReceived(string guid, string rawQuery)
        {
            lock (stateLock)
            {
                received.Add(guid);
            }
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(StoreDir, "received.log"), rawQuery + "\n", Utf8);
            }
        }

        private bool WasReceived(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return false;
            }
            lock (stateLock)
            {
                return received.Contains(guid);
            }
        }

        /// <summary>
        /// Page count of the stored PDF for guid: -1 when there is no file, otherwise the number
        /// of page objects, at least 1 for a non-empty file.
        /// </summary>
        private int CountPages(string guid)
        {
            if (!IsSafeName(guid))
            {
                return -1;
            }
            string file = Path.Combine(StoreDir, guid + ".pdf");
            byte[] bytes;
            lock (fileLock)
            {
                if (!File.Exists(file))
                {
                    return -1;
                }
                bytes = File.ReadAllBytes(file);
            }
            string text = Encoding.GetEncoding(28591).GetString(bytes);
            int count = PageRegex.Matches(text).Count;
            if (count == 0 && bytes.Length > 0)
            {
                count = 1;
            }
            return count;
        }

        /// <summary>
        /// Finds the bytes of the multipart field named "files": from the blank line after the
        /// part headers up to the "\r\n--boundary" that follows.
        /// </summary>
        private static bool FindFilesPart(byte[] body, string contentType, out int start, out int count)
        {
            start = 0;
            count = 0;
            string boundary = null;
            foreach (string piece in contentType.Split(';'))
            {
                string p = piece.Trim();
                if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                {
                    boundary = p.Substring(9).Trim('"');
                }
            }
            if (string.IsNullOrEmpty(boundary))
            {
                return false;
            }
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] closing = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] blankLine = Encoding.ASCII.GetBytes("\r\n\r\n");
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int headersStart = pos + delimiter.Length;
                if (headersStart + 2 <= body.Length && body[headersStart] == '-' && body[headersStart + 1] == '-')
                {
                    return false;
                }
                int headersEnd = IndexOf(body, blankLine, headersStart);
                if (headersEnd < 0)
                {
                    return false;
                }
                string headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
                int contentStart = headersEnd + blankLine.Length;
                int contentEnd = IndexOf(body, closing, contentStart);
                if (contentEnd < 0)
                {
                    return false;
                }
                if (Regex.IsMatch(headers, "Content-Disposition:[^\r\n]*\\bname=\"files\"", RegexOptions.IgnoreCase))
                {
                    start = contentStart;
                    count = contentEnd - contentStart;
                    return true;
                }
                pos = contentEnd + 2;
            }
            return false;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            int last = haystack.Length - needle.Length;
            for (int i = Math.Max(0, from); i <= last; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j])
                {
                    j++;
                }
                if (j == needle.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool IsSafeName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOf('/') < 0
                && name.IndexOf('\\') < 0
                && name.IndexOf("..", StringComparison.Ordinal) < 0
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static string Get(Dictionary<string, string> q, string key)
        {
            string value;
            return q.TryGetValue(key, out value) ? value : null;
        }

        private bool Is(string path, string route)
        {
            return string.Equals(path, route, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Splits the raw URL into the path relative to the prefix (unescaped, no leading or
        /// trailing '/') and the raw query (without '?').
        /// </summary>
        private string SplitRawUrl(string rawUrl, out string rawQuery)
        {
            string url = rawUrl ?? "/";
            int schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd >= 0)
            {
                int pathStart = url.IndexOf('/', schemeEnd + 3);
                url = pathStart < 0 ? "/" : url.Substring(pathStart);
            }
            int question = url.IndexOf('?');
            rawQuery = question < 0 ? "" : url.Substring(question + 1);
            string path = question < 0 ? url : url.Substring(0, question);
            path = Uri.UnescapeDataString(path);
            if (path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(basePath.Length);
            }
            return path.Trim('/');
        }

        private static Dictionary<string, string> ParseQuery(string rawQuery)
        {
            Dictionary<string, string> q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in rawQuery.Split('&'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                int eq = part.IndexOf('=');
                string key = Decode(eq < 0 ? part : part.Substring(0, eq));
                string value = eq < 0 ? "" : Decode(part.Substring(eq + 1));
                if (!q.ContainsKey(key))
                {
                    q[key] = value;
                }
            }
            return q;
        }

        private static string Decode(string s)
        {
            try
            {
                return Uri.UnescapeDataString(s.Replace('+', ' '));
            }
            catch (Exception)
            {
                return s;
            }
        }

        private static byte[] ReadBody(HttpListenerRequest req)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static void ReplyJson(HttpListenerContext ctx, int status, object value)
        {
            Send(ctx, status, "application/json; charset=utf-8", JsonConvert.SerializeObject(value, Formatting.None));
        }

        private static void Reply(HttpListenerContext ctx, int status, string text)
        {
            Send(ctx, status, "text/plain; charset=utf-8", text.Replace("\r", " ").Replace("\n", " "));
        }

        private static void Send(HttpListenerContext ctx, int status, string contentType, string text)
        {
            byte[] bytes = Utf8.GetBytes(text);
            HttpListenerResponse res = ctx.Response;
            res.StatusCode = status;
            res.ContentType = contentType;
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
            res.OutputStream.Close();
        }

        private class IssuedToken
        {
            public string SecurityToken;
            public string ObjectName;
        }

        private class DataFile
        {
            public string bucket { get; set; } = "";
            public int schoolPageSize { get; set; }
            public string version { get; set; } = "";
            public string updateUrl { get; set; } = "";
            public DataPageInfo pageInfo { get; set; }
            public List<DataUser> users { get; set; } = new List<DataUser>();
            public List<DataProvince> provinces { get; set; } = new List<DataProvince>();
            public List<DataSchool> schools { get; set; } = new List<DataSchool>();
            public List<DataGrade> grades { get; set; } = new List<DataGrade>();
            public List<DataExam> exams { get; set; } = new List<DataExam>();
        }

        private class DataPageInfo
        {
            public string taskNo { get; set; } = "";
            public string taskName { get; set; } = "扫描任务";
            public string groupName { get; set; } = "默认分组";
            public string studentname { get; set; } = "学生";
            public string userAccount { get; set; } = "student";
        }

        private class DataUser
        {
            public string userName { get; set; }
            public string password { get; set; }
            public int cookieValue { get; set; }
            public string realName { get; set; }
        }

        private class DataProvince
        {
            public string regionId { get; set; }
            public string name { get; set; }
        }

        private class DataSchool
        {
            public string schoolId { get; set; }
            public string schoolName { get; set; }
            public string regionId { get; set; }
        }

        private class DataGrade
        {
            public string gradeId { get; set; }
            public string gradeName { get; set; }
        }

        private class DataExam
        {
            public string examNo { get; set; }
            public string examName { get; set; }
            public string schoolId { get; set; }
            public string gradeId { get; set; }
            public List<DataSubject> subjects { get; set; } = new List<DataSubject>();
        }

        private class DataSubject
        {
            public int paperId { get; set; }
            public int subjectCode { get; set; }
            public string subjectName { get; set; }
            public string taskNo { get; set; }
        }
    }
}
