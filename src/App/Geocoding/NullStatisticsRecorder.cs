/*
 * Implements the worker-pool stats recorder with methods that do nothing, so every dequeue and
 * utilization report is discarded.
 */
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
	class NullStatisticsRecorder : IWorkerPoolStatsRecorder
	{
		public NullStatisticsRecorder()
		{}

		public void TaskDequeued(string workerPoolName, System.TimeSpan timeSpentInQueue)
		{}

		public void UtilizationSampled(string workerPoolName, double utilizationPercentage)
		{}
	}
}
