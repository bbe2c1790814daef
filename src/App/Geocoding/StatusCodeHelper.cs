using System.Net;

namespace App.Geocoding
{
    /// <summary>
    /// What an HTTP status means for a request: success, a failure worth retrying, or a failure
    /// that a retry would repeat.
    /// </summary>
    internal enum StatusCategory
    {
        Success,
        Retryable,
        Failed
    }

    internal static class StatusCodeHelper
    {
        /// <summary>
        /// 2xx succeed; timeouts, throttling and server errors (408, 429, 500, 502, 503, 504) are
        /// retryable; everything else failed.
        /// </summary>
        internal static StatusCategory GetCategory(HttpStatusCode statusCode)
        {
            int code = (int)statusCode;
            if (code >= 200 && code < 300)
                return StatusCategory.Success;
            switch (code)
            {
                case 408:
                case 429:
                case 500:
                case 502:
                case 503:
                case 504:
                    return StatusCategory.Retryable;
            }
            return StatusCategory.Failed;
        }
    }
}
