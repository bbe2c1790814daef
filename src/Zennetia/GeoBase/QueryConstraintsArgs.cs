/*
 * Carries the points and link id of a JSON-serialized query constraint. The constructors take the
 * points from an array, from a street link's two ends, or from a logical link's chain of links.
 */
using System.Linq;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	[JSONSerializable]
	public class QueryConstraintsArgs
	{
		public QueryConstraintsArgs()
		{
		}

		public QueryConstraintsArgs(LatLon[] points, ulong linkId)
		{
			Points = points;
			LinkId = linkId;
		}

		public QueryConstraintsArgs(StreetLink link)
		{
			Points = new[] { link.FirstPoint, link.LastPoint };
			LinkId = link.LinkId;
		}

		public QueryConstraintsArgs(LogicalStreetLink link)
		{
			// Takes each sub-link's first point and then appends the end point, so a logical link
			// with 3 links yields 4 points.
			Points = ArrayUtils.Append
				(ArrayUtils.ConvertAll(link.Links, streetLink => streetLink.FirstPoint),
				link.EndPoint);
			LinkId = link.LinkId;
		}

		[Serialize]
		public LatLon[] Points { get; set; }

		[Serialize]
		public ulong LinkId { get; set; }
	}
}
