using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class ObjectDoesNotDeriveCorrectInterfaceException : Exception
    {
        public ObjectDoesNotDeriveCorrectInterfaceException(string message) : base(message)
        {
        }
    }
}
