#region Imports

using Zennetia.GeoBase.Geocoding;

#endregion

namespace App.Geocoding
{
    /// <summary>
    /// A relative source whose outer query names a kind of point of interest.
    /// </summary>
    internal class RelativePoiSearchSource : RelativeSource
    {
		public RelativePoiSearchSource()
		{
		}

		public override LocationSearchOperation CreateSearchOperation( LocationSearchArgs args )
		{
			return new RelativePoiSearchOperation( args );
		}

		/// <summary>
		/// Checked against all POI types, not the caller's filter, so the operation may still find
		/// none with SearchArgs.PoiTypes applied.
		/// </summary>
		public override bool IsValidOuterQuery( string outerQuery, RelativeSource.RelativeQueryType relativeType, LocationSearchArgs args )
		{
			return SearchHelpers.PoiTypesForOuterQuery( outerQuery, null, false ).Length != 0;
		}

		public override string Name
		{
			get { return "LocalRelativePOI"; }
		}
    }
}
