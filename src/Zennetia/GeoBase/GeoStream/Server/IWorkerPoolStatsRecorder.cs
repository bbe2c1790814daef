using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Receives the worker pools' queue and utilization figures.
    /// </summary>
    public interface IWorkerPoolStatsRecorder
    {
        void TaskDequeued(string workerPoolName, TimeSpan timeSpentInQueue);

        void UtilizationSampled(string workerPoolName, double utilizationPercentage);
    }
}
