using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;

namespace Zennetia.GeoBase.Exceptions
{
    /// <summary>
    /// The routing server lacks data for the request; AvailableCHs lists what it can serve.
    /// </summary>
    public class MissingDataException : Exception
    {
        public MissingDataException(string message) : base(message)
        {
        }

        public List<CHParameters> AvailableCHs { get; set; }
    }
}
