using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// A GPS that drives along a given path instead of reporting a real receiver.
    /// </summary>
    public interface ISimulatedGps : IGps
    {
        IList<LatLon> Path { get; }

        void SetPath(IEnumerable<LatLon> path);

        void ClearPath();

        void SetLocation(LatLon location);

        void Step(TimeSpan duration);
    }
}
