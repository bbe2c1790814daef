namespace Zennetia.GeoBase.Navigation
{
    public enum MapOrientation
    {
        North,
        VehicleHeading
    }
}
