using System;
using Zennetia.GeoBase.Diagnostics;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A job for the WorkerPool. A task that waited in the queue longer than QueueTimeout (zero: no
    /// limit) is culled instead of run.
    /// </summary>
    public abstract class WorkerPoolTask : IWorkerPoolTask
    {
        protected WorkerPoolTask(WorkerPoolType workerPoolType, ILogger logger, TimeSpan jobTimeout)
        {
            WorkerPoolType = workerPoolType;
            Logger = logger;
            JobTimeout = jobTimeout;
            QueueTimeout = jobTimeout;
            QueuedTime = DateTime.UtcNow;
        }

        internal ILogger Logger { get; private set; }

        public TimeSpan JobTimeout { get; private set; }

        public TimeSpan QueueTimeout { get; set; }

        public DateTime QueuedTime { get; internal set; }

        public WorkerPoolType WorkerPoolType { get; set; }

        public RequestStatus Status { get; set; }

        public abstract string RequestKey { get; }

        public abstract void DoJob();

        public virtual void Fail(string message)
        {
            Logger.Warn("Task {0} failed: {1}", RequestKey, message);
        }

        /// <summary>
        /// Drops a task that waited in the queue too long.
        /// </summary>
        protected virtual void Cull()
        {
            Fail("The request waited too long in the queue and was dropped.");
        }

        internal void CullTask()
        {
            Cull();
        }

        internal bool HasQueueTimedOut(DateTime now)
        {
            return QueueTimeout > TimeSpan.Zero && now - QueuedTime > QueueTimeout;
        }

        /// <summary>
        /// Completes the task on the calling thread. A task whose key the pool is already running is
        /// left to be served when that run ends.
        /// </summary>
        public void Process()
        {
            if (!WorkerPool.IsInProgress(this))
                WorkerPool.RunTask(this);
        }
    }
}
