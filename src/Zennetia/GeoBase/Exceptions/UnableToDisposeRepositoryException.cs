using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class UnableToDisposeRepositoryException : Exception
    {
        public UnableToDisposeRepositoryException(string message) : base(message)
        {
        }
    }
}
