using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class NavigationManagerNotSuspendedException : Exception
    {
        public NavigationManagerNotSuspendedException(string message) : base(message)
        {
        }
    }
}
