namespace Zennetia.GeoBase
{
    /// <summary>
    /// Panning is 0, so an unset MapQuality is the worst-quality setting.
    /// </summary>
    public enum MapQuality
    {
        Panning, // Worst quality, best performance
        Fast,
        Good,
        Perfect,
        FastStreets // Really good quality at high performance, specialised for satellite+roads
    }
}
