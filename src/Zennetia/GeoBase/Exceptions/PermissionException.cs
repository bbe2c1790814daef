using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class PermissionException : Exception
    {
        public PermissionException(string action) : base("You do not have permission to " + action + ".")
        {
        }
    }
}
