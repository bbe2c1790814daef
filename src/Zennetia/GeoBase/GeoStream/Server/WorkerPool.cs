using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Fixed sets of worker threads, one pool per WorkerPoolType. Each pool serves its request queue
    /// first, then its seeding queue, then its background queue. Sizes come from the WorkerPools
    /// section of the GeoStream config (keyed by the pool type name).
    /// </summary>
    public class WorkerPool
    {
        private const int DefaultActiveTasks = 4;
        private const int DefaultQueueSize = 1000;
        private const int DefaultBackgroundQueueSize = 1000;
        private const int DefaultSeedingQueueSize = 100;

        private static readonly object initLock = new object();
        private static Dictionary<WorkerPoolType, WorkerPool> pools;
        private static IWorkerPoolStatsRecorder statsRecorder;

        [ThreadStatic]
        private static WorkerPoolTask currentTask;

        private readonly Queue<WorkerPoolTask> requests = new Queue<WorkerPoolTask>();
        private readonly Queue<WorkerPoolTask> seeding = new Queue<WorkerPoolTask>();
        private readonly Queue<WorkerPoolTask> background = new Queue<WorkerPoolTask>();
        private readonly HashSet<string> keysInProgress = new HashSet<string>();
        private readonly int maxActiveTasks;
        private readonly int maxQueueSize;
        private readonly int maxSeedingQueueSize;
        private readonly int maxBackgroundQueueSize;
        private readonly int maxActiveTasksToSeed;
        private int activeTasks;
        private int activeSeedingTasks;

        private WorkerPool(WorkerPoolType type)
        {
            Name = type.ToString();
            maxActiveTasks = Setting(GeoStreamSettings.WorkerPoolActiveTasksById, DefaultActiveTasks);
            maxQueueSize = Setting(GeoStreamSettings.WorkerPoolMaxQueuesById, DefaultQueueSize);
            maxSeedingQueueSize = Setting(GeoStreamSettings.WorkerPoolMaxSeedingQueueById, DefaultSeedingQueueSize);
            maxBackgroundQueueSize = Setting(GeoStreamSettings.WorkerPoolMaxBackgroundQueueTasksById, DefaultBackgroundQueueSize);
            maxActiveTasksToSeed = Setting(GeoStreamSettings.WorkerPoolMaxActiveTasksToSeedById, Math.Max(1, maxActiveTasks / 2));
            for (int i = 0; i < maxActiveTasks; i++)
            {
                new Thread(Work) { IsBackground = true, Name = Name + " worker " + i }.Start();
            }
        }

        public string Name { get; private set; }

        public static void Init(IWorkerPoolStatsRecorder recorder)
        {
            lock (initLock)
            {
                statsRecorder = recorder;
                if (pools != null)
                    return;
                var created = new Dictionary<WorkerPoolType, WorkerPool>();
                foreach (WorkerPoolType type in Enum.GetValues(typeof(WorkerPoolType)))
                {
                    created[type] = new WorkerPool(type);
                }
                pools = created;
            }
        }

        /// <summary>
        /// Queues a request. False when a task with the same key is already queued or running (the
        /// caller then waits for that one); throws GeoStreamServerBusyException when the queue is full.
        /// </summary>
        public static bool TryAddTask(WorkerPoolTask task)
        {
            WorkerPool pool = GetPool(task.WorkerPoolType);
            lock (pool)
            {
                if (pool.keysInProgress.Contains(task.RequestKey))
                    return false;
                if (pool.requests.Count >= pool.maxQueueSize)
                    throw new GeoStreamServerBusyException("The " + pool.Name + " worker pool queue is full.");
                pool.keysInProgress.Add(task.RequestKey);
                pool.Enqueue(pool.requests, task);
            }
            return true;
        }

        public static void AddBackgroundTask(WorkerPoolTask task)
        {
            WorkerPool pool = GetPool(task.WorkerPoolType);
            lock (pool)
            {
                if (pool.background.Count >= pool.maxBackgroundQueueSize)
                    throw new GeoStreamServerBusyException("The " + pool.Name + " worker pool queue is full.");
                pool.Enqueue(pool.background, task);
            }
        }

        public static void AddTaskToSeedingQueue(WorkerPoolTask task)
        {
            WorkerPool pool = GetPool(task.WorkerPoolType);
            lock (pool)
            {
                if (pool.seeding.Count >= pool.maxSeedingQueueSize)
                    throw new GeoStreamServerBusyException("The " + pool.Name + " worker pool queue is full.");
                pool.Enqueue(pool.seeding, task);
            }
        }

        /// <summary>
        /// Starts a dedicated thread of the pool that runs the action over and over; an action that
        /// throws is run again after a pause.
        /// </summary>
        public static void StartWorker(WorkerPoolType type, Action action)
        {
            WorkerPool pool = GetPool(type);
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }) { IsBackground = true, Name = pool.Name + " dedicated worker" }.Start();
        }

        /// <summary>
        /// Applies the action to the task running on this thread, if any.
        /// </summary>
        public static void DoForCurrentTask(Action<WorkerPoolTask> action)
        {
            WorkerPoolTask task = currentTask;
            if (task != null)
                action(task);
        }

        internal static void RunTask(WorkerPoolTask task)
        {
            WorkerPoolTask previous = currentTask;
            currentTask = task;
            try
            {
                task.Status = RequestStatus.Processing;
                task.DoJob();
            }
            finally
            {
                task.Status = RequestStatus.None;
                currentTask = previous;
            }
        }

        private static WorkerPool GetPool(WorkerPoolType type)
        {
            if (pools == null)
                Init(statsRecorder);
            return pools[type];
        }

        private int Setting(Dictionary<string, int> values, int defaultValue)
        {
            int value;
            return values != null && values.TryGetValue(Name, out value) && value > 0 ? value : defaultValue;
        }

        internal static bool IsInProgress(WorkerPoolTask task)
        {
            WorkerPool pool = GetPool(task.WorkerPoolType);
            lock (pool)
            {
                return pool.keysInProgress.Contains(task.RequestKey);
            }
        }

        private void Enqueue(Queue<WorkerPoolTask> queue, WorkerPoolTask task)
        {
            task.QueuedTime = DateTime.UtcNow;
            queue.Enqueue(task);
            Monitor.Pulse(this);
        }

        private WorkerPoolTask Dequeue(out bool isSeeding)
        {
            isSeeding = false;
            if (requests.Count > 0)
                return requests.Dequeue();
            if (seeding.Count > 0 && activeSeedingTasks < maxActiveTasksToSeed)
            {
                isSeeding = true;
                return seeding.Dequeue();
            }
            return background.Count > 0 ? background.Dequeue() : null;
        }

        private void Work()
        {
            while (true)
            {
                WorkerPoolTask task;
                bool isSeeding;
                lock (this)
                {
                    while ((task = Dequeue(out isSeeding)) == null)
                        Monitor.Wait(this);
                    activeTasks++;
                    if (isSeeding)
                        activeSeedingTasks++;
                }
                Run(task);
                lock (this)
                {
                    activeTasks--;
                    if (isSeeding)
                        activeSeedingTasks--;
                    keysInProgress.Remove(task.RequestKey);
                    Monitor.Pulse(this);
                }
            }
        }

        private void Run(WorkerPoolTask task)
        {
            DateTime now = DateTime.UtcNow;
            IWorkerPoolStatsRecorder recorder = statsRecorder;
            if (recorder != null)
            {
                recorder.TaskDequeued(Name, now - task.QueuedTime);
                recorder.UtilizationSampled(Name, 100.0 * activeTasks / maxActiveTasks);
            }
            try
            {
                if (task.HasQueueTimedOut(now))
                    task.CullTask();
                else
                    RunTask(task);
            }
            catch (Exception ex)
            {
                task.Logger.LogException(ex, "Worker pool task {0} failed", task.RequestKey);
            }
        }
    }
}
