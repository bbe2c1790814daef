using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class NavigoServiceFailedException : Exception
    {
        public NavigoServiceFailedException(string message) : base(message)
        {
        }
    }
}
