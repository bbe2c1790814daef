using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class ContractionHierarchiesProtocolVersionMismatchException : Exception
    {
        public ContractionHierarchiesProtocolVersionMismatchException(string serverVersion)
            : base(string.Format("The contraction hierarchies server protocol version '{0}' is not supported.", serverVersion))
        {
        }
    }
}
