namespace Zennetia.GeoBase
{
    /// <summary>
    /// What the native geocoder searches on.
    /// </summary>
    public enum SEARCH_TYPE
    {
        ZIP,
        ZIP_NONUM,
        ZIP_WITHSUFFIX,
        CITY,
        CITY_NONUM,
        STATE,
        REGION,
        STREET,
        STREET_NONUM
    }
}
