/*
 * Turns a JSON object holding parallel arrays named Distances, Times, Costs and Penalties into an
 * array of Cost values, one per index. ParseCosts reads each array that is present through
 * ToTypedList, then builds each Cost from the values at one index together with the shared output
 * cost types and penalty lookup.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Nii.JSON;
using System;

namespace App.Geocoding
{
    static class CostJsonReader
    {
        /// <summary>
        /// Each element goes through Convert.ChangeType, so an element that cannot be converted to
        /// TInternal, or does not fit its range (such as a negative number for UInt64), throws
        /// instead of being skipped.
        /// </summary>
        internal static List<TInternal> ToTypedList<TInternal>(EncodedStops jsonarray)
        {
            var data = new List<TInternal>();

            for (int i = 0; i < jsonarray.length(); i++)
            {
                data.Add((TInternal)Convert.ChangeType(jsonarray[i], typeof(TInternal)));
            }

            return data;
        }

        internal static Cost[] ParseCosts(JSONObject obj, CostType[] outputCostTypes, IPenaltyTranscoder penaltyLookup)
        {
            var hasDistance = obj.has("Distances");
            var hasTime = obj.has("Times");
            var hasCost = obj.has("Costs");
            var hasPenalty = obj.has("Penalties");

            // count ends as the length of the longest array present, and stays 0 when none of the
            // four keys exists, which gives an empty result.
            var count = 0;
            var distanceData = new List<Double>();
            if (hasDistance)
            {
                distanceData = ToTypedList<Double>(obj.get<EncodedStops>("Distances"));
                count = Math.Max(count, distanceData.Count);
            }

            var timeData = new List<Double>();
            if (hasTime)
            {
                timeData = ToTypedList<Double>(obj.get<EncodedStops>("Times"));
                count = Math.Max(count, timeData.Count);
            }

            var costData = new List<UInt64>();
            if (hasCost)
            {
                costData = ToTypedList<UInt64>(obj.get<EncodedStops>("Costs"));
                count = Math.Max(count, costData.Count);
            }

            var penaltyData = new List<UInt32>();
            if (hasPenalty)
            {
                penaltyData = ToTypedList<UInt32>(obj.get<EncodedStops>("Penalties"));
                count = Math.Max(count, penaltyData.Count);
            }

            var costs = new List<Cost>();
            // A missing array contributes 0 to that field: with Distances [1.5, 2] and no other
            // key, two Costs are made with distances 1.5 and 2 and zero time, cost and penalty.
            for (var i=0;i<count;i++)
            {
                Double dist = hasDistance ? distanceData[i] : 0d;
                Double time = hasTime ? timeData[i] : 0d;
                var cost  = hasCost ? costData[i] : 0;
                var penalty  = hasPenalty ? penaltyData[i]  : 0;

                costs.Add(new Cost(outputCostTypes, dist, time, cost, penalty, penaltyLookup));
            }

            return costs.ToArray();
        }
    }
}
