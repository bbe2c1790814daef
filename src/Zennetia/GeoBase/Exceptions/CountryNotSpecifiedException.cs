using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class CountryNotSpecifiedException : Exception
    {
        public CountryNotSpecifiedException(string message) : base(message)
        {
        }
    }
}
