/*
 * Reads binary cost data from a body stream. A row is a 4-char cost-type flag header, a
 * non-negative destination count, a source id, and then that many costs. The matrix reader reads
 * one row per geo point and places each row by the source id it carries, not by the order the rows
 * arrive in.
 */
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.InternalAPI.Routing;

namespace App.Geocoding
{
    static class ContractionHierarchyReader
    {
        /// <summary>
        /// Each call wraps the stream in a new BinaryReader and reads one row in full, so
        /// consecutive calls walk through consecutive rows.
        /// </summary>
        internal static Cost[] ReadCostRow(BodyStream stream, out int sourceId,
            IPenaltyTranscoder penaltyLookup)
        {
            var reader = new BinaryReader(stream);
            var costTypes = CostType.FromFlags(reader.ReadChars(4));

            var numDestIds = reader.ReadInt32(); 
            // A negative count is rejected before the loop, so a corrupt header fails here instead
            // of silently yielding an empty row.
            if (numDestIds < 0)
            {
                throw new InvalidDataException("Invalid destination count in cost row: " + numDestIds);
            }

            sourceId = reader.ReadInt32();

            var costs = new List<Cost>();
            for (var i=0;i<numDestIds;i++)
            {
                costs.Add(Cost.ReadCost(reader, costTypes, penaltyLookup));
            }

            return costs.ToArray();
        }

        internal static Cost[,] ReadCostMatrix(
            BodyStream stream,
            int geoPointCount,
            IPenaltyTranscoder penaltyLookup)
        {
            // Cells that no row fills are left at their default value.
            var result = new Cost[geoPointCount,geoPointCount];

            Cost[] arrayForSource;
            int sid;
            for (var i=0;i<geoPointCount;i++)
            {
                arrayForSource = ContractionHierarchyReader.ReadCostRow(stream, out sid, penaltyLookup);

                // The id must index a matrix row; a repeated id overwrites the row written
                // earlier.
                if (sid < 0 || sid >= geoPointCount)
                {
                    throw new InvalidDataException("Cost row source id out of range: " + sid);
                }
                // Shorter rows are accepted. For example, with geoPointCount 3, a row with sid 2
                // and two costs fills [2,0] and [2,1] and leaves [2,2] at its default.
                if (arrayForSource.Length > geoPointCount)
                {
                    throw new InvalidDataException("Cost row length out of range: " + arrayForSource.Length);
                }

                for (var j=0;j<arrayForSource.Length;j++)
                {
                    result[sid, j] = arrayForSource[j];
                }
            }
            return result;
        }
    }
}
