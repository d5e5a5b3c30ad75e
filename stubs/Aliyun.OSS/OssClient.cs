// Replacement for the Aliyun OSS SDK; this is NOT the real SDK and does not speak the OSS API.
// It offers only the members the OCR client's OssUpload calls, and talks to the stand-in storage
// of stubs/OcrServer (or any server speaking the same small protocol):
//   PUT {endpoint}/{bucket}/{key}?position={offset} with the headers x-oss-access-key-id and
//   x-oss-security-token, body = one piece of the file.
//   200 + x-oss-next-append-position: N  -> piece stored, continue from N.
//   409 + x-oss-next-append-position: N  -> the object already holds N bytes, resume from N.
//   Any other status, or a network error -> OssException.
using System;
using System.IO;
using System.Net;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    /// <summary>
    /// Progress of one upload, raised after each piece the server accepted.
    /// </summary>
    public class StreamTransferProgressArgs : EventArgs
    {
        public StreamTransferProgressArgs(long incrementTransferred, long transferredBytes, long totalBytes)
        {
            IncrementTransferred = incrementTransferred;
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long IncrementTransferred { get; private set; }
        public long TransferredBytes { get; private set; }
        public long TotalBytes { get; private set; }
    }

    /// <summary>
    /// What to upload and where: a local file sent as object key of bucketName.
    /// </summary>
    public class UploadObjectRequest
    {
        public UploadObjectRequest(string bucketName, string key, string uploadFile)
        {
            BucketName = bucketName;
            Key = key;
            UploadFile = uploadFile;
        }

        public string BucketName { get; private set; }
        public string Key { get; private set; }
        public string UploadFile { get; private set; }

        /// <summary>
        /// Bytes per PUT; null or not positive means the default of 100 KB.
        /// </summary>
        public long? PartSize { get; set; }

        public EventHandler<StreamTransferProgressArgs> StreamTransferProgress { get; set; }
    }

    /// <summary>
    /// Client for one endpoint with one set of temporary credentials.
    /// </summary>
    public class OssClient
    {
        private const long DefaultPartSize = 100 * 1024;
        private const string PositionHeader = "x-oss-next-append-position";

        private readonly string endpoint;
        private readonly string accessKeyId;
        private readonly string securityToken;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
        {
            this.endpoint = (endpoint ?? "").TrimEnd('/');
            this.accessKeyId = accessKeyId;
            // The stand-in storage checks only the key id and the token; nothing is signed,
            // so the secret is taken (as the real constructor does) but not used.
            this.securityToken = securityToken;
        }

        /// <summary>
        /// Sends the file in pieces, starting at 0 and resuming from wherever the server says
        /// it already is. Throws OssException when the server refuses or cannot be reached,
        /// IOException when the file cannot be read.
        /// </summary>
        public void ResumableUploadObject(UploadObjectRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            long partSize = DefaultPartSize;
            if (request.PartSize.HasValue && request.PartSize.Value > 0)
            {
                partSize = Math.Min(request.PartSize.Value, int.MaxValue);
            }
            string url = endpoint + "/" + EscapePath(request.BucketName) + "/" + EscapePath(request.Key);

            using (FileStream file = new FileStream(request.UploadFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long total = file.Length;
                byte[] buffer = new byte[(int)Math.Min(partSize, Math.Max(total, 1))];
                long position = 0;
                bool first = true;

                // At least one PUT is sent, so that an empty file still creates its object.
                while (first || position < total)
                {
                    first = false;
                    file.Seek(position, SeekOrigin.Begin);
                    int count = ReadPiece(file, buffer, (int)Math.Min(buffer.Length, total - position));

                    long next;
                    bool accepted = PutPiece(url + "?position=" + position, buffer, count, out next);
                    if (next < 0 || next > total)
                    {
                        throw new OssException("BadPosition", "The server reported position " + next + " for a file of " + total + " bytes.");
                    }
                    if (accepted)
                    {
                        if (count > 0 && next <= position)
                        {
                            throw new OssException("BadPosition", "The server did not advance past position " + position + ".");
                        }
                        position = next;
                        EventHandler<StreamTransferProgressArgs> handler = request.StreamTransferProgress;
                        if (handler != null)
                        {
                            handler(this, new StreamTransferProgressArgs(count, position, total));
                        }
                    }
                    else
                    {
                        if (next == position)
                        {
                            throw new OssException("409", "The server refused position " + position + " without naming another.");
                        }
                        position = next;
                    }
                }
            }
        }

        /// <summary>
        /// Sends one piece. Returns true for 200 and false for 409, with the server's next
        /// position in next; throws OssException for anything else.
        /// </summary>
        private bool PutPiece(string url, byte[] buffer, int count, out long next)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.Proxy = null;
            request.ContentType = "application/octet-stream";
            request.ContentLength = count;
            request.Headers["x-oss-access-key-id"] = accessKeyId;
            request.Headers["x-oss-security-token"] = securityToken;

            HttpWebResponse response = null;
            try
            {
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(buffer, 0, count);
                }
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    throw new OssException(ex.Message, "PUT " + url + " failed: " + ex.Message, ex);
                }
            }

            using (response)
            {
                int status = (int)response.StatusCode;
                if (status != 200 && status != 409)
                {
                    throw new OssException(status.ToString(), "PUT " + url + " was refused with status " + status + ".");
                }
                string header = response.Headers[PositionHeader];
                if (!long.TryParse(header, out next))
                {
                    throw new OssException(status.ToString(), "PUT " + url + " answered " + status + " without a valid " + PositionHeader + " header.");
                }
                return status == 200;
            }
        }

        private static int ReadPiece(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            return read;
        }

        /// <summary>
        /// Escapes each segment of a bucket name or key, keeping its slashes.
        /// </summary>
        private static string EscapePath(string path)
        {
            string[] segments = (path ?? "").Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = Uri.EscapeDataString(segments[i]);
            }
            return string.Join("/", segments);
        }
    }
}
