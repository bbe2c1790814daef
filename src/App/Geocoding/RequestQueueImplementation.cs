/*
 * Captures a point-in-time view of a worker pool's queued tasks and renders it as nested
 * dictionaries or indented text. WorkerPoolSnapshot reads the pool's slot array once, in its
 * constructor, and builds one TaskStatusEntry per occupied slot. Caller-supplied delegates provide
 * each task's start time and estimated wait. After construction, neither type reads the live queue
 * again.
 */
namespace App.Geocoding
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Zennetia.GeoBase.GeoStream.Server;

    internal class TaskStatusEntry
    {
        public string Key;
        public TimeSpan RunningTime;
        public RequestStatus Status;
        public TimeSpan EstimatedTimeToStart;

        public TaskStatusEntry(String key, RequestStatus status, TimeSpan runningTime, TimeSpan estimatedTimeToStart)
        {
            Key = key;
            Status = status;
            RunningTime = runningTime;
            EstimatedTimeToStart = estimatedTimeToStart;
        }

        /// <summary>
        /// Key, Status and RunningTime are always present. EstimatedTimeToStart is added only when
        /// it is positive, so a pool with no wait limit leaves that key out.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>
                           {
                               {"Key", Key}, 
                               {"Status", Status},
                               {"RunningTime", RunningTime},
                           };

            if (EstimatedTimeToStart > TimeSpan.Zero)
            {
                dict.Add("EstimatedTimeToStart", EstimatedTimeToStart);
            }
            return dict;
        }

        /// <summary>
        /// Produces one indented line ending in a newline, so entries can be appended back to back.
        /// Example: a RunningTime of 00:00:05 with a 10-second estimate renders as "00:00:05,
        /// EstimatedTimeToStart: 00:00:10".
        /// </summary>
        public override string ToString()
        {
            var StatusString = RunningTime.ToString();

            if (EstimatedTimeToStart > TimeSpan.Zero)
            {
                StatusString = String.Format("{0}, EstimatedTimeToStart: {1}", StatusString, EstimatedTimeToStart);
            }

            return String.Format("        Key: {0}, Status: {1}, RunningTime: {2}\n", 
                                 Key, Status, StatusString);
            
        }
    }

    internal class WorkerPoolSnapshot
    {
        public int MaxTasks;
        public int MaxWaitSeconds;
        public List<TaskStatusEntry> Tasks;
        public string PoolName;

        public WorkerPoolSnapshot(IWorkerPoolTask[] queueList, int maxPoolSize, int maxWaitTime, string queueName, Func<IWorkerPoolTask, DateTime> getTaskStartTime, Func<int, TimeSpan> getTaskWaitTime)
        {
            // Scenario: Query the queue while a queue cleanup is taking place before one of the
            // requests in the queue calls Exit(workerpooltask)
            // Without complex locking during the calls to this method, it is possible to run
            // into a NullReferenceException, IndexOutOfRangeException or return values that 
            // imply queue slots are in use, when in fact they are not

            PoolName = queueName;
            MaxTasks = maxPoolSize;
            MaxWaitSeconds = maxWaitTime;
            Tasks = QueueTasksToList(queueList, maxWaitTime, getTaskStartTime, getTaskWaitTime);
        }

        /// <summary>
        /// Builds the entries in slot order. Tasks.Count therefore counts occupied slots only, and
        /// an empty or all-null array yields an empty list.
        /// </summary>
        private static List<TaskStatusEntry> QueueTasksToList(IWorkerPoolTask[] requestQueueTasks, int maxWaitTime, Func<IWorkerPoolTask, DateTime> getTaskStartTime, Func<int, TimeSpan> getTaskWaitTime)
        {
            var list = new List<TaskStatusEntry>();

            for (int i = 0; i < requestQueueTasks.Length; i++) 
            {
                var item = requestQueueTasks[i];
                // Empty slots are skipped rather than reported, so free capacity never appears as
                // a task.
                if (item == null)
                {
                    continue;
                }
                // Locking each task while its properties are read keeps the values in one entry
                // consistent with each other.
                lock (item)
                {
                    // need to check all the properties accessed here as they could
                    // change during the running of this method
                    var waitTimeSpan = DateTime.UtcNow - getTaskStartTime(item);
                    // The slot index i, not the position in the result list, is passed to the
                    // wait-time delegate, so skipped null slots do not shift the estimate. When
                    // the pool's wait limit is zero or negative, the estimate is zero and is later
                    // omitted.
                    var estimatedTimeToStart = maxWaitTime > 0 ? getTaskWaitTime(i) : TimeSpan.Zero;
                    var itemInfo = new TaskStatusEntry(item.RequestKey, item.Status, 
                                                waitTimeSpan,
                                                estimatedTimeToStart);
                    list.Add(itemInfo);
                }
            }

            return list;
        }

        /// <summary>
        /// Count and Max are always present. MaxWaitTime is added only for a positive limit, and
        /// Tasks holds one dictionary per entry in slot order.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>
                              {
                                  {"Count", Tasks.Count}, 
                                  {"Max", MaxTasks}
                              };

            if (MaxWaitSeconds > 0)
            {
                dict.Add("MaxWaitTime", MaxWaitSeconds);
            }

            dict.Add("Tasks", Tasks.ConvertAll(info => info.ToDictionary()));
            return dict;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            var countText = Tasks.Count.ToString();
            // Capacity and wait limit are shown only when positive. Example: 3 tasks, MaxTasks 10
            // and MaxWaitSeconds 30 give "3/10 (30 second max wait time)"; with both limits at
            // zero the text is just "3".
            if (MaxTasks > 0)
            {
                countText = String.Format("{0}/{1}", countText, MaxTasks);
            }
            if (MaxWaitSeconds > 0)
            {
                countText = String.Format("{0} ({1} second max wait time)", countText, MaxWaitSeconds);
            }

            sb.AppendFormat("\t      {0} : {1}\n", PoolName, countText);
            Tasks.ForEach(info => sb.Append(info.ToString()));
            return sb.ToString();
        }
    }
}
