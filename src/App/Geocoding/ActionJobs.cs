using System;
using System.IO;
using System.Threading;

namespace App.Geocoding
{
    /// <summary>
    /// Retries file work that fails with an IOException (e.g. a file another thread is writing).
    /// </summary>
    internal static class ActionJobs
    {
        private const int Attempts = 3;
        private const int RetryDelayMilliseconds = 50;

        public static void PerformActionWithRetry(Action action, Action<IOException> onRetry, Action<IOException, int> onFailure)
        {
            PerformActionWithRetry<object>(() => { action(); return null; }, onRetry, onFailure);
        }

        /// <summary>
        /// The function's result; after the last failed attempt, onFailure is told and the default is returned.
        /// </summary>
        public static T PerformActionWithRetry<T>(Func<T> func, Action<IOException> onRetry, Action<IOException, int> onFailure)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return func();
                }
                catch (IOException ex)
                {
                    if (attempt == Attempts)
                    {
                        onFailure(ex, attempt);
                        return default(T);
                    }
                    onRetry(ex);
                    Thread.Sleep(RetryDelayMilliseconds * attempt);
                }
            }
        }
    }
}
