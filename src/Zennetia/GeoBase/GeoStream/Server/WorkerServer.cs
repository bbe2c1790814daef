/*
 * Keeps a health score for each worker URL so callers can pick which server gets the next request.
 * Each request sent adds 100 to the score, each successful response takes 100 off, and a timer
 * takes off 1 every second. The score is kept between 0 and 10000. For example, three requests
 * with two successes leave a score of 100, which the timer brings back to 0 in about 100 seconds.
 * A single static lock covers the scores of all instances.
 */
using System;
using System.Timers;

namespace Zennetia.GeoBase.GeoStream.Server
{
    public class WorkerServer
    {
        const int DEFAULT_UNHEALTHINESS_CEILING = 10000;
        const int FAIL_UNHEALTHINESS = 100;
        /// <summary>
        /// Used as the timer interval in milliseconds.
        /// </summary>
        const int UPTIME_UNHEALTHINESS_RECOVERY = 1000;
        const int UPTIME_UP_UNHEALTHINESS = 1;

        System.Timers.Timer UnhealthinessCounter;

        static object unhealthinessLock = new object();

        public WorkerServer(string url)
        {
            Url = url;
            Unhealthiness = 0;
            LastRequestTime = DateTime.MinValue;

            // The timer starts as soon as the server is constructed and fires on a thread-pool
            // thread.
            UnhealthinessCounter = new System.Timers.Timer(UPTIME_UNHEALTHINESS_RECOVERY);
            UnhealthinessCounter.Elapsed += UnhealthinessCounter_Elapsed;
            UnhealthinessCounter.Enabled = true;
        }

        string _url;
        public string Url { get { return _url; } private set { _url = value; } }

        int _unhealthiness;
        public int Unhealthiness { get { return _unhealthiness; } private set { _unhealthiness = value; } }

        DateTime _lastRequestTime;
        public DateTime LastRequestTime { get { return _lastRequestTime; } private set { _lastRequestTime = value; } }

        /// <summary>
        /// The list must not be empty, or reading servers[0] throws. The lowest score wins, and on
        /// a tie the server with the older last-request time wins. Because both comparisons are
        /// strict, a full tie keeps the server that comes earlier in the list.
        /// </summary>
        public static WorkerServer GetHealthiestServer(System.Collections.Generic.List<WorkerServer> servers)
        {
            lock (unhealthinessLock)
            {
                WorkerServer healthiestServer = servers[0];
                for (int i = 1; i < servers.Count; i++)
                {
                    WorkerServer server = servers[i];
                    if (server.Unhealthiness < healthiestServer.Unhealthiness
                        || (server.Unhealthiness == healthiestServer.Unhealthiness
                            && server.LastRequestTime < healthiestServer.LastRequestTime))
                    {
                        healthiestServer = server;
                    }
                }

                return healthiestServer;
            }
        }

        public void OnRequestSent()
        {
            lock (unhealthinessLock)
            {
                LastRequestTime = DateTime.Now;
                // The penalty is taken up front and removed only by a matching
                // OnSuccessfulResponse, so a request that fails or never answers leaves its 100 to
                // wear off through the timer.
                PenaliseUnhealthinessFactor(FAIL_UNHEALTHINESS);
            }
        }

        public void OnSuccessfulResponse()
        {
            ExonerateUnhealthinessFactor(FAIL_UNHEALTHINESS);
        }

        private void ExonerateUnhealthinessFactor(int factor)
        {
            lock (unhealthinessLock)
            {
                Unhealthiness = Math.Max(Unhealthiness - factor, 0);
            }
        }

        private void PenaliseUnhealthinessFactor(int factor)
        {
            lock (unhealthinessLock)
            {
                Unhealthiness = Math.Min(Unhealthiness + factor, DEFAULT_UNHEALTHINESS_CEILING);
            }
        }

        void UnhealthinessCounter_Elapsed(object sender, ElapsedEventArgs e)
        {
            ExonerateUnhealthinessFactor(UPTIME_UP_UNHEALTHINESS);
        }
    }
}
