using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    /// <summary>
    /// Keeps this server's blocks in the local storage and copies every persisted block to a data
    /// store shared by the servers, under "blockName/storageKey". Other servers' blocks are read
    /// from the shared store.
    /// </summary>
    internal class PluginStatsStorage : StatsStorage
    {
        readonly ILogger mLogger;
        readonly string mStorageKey;
        readonly StatsStorage mLocal;
        readonly IDataStore<string> mStore;
        readonly Func<DateTime, string, string> mCollateDay;

        public PluginStatsStorage(ILogger logger, string storageKey, StatsStorage local, IDataStore<string> store, Func<DateTime, string, string> collateDay)
        {
            mLogger = logger;
            mStorageKey = storageKey;
            mLocal = local;
            mStore = store;
            mCollateDay = collateDay;
        }

        public override bool Distributed
        {
            get { return true; }
        }

        bool IsLocal(StatsPageKey block)
        {
            return block.Server == null || block.Server == mStorageKey;
        }

        string StoreKey(StatsPageKey block, string server)
        {
            return block.Name + "/" + server;
        }

        StatsPageKey LocalKey(StatsPageKey block)
        {
            return block.Server == null ? block : new StatsPageKey(block.Time, block.Collation);
        }

        void Publish(StatsPageKey block, string content)
        {
            try
            {
                mStore.Put(StoreKey(block, mStorageKey), content);
            }
            catch (Exception e)
            {
                mLogger.LogException(e, "Could not store statistics block {0} in the data store", block);
            }
        }

        public override string GetBlock(StatsPageKey block)
        {
            return IsLocal(block) ? mLocal.GetBlock(LocalKey(block)) : mStore.Get(StoreKey(block, block.Server));
        }

        public override void UpdateBlock(StatsPageKey block, string content)
        {
            mLocal.UpdateBlock(LocalKey(block), content);
        }

        public override void FlushBlock(StatsPageKey block)
        {
            if (block == null)
            {
                return;
            }
            var content = mLocal.GetBlock(LocalKey(block));
            mLocal.FlushBlock(LocalKey(block));
            if (content != null)
            {
                Publish(block, content);
            }
        }

        public override string ReadBlockContent(StatsPageKey block)
        {
            return IsLocal(block) ? mLocal.ReadBlockContent(LocalKey(block)) : mStore.Get(StoreKey(block, block.Server));
        }

        public override void StoreCollation(StatsPageKey block, string content)
        {
            mLocal.StoreCollation(LocalKey(block), content);
            Publish(block, content);
        }

        public override void RemoveBlock(List<StatsPageKey> blocks)
        {
            mLocal.RemoveBlock(blocks);
            foreach (var block in blocks)
            {
                try
                {
                    mStore.Delete(StoreKey(block, mStorageKey));
                }
                catch (Exception e)
                {
                    mLogger.LogException(e, "Could not remove statistics block {0} from the data store", block);
                }
            }
        }

        /// <summary>
        /// Collates this server's day first, so a day record of every server is merged.
        /// </summary>
        public override string ReadBlockContentForDate(StatsPageKey block)
        {
            if (block.Collation == Statistics.Collation.DayCollation && block.Time < DateTime.UtcNow.Date)
            {
                mCollateDay(block.Time, null);
            }
            return base.ReadBlockContentForDate(block);
        }

        public override Dictionary<string, string> GetServersPath(StatsPageKey block)
        {
            var servers = new Dictionary<string, string>();
            var prefix = block.Name + "/";
            foreach (var key in mStore.ListKeys(prefix))
            {
                servers[key.Substring(prefix.Length)] = key;
            }
            if (mLocal.GetBlock(LocalKey(block)) != null)
            {
                servers[mStorageKey] = StoreKey(block, mStorageKey);
            }
            return servers;
        }

        public override List<string> GetSubServers()
        {
            var servers = new List<string>();
            foreach (var key in mStore.ListKeys(string.Empty))
            {
                var server = key.Substring(key.IndexOf('/') + 1);
                if (!servers.Contains(server))
                {
                    servers.Add(server);
                }
            }
            return servers;
        }
    }
}
