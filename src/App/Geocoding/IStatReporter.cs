/*
 * Turns lists of stat views and stat blocks into a single report string.
 */
namespace App.Geocoding
{
    using System.Collections.Generic;
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.GeoStream;
    using Zennetia.GeoBase.GeoStream.Server;

    internal interface IStatReporter
    {
        string BuildReport(
            List<StatView> views,
            List<StatBlock> blocks);
    }
}
