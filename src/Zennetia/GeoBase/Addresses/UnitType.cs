namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// The kind of a unit within an address; the names are the element names of the unit names
    /// in the formatter configuration.
    /// </summary>
    public enum UnitType
    {
        Unit,
        Floor
    }
}
