namespace Zennetia.GeoBase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Identifies a feature in the data: the data file number and the feature's offset in it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FeatureInfo
    {
        public uint file;
        public uint offset;
    }
}
