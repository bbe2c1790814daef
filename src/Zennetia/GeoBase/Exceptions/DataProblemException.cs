using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class DataProblemException : Exception
    {
        public DataProblemException(string message) : base(message)
        {
        }
    }
}
