using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    /// <summary>
    /// Keeps each block in a file "storageKey_name[_server].stats" of one directory. Blocks of other
    /// servers are files with their name as suffix.
    /// </summary>
    internal class LocalStatsStorage : StatsStorage
    {
        const string Extension = ".stats";
        static readonly Regex sFileName = new Regex(@"^(\d{8}-\d{4}-\d+)(?:_(.+))?$");

        readonly string mDirectory;
        readonly string mPrefix;
        readonly ILogger mLogger;
        readonly Dictionary<StatsPageKey, string> mLive = new Dictionary<StatsPageKey, string>();
        readonly object mLock = new object();

        public LocalStatsStorage(string path, ILogger logger, string storageKey)
        {
            mDirectory = path;
            mLogger = logger;
            mPrefix = string.IsNullOrEmpty(storageKey) ? string.Empty : storageKey + "_";
            Directory.CreateDirectory(path);
        }

        public override bool Distributed
        {
            get { return false; }
        }

        string FilePath(StatsPageKey block)
        {
            return Path.Combine(mDirectory, mPrefix + block + Extension);
        }

        public override string GetBlock(StatsPageKey block)
        {
            lock (mLock)
            {
                string content;
                return mLive.TryGetValue(block, out content) ? content : ReadFile(FilePath(block));
            }
        }

        public override void UpdateBlock(StatsPageKey block, string content)
        {
            lock (mLock)
            {
                mLive[block] = content;
            }
        }

        public override void FlushBlock(StatsPageKey block)
        {
            if (block == null)
            {
                return;
            }
            lock (mLock)
            {
                string content;
                if (mLive.TryGetValue(block, out content))
                {
                    File.WriteAllText(FilePath(block), content);
                    mLive.Remove(block);
                }
            }
        }

        public override string ReadBlockContent(StatsPageKey block)
        {
            lock (mLock)
            {
                FlushBlock(block);
                return ReadFile(FilePath(block));
            }
        }

        public override void StoreCollation(StatsPageKey block, string content)
        {
            lock (mLock)
            {
                mLive.Remove(block);
                File.WriteAllText(FilePath(block), content);
            }
        }

        public override void RemoveBlock(List<StatsPageKey> blocks)
        {
            lock (mLock)
            {
                foreach (var block in blocks)
                {
                    mLive.Remove(block);
                    try
                    {
                        File.Delete(FilePath(block));
                    }
                    catch (IOException e)
                    {
                        mLogger.LogException(e, "Could not remove statistics block {0}", block);
                    }
                }
            }
        }

        public override Dictionary<string, string> GetServersPath(StatsPageKey block)
        {
            var servers = new Dictionary<string, string>();
            foreach (var file in Directory.GetFiles(mDirectory, mPrefix + block.Name + "*" + Extension))
            {
                var match = sFileName.Match(Path.GetFileNameWithoutExtension(file).Substring(mPrefix.Length));
                if (match.Success && match.Groups[1].Value == block.Name)
                {
                    servers[match.Groups[2].Success ? match.Groups[2].Value : ThisServer] = file;
                }
            }
            lock (mLock)
            {
                foreach (var live in mLive.Keys)
                {
                    if (live.Name == block.Name && !servers.ContainsKey(live.Server ?? ThisServer))
                    {
                        servers[live.Server ?? ThisServer] = FilePath(live);
                    }
                }
            }
            return servers;
        }

        public override List<string> GetSubServers()
        {
            var servers = new List<string>();
            foreach (var file in Directory.GetFiles(mDirectory, mPrefix + "*" + Extension))
            {
                var match = sFileName.Match(Path.GetFileNameWithoutExtension(file).Substring(mPrefix.Length));
                var server = match.Groups[2].Success ? match.Groups[2].Value : ThisServer;
                if (match.Success && !servers.Contains(server))
                {
                    servers.Add(server);
                }
            }
            return servers;
        }

        string ReadFile(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
            catch (IOException e)
            {
                mLogger.LogException(e, "Could not read statistics file {0}", path);
                return null;
            }
        }
    }
}
