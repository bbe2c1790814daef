/*
 * Decodes route segments from binary data, given either as base64 text in an XML element or as a
 * raw stream, into RoutePath objects. Each segment is a zero-terminated run of 64-bit encoded
 * points, followed by 64-bit time and distance values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.InternalAPI.Routing;
using Cost = Zennetia.GeoBase.Internal.Routing.ContractionHierarchy.Cost;

namespace App.Geocoding
{
    internal static class RouteSegmentReader
    {
        internal static RoutePath[] ReadSegments(XmlElement element)
        {
            var base64 = Convert.FromBase64String(element.InnerText);
            using (var memoryStream = new System.IO.MemoryStream(base64, false))
            {
                return ReadSegments(memoryStream);
            }
        }

        internal static RoutePath[] ReadSegments(System.IO.Stream stream)
        {
            var reader = new System.IO.BinaryReader(stream);
            var routes = new List<RoutePath>();
            // Position and Length are used, so the stream must be seekable; a truncated final
            // segment makes ReadUInt64 throw EndOfStreamException.
            while (stream.Position < stream.Length)
            {
                var points = new List<LatLon>();

                ulong nextPoint;
                // A zero value ends the point list, so a segment without points is a single zero
                // followed by time and distance.
                while ((nextPoint = reader.ReadUInt64()) != 0)
                    points.Add(new LatLon(nextPoint));

                var time = reader.ReadUInt64();
                var distance = reader.ReadUInt64();

                routes.Add(new RoutePath
                {
                    Points = points.ToArray(),
                    Cost = new Cost(new[] {CostType.Time, CostType.Distance})
                    {
                        TimeSeconds = time,
                        DistanceMeters = distance,
                    }
                });
            }

            return routes.ToArray();
        }
    }
}
