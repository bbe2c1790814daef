/*
 * Keeps the last known version for each server address, with the UTC time it was stored. A lookup
 * hands back that version only while the entry is younger than MaxAge. Otherwise it drops the
 * entry and asks the caller to fetch the version again.
 */
using System;
using System.Collections.Generic;

namespace App.Geocoding
{
    class VersionCache
    {
        Dictionary<string, Version> versionLookup = new Dictionary<string, Version>();
        Dictionary<string, DateTime> serverAccessDates = new Dictionary<string, DateTime>();

        /// <summary>
        /// Compared at lookup time, so changing it affects entries that are already stored.
        /// </summary>
        public TimeSpan MaxAge = new TimeSpan(24, 0, 0);

        public void Clear()
        {
            versionLookup.Clear();
            serverAccessDates.Clear();
        }

        public void Store(string serverAddr, Version version)
        {
            versionLookup[serverAddr] = version;
            serverAccessDates[serverAddr] = DateTime.UtcNow;
        }

        /// <summary>
        /// Exactly one callback runs. For example, with MaxAge 24h, an entry stored 23h ago is
        /// returned, while one stored exactly 24h ago counts as expired, because the check uses
        /// &gt;=.
        /// </summary>
        public void TryGet(string serverAddr ,
            Action<Version> onValidVersionCached,
            Action onInvalidateVersion)
        {
            var entityAccessed = serverAccessDates.ContainsKey(serverAddr);

            var passedTimeForCheck = entityAccessed
                ? (DateTime.UtcNow - serverAccessDates[serverAddr]) >= MaxAge
                : true;

            var checkCache = entityAccessed && !passedTimeForCheck;

            if (checkCache)
            {
                onValidVersionCached(versionLookup[serverAddr]);
                return;
            }

            // A stale entry is removed from both dictionaries, so the two stay in step.
            if (entityAccessed)
            {
                serverAccessDates.Remove(serverAddr);
                versionLookup.Remove(serverAddr);
            }

            onInvalidateVersion();
        }
    }
}
