namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// What a worker pool shows of a task in its status snapshots.
    /// </summary>
    public interface IWorkerPoolTask
    {
        string RequestKey { get; }
        RequestStatus Status { get; }
    }
}
