using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class DatabaseVersionMismatchException : Exception
    {
        public DatabaseVersionMismatchException(string message) : base(message)
        {
        }
    }
}
