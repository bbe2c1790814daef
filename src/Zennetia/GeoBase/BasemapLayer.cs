using System;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// One image layer of a rendered map: the flat base map (index 0) or an auxiliary layer drawn
    /// apart from it (index 1 and up).
    /// </summary>
    public sealed class BasemapLayer
    {
        private static readonly BasemapLayer[] layers = new BasemapLayer[16];

        private BasemapLayer(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }

        public bool IsAuxiliaryLayer
        {
            get { return Index > 0; }
        }

        /// <summary>
        /// The auxiliary layer's number (1 and up); 0 for the flat base map.
        /// </summary>
        public int AuxiliaryLayer
        {
            get { return Index; }
        }

        public static BasemapLayer GetLayer(int index)
        {
            if (index < 0 || index >= layers.Length)
                throw new ArgumentOutOfRangeException("index");
            lock (layers)
            {
                return layers[index] ?? (layers[index] = new BasemapLayer(index));
            }
        }

        public override string ToString()
        {
            return IsAuxiliaryLayer ? "aux" + Index : "flat";
        }
    }
}
