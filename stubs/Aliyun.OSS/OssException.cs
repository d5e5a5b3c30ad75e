// Part of the replacement for the Aliyun OSS SDK (see OssClient.cs); not the real SDK.
using System;

namespace Aliyun.OSS.Common
{
    /// <summary>
    /// Thrown when the storage refuses a request or cannot be reached. ErrorCode holds the HTTP
    /// status code ("403", "404", "500", ...) or, for a network error, the error's message.
    /// </summary>
    public class OssException : Exception
    {
        public OssException(string errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public OssException(string errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }
}
