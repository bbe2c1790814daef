namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Error code that every native entry point writes through its last but one argument; 0 is success.
    /// </summary>
    public enum GBError
    {
        Success = 0,
        Failure = 1
    }
}
