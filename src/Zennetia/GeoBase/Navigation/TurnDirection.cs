namespace Zennetia.GeoBase.Navigation
{
    public enum TurnDirection
    {
        None,
        Left,
        Right
    }
}
