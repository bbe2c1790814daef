using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class StateNotFoundException : Exception
    {
        public StateNotFoundException(string state) : base(string.Format("The state '{0}' was not found.", state))
        {
        }
    }
}
