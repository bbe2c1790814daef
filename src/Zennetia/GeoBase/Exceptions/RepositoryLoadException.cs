using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class RepositoryLoadException : Exception
    {
        public RepositoryLoadException(string message) : base(message)
        {
        }
    }
}
