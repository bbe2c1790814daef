/*
 * Bundles rendering choices that are fixed at construction: one engine and flag set for the map,
 * another for labels, and the pixel format.
 */
using System.Drawing.Imaging;

namespace App.Geocoding
{
    /// <summary>
    /// Engines, flags and pixel format used to draw a map and its labels.
    /// </summary>
    internal class RenderOptions
    {
        internal RenderOptions(RenderEngine mapEngine, RenderFlags mapFlags,
                RenderEngine labelEngine, RenderFlags labelFlags, PixelFormat pixelFormat)
        {
            MapEngine = mapEngine;
            MapFlags = mapFlags;
            LabelEngine = labelEngine;
            LabelFlags = labelFlags;
            PixelFormat = pixelFormat;
        }

        internal RenderEngine MapEngine { get; private set; }

        internal RenderFlags MapFlags { get; private set; }

        internal RenderEngine LabelEngine { get; private set; }

        internal RenderFlags LabelFlags { get; private set; }

        internal PixelFormat PixelFormat { get; private set; }

        /// <summary>
        /// True when any bit of flag is also set in LabelFlags, so a combined flag passes even if
        /// only one of its bits is present, and a zero flag always gives false.
        /// </summary>
        internal bool HasLabelFlag(RenderFlags flag)
        {
            return (LabelFlags & flag) != 0;
        }

        /// <summary>
        /// Same any-bit test as HasLabelFlag, applied to MapFlags.
        /// </summary>
        internal bool HasMapFlag(RenderFlags flag)
        {
            return (MapFlags & flag) != 0;
        }
    }
}
