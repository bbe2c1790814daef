using System;
using System.Diagnostics;
using Zennetia.GeoBase.GeoStream;

namespace App.Geocoding
{
    /// <summary>
    /// Runs a piece of work and reports how long it took.
    /// </summary>
    internal static class JobScheduler
    {
        /// <summary>
        /// Runs the job, then passes its duration to record; a job that throws is not recorded.
        /// </summary>
        public static void TimeIt(Action job, Action<TimeSpan> record)
        {
            Stopwatch watch = Stopwatch.StartNew();
            job();
            record(watch.Elapsed);
        }

        /// <summary>
        /// Like TimeIt, but the duration is recorded even when the job throws.
        /// </summary>
        public static void RunTimed(Action job, Action<TimeSpan> record)
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                job();
            }
            finally
            {
                record(watch.Elapsed);
            }
        }

        /// <summary>
        /// Like RunTimed, and traces the method's end with its duration.
        /// </summary>
        public static void TraceMethod(Action job, Action<TimeSpan> record)
        {
            RunTimed(job, time =>
            {
                GeoStreamSettings.GeoStreamLog.Trace("{0} took {1} ms", job.Method.Name, time.TotalMilliseconds);
                record(time);
            });
        }
    }
}
