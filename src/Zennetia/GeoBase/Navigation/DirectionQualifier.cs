namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// What an instruction adds about its place, e.g. that the road ends there.
    /// </summary>
    public enum DirectionQualifier
    {
        None,
        EndOfStreet
    }
}
