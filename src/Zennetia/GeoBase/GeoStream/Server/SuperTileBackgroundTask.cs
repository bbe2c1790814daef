using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Cuts every tile of a long-life super tile in the background, so each is put in the tile
    /// cache before it is asked for.
    /// </summary>
    internal class SuperTileBackgroundTask : WorkerPoolTask
    {
        private static readonly TimeSpan TaskTimeout = TimeSpan.FromMinutes(5);
        private readonly SuperTile superTile;

        public SuperTileBackgroundTask(SuperTile superTile)
            : base(WorkerPoolType.WorkIntensive, GeoStreamSettings.GeoStreamLog, TaskTimeout)
        {
            this.superTile = superTile;
        }

        public override string RequestKey
        {
            get { return "SuperTileBackgroundTask_" + superTile.Key; }
        }

        public override void DoJob()
        {
            try
            {
                int layerCount = superTile.GetBasemapLayerCount();
                for (int layer = 0; layer < layerCount; layer++)
                {
                    for (int x = 0; x < SubTilesAcross; x++)
                    {
                        for (int y = 0; y < SubTilesAcross; y++)
                        {
                            bool generated;
                            superTile.GetTile(x, y, BasemapLayer.GetLayer(layer), out generated);
                        }
                    }
                }
            }
            finally
            {
                Tile.SuperTileCache.SoftRemove(superTile);
            }
        }

        private int SubTilesAcross
        {
            get { return superTile.SubTilesAcross; }
        }
    }
}
