using System;
using System.Collections.Generic;
using App.Geocoding;
using Zennetia.GeoBase.GeoStream.Server;

namespace Zennetia.GeoBase.Validation
{
    /// <summary>
    /// A style compiled into the engine's style machine. Render sets the machine up for one view;
    /// the layer callback is kept until ReleaseMapper, since native code calls it while drawing.
    /// </summary>
    internal class Style : TileSettings, IDisposable
    {
        private IntPtr handle;
        private LinkCallback layerCallback;

        private Style(IntPtr handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// The engine's built-in style, compiled from empty bytecode.
        /// </summary>
        internal static Style CreateDefault()
        {
            return new Style(NativeMethods.LoadFromBytes(new byte[0], 0));
        }

        internal override IntPtr GetHandle()
        {
            return handle;
        }

        internal void Render(double mapScale, int zoom, MapQuality quality, LatLon center, bool isTile,
                             int[] overlays, LinkCallback layerOverlay, int displayScale)
        {
            var values = new List<int> { (int)mapScale, zoom, (int)quality, center.x, center.y, isTile ? 1 : 0 };
            if (overlays != null)
                values.AddRange(overlays);
            layerCallback = layerOverlay;
            NativeMethods.SetLayerStyle(handle, values.ToArray(), layerCallback, displayScale);
        }

        /// <summary>
        /// Ends the render: drops the callback and hands back the mapper the style holds, none.
        /// </summary>
        internal IntPtr ReleaseMapper()
        {
            layerCallback = null;
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                NativeMethods.ReleaseBuffer(handle);
                handle = IntPtr.Zero;
            }
        }
    }
}
