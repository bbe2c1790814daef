using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
	/// <summary>
	/// Represents a secondary statistic tag. These tags are all displayed
	/// under a primary tag
	/// </summary>
	public class SecondaryTag : StatsTag, IComparable<SecondaryTag>
	{
		/// <summary>
		/// Builds a new secondary tag with the specified display text
		/// </summary>
		/// <param name="displayText"></param>
		[Unobfuscated]
		internal SecondaryTag(string displayText) : base(displayText) { }
		/// <summary>
		/// Builds a new secondary tag for a worker pool
		/// </summary>
		[Unobfuscated]
		internal SecondaryTag(WorkerPool workerPool) : base(workerPool.Name) { }

		/// <summary>
		/// Secondary tag representing statistics returned by <see cref=" IStatsBuilder.GetDurationStats()"/>
		/// </summary>
		public static readonly SecondaryTag Duration = new SecondaryTag("Duration");
		/// <summary>
		/// Secondary tag representing statistics returned by <see cref=" IStatsBuilder.GetCountStats()"/>
		/// </summary>
		public static readonly SecondaryTag Counts = new SecondaryTag("Counts");
		/// <summary>
		/// Secondary tag representing statistics returned by <see cref=" IStatsBuilder.GetErrorStats()"/>
		/// </summary>
		public static readonly SecondaryTag Errors = new SecondaryTag("Errors");
		/// <summary>
		/// Secondary tag representing statistics returned by <see cref=" IStatsBuilder.GetRejectStats()"/>
		/// </summary>
		public static readonly SecondaryTag Rejections = new SecondaryTag("Rejections");
		/// <summary>
		/// Secondary tag representing statistics returned by <see cref=" IStatsBuilder.GetCancelStats()"/>
		/// </summary>
		public static readonly SecondaryTag Cancellations = new SecondaryTag("Cancellations");
		/// <summary>
		/// Secondary tag representing statistics returned by <see cref=" IStatsBuilder.GetSuperTileStats()"/>
		/// </summary>
		public static readonly SecondaryTag SuperTiles = new SecondaryTag("SuperTiles");
		/// <summary>
		/// Secondary tag representing statistics returned by <see cref=" IStatsBuilder.GetSubTileStats()"/>
		/// </summary>
		public static readonly SecondaryTag SubTiles = new SecondaryTag("SubTiles");
		/// <summary>
		/// Secondary tag representing statistics returned by <see cref=" IStatsBuilder.GetCacheRequestStats()"/>
		/// </summary>
		public static readonly SecondaryTag CacheRequests = new SecondaryTag("Cache Requests");
		/// <summary>
		/// Secondary tag representing statistics returned by <see cref=" IStatsBuilder.GetFallbackStats()"/>
		/// </summary>
		public static readonly SecondaryTag Fallbacks = new SecondaryTag("Fallbacks");


		/// <summary>
		/// Compares the current instance with another object of the same type.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This instance is less than <paramref name="other"/>. Zero This instance is equal to <paramref name="other"/>. Greater than zero This instance is greater than <paramref name="other"/>. 
		/// </returns>
		/// <param name="other">An object to compare with this instance. </param>
		public int CompareTo(SecondaryTag other)
		{
			// Ordering uses the Id from StatsTag; passing null throws.
			return Id.CompareTo(other.Id);
		}
	}
}
