using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;
using static Zennetia.GeoBase.GeoStream.Server.Statistics;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding
{
    internal static class StatsHelper
    {
        internal static List<StatsPageKey> BuildTimeSeries(DateTime start, DateTime end, Collation collation, string server)
        {
            var result = new List<StatsPageKey>();

            for (var currentTime = start; currentTime < end; currentTime = currentTime.AddMinutes((int)collation))
            {
                var eachTime = CreateBucket(currentTime, collation, server);
                result.Add(eachTime);
            }

            return result;
        }

        internal static StatsPageKey CreateBucket(DateTime time, Collation collation)
        {
            return CreateBucket(time, collation, null);
        }

        internal static StatsPageKey CreatePreviousBucket(DateTime time, Collation collation)
        {
            return CreateBucket(time.AddMinutes((-1) * (int)collation), collation);
        }

        internal static StatsPageKey CreateBucket(DateTime time, Collation collation, string server)
        {
            return new StatsPageKey(time, collation) { Server = server };
        }

        internal static int ToSlotCount(int minutes)
        {
            var limited = MathUtil.Clamp(minutes, 5, 24 * 60);

            return limited / 5;
        }
    }
}
