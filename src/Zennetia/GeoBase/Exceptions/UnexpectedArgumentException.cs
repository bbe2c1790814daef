using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class UnexpectedArgumentException : Exception
    {
        public UnexpectedArgumentException(string message) : base(message)
        {
        }
    }
}
