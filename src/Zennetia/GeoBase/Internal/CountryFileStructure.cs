namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Layout of a country's data file, as the engine reports it per file number.
    /// </summary>
    public enum CountryFileStructure
    {
        Default = 0
    }
}
