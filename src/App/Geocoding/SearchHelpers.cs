using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// POI lookups for the location search sources: which POI types a query names, POIs near a
    /// point or in a box as suggestions, and their confidence.
    /// </summary>
    internal static class SearchHelpers
    {
        /// <summary>Half the side of the box searched around a point, by search depth.</summary>
        private const double LowDepthRadiusMeters = 1000, MediumDepthRadiusMeters = 5000, HighDepthRadiusMeters = 25000;

        /// <summary>The distance outside the inner place at which the confidence halves.</summary>
        private const double HalfConfidenceMeters = 2000;

        private static readonly Dictionary<string, PoiType> TypeWords = new Dictionary<string, PoiType>
        {
            { "airport", PoiType.Airport }, { "train station", PoiType.TrainStation }, { "railway station", PoiType.TrainStation },
            { "station", PoiType.TrainStation }, { "parking", PoiType.Parking }, { "car park", PoiType.Parking },
            { "fuel", PoiType.FuelStation }, { "fuel station", PoiType.FuelStation }, { "gas station", PoiType.FuelStation },
            { "petrol", PoiType.FuelStation }, { "petrol station", PoiType.FuelStation }, { "restaurant", PoiType.Restaurant },
            { "cafe", PoiType.Restaurant }, { "food", PoiType.Restaurant }, { "hotel", PoiType.Hotel }, { "motel", PoiType.Hotel },
            { "shop", PoiType.Shopping }, { "shopping", PoiType.Shopping }, { "bank", PoiType.Bank }, { "atm", PoiType.Bank },
            { "hospital", PoiType.Hospital }, { "police", PoiType.Police }, { "police station", PoiType.Police },
            { "school", PoiType.School }, { "attraction", PoiType.TouristAttraction }, { "tourist attraction", PoiType.TouristAttraction },
        };

        /// <summary>
        /// The POI types the outer query names ("cafes", "gas stations"), limited to allowedTypes
        /// when that is not empty. With allowPrefix a query that begins a type word also names it.
        /// </summary>
        internal static PoiType[] PoiTypesForOuterQuery(string outerQuery, PoiType[] allowedTypes, bool allowPrefix)
        {
            var result = new List<PoiType>();
            string query = Singular(outerQuery ?? string.Empty);
            if (query.Length == 0)
                return result.ToArray();
            foreach (KeyValuePair<string, PoiType> word in TypeWords)
            {
                bool named = query == word.Key || (" " + query + " ").Contains(" " + word.Key + " ")
                    || (allowPrefix && word.Key.StartsWith(query, StringComparison.Ordinal));
                if (named && !result.Contains(word.Value)
                    && (allowedTypes == null || allowedTypes.Length == 0 || Array.IndexOf(allowedTypes, word.Value) >= 0))
                    result.Add(word.Value);
            }
            return result.ToArray();
        }

        /// <summary>
        /// POIs in a box around location (its size by depth) whose name contains query (any name
        /// when null), most confident first, at most limit.
        /// </summary>
        internal static LocationSearchSuggestion[] FindPointsOfInterest(string query, LatLon location, PoiType[] types, Country[] countries,
            int limit, LocationSearch.ResultType resultType, AutocompleteGeocoder.SearchDepth depth)
        {
            double radius = depth == AutocompleteGeocoder.SearchDepth.Low ? LowDepthRadiusMeters
                : depth == AutocompleteGeocoder.SearchDepth.High ? HighDepthRadiusMeters : MediumDepthRadiusMeters;
            var box = new BoundingBox(location);
            box.Widen(new Distance(radius, DistanceUnit.METERS));
            return FindPointsOfInterest(query, box, new BoundingBox(location), types, countries, limit, resultType);
        }

        /// <summary>
        /// POIs inside box whose name contains query (any name when null), most confident first,
        /// at most limit.
        /// </summary>
        internal static LocationSearchSuggestion[] FindPointsOfInterest(string query, BoundingBox box, PoiType[] types, Country[] countries,
            int limit, LocationSearch.ResultType resultType, AutocompleteGeocoder.SearchDepth depth)
        {
            return FindPointsOfInterest(query, box, box, types, countries, limit, resultType);
        }

        private static LocationSearchSuggestion[] FindPointsOfInterest(string query, BoundingBox searchBox, BoundingBox place, PoiType[] types,
            Country[] countries, int limit, LocationSearch.ResultType resultType)
        {
            string name = string.IsNullOrEmpty(query) ? null : query.Trim();
            Poi[] pois = Repository.UsingGeoStream
                ? DataQuery.QueryPoi(searchBox, types, name)
                : DataQuery.QueryPoiIncremental(searchBox, types, name, countries, poi => DataQuery.PoiCallbackResult.Continue, int.MaxValue);
            var suggestions = new List<LocationSearchSuggestion>();
            foreach (Poi poi in pois)
            {
                suggestions.Add(new LocationSearchSuggestion
                {
                    ResultType = resultType,
                    Name = poi.Name,
                    Location = poi.Location,
                    Confidence = GetPoiConfidence(poi.Name, poi.Location, name, place),
                    DisplayText = poi.Name,
                    DisplayTextWithCountry = poi.Name,
                });
            }
            suggestions = ArrayUtils.StableSort(suggestions, LocationSearch.SortByConfidenceDescending);
            return suggestions.GetRange(0, Math.Min(Math.Max(limit, 0), suggestions.Count)).ToArray();
        }

        /// <summary>
        /// 1 for a POI inside place, halving every HalfConfidenceMeters outside it; times how well
        /// the name matches query (1 when query is null or begins the name, 0.8 when inside it,
        /// 0.5 otherwise).
        /// </summary>
        internal static double GetPoiConfidence(string name, LatLon location, string query, BoundingBox place)
        {
            double meters = place.Contains(location) ? 0 : place.ClosestPointTo(location).DistanceTo(location, DistanceUnit.METERS);
            double confidence = Math.Pow(0.5, meters / HalfConfidenceMeters);
            if (!string.IsNullOrEmpty(query))
            {
                int index = (name ?? string.Empty).IndexOf(query.Trim(), StringComparison.OrdinalIgnoreCase);
                confidence *= index == 0 ? 1 : index > 0 ? 0.8 : 0.5;
            }
            return confidence;
        }

        /// <summary>Lower case, single spaces, each word's plural "s" or "es" dropped.</summary>
        private static string Singular(string text)
        {
            string[] words = text.ToLowerInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Length > 3 && (words[i].EndsWith("ches") || words[i].EndsWith("shes")))
                    words[i] = words[i].Substring(0, words[i].Length - 2);
                else if (words[i].Length > 3 && words[i].EndsWith("s") && !words[i].EndsWith("ss"))
                    words[i] = words[i].Substring(0, words[i].Length - 1);
            }
            return string.Join(" ", words);
        }
    }
}
