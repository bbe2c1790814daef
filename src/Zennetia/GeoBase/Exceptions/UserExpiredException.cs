using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class UserExpiredException : Exception
    {
        public UserExpiredException() : base("The user account has expired.")
        {
        }
    }
}
