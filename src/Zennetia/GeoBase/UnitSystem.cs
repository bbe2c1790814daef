namespace Zennetia.GeoBase
{
    public enum UnitSystem
    {
        Unknown,
        Metric,
        Imperial,
    }
}
