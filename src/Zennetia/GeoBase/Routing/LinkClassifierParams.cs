namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Which links the link classifier works on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LinkClassifierParams
    {
        public int country;
        public int functionalClass;
    }
}
