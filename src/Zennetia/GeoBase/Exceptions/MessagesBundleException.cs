using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class MessagesBundleException : Exception
    {
        public MessagesBundleException(string message) : base(message)
        {
        }
    }
}
