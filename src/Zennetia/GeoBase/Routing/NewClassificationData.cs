namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The class the link classifier gave a link, next to its class in the data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NewClassificationData
    {
        public int functionalClass;
        public int newClass;
    }
}
