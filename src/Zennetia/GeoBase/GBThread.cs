using System.Threading;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Creates the library's worker threads: background threads that run with a given repository.
    /// </summary>
    internal static class GBThread
    {
        /// <summary>
        /// An unstarted background thread that installs repository as its current repository.
        /// </summary>
        public static Thread CreateThread(ThreadStart start, Repository repository, string name, ThreadPriority priority)
        {
            var thread = new Thread(() =>
            {
                Repository.CurrentThreadRepository = repository;
                start();
            });
            thread.Name = name;
            thread.Priority = priority;
            thread.IsBackground = true;
            return thread;
        }
    }
}
