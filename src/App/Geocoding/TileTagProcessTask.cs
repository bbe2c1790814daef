/*
 * Counts tiles produced by seeding and then strips their generation tag. ScheduleTask queues at
 * most one background task per directory, tracked in a shared static list under a lock. DoJob
 * reads the GenerationSource tag of the given tile, and when it names a source other than
 * ClientRequest, records that source in the statistics and deletes the tag from every object
 * listed under the directory.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    class TileTagProcessTask : WorkerPoolTask
    {
        private static readonly object SyncRoot = new object();
        private readonly string tilePath;
        private readonly string directory;
        /// <summary>
        /// A fresh GUID per instance makes RequestKey differ for every task, even for one
        /// directory.
        /// </summary>
        private readonly string taskId = Guid.NewGuid().ToString();
        private static readonly TimeSpan TaskTimeout = TimeSpan.FromSeconds(300);
        /// <summary>
        /// Directories with a queued or running task, guarded by SyncRoot.
        /// </summary>
        private static List<string> PendingDirectories = new List<string>();

        public TileTagProcessTask(string tilePath, string directory) : base(WorkerPoolType.WaitIntensive, GeoStreamSettings.GeoStreamLog, TaskTimeout)
        {
            this.tilePath = tilePath;
            this.directory = directory;
        }

        public override string RequestKey
        {
            get { return "TileTagProcessTask_" + taskId; }
        }

        public override void DoJob()
        {
            try
            {
                var source = GetGenerationSource(tilePath);

                // Untagged or unparsable tiles also land here, so nothing is counted and no tags
                // are removed.
                if (source == TileGenerationSource.ClientRequest)
                {
                    return;
                }

                GeoStreamStatistics.IncrementSeededTiles(source);

                // We don't want to keep the tag after we are done.
                foreach (var objectFullPath in Tile.TileCache.ListObjects(directory))
                {
                    try
                    {
                        // A failure on one object is logged and the loop moves on to the rest.
                        Tile.TileCache.DeleteTag(objectFullPath, "GenerationSource");
                    }
                    catch (Exception fe)
                    {
                        Logger.LogException(fe, "Could not remove seeding tag from {0} under {1}", objectFullPath, directory);
                    }
                }
            }
            finally
            {
                // Runs on early return or exception too, so the directory can be scheduled again.
                lock (SyncRoot)
                {
                    PendingDirectories.Remove(directory);
                }
            }
        }

        TileGenerationSource GetGenerationSource(string tilePath)
        {
            var generationTag = Tile.TileCache.GetTag(tilePath, "GenerationSource");

            if (!string.IsNullOrEmpty(generationTag))
            {
                try
                {
                    return (TileGenerationSource)Enum.Parse(typeof(TileGenerationSource), generationTag, true);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "Could not parse tile generation string {0} for tile {1}", generationTag, tilePath);
                }
            }

            return TileGenerationSource.ClientRequest;
        }

        public static void ScheduleTask(string tilePath, string directory)
        {
            lock (SyncRoot)
            {
                // Check and add share one lock, so two callers cannot both enqueue the same
                // directory; a repeat call is dropped even with another tilePath.
                if (PendingDirectories.Contains(directory))
                {
                    return;
                }

                PendingDirectories.Add(directory);
            }

            WorkerPool.AddBackgroundTask(new TileTagProcessTask(tilePath, directory));
        }
    }
}
