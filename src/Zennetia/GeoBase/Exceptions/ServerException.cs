using System;

namespace Zennetia.GeoBase.Exceptions
{
    /// <summary>
    /// An error reported by, or a malformed answer from, a remote server.
    /// </summary>
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message)
        {
        }

        public ServerException(string message, Exception innerException, string errorCode, string serverName, string details)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
            ServerName = serverName;
            Details = details;
        }

        public string ErrorCode { get; private set; }

        public string ServerName { get; private set; }

        public string Details { get; private set; }
    }
}
