namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Address extras.
    /// </summary>
    internal static class AddressEx
    {
        /// <summary>
        /// A compass direction as signposted.
        /// </summary>
        internal enum HeadingEnum
        {
            NONE,
            NORTH,
            SOUTH,
            EAST,
            WEST
        }
    }
}
