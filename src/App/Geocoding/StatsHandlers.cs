/*
 * Bundles a stats source's display name, timing settings and four delegates, which fetch stat
 * blocks, write them, map servers to metadata and list running server names. The FileStatsStore
 * constructor binds every delegate to that store's methods. The parameterless constructor leaves
 * all of them null and the timings zero, so code in this assembly must fill them through the
 * internal setters before use.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    class StatsHandlers
    {
        private GetStatsHandler getStats;
        private WriteStatsHandler writeStats;
        private GetServersHandler getServers;
        private GetRunningServerUrlsHandler getRunningServerUrls;

        public string Name;
        public System.TimeSpan CacheDuration;
        public System.TimeSpan SampleInterval;
        internal ServerCollection servers;

        /// <summary>
        /// Leaves every delegate null, so invoking an action before it is assigned throws.
        /// </summary>
        public StatsHandlers()
        {
        }

        public StatsHandlers(FileStatsStore provider)
        {
            Name = provider.DisplayName;
            SampleInterval = provider.GetSampleInterval();
            // CacheDuration is taken from the store's day period, not from a separate cache
            // setting.
            CacheDuration = provider.GetDayPeriod();
            GetStatsAction = new GetStatsHandler(provider.GetStatBlocks);
            // The store's StoreStatBlocks takes no last index, so the lambda drops lastIndex and
            // passes the other three arguments through.
            WriteStatsAction = (statsToWrite, currentIndex, lastIndex, writeTime) =>
                provider.StoreStatBlocks(statsToWrite, currentIndex, writeTime);
            GetServersAction = new GetServersHandler(provider.GetPageMetadata);
            GetRunningServerUrlsAction = new GetRunningServerUrlsHandler(provider.GetStoredNames);
            // Holds the store's own Storage collection, so both objects share the same server
            // data.
            servers = provider.Storage;
        }

        public GetStatsHandler GetStatsAction
        {
            get { return getStats; }
            internal set { getStats = value; }
        }

        public WriteStatsHandler WriteStatsAction
        {
            get { return writeStats; }
            internal set { writeStats = value; }
        }

        public GetServersHandler GetServersAction
        {
            get { return getServers; }
            internal set { getServers = value; }
        }

        public GetRunningServerUrlsHandler GetRunningServerUrlsAction
        {
            get { return getRunningServerUrls; }
            internal set { getRunningServerUrls = value; }
        }

        /// <summary>
        /// Returns stat blocks for the requested views between start and end for one server,
        /// grouped by intervalSize.
        /// </summary>
        public delegate List<StatBlock> GetStatsHandler(List<StatView> stats, System.DateTime start,
                                                  System.DateTime end, System.DateTime requestTime,
                                                  int intervalSize, string server);

        public delegate void WriteStatsHandler(StatBlock[] statsToWrite, int currentIndex,
											  int lastIndex, System.DateTime writeTime);

		public delegate Dictionary<string, string> GetServersHandler(System.DateTime start, 
                                                        System.DateTime end, 
                                                        System.DateTime requestTime);

        public delegate List<string> GetRunningServerUrlsHandler();

    }
}
