namespace Zennetia.GeoBase.Navigation
{
    public enum DrivingSide
    {
        Unknown,
        Left,
        Right,
    }
}
