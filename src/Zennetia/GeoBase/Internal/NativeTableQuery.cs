namespace Zennetia.GeoBase.Internal
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A table query the engine hands to a user repository; the answer goes back in m_features,
    /// allocated from m_alloc.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct NativeTableQuery
    {
        public FeatureType m_featureMask;
        public IntPtr m_tableName;
        public GBMarshalHelper.NativeFeature** m_features;
        public int m_numFeatures;
        public IntPtr m_alloc;
    }
}
