/*
 * Decodes a JSON object with parallel "Paths", "Distances" and "Times" arrays into RoutePath
 * objects, matched by index. Each path is an array of point objects decoded into LatLon values.
 * Its cost carries only time and distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding
{
    static class PathJsonReader
    {
        internal static RoutePath[] ParsePaths(JSONObject obj)
        {
            var paths = obj.get<EncodedStops>("Paths");

            var distances = obj.get<EncodedStops>("Distances");
            var times = obj.get<EncodedStops>("Times");

            var result = new List<RoutePath>();

            // The loop follows Paths, so Distances and Times must each have at least as many
            // entries as Paths, or the indexing throws.
            for (var i = 0; i < paths.length(); i++)
            {
                var path = (EncodedStops)paths[i];

                var d = Convert.ToDouble(distances[i]);
                var t = Convert.ToDouble(times[i]);

                var points = new List<LatLon>();
                for (var j = 0; j < path.length(); j++)
                {
                    var pointObj = (JSONObject)path[j];
                    points.Add(LatLonJsonParser.decodeLatLon(pointObj));
                }

                var res = new RoutePath();
                res.Points = points.ToArray();
                res.Cost = new Cost(new[] { CostType.Time, CostType.Distance })
                {
                    TimeSeconds = t, 
                    DistanceMeters = d
                }; 

                result.Add(res);
            }

            return result.ToArray();
        }
    }
}
