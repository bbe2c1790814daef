using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util.Container;
using Zennetia.GeoBase.Validation;

namespace App.Geocoding
{
    /// <summary>
    /// The base of the renderers behind a map: the view options, the style and the native mapper
    /// left from the last render. Subclasses own the drawing canvas.
    /// </summary>
    internal abstract class MapRendererBase : IDisposable
    {
        protected readonly object syncRoot = new object();
        protected Style renderStyle;
        protected IntPtr mapperHandle;
        private readonly MapOptions options;
        private readonly MapQueries queries;

        protected MapRendererBase()
            : this(new MapOptions())
        {
        }

        protected MapRendererBase(MapOptions options)
        {
            this.options = options;
            queries = new MapQueries(options);
            InitializeCanvas(options);
        }

        protected MapOptions MapDisplay
        {
            get { return options; }
        }

        protected MapQueries MapQueries
        {
            get { return queries; }
        }

        protected LatLon Center
        {
            get { return options.Center; }
        }

        /// <summary>
        /// The scale denominator of the view at 96 dots per inch.
        /// </summary>
        protected double MapScale
        {
            get { return queries.MetersPerPixel / (0.0254 / 96 / options.DisplayScale); }
        }

        protected abstract void InitializeCanvas(MapOptions options);

        protected abstract void ReleaseResources();

        protected abstract void FreeResources();

        protected abstract void FlushCanvas();

        protected abstract void OnPreRender();

        protected void PrepareRender()
        {
            lock (syncRoot)
            {
                OnPreRender();
            }
        }

        /// <summary>
        /// Frees the mapper kept from the last render.
        /// </summary>
        protected void ClearBuffers()
        {
            if (mapperHandle != IntPtr.Zero)
            {
                NativeMethods.SetMapperFreeUpMode(mapperHandle, MapperFreeUpMode.CleanUpVM);
                mapperHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Lets go of the context's mapper. When disposing, the caller has already freed it with
        /// the free-up mode it chose; otherwise it is freed here, cleaning up its style machine.
        /// </summary>
        protected void ReleaseHandle(RenderContext2 context, bool disposing)
        {
            if (context == null || context.IsReady)
                return;
            if (!disposing)
                NativeMethods.ApplyMapperFreeUpMode(context.Handle, MapperFreeUpMode.CleanUpVM);
            context.Handle = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && renderStyle != null)
            {
                renderStyle.Dispose();
                renderStyle = null;
            }
        }
    }
}
