using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class InvalidAsyncResult : Exception
    {
        public InvalidAsyncResult(string message) : base(message)
        {
        }
    }
}
