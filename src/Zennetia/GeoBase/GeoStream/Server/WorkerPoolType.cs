namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The pool a task runs in: CPU-bound work, or work that mostly waits on the network.
    /// </summary>
    public enum WorkerPoolType
    {
        WorkIntensive,
        WaitIntensive
    }
}
