using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Geocoding;

namespace App.Geocoding
{
    /// <summary>
    /// Drives one autocomplete record (index) for one query and country in steps: a region, city and
    /// postcode search and a street search, each resumable with a new result limit and cost ceiling.
    /// Found suggestions go into ResultsOutputList.
    /// </summary>
    internal class CandidateSearch : IDisposable
    {
        private readonly AutocompleteGeocoderBase record;
        private readonly AutocompleteQuery query;
        private readonly CancelSource.CancellationFlag cancelFlag;
        private readonly Country country;
        private readonly LatLon locationHint;
        private readonly AutocompleteGeocoder.SearchDepth depth;
        private readonly AutocompleteGeocoder.AllowedMatches allowedMatches;
        private readonly AutocompleteGeocoder.ExcludedResults excludedResults;
        private readonly TimeSpan searchPeriod;

        private AutocompleteGeocoderBase.IStreetIndexSearch regionSearch;
        private AutocompleteQuery regionQuery;
        private bool regionsSearched;
        private int regionsExamined;
        private readonly List<AutocompleteGeocoderSuggestion> regionResults = new List<AutocompleteGeocoderSuggestion>();

        private AutocompleteGeocoderBase.ISearchSession session;
        private ICountedItem searchItem;
        private CachedStreetData streetData;
        private bool streetsSearched;
        private readonly List<AutocompleteGeocoderSuggestion> streetResults = new List<AutocompleteGeocoderSuggestion>();
        private readonly Dictionary<CachedStreetData, bool> seenStreets = new Dictionary<CachedStreetData, bool>();
        private int emaxStartConstant = -1;

        /// <summary>The list every suggestion found is added to.</summary>
        public List<AutocompleteGeocoderSuggestion> ResultsOutputList = new List<AutocompleteGeocoderSuggestion>();

        /// <summary>Receives new suggestions as they are found; null turns reporting off.</summary>
        public Action<AutocompleteGeocoderPartialResult> IncrementalResultsCallback;

        /// <summary>Slots left in the output when a round starts; once filled, the search runs on for its search period.</summary>
        public int FixedCostOverRun;

        /// <summary>Cost ceiling of the results; it only falls.</summary>
        public int MaxCost = int.MaxValue;

        public CandidateSearch(AutocompleteGeocoderBase record, AutocompleteQuery query, CancelSource.CancellationFlag cancelFlag,
            Country country, LatLon locationHint, AutocompleteGeocoder.SearchDepth depth, AutocompleteGeocoder.AllowedMatches allowedMatches,
            Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, AutocompleteGeocoder.ExcludedResults excludedResults,
            TimeSpan searchPeriod, bool isQueryCountry)
        {
            this.record = record;
            // The caller prepares one query object for every record in turn, so each search keeps
            // its own copy.
            this.query = query.Clone();
            this.cancelFlag = cancelFlag;
            this.country = country;
            this.locationHint = locationHint;
            this.depth = depth;
            this.allowedMatches = allowedMatches;
            this.excludedResults = excludedResults;
            this.searchPeriod = searchPeriod;
            IncrementalResultsCallback = incrementalResultsCallback;
            if (record.IsExcluded(this.query))
            {
                this.query.ForceLowerCase();
            }
        }

        public AutocompleteQuery Query
        {
            get { return query; }
        }

        public Country SearchCountry
        {
            get { return country; }
        }

        public bool UsesFuzzyMatching
        {
            get { return record.UsesFuzzyMatching; }
        }

        public bool RegionsSearched
        {
            get { return regionsSearched; }
        }

        /// <summary>True once the street search has run to its end.</summary>
        public bool DoStreets
        {
            get { return streetsSearched; }
        }

        public int RegionResultCount
        {
            get { return regionResults.Count; }
        }

        public int StreetResultCount
        {
            get { return streetResults.Count; }
        }

        /// <summary>Regions and streets looked at so far.</summary>
        public int SearchedCount
        {
            get { return regionsExamined + (streetData != null ? streetData.NumberOfIndividualStreets : 0); }
        }

        /// <summary>
        /// Margin of the cost-interleaved search; setting it makes results go into the output in
        /// cost order, so the cheapest comes first.
        /// </summary>
        public int EmaxStartConstant
        {
            get { return emaxStartConstant; }
            set { emaxStartConstant = value; }
        }

        /// <summary>Cost of the cheapest region not yet found; int.MaxValue once the regions are done.</summary>
        public int MinCost
        {
            get
            {
                if (regionsSearched)
                    return int.MaxValue;
                return regionSearch != null && record.UsesFuzzyMatching ? regionSearch.MatchCount : 0;
            }
        }

        /// <summary>Cost of the cheapest street not yet found; int.MaxValue once the streets are done.</summary>
        public int StreetMinCost
        {
            get
            {
                if (streetsSearched)
                    return int.MaxValue;
                return searchItem != null && record.UsesFuzzyMatching ? searchItem.Length : 0;
            }
        }

        /// <summary>
        /// Searches regions, cities and postcodes for up to resultsLimit more results below maxCost;
        /// resultsLimit is reduced by the results found.
        /// </summary>
        public SearchResult DynamicRegionCityPostCodeSearch(ref int resultsLimit, int maxCost)
        {
            if (regionsSearched)
                return SearchResult.SearchCompleted;
            if (regionSearch == null)
            {
                regionQuery = query.Clone();
                regionSearch = record.CreateStreetIndexSearch();
                regionSearch.Prepare(ref regionQuery, locationHint, depth);
            }
            int target = resultsLimit;
            int added = 0;
            List<AutocompleteGeocoderSuggestion> found = new List<AutocompleteGeocoderSuggestion>();
            SearchResult status = regionSearch.SearchIndex(regionQuery, locationHint, depth, allowedMatches, cancelFlag, maxCost,
                region =>
                {
                    if (added >= target)
                        return false;
                    regionsExamined++;
                    AutocompleteGeocoderSuggestion suggestion = CreateRegionSuggestion(region);
                    if (suggestion != null)
                    {
                        regionResults.Add(suggestion);
                        AddToOutput(suggestion);
                        found.Add(suggestion);
                        added++;
                    }
                    return true;
                });
            resultsLimit -= added;
            ReportPartialResults(found);
            if (cancelFlag.IsCancelled)
                return SearchResult.SearchCancelled;
            if (status != SearchResult.TooManyResults)
                regionsSearched = true;
            return status;
        }

        /// <summary>
        /// Searches streets for up to streetsToReturn more results below maxCost; streetsToReturn is
        /// reduced by the results found. initialCount is the size of the output before the search.
        /// </summary>
        public SearchResult DynamicStreetSearch(ref int streetsToReturn, int maxCost, int initialCount)
        {
            if (streetsSearched)
                return SearchResult.SearchCompleted;
            if (session == null)
            {
                record.PrepareSearch(query, depth);
                searchItem = record.StartSearch(query, locationHint, country, depth, cancelFlag);
                session = record.CreateSearchSession();
                session.RunSearch(query, allowedMatches, ref streetData);
            }
            if (record.IsSearchComplete(searchItem))
            {
                streetsSearched = true;
                return SearchResult.SearchCompleted;
            }
            int target = streetsToReturn;
            int before = streetResults.Count;
            List<AutocompleteGeocoderSuggestion> found = new List<AutocompleteGeocoderSuggestion>();
            AutocompleteGeocoderBase.SearchLimit limit = new AutocompleteGeocoderBase.SearchLimit(searchPeriod);
            limit.ResultsRemaining = FixedCostOverRun > 0 ? Math.Min(FixedCostOverRun, target) : target;
            SearchResult status = SearchResult.SearchCompleted;
            bool finished = session.WaitForCompletion(() =>
            {
                status = session.Search(query, locationHint, depth, allowedMatches, searchItem, cancelFlag, limit, excludedResults,
                    streetData, target, 0, maxCost, record.CreateStreetIndexSearch,
                    matches => CollectStreets(matches, before + target, limit, found));
                return status == SearchResult.SearchCompleted || status == SearchResult.Searching;
            });
            streetsToReturn -= streetResults.Count - before;
            if (!IsCostOrdered)
                ReportPartialResults(found);
            if (cancelFlag.IsCancelled)
                return SearchResult.SearchCancelled;
            if (finished)
            {
                streetsSearched = true;
                return SearchResult.SearchCompleted;
            }
            if (status == SearchResult.TooManyResults && streetResults.Count > 0)
                MaxCost = Math.Min(MaxCost, streetResults[streetResults.Count - 1].SearchCost);
            return status == SearchResult.Searching ? SearchResult.TooManyResults : status;
        }

        /// <summary>
        /// Keeps at most resultsLimit of this search's street results in the output (the cheapest),
        /// reports them, and reduces resultsLimit by the number kept.
        /// </summary>
        public void ReportStreetResults(ref int resultsLimit)
        {
            int keep = Math.Max(0, Math.Min(resultsLimit, streetResults.Count));
            for (int i = streetResults.Count - 1; i >= keep; i--)
            {
                ResultsOutputList.Remove(streetResults[i]);
                streetResults.RemoveAt(i);
            }
            resultsLimit -= keep;
            ReportPartialResults(streetResults);
        }

        private bool IsCostOrdered
        {
            get { return emaxStartConstant >= 0; }
        }

        private bool CollectStreets(List<CachedStreetData> matches, int cap, AutocompleteGeocoderBase.SearchLimit limit,
            List<AutocompleteGeocoderSuggestion> found)
        {
            foreach (CachedStreetData match in matches)
            {
                if (streetResults.Count >= cap)
                    break;
                if (match == null || seenStreets.ContainsKey(match))
                    continue;
                seenStreets[match] = true;
                AutocompleteGeocoderSuggestion suggestion = CreateStreetSuggestion(match);
                InsertByCost(streetResults, suggestion);
                AddToOutput(suggestion);
                found.Add(suggestion);
                limit.ConsumeResults(1);
            }
            return streetResults.Count < cap && !limit.Cancelled && !cancelFlag.IsCancelled;
        }

        private AutocompleteGeocoderSuggestion CreateRegionSuggestion(RegionHierarchy region)
        {
            AutocompleteQuery.PostcodeInfo primaryPostcode = query.PrimaryPostcode;
            bool isPostcode = primaryPostcode != null && !string.IsNullOrEmpty(primaryPostcode.PostcodeText);
            AutocompleteGeocoder.ExcludedResults exclusion = isPostcode ? AutocompleteGeocoder.ExcludedResults.PostCodes : AutocompleteGeocoder.ExcludedResults.Regions;
            if ((excludedResults & exclusion) != 0)
                return null;
            string name = region.Name ?? region.Text;
            string[] regions = region.ParentNames != null && region.ParentNames.Length != 0 ? region.ParentNames : region.Tokens ?? new string[0];
            AutocompleteGeocoderSuggestion suggestion = new AutocompleteGeocoderSuggestion
            {
                ResultType = isPostcode ? AutocompleteGeocoder.ResultType.PostCode : AutocompleteGeocoder.ResultType.Region,
                Name = isPostcode ? primaryPostcode.PostcodeText.ToUpper() : name,
                Regions = regions,
                Subregions = new string[0],
                RegionLevel = region.Level,
                IsCity = region.Level == 0,
                IsSuburb = region.Level < 0,
                Country = region.SearchCountry,
                Location = region.Location.IsValid || region.Bounds == null ? region.Location : region.Bounds.Center,
                BoundingBox = region.Bounds,
                Units = new AddressUnit[0],
                PostCode = isPostcode ? primaryPostcode.PostcodeText.ToUpper() : null,
                SearchedName = region.QueryText ?? query.PrimaryQuery,
                RegionSuggestion = region,
                RegionMatches = region.Match,
                QueryPostCodeData = region.Postcode,
                PrimaryQueryMatchErrors = region.Tariffs,
                SearchCost = region.Score,
                AddressFormatFlags = query.FormatFlags,
            };
            suggestion.Suffix = isPostcode
                ? AutocompleteGeocoder.JoinRegionNames(ArrayUtils.Concat(new string[] { name }, regions), null)
                : AutocompleteGeocoder.GetRegionSearchText(name, regions);
            SuggestionScoring.ScoreSuggestion(suggestion, query, locationHint);
            return suggestion;
        }

        private AutocompleteGeocoderSuggestion CreateStreetSuggestion(CachedStreetData street)
        {
            AutocompleteGeocoderSuggestion suggestion = new AutocompleteGeocoderSuggestion
            {
                ResultType = AutocompleteGeocoder.ResultType.Street,
                StreetData = street,
                Country = street.Country,
                Subregions = street.RegionNames ?? new string[0],
                Regions = street.RegionTokens ?? new string[0],
                RegionMatches = street.Match,
                QueryPostCodeData = street.Region,
                PrimaryQueryMatchErrors = street.Tags,
                SearchCost = street.bestRank == int.MaxValue ? 0 : street.bestRank,
                AddressFormatFlags = query.FormatFlags,
            };
            if (street.Locality != null)
            {
                suggestion.StreetNumberFull = street.Locality.StreetNumber;
                suggestion.Units = street.Locality.Units.ToArray();
            }
            suggestion.StreetNumber = street.StreetNumber;
            if (street.CrossStreet != null)
            {
                suggestion.Intersection = street.CrossStreet.Intersections[0].Location;
                suggestion.Location = suggestion.Intersection;
            }
            else
            {
                suggestion.Location = street.GetLocation(Math.Max(street.StreetNumber, 0));
            }
            PostCodeMatchKind matchType;
            suggestion.PostCode = AutocompleteGeocoder.GetPostCode(street, out matchType);
            suggestion.PostCodeMatchType = matchType;
            suggestion.Suffix = AutocompleteGeocoder.GetStreetSearchText(suggestion.PostCode, street);
            suggestion.UpdateStreetName();
            street.Suggestion = suggestion;
            SuggestionScoring.ScoreSuggestion(suggestion, query, locationHint);
            return suggestion;
        }

        /// <summary>In cost order for the cost-interleaved search, otherwise in confidence order.</summary>
        private void AddToOutput(AutocompleteGeocoderSuggestion suggestion)
        {
            if (IsCostOrdered)
                InsertByCost(ResultsOutputList, suggestion);
            else
                ResultsOutputList.Insert(SuggestionScoring.FindInsertIndex(suggestion, ResultsOutputList), suggestion);
        }

        private static void InsertByCost(List<AutocompleteGeocoderSuggestion> list, AutocompleteGeocoderSuggestion suggestion)
        {
            int index = list.FindLastIndex(s => s.SearchCost <= suggestion.SearchCost);
            list.Insert(index + 1, suggestion);
        }

        private void ReportPartialResults(List<AutocompleteGeocoderSuggestion> suggestions)
        {
            if (IncrementalResultsCallback == null || suggestions.Count == 0)
                return;
            Dictionary<int, AutocompleteGeocoderSuggestion> indexed = new Dictionary<int, AutocompleteGeocoderSuggestion>();
            foreach (AutocompleteGeocoderSuggestion suggestion in suggestions)
            {
                int index = ResultsOutputList.IndexOf(suggestion);
                if (index >= 0)
                    indexed[index] = suggestion;
            }
            if (indexed.Count > 0)
                IncrementalResultsCallback(new AutocompleteGeocoderPartialResult { Suggestions = indexed, Query = query.RawQuery });
        }

        public void Dispose()
        {
            if (session != null)
            {
                session.Dispose();
                session = null;
            }
            if (regionSearch != null)
            {
                regionSearch.Dispose();
                regionSearch = null;
            }
        }
    }
}
