using System;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
	/// <summary>
	/// Represents a primary statistic tag. These tags are used
	/// to categorize statistics topologically.
	/// </summary>
	public class PrimaryTag : StatsTag, IComparable<PrimaryTag>
	{
		/// <summary>
		/// Builds a primary tag with the specified display text
		/// </summary>
		/// <param name="displayText"></param>
		[Unobfuscated]
		internal PrimaryTag(string displayText) : base(displayText) { }

		/// <summary>
		/// Primary tag representing general tiles (ie. /Tile.axd?z=10&x=100&y=345)
		/// </summary>
		public static readonly PrimaryTag GeneralTiles = new PrimaryTag("General Tiles");
		/// <summary>
		/// Primary tag representing JSON requests
		/// </summary>
		public static readonly PrimaryTag JsonRequest = new PrimaryTag("JSON Requests");
		/// <summary>
		/// Primary tag representing geocoding requests
		/// </summary>
		public static readonly PrimaryTag Geocoding = new PrimaryTag("Geocoding");
		/// <summary>
		/// Primary tag representing routing requests
		/// </summary>
		public static readonly PrimaryTag Routing = new PrimaryTag("Routing");
		/// <summary>
		/// Primary tag representing seeding requests
		/// </summary>
		public static readonly PrimaryTag Seeding = new PrimaryTag("Seeding");
		/// <summary>
		/// Primary tag representing requests for tiles (ie. /Tile.axd?emap&z=10&x=100&y=345)
		/// </summary>
		public static readonly PrimaryTag Tiles = new PrimaryTag("Tiles");
        /// <summary>
        /// Primary tag representing requests for external imagery (ie. /Tile.axd?bing&z=10&x=100&y=345)
        /// </summary>
        public static readonly PrimaryTag ExternalImagery = new PrimaryTag("External Imagery");
		/// <summary>
		/// Primary tag representing worker pools
		/// </summary>
		public static readonly PrimaryTag WorkerPool = new PrimaryTag("Worker Pool");


		/// <summary>
		/// Gets a primary tag based on a main tag (Geocoding, Routing, Tiles) and a tile type (ie. Emap43, Topography, Satellite)
		/// </summary>
		/// <param name="mainTag"></param>
		/// <param name="typeTag"></param>
		/// <returns></returns>
		public static PrimaryTag GetCombinedTag(PrimaryTag mainTag, PrimaryTag typeTag)
		{
			// The type text comes first, so Tiles with Satellite gives "Satellite: Tiles".
			return new PrimaryTag(GetTileTag(typeTag.DisplayText, mainTag.DisplayText));
		}

		/// <summary>
		/// Gets a primary tag based on a main tag (Geocoding, Routing, Tiles) and a tile type as an enum (ie. Emap43, Topography, Satellite)
		/// </summary>
		[Unobfuscated]
		internal static PrimaryTag GetCombinedTag(PrimaryTag tag, TileType tileType)
		{
			// Uses the enum member's name as the type text, so the result has the same "type:
			// main" form as the overload above.
			return new PrimaryTag(GetTileTag(tileType.ToString(), tag.DisplayText));
		}

		static string GetTileTag(string tileType, string mainTag)
		{
			return String.Format("{0}: {1}", tileType, mainTag);
		}

		/// <summary>
		/// Compares this tag against another for ordering only.
		/// </summary>
		/// <param name="otherTag"></param>
		/// <returns></returns>
		public int CompareTo(PrimaryTag otherTag)
		{
			// Ordering is by Id from StatsTag, not by display text. Passing null throws.
			return Id.CompareTo(otherTag.Id);
		}
	}
}
