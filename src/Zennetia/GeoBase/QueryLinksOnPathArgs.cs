using System;
using System.Linq;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	[JSONSerializable]
	/// <summary>
	/// Class to hold parameters to the QueryLinksOnPath call.
	/// </summary>
	internal	class QueryLinksOnPathArgs
	{
		/// <summary>
		/// The maximum search depth for SearchPathAndNearby links.
		/// </summary>
		public const int MaxSearchDepth = 3;

		/// <summary>
		/// Default constructor for serialization.
		/// </summary>
		public QueryLinksOnPathArgs()
		{
		}

		/// <summary>
		/// Creates an instance of args that is only looking for links on a path.
		/// </summary>
		/// <param name="origin">Origin to search for links near. Closest links will be at the front of result.</param>
		/// <param name="links">Ordered list of links to search for nearby links.</param>
		public QueryLinksOnPathArgs(LatLon origin, ulong[] links)
		{
			// The array is stored as given, not copied, so later changes by the caller show up
			// here.
			Links = links;
			Origin = origin;
			// Without an explicit type, only the supplied links are searched.
			Type = SearchType.SearchPathOnly;
		}

		/// <summary>
		/// Creates a argument issue for query links on path.
		/// </summary>
		/// <param name="origin">Origin to search for links near. Closest links will be at the front of result.</param>
		/// <param name="links">Ordered list of links to search for nearby links.</param>
		/// <param name="type">Whether to search for links near that are not on the path.</param>
		public QueryLinksOnPathArgs(LatLon origin, ulong[] links, SearchType type)
		{
			Links = links;
			Origin = origin;
			Type = type;
		}

		/// <summary>
		/// Controls whether to search for links near the links on the path.
		/// </summary>
		[Unobfuscated]
		public enum SearchType
		{
			/// <summary>
			/// Search only the supplied links and none other.
			/// </summary>
			SearchPathOnly = 0,

			/// <summary>
			/// Search for links near the supplied links and return them.
			/// </summary>
			SearchNearbyLinks = 1,
		}

		/// <summary>
		/// The link Ids to search for links near.
		/// </summary>
		[Serialize]
		public ulong[] Links { get; set; }

		/// <summary>
		/// The location to search for links near.
		/// Links included in the result will be ordered from closest to furthest away.
		/// </summary>
		[Serialize]
		public LatLon Origin { get; set; }

		/// <summary>
		/// Whether to search for links near the links supplied in <see cref="Links"/>.
		/// </summary>
		[Serialize]
		public SearchType Type { get; set; }
	}
}
