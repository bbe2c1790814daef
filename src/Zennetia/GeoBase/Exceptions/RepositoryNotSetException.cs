using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class RepositoryNotSetException : Exception
    {
        public RepositoryNotSetException() : base("No repository has been set.")
        {
        }
    }
}
