using System;
using Zennetia.GeoBase.Filtering;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// This class holds tweakable values (knobs) which are used by the navigator to better do its job.
    /// </summary>
    [Obsolete]
    public class NavigatorKnobs
    {
        /// <summary>
        /// Not read by any code shown here.
        /// </summary>
        public double sideStreetWarning = 2.0;
    }
}
