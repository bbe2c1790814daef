/*
 * Adapts an external imagery fetch to the map renderer interface. The first FetchImage call runs
 * the fetcher once and keeps the image, its fallback flag and its cache start time. Render later
 * paints that kept image over a white background, so FetchImage must run first for anything but
 * white to appear.
 */
using System;
using System.Drawing;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.GeoStream.Server.ExternalMapFetchers;

namespace App.Geocoding
{
    class ExternalImageryRenderer : IMapRenderer
    {
        private readonly string _mapTypeName;
        private readonly ExternalImageryFetcher _imageryFetcher;
        private Image _output;
        private bool _fallbackImage;
        private DateTime _effectiveStartTime;
        private MapType _mapType;

        public ExternalImageryRenderer()
        {
            
        }

        /// <summary>
        /// Only this constructor supplies a fetcher; the parameterless one leaves it unset.
        /// </summary>
        public ExternalImageryRenderer(string mapTypeName, MapType mapType, ExternalImageryFetcher imageryFetcher)
        {
            _mapTypeName = mapTypeName;
            _imageryFetcher = imageryFetcher;
            RendererMapType = mapType;
        }

        internal string LayerName
        {
            get { return _mapTypeName; }
        }

        public MapType RendererMapType
        {
            get { return _mapType; }
            set { _mapType = value; }
        }

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.PreMap; }
        }

        /// <summary>
        /// The result is cached after the first non-null fetch, so later calls return the same
        /// image and flags whatever ignoreCaches says. A null result leaves the cache empty, and
        /// the next call fetches again.
        /// </summary>
        public virtual Image FetchImage(bool ignoreCaches, out bool isFallbackImage, out DateTime effectiveCacheStartTime)
        {
            if (_output == null)
            {
                // Remembers the task's status so the finally block can restore it, along with the
                // work-intensive pool type, even if the fetch throws.
                var requestStatus = RequestStatus.None;
                WorkerPool.DoForCurrentTask(t =>
                {
                    t.WorkerPoolType = WorkerPoolType.WaitIntensive;
                    requestStatus = t.Status;
                });
                try
                {
                    WorkerPool.DoForCurrentTask(t => t.Status = RequestStatus.FetchingExternalImagery);
                    _output = _imageryFetcher.FetchImagery(ignoreCaches, null, out _effectiveStartTime,
                                                            out _fallbackImage);
                }
                finally
                {
                    WorkerPool.DoForCurrentTask(t =>
                    {
                        t.WorkerPoolType = WorkerPoolType.WorkIntensive;
                        t.Status = requestStatus;
                    });
                }
            }

            isFallbackImage = _fallbackImage;
            effectiveCacheStartTime = _effectiveStartTime;
            return _output;
        }

        public virtual void Render(Graphics graphics, RenderContext rc)
        {
            // The map is cleared to white first, so any area the image does not cover, or a
            // missing image, shows as white.
            graphics.FillRectangle(Brushes.White, 0, 0, rc.Map.Size.Width, rc.Map.Size.Height);

            if (_output != null)
                graphics.DrawImage(_output, 0, 0, _output.Width, _output.Height);
        }
    }
}
