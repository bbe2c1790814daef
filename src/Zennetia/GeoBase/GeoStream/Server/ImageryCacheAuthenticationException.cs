/*
 * Represents an authentication failure while fetching from an external imagery cache, and prefixes
 * the base message so the reported text always names the cause.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zennetia.GeoBase.GeoStream.Server
{
    [Serializable]
    internal class ImageryCacheAuthenticationException : ExternalImageryImageryCacheFetchException
    {
        public ImageryCacheAuthenticationException(string message)
            : base(message)
        {

        }

        public override string Message
        {
            get
            {
                // For example, a base message of "401" is reported as "Image Cache authentication
                // failed: 401".
                return "Image Cache authentication failed: " + base.Message;
            }
        }
    }
}
