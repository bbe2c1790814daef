namespace Zennetia.GeoBase.Database
{
    /// <summary>
    /// Whether an executed statement's rows are wanted back.
    /// </summary>
    public enum SL_ReturnResults
    {
        NO_RESULTS = 0,
        RESULTS = 1
    }
}
