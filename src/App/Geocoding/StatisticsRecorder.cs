/*
 * Passes each worker-pool dequeue time and utilization sample, unchanged, to the matching static
 * GeoStreamStatistics record method.
 */
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
	class StatisticsRecorder : IWorkerPoolStatsRecorder
	{
		public StatisticsRecorder()
		{}

		public void TaskDequeued(string workerPoolName, System.TimeSpan timeSpentInQueue)
		{
			GeoStreamStatistics.RecordTaskDequeued(workerPoolName, timeSpentInQueue);
		}

		public void UtilizationSampled(string workerPoolName, double utilizationPercentage)
		{
			GeoStreamStatistics.RecordUtilizationSampled(workerPoolName, utilizationPercentage);
		}
	}
}
