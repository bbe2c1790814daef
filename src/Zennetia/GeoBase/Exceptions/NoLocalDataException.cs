using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class NoLocalDataException : Exception
    {
        public NoLocalDataException() : base("The route has no local routing data.")
        {
        }
    }
}
