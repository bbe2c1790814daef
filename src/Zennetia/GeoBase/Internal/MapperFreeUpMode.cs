namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// What a mapper releases when it is freed: whether its style VM goes too.
    /// </summary>
    public enum MapperFreeUpMode
    {
        DontCleanUpVM = 0,
        CleanUpVM = 1
    }
}
