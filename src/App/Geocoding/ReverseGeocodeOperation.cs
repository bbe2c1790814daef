/*
 * Turns a query holding a lat/lon pair into at most one suggestion. It parses the query, asks
 * GeoCoder for a full reverse geocode, and picks a result type by how much address data came back.
 * It falls back to a bare coordinate suggestion when that type was not requested. A
 * FormatException anywhere in the lookup leaves the suggestions empty, and the status stays
 * SearchCompleted.
 */
#region Imports

using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using ResultType = Zennetia.GeoBase.Geocoding.LocationSearch.ResultType;

#endregion

namespace App.Geocoding
{
    /// <summary>
    /// A search operation that performs address lookups of lat/lon co-ordinates.
    /// </summary>
    internal class ReverseGeocodeOperation : LocationSearchOperation
    {
        private LocationSearchArgs searchArgs;

        public ReverseGeocodeOperation(LocationSearchArgs args)
        {
	        searchArgs = args;
        }

        public override LocationSearchResult FindResults()
        {
	        LocationSearchSuggestion[] results = new LocationSearchSuggestion[0];

	        try
	        {
		        LatLon latLon = new LatLon(searchArgs.Query);

		        // An invalid coordinate yields no suggestion and no error.
		        if (latLon.IsValid)
		        {
			        GeoCodeFull geoCodeFull = GeoCoder.ReverseGeoCodeFull(latLon);

			        // A null result or address gives ReverseGeocode; an address without
			        // PrimaryName gives StreetNumber; otherwise Street.
			        ResultType type = geoCodeFull==null || geoCodeFull.Address==null ? ResultType.ReverseGeocode : 
				        string.IsNullOrEmpty(geoCodeFull.Address.PrimaryName) ? ResultType.StreetNumber : ResultType.Street;

			        // For example, a Street result when the args do not request Street is
			        // downgraded to a plain coordinate suggestion.
			        if ((searchArgs.ResultTypes & type) == 0)
				        type = ResultType.ReverseGeocode;

			        // The address branch is only reached when geoCodeFull and its Address are
			        // non-null, since a missing address always leaves the type at ReverseGeocode.
			        // Coordinate suggestions get 0.95 confidence and address ones get 1;
			        // StreetName stays null for StreetNumber results.
			        LocationSearchSuggestion suggestion = type == ResultType.ReverseGeocode ? new LocationSearchSuggestion()
			        {
				        ResultType = type,
				        Location = latLon,
				        Confidence = .95,
				        DisplayText = latLon.ToString(),
				        DisplayTextWithCountry = latLon.ToString(),
			        }
			        : new LocationSearchSuggestion()
			        {
				        ResultType = type,
				        Location = latLon,
				        Intersection = geoCodeFull.Intersection,
				        Confidence = 1,
				        StreetNumberFull = geoCodeFull.Address.Number.ToString(),
				        StreetNumber = geoCodeFull.Address.Number,
				        StreetName = type == ResultType.Street ? geoCodeFull.Address.PrimaryName : null,
				        Regions = geoCodeFull.Address.Regions,
				        Subregions = geoCodeFull.Address.SubRegions,
				        PostCode = geoCodeFull.Address.PostalCode,
				        Country = geoCodeFull.Address.Country,
				        DisplayText = geoCodeFull.Address.FormattedAddress,
				        DisplayTextWithCountry = geoCodeFull.Address.ToString(),
				        Address = geoCodeFull.Address.GetStructuredAddress(),
			        };
			        // Link and name come from the geocoded street fields, so coordinate-only
			        // suggestions skip them.
			        if (type != ResultType.ReverseGeocode)
			        {
				        suggestion.SetLink(geoCodeFull.StreetLink);
				        suggestion.SetNameFromOtherFields();
			        }

			        results = new []{suggestion };
		        }
	        }
	        catch (FormatException)
	        {
	        }

	        return new LocationSearchResult()
	        {
		        Suggestions = results,
		        Errors = new string[0],
				Status = SearchResult.SearchCompleted,
	        };
        }

		public override bool TryCancel()
		{
			return true;
		}
    }
}
