/*
 * Uploads one local file over HTTP on a background thread, resuming from the byte count the server
 * reports, and publishes progress through a polled value. Upload_Request stores the address and
 * paths and starts Thread_Upload. Each attempt asks OCRClientV3_Global.GetFileLen how many bytes
 * the server holds, seeks past them and streams the rest. The body is either a chunked raw body or
 * a single multipart form part, chosen by whether the address contains "answer_sheet". percent
 * holds a fraction while sending, 1 on success and -1 on failure; callers read it through
 * GetPercent and stop work with Close. post_ocrServer is a separate synchronous POST with an empty
 * body, retried up to five times.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;

namespace OCRClientV3
{
    internal class UploadClass
    {
        /// <summary>
        /// These are set by Upload_Request before the worker thread starts, and the worker reads
        /// them.
        /// </summary>
        private string m_address = "";
        private string m_fileNamePath = "";
        private string m_saveName = "";
        /// <summary>
        /// Static, so every instance shares one value. It holds the server-reported offset for the
        /// current attempt, and -1 means the length query failed.
        /// </summary>
        public static int ifilelen = 0;

        /// <summary>
        /// Written by the upload thread and read from other threads through GetPercent. 1 ends the
        /// retry loop as a success; -1 reports failure.
        /// </summary>
        private double percent = 0;
        /// <summary>
        /// Set from another thread by Close. It is checked before each attempt and before each
        /// block is written.
        /// </summary>
        private bool bClose = false;

        public double GetPercent()
        {
            return percent;
        }

        public void Close()
        {
            bClose = true;
        }

        /// <summary>
        /// Makes up to five attempts, with waits of 3, 10, 30 and 60 seconds between them. A
        /// success (percent == 1) breaks out early, and Close stops further attempts. After the
        /// fifth failed attempt there is no wait.
        /// </summary>
        private void Thread_Upload()
        {
            // Close takes effect only at the next check, so a wait already in progress still runs
            // to its end.
            for (int j = 0; j < 5 && !bClose; j++)
            {
                // Reset at the start of each attempt so that progress starts again from zero.
                percent = 0;
                FileStream fileStream = null;
                BinaryReader binaryReader = null;
                // When bReUpload is set, no request is sent and the file is not opened, and the
                // loop runs all five attempts with their waits.
                if (!OCRClientV3_Global.bReUpload)
                {
                    // The file is reopened on every attempt because each attempt closes it, either on
                    // the failed length query or in the finally block. A file that cannot be opened
                    // fails the upload.
                    try
                    {
                        fileStream = new FileStream(m_fileNamePath, FileMode.Open, FileAccess.Read);
                    }
                    catch (Exception exp)
                    {
                        LocalLog.GetInstance().Info(exp.ToString());
                        percent = -1;
                        return;
                    }
                    binaryReader = new BinaryReader(fileStream);
                    // Thirdvalue only selects which log line is written below; the request always
                    // goes to m_address. NMode values other than 1, 2 and 3 leave it false.
                    bool Thirdvalue = false;
                    switch (OCRClientV3_Global.NMode)
                    {
                        case 1:
                            Thirdvalue = ScanthirdParameter.ThirdPageValue;
                            break;
                        case 2://上传
                            Thirdvalue = UploadthirdParameter.ThirdPageValue;
                            break;
                        case 3://历史记录下发
                            Thirdvalue = HistorythirdParameter.ThirdPageValue;
                            break;
                        default:
                            break;
                    }


                    if (Thirdvalue || ThirdPage.ThirdPageType == "特殊答题卡")
                    {
                        LocalLog.GetInstance().Info("当前是第三方或者是特殊答题卡上传，将使用serverAddressThird windows的URL进行上传！");
                    }
                    else 
                    {
                        LocalLog.GetInstance().Info("当前是会课答题卡上传，将使用serverAddress linux的URL进行上传！");

                    }
                    // An address containing "answer_sheet" gets a multipart body with a fixed
                    // Content-Length and expects "POST success.". Any other address gets a chunked
                    // PDF body and expects "OK" or "Error".
                    bool blret = m_address.Contains("answer_sheet");
                    if (blret)
                    {
                        LocalLog.GetInstance().Info("当前上传的是新版的LINUX服务器！");
                    }
                    else
                    {
                        LocalLog.GetInstance().Info("当前上传的是老版服务器！");

                    }
                    //停留几秒  查看是否是网络是否收到影响
                    Thread.Sleep(3000);
                    // The returned value is used as the number of bytes the server already holds.
                    // For example, a 10 MB file with 4 MB reported is sought to 4 MB, and only the
                    // remaining 6 MB is sent.
                    ifilelen = OCRClientV3_Global.GetFileLen(m_address);
                    if (ifilelen == -1)
                    {
                        fileStream.Close();
                        binaryReader.Close();
                        LocalLog.GetInstance().Info("当前上传重试次数(GetFilelen)：" + j.ToString());
                        // The continue below skips the wait at the end of the loop, so a failed
                        // length query uses this same 3/10/30/60-second schedule instead. On the
                        // fifth attempt it shows a message box and does not wait.
                        if (j == 0)
                        {
                            Thread.Sleep(3000);
                        }
                        else if (j == 1)
                        {
                            Thread.Sleep(10000);
                        }
                        else if (j == 2)
                        {
                            Thread.Sleep(30000);
                        }
                        else if (j == 3)
                        {
                            Thread.Sleep(60000);
                        }
                        if (j == 4)
                        {
                            MessageBox.Show("网络异常，请点击取消上传按钮", "提示");
                        }
                        continue;
                    }
                    // If the server reports at least the whole length, no request is sent. percent
                    // = 1 makes the end-of-loop check treat the attempt as a success.
                    if (ifilelen == fileStream.Length || ifilelen > (fileStream.Length))
                    {
                        MessageBox.Show("该文件已经上传完成");
                        ifilelen = 0;
                        percent = 1;
                        Thread.Sleep(2000);

                        fileStream.Close();
                        binaryReader.Close();
                    }
                    else
                    {
                        // Reading restarts at the resume offset, and the offset is also published
                        // globally in iFileNewSize.
                        fileStream.Seek(ifilelen, SeekOrigin.Begin);
                        OCRClientV3_Global.iFileNewSize = ifilelen;
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(m_address));

                        request.Method = "POST";
                        // With the proxy option set, the system default proxy is used with the
                        // configured user, key and domain. Otherwise Proxy = null sends the
                        // request directly.
                        if (OCRClientV3_Global.blProxyValue)
                        {
                            WebProxy defaultWebProxy = WebProxy.GetDefaultProxy();
                            NetworkCredential networkCredential = new NetworkCredential(OCRClientV3_Global.strProUserID, OCRClientV3_Global.strProUserKey, OCRClientV3_Global.strProDomain);
                            defaultWebProxy.Credentials = networkCredential;
                            request.UseDefaultCredentials = true;
                            request.Proxy = defaultWebProxy;
                        }
                        else
                        {
                            request.Proxy = null;
                        }
                        // Without write buffering, a non-chunked request needs ContentLength set
                        // before GetRequestStream; the multipart branch sets it below.
                        request.AllowWriteStreamBuffering = false;
                        // Timeout is in milliseconds, 3000000 = 50 minutes, and applies to
                        // obtaining the streams and the response. ReadWriteTimeout, 3000 ms,
                        // limits each single read or write on those streams.
                        request.Timeout = 3000000;
                        request.ReadWriteTimeout = 3000;
                        request.KeepAlive = false;
                        request.ProtocolVersion = HttpVersion.Version11;
                        // The multipart branch sets its own multipart content type further down.
                        if (!blret)
                        {
                            request.ContentType = "application/pdf";
                        }
                        // The full file length, not the unsent remainder, is the denominator for
                        // percent and the base of the multipart Content-Length.
                        long num3 = fileStream.Length;
                        if (blret)
                        {
                            request.SendChunked = false;
                        }
                        else
                        {
                            request.SendChunked = true;
                        }
                        LocalLog.GetInstance().Info("客户端发起请求:" + m_address + " 写入位置" + ifilelen.ToString());
                        Stream stream1 = null;
                        WebResponse webResponse = null;
                        Stream readStream = null;
                        StreamReader stReader = null;
                        try
                        {
                            int num1 = 4096;
                            byte[] buffer = new byte[num1];
                            long valueToWrite = 0;

                            // The first block is read before the request stream is opened. If
                            // nothing remains past the offset, num4 is 0 and no file bytes are
                            // written.
                            int num4 = binaryReader.Read(buffer, 0, num1);
                            byte[] endBytes = null;
                            if (!blret)
                            {
                                stream1 = request.GetRequestStream();
                            }
                            else
                            {
                                // The boundary is the current tick count in hexadecimal, so it
                                // differs between requests. It opens the part header and, with a
                                // trailing "--", closes the body.
                                string boundary = "----" + DateTime.Now.Ticks.ToString("X");

                                request.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;

                                string format = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                                string formdataTemplate = string.Format(format, "files", "filename");
                                byte[] formdataBytes = null;
                                formdataBytes = System.Text.Encoding.UTF8.GetBytes(formdataTemplate);
                                endBytes = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");


                                // Only the unsent part of the file is counted, plus the part
                                // header and the closing boundary. Example: a 1,000,000-byte file
                                // resumed at 400,000, with a 150-byte header and a 40-byte
                                // trailer, gives 600,190.
                                request.ContentLength = (num3 + formdataBytes.Length + endBytes.Length - ifilelen);
                                LocalLog.GetInstance().Info("filelength:" + num3.ToString());
                                LocalLog.GetInstance().Info("formdataBytes.Length:" + formdataBytes.Length.ToString());
                                LocalLog.GetInstance().Info("endBytes.Length:" + endBytes.Length.ToString());
                                LocalLog.GetInstance().Info("httpReq.ContentLength:" + request.ContentLength.ToString());
                                stream1 = request.GetRequestStream();
                                stream1.Write(formdataBytes, 0, formdataBytes.Length);
                            }
                            // Stopping through bClose leaves the loop, and the request is then
                            // aborted, so a partial body is never sent as a whole file.
                            while (num4 > 0 && !bClose)
                            {
                                // Pause closes the request stream and leaves the loop. Because
                                // pause is checked again after the loop, no trailer is written and
                                // no response is read for this attempt.
                                if (OCRClientV3_Global.pause)
                                {
                                    stream1.Flush();
                                    stream1.Close();
                                    LocalLog.GetInstance().Info("取消上传成功，退出循环！");
                                    break;
                                }
                                else
                                {
                                    stream1.Write(buffer, 0, num4);

                                    valueToWrite += num4;
                                    // Progress counts the bytes the server already had plus those
                                    // written now, over the full length. Example: 4 MB of 10 MB
                                    // already stored and 1 MB written now gives 0.5. A sum above
                                    // the length is held at 0.9999, so writing alone never signals
                                    // success.
                                    if (ifilelen > 0)
                                    {
                                        percent = (double)(valueToWrite + ifilelen) / (double)num3;
                                        if (percent > 1)
                                        {
                                            percent = 0.9999;
                                        }
                                    }
                                    else
                                    {
                                        percent = (double)valueToWrite / (double)num3;
                                        if (percent > 1)
                                        {
                                            percent = 0.9999;
                                        }
                                    }

                                    num4 = binaryReader.Read(buffer, 0, num1);
                                }
                            }
                            if (bClose)
                            {
                                request.Abort();
                            }
                            else if (!OCRClientV3_Global.pause)
                            {
                                // The raw chunked body is closed before GetResponse, which ends
                                // the chunked body. The multipart stream is closed only after the
                                // reply is read, once the trailer completes the declared length.
                                if (blret)
                                {
                                    stream1.Write(endBytes, 0, endBytes.Length);
                                }
                                if (!blret)
                                {
                                    stream1.Flush();
                                    stream1.Close();
                                }
                                webResponse = request.GetResponse();
                                readStream = webResponse.GetResponseStream();
                                stReader = new StreamReader(readStream);
                                // Only the first line of the reply is compared with the expected
                                // texts.
                                string str = stReader.ReadLine();
                                webResponse.Close();
                                readStream.Close();
                                stReader.Close();
                                if (blret)
                                {
                                    stream1.Flush();
                                    stream1.Close();
                                }
                                LocalLog.GetInstance().Info("读取服务器端返回的消息:" + str);
                                if (blret)
                                {
                                    if (str == "POST success.")
                                    {
                                        LocalLog.GetInstance().Info("上传到新版服务器成功！");
                                        percent = 1;
                                    }
                                    else
                                    {
                                        LocalLog.GetInstance().Info("上传到新版服务器失败！");
                                        percent = -1;
                                    }
                                }
                                else
                                {
                                    // A reply other than "OK" or "Error" leaves percent at its
                                    // progress value, so the attempt counts as unfinished and the
                                    // loop waits and retries.
                                    if (str == "OK")
                                    {
                                        LocalLog.GetInstance().Info("上传到老版服务器成功！");
                                        percent = 1;
                                    }
                                    else if (str == "Error")
                                    {
                                        LocalLog.GetInstance().Info("上传到老版服务器失败！");
                                        percent = -1;
                                    }
                                }
                            }
                        }
                        catch (System.Exception exp)
                        {
                            // Every object opened so far is closed. The request is aborted before
                            // its stream is closed, and a failure from that close is logged
                            // instead of escaping the handler.
                            LocalLog.GetInstance().Info("上传发送数据异常");
                            if (stReader != null)
                            {
                                stReader.Close();
                            }
                            if (readStream != null)
                            {
                                readStream.Close();
                            }
                            if (webResponse != null)
                            {
                                webResponse.Close();
                            }
                            if (stream1 != null)
                            {
                                stream1.Flush();
                                request.Abort();
                                try
                                {
                                    stream1.Close();
                                }
                                catch (Exception exp2)
                                {
                                    LocalLog.GetInstance().Info(exp2.ToString());
                                }

                            }
                            // Failure is reported with -1 only on the fifth attempt; earlier ones
                            // keep percent and retry. When bViewMsgBox is false, the box is
                            // skipped once and the flag is set, so a later final failure shows it.
                            if (j == 4)
                            {
                                if (OCRClientV3_Global.bViewMsgBox)
                                {
                                    MessageBox.Show("上传发送数据,网络异常，请点击取消上传按钮", "提示");
                                }
                                else
                                {
                                    OCRClientV3_Global.bViewMsgBox = true;
                                }
                                percent = -1;
                            }
                            LocalLog.GetInstance().Info(exp.ToString());
                        }
                        finally
                        {
                            // The file is closed after each attempt that reached the send, whether
                            // it succeeded or threw, which is why the next attempt reopens it.
                            fileStream.Close();
                            binaryReader.Close();
                        }
                    }
                }
                LocalLog.GetInstance().Info("当前上传重试次数(end)：" + j.ToString());
                // Any value other than 1, including -1 from a server error reply, leads to another
                // attempt after the wait.
                if (percent == 1)
                {
                    LocalLog.GetInstance().Info("上传成功，主动跳出循环");
                    break;
                }
                else
                {
                    if (j == 0)
                    {
                        Thread.Sleep(3000);
                    }
                    else if (j == 1)
                    {
                        Thread.Sleep(10000);
                    }
                    else if (j == 2)
                    {
                        Thread.Sleep(30000);
                    }
                    else if (j == 3)
                    {
                        Thread.Sleep(60000);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a POST with an empty JSON body and returns 1 as soon as a response arrives,
        /// whatever its text, which is only logged. It returns 0 after five failed tries; there is
        /// no delay between tries.
        /// </summary>
        public int post_ocrServer(string address)
        {
            LocalLog.GetInstance().Info("post_ocrServer--------------------------address:：" + address);
            for (int i = 0; i < 5; ++i)
            {
                string absurl = address;
                HttpWebRequest myReq = (HttpWebRequest)HttpWebRequest.Create(absurl);
                string param = "";
                System.Text.ASCIIEncoding encoding = new ASCIIEncoding();
                // An empty string encodes to zero bytes, so ContentLength is 0 and nothing is
                // written to the body.
                byte[] bytedata = encoding.GetBytes(param);
                myReq.Proxy = null;
                myReq.ContentType = "application/json";
                myReq.Method = "POST";
                myReq.KeepAlive = false;
                myReq.ProtocolVersion = HttpVersion.Version11;
                myReq.Timeout = 30000;
                myReq.ContentLength = bytedata.Length;
                try
                {
                    Stream outstream = myReq.GetRequestStream();
                    outstream.Write(bytedata, 0, bytedata.Length);
                    outstream.Flush();
                    outstream.Close();
                    HttpWebResponse response = (HttpWebResponse)myReq.GetResponse();
                    Stream StreamResponse = response.GetResponseStream();
                    StreamReader reader = new StreamReader(StreamResponse);
                    string retStr = reader.ReadLine();
                    reader.Close();
                    response.Close();
                    LocalLog.GetInstance().Info("post_ocrServer--------------------------address:：Response" + retStr);
                    return 1;
                }
                catch (Exception exp)
                {
                    LocalLog.GetInstance().Info("post_ocrServer--------------------------exception:" + exp.ToString());
                    continue;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 at once, before any data is sent; the outcome is known only by polling
        /// GetPercent. The address is also stored globally in StrPdfurl.
        /// </summary>
        public int Upload_Request(string address, string fileNamePath, string saveName)
        {
            OCRClientV3_Global.StrPdfurl = address;
            m_address = address;
            m_fileNamePath = fileNamePath;
            m_saveName = saveName;
            LocalLog.GetInstance().Info("Upload_Request：" + m_address);
            Thread thread = new Thread(new ThreadStart(Thread_Upload));
            thread.Start();
            return 1;
        }

    }
}
