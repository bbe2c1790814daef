using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class NoMoreRegionsException : Exception
    {
        public NoMoreRegionsException() : base("There are no more region levels below this one.")
        {
        }
    }
}
