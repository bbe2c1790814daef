using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class NotEnoughStopsException : Exception
    {
        public NotEnoughStopsException(string message) : base(message)
        {
        }
    }
}
