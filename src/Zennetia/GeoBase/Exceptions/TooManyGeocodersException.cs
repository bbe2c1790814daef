using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class TooManyGeocodersException : Exception
    {
        public TooManyGeocodersException(string message) : base(message)
        {
        }
    }
}
