/*
 * Renders a map tile by building a fresh native render context for the tile coordinates, drawing
 * the current style into it and loading the result as a tile image. The overridden base hooks
 * clear buffers and release that context. RenderTile and Dispose both read the disposed flag, and
 * Dispose does its cleanup under syncRoot so it runs once; the finalizer reaches the same path
 * with disposing false.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util.Container;
using Zennetia.GeoBase.Validation;

#pragma warning disable 108, 109

namespace App.Geocoding
{
    /// <summary>
    /// Mapping based mapper.
    /// </summary>
    internal class MapRenderer : MapRendererBase, ImageProvider
    {
        /// <summary>
        /// Replaced on each RenderTile call, so the cleanup overrides act on whichever context was
        /// created last.
        /// </summary>
        private RenderContext2 renderContext;
        /// <summary>
        /// Set only inside Dispose under the lock; once true, RenderTile throws and later Dispose
        /// calls return early.
        /// </summary>
        private bool disposed;

        public MapRenderer()
        {
        }

        internal MapRenderer(MapOptions options)
            : base(options)
        {
        }

		public Zennetia.GeoBase.GeoStream.Server.ITileImage RenderTile
			(int tileX, int tileY, int zoom)
        {
			GeoBaseLicense.EnsureLicensed();

            if (disposed)
            {
                throw new ObjectDisposedException("Map");
            }

            renderContext = new RenderContext2
                (GeoBaseNative
				.CreateVectorMapper
				(MapDisplay.Size.Width, MapDisplay.Size.Height, tileX, tileY));

            PrepareRender();

            // A missing style falls back to the default, so Render below never runs on a null
            // style.
            if (renderStyle == null)
            {
                renderStyle = Style.CreateDefault();
            }

            MapQuery query =
                MapQueries.CreateQuery();

            try
            {
                renderStyle.Render
                    (MapScale,
                     zoom,
                     MapDisplay.MapQuality,
                     Center,
                     true,
					 MapQueries.Overlays,
					 (first, second, third, fourth) => { },
                     MapDisplay.DisplayScale);

                return VectorImage.LoadTile
                    (renderContext, query, renderStyle);
            }
            finally
            {
                // Runs even when Render or LoadTile throws, so the mapper is handed back and its
                // handle stored on every path.
                mapperHandle = renderStyle.ReleaseMapper();
            }
        }

        /// <summary>
        /// The map this renderer is the engine of.
        /// </summary>
        internal Map Map { get; set; }

        /// <summary>
        /// The map's image: the engine's base map (drawn by the engine, blank under its stand-in)
        /// with what the map's renderers draw on it.
        /// </summary>
        public ImageTile[] GetTiles()
        {
            return new[] { new ImageTile(Map.GetMap()) };
        }

        protected override void InitializeCanvas(MapOptions options)
        {
            renderContext = new RenderContext2();
        }

        protected override void ReleaseResources()
        {
            // Free-up mode is set only when the context is not ready, while the buffers are
            // cleared either way.
            if (!renderContext.IsReady)
            {
                NativeMethods.SetMapperFreeUpMode
                    (renderContext.Handle,
                    MapperFreeUpMode.CleanUpVM);
            }

            ClearBuffers();
        }

        protected override void FreeResources()
        {
            ClearBuffers();
            ReleaseHandle
                (renderContext, false);
        }

        protected override void FlushCanvas()
        {
            ReleaseHandle
                (renderContext, false);
        }

        protected override void OnPreRender()
        {
        }

        protected override void Dispose(bool disposing)
        {
            lock (syncRoot)
            {
                if (disposed)
                {
                    return;
                }

                ClearBuffers();

                // Only a context that is not ready has its free-up mode applied and its handle
                // released with true.
                if (!renderContext.IsReady)
                {
					NativeMethods.ApplyMapperFreeUpMode
						(renderContext.Handle,
						MapperFreeUpMode.DontCleanUpVM);

                	ReleaseHandle
                    	(renderContext, true);
            	}

                disposed = true;
            }

            // Reached only on the first call, since the early return skips it once disposed is
            // set.
            base.Dispose(disposing);
        }

        ~MapRenderer()
        {
            // Passes false, so finalization takes the same locked path as an explicit Dispose.
            Dispose(false);
        }
    }
}
