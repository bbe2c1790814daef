/*
 * Turns partly typed address text into ranked autocomplete suggestions, either by forwarding the
 * request as a JSON call to a remote repository or by searching the current thread's local country
 * records. Locally, Geocode_Client picks and orders candidate countries and may reuse suggestions
 * from a previous results hint. It answers mile-marker queries per country, then builds one
 * CandidateSearch per record whose query is long enough. Those searches run either in round-robin
 * rounds or through a cost-ordered queue, and all append into one shared suggestion list while
 * MergeSearchResults keeps the most severe status. Static state holds the cancellation source
 * shared by local calls, the lock-guarded list of in-flight JSON calls, and a bounded cache of
 * normalized strings for each normalization level.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using App.Geocoding;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
    public class AutocompleteGeocoder
    {
        /// <summary>
        /// Joins suffix parts such as regions and postcodes; NormalizeSeparators also collapses
        /// this exact two-character sequence to a bare comma.
        /// </summary>
        internal const string AddressSeparator = ", ";
        internal const int MinimumTokenCount = 2;
        /// <summary>
        /// Search periods in seconds, turned into a TimeSpan for every CandidateSearch according to
        /// SearchDepth: Low 0, Medium 0.3, High 2.
        /// </summary>
        private const double LowDepthSearchPeriod = 0d;
        private const double MediumDepthSearchPeriod = 0.3;
        private const double HighDepthSearchPeriod = 2d;
        /// <summary>
        /// Per-depth street result budgets; GetStreetLimit raises them to at least ResultsLimit +
        /// StreetLimitMargin, so a ResultsLimit of 100 at Low depth gives 110 rather than 20.
        /// </summary>
        private const int LowDepthStreetLimit = 20;
        private const int MediumDepthStreetLimit = 70;
        private const int HighDepthStreetLimit = 200;
        private const int StreetLimitMargin = 10;
        /// <summary>
        /// Margins added to ResultsLimit when computing the cut-off: High depth uses 15, Low and
        /// Medium use 5.
        /// </summary>
        private const int LowDepthCutOffMargin = 5;
        private const int HighDepthCutOffMargin = 15;
        /// <summary>
        /// Capacity of each per-level normalization cache, counted in entries.
        /// </summary>
        private const int NormalizationCacheSize = 50;

        /// <summary>
        /// Every local Geocode call takes its cancellation flag from this one source, so Cancel()
        /// and any timeout raised through Geocode affect all local searches holding a flag from it.
        /// </summary>
        private static CancelSource cancelSource = new CancelSource();
        /// <summary>
        /// Captures the text after the final comma, starting at its first non-whitespace character;
        /// with the input "Main St, Spring, North" the group is "North", and with no comma the
        /// match fails and the group is empty.
        /// </summary>
        private static readonly Regex LastRegionRegex = new Regex(@",\s*(?<lastRegion>\S[^,]*)$", RegexOptions.Compiled);
        /// <summary>
        /// Timeouts longer than this are clamped before they are handed to the timer, so a very
        /// long timeout still fires after one hour.
        /// </summary>
        private static readonly TimeSpan MaximumTimeoutInterval = TimeSpan.FromHours(1);
        /// <summary>
        /// Guards jsonCalls, which holds every remote call in flight so that Cancel() can abort
        /// them from another thread.
        /// </summary>
        private static object jsonCallsLock = new object();
        private static List<JSONCall> jsonCalls = new List<JSONCall>();
        /// <summary>
        /// Maps the integer value of a NormalizationLevel to its own bounded cache, so the same
        /// input normalized at two levels keeps two separate entries.
        /// </summary>
        private static Dictionary<int, BoundedCache<string, string>> queryCache = new Dictionary<int, BoundedCache<string, string>>();
        private static object queryCacheLock = new object();

        /// <summary>
        /// Runs the searches in rounds until ResultsLimit suggestions exist. Each round splits the
        /// remaining room evenly, but the search for queryCountry may fill all of it. A search that
        /// answers TooManyResults is queued for the next round and its status is not merged yet;
        /// every other status is merged. Rounds stop when nothing is queued, the list is full or
        /// the search was cancelled. If searches are still queued at that point, the status is
        /// raised to at least TooManyResults.
        /// </summary>
        private static SearchResult GenerateOutput_Simple(List<CandidateSearch> searches, AutocompleteGeocoderArgs args, Country queryCountry, List<AutocompleteGeocoderSuggestion> toReturn, SearchResult status)
        {
            int initialCount = toReturn.Count;

            List<CandidateSearch> query_complete = new List<CandidateSearch>();

            bool anotherRound = true;
            while (anotherRound)
            {
                // Ceiling division of the room left: with ResultsLimit 10, 2 suggestions already
                // present and 3 searches, each gets ceil(8 / 3) = 3.
                var streetLimitForCollection = (int) Math.Ceiling((args.ResultsLimit - toReturn.Count)/(double) searches.Count);

                foreach (var qc in searches)
                {
                    var streetsToReturn = qc.SearchCountry == queryCountry
                                              ? args.ResultsLimit - toReturn.Count
                                              : streetLimitForCollection;

                    // Earlier searches in this round may already have used the room, so the share
                    // is clamped to what is actually left now.
                    streetsToReturn = Math.Min(streetsToReturn, args.ResultsLimit - toReturn.Count);

                    if (streetsToReturn <= 0)
                    {
                        // Once the list is full, the searches after this one in the round are not
                        // added to query_complete, so they are not run again.
                        break;
                    }

                    // Receives the total room left, not just this search's share.
                    qc.FixedCostOverRun = args.ResultsLimit - toReturn.Count;

                    // The cost bound is unbounded in this mode; initialCount is the list size
                    // before any round started.
                    var thisStatus = ExecuteStreetSearch_Simple(qc, args, streetsToReturn, Int32.MaxValue, initialCount);

                    if (thisStatus == SearchResult.TooManyResults)
                    {
                        query_complete.Add(qc);
                    }
                    else
                    {
                        status = MergeSearchResults(status, thisStatus);

                        if (status == SearchResult.SearchCancelled)
                            break;
                    }
                }

                // Only the searches that reported TooManyResults take part in the next round.
                searches = query_complete;
                query_complete = new List<CandidateSearch>();

                anotherRound = searches.Count > 0 &&
                               args.ResultsLimit > toReturn.Count && status != SearchResult.SearchCancelled;

                // Searches still queued when the loop ends mean more results exist than were
                // returned.
                if (anotherRound == false && searches.Count > 0)
                    status = MergeSearchResults(status, SearchResult.TooManyResults);
            }

            // trim off excess suggestions
            if (toReturn.Count > args.ResultsLimit)
            {
                // Searches may add more than their share, so the list is cut back to exactly
                // ResultsLimit.
                toReturn.RemoveRange(args.ResultsLimit, toReturn.Count - args.ResultsLimit);
            }

            return status;
        }

        /// <summary>
        /// Runs the region/city/postcode phase first and then the street phase for one search. The
        /// region phase runs only while the search has not searched regions yet, the query has no
        /// street number, and regions and postcodes are not both excluded. streetsToReturn is
        /// passed by ref, so whatever the region phase leaves is what the street phase gets; the
        /// street phase is skipped when that reaches zero or the region phase was cancelled.
        /// </summary>
        private static SearchResult ExecuteStreetSearch_Simple(CandidateSearch startState, AutocompleteGeocoderArgs args,
            int streetsToReturn, int maxCost, int initialCount)
        {
            var status = SearchResult.SearchCompleted;

            if (startState.RegionsSearched == false && startState.Query.IsWithoutStreetNumber)
            {
                if ((args.ExcludedResultTypes & ExcludedResults.Regions) == 0 || (args.ExcludedResultTypes & ExcludedResults.PostCodes) == 0)
                {
                    status = startState.DynamicRegionCityPostCodeSearch(ref streetsToReturn, maxCost);
                }
            }

            // The street phase runs only while DoStreets is false and streets are not excluded;
            // its status replaces the region-phase status rather than being merged with it.
            if (startState.DoStreets == false && streetsToReturn > 0 && status != SearchResult.SearchCancelled &&
                (args.ExcludedResultTypes & ExcludedResults.Streets) == 0)
            {
                status = startState.DynamicStreetSearch(ref streetsToReturn, maxCost, initialCount);
            }

            return status;
        }

        /// <summary>
        /// Returns true only when every record of every candidate country uses street numbers; an
        /// empty country list gives true. Geocode_Client offers the results hint only when this
        /// holds.
        /// </summary>
        private static bool CanSkipCountry(LocalRepository repo, List<Country> candidateCountries)
        {
            foreach (var country in candidateCountries)
            {
                var records = repo.GetCountryRecords(country);

                if (ArrayUtils.Any<AutocompleteGeocoderBase>(records, record => !record.UsesStreetNumbers))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Seeds returnValue with hint suggestions that still fit the new query, after sorting them
        /// and reporting them through the callback. countries may be narrowed by
        /// GenerateSuggestions. A finished result is returned when no country is left to search
        /// (SearchCompleted) or the limit is already reached (TooManyResults). Otherwise null is
        /// returned and the caller continues the full search with the seeded list.
        /// </summary>
        private static AutocompleteGeocoderResult CheckInitialRegionSuggestionsForCompleteMatches(
            List<AutocompleteGeocoderSuggestion> returnValue,
            AutocompleteGeocoderResultsHint resultsHint,
            string originalQuery,
            LocalRepository repo,
            ref List<Country> countries,
            LatLon hintLocation,
            Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback,
            int resultsLimit,
            ExcludedResults excludedResultTypes)
        {
            if (resultsHint != null)
            {
                var initialCountries = GenerateSuggestions(resultsHint, originalQuery, repo, ref countries, hintLocation, excludedResultTypes);

                initialCountries = SuggestionScoring.SortSuggestions(initialCountries);

                returnValue.AddRange(initialCountries);

                // Reported with offset 0, since these are the first suggestions added to
                // returnValue.
                ReportPartialResults(incrementalResultsCallback, initialCountries, originalQuery);

                bool noMoreCountriesToSearch = countries.Count == 0;

                if (noMoreCountriesToSearch || returnValue.Count >= resultsLimit) // we're done
                {
                    return new AutocompleteGeocoderResult
                    {
                        Suggestions = returnValue.ToArray(),
                        Status = noMoreCountriesToSearch ? SearchResult.SearchCompleted : SearchResult.TooManyResults,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Keys each suggestion by its position plus offset, so with offset 3 and two suggestions
        /// the keys are 3 and 4. The callback is not invoked when there is nothing to report.
        /// </summary>
        private static void ReportPartialResults(Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, IEnumerable<AutocompleteGeocoderSuggestion> initialSuggestions, string query, int offset = 0)
        {
            if (incrementalResultsCallback != null)
            {
                var count = 0;
                var suggestionsDictionary = new Dictionary<int, AutocompleteGeocoderSuggestion>();

                foreach (var suggestion in initialSuggestions)
                {
                    suggestionsDictionary.Add(count + offset, suggestion);

                    count++;
                }

                if (count > 0)
                {
                    incrementalResultsCallback(new AutocompleteGeocoderPartialResult { Suggestions = suggestionsDictionary, Query = query });
                }
            }
        }

        /// <summary>
        /// Re-validates each hint suggestion against the new query for its country. The first hint
        /// suggestion seen for a country decides whether the query changed enough that names must
        /// be re-matched. The first query variant that passes the region, postcode and whitespace
        /// checks yields a cloned, rescored suggestion. Afterwards the candidate countries are
        /// narrowed through AdditionalQueryAttempts, unless a whitespace problem was seen.
        /// </summary>
        private static List<AutocompleteGeocoderSuggestion> GenerateSuggestions(AutocompleteGeocoderResultsHint resultsHint, string originalQuery, LocalRepository repo, ref List<Country> countries, LatLon hintLocation, ExcludedResults excludedResultTypes)
        {
            List<AutocompleteGeocoderSuggestion> returnValue = new List<AutocompleteGeocoderSuggestion>();

            var countriesQueries = new Dictionary<Country, AutocompleteQuery>();
            var isCountrySuggestionSource = new Dictionary<AddressConvention, bool>();
            bool hasWhiteSpaceProblem = false;

            foreach (var existingSuggestion in resultsHint.Suggestions)
            {
                // Hint suggestions for countries that are no longer candidates are skipped
                // entirely.
                if (countries.Contains(existingSuggestion.Country) == false)
                    continue;

                AutocompleteQuery existingQuery = new AutocompleteQuery(resultsHint.Query, excludedResultTypes, repo, existingSuggestion.Country);

                if (countriesQueries.ContainsKey(existingSuggestion.Country) == false)
                {
                    // Built once per country from the new text; existingQuery is built again for
                    // every hint suggestion from the hint's text.
                    countriesQueries[existingSuggestion.Country] =
                        new AutocompleteQuery(originalQuery, excludedResultTypes, repo, existingSuggestion.Country);

                    // Computed only when a country is first seen, but stored under the
                    // suggestion's address convention. It is true when the primary text differs or
                    // the plain-street flag differs, and in that case the suggestion must also
                    // pass IsSuggestionForCountry.
                    isCountrySuggestionSource[existingSuggestion.AddressConvention] =
                        !countriesQueries[existingSuggestion.Country].PrimaryQuery.Equals(existingQuery.PrimaryQuery) ||
                        countriesQueries[existingSuggestion.Country].IsPlainStreetQuery != existingQuery.IsPlainStreetQuery;

                    // A distance-biased query, or a street number that differs between hint and
                    // new query, ends the reuse here. The list gathered so far is returned and
                    // countries is left unchanged, so every candidate country is searched again in
                    // full.
                    if (countriesQueries[existingSuggestion.Country].HasDistanceBias ||
                        existingQuery.HasDistanceBias ||
                        countriesQueries[existingSuggestion.Country].StreetNumber != existingQuery.StreetNumber)
                    {
                        return returnValue;
                    }
                }

                var records = repo.GetCountryRecords(existingSuggestion.Country);

                var remainingCountryQuery = GetRemainingQuery(countriesQueries[existingSuggestion.Country], existingSuggestion, records);

                var canUseSuggestion = (isCountrySuggestionSource[existingSuggestion.AddressConvention] == false ||
                                        IsSuggestionForCountry(existingSuggestion, remainingCountryQuery, records));

                // Region-level suggestions that carry subregions but no street number are dropped
                // when the new query has more space-separated words than the hint query or does
                // not start with it. With hint "main st" and query "main st spr", 3 words exceed
                // 2, so the suggestion is ignored.
                var ignoreSuggestion =
                    existingSuggestion.StreetNumberFull == null &&
                    existingSuggestion.Subregions != null &&
                    existingSuggestion.Subregions.Length != 0 &&
                    (
                        originalQuery.Trim().Split(' ').Length > resultsHint.Query.Trim().Split(' ').Length ||
                        !originalQuery.StartsWith(resultsHint.Query, StringComparison.Ordinal)
                        );

                if (canUseSuggestion && ignoreSuggestion == false)
                {
                    // Records whether the hint's own text matched this suggestion's regions;
                    // WhiteSpaceIssues compares each new variant against this.
                    bool existingMatchesRegions = ArrayUtils.Any<AutocompleteQuery.QueryVariant>(existingQuery.QueryVariants,
                        variant => MatchRegionWords(variant.Parts, new string[0], existingSuggestion.Regions, existingSuggestion.Country));

                    var remainingRegions = new List<string>(existingSuggestion.Regions);

                    // For region results, RegionLevel + 1 empty strings are inserted in front;
                    // MatchRegionWords skips empty words but still counts them, so the real region
                    // names get shifted level numbers. With RegionLevel 0 and regions
                    // ["Springfield", "Illinois"] the list becomes ["", "Springfield",
                    // "Illinois"], and "Springfield" matches at level 1.
                    if (existingSuggestion.ResultType == ResultType.Region)
                    {
                        for (int i = 0; i <= existingSuggestion.RegionLevel; i++)
                        {
                            remainingRegions.Insert(0, string.Empty);
                        }
                    }

                    foreach (var queryData in remainingCountryQuery.QueryVariants)
                    {
                        RegionMatchSet matchedRegions;
                        // True only when every query part was consumed by the subregion, region
                        // and country words in order.
                        var houseNumberMatch = MatchRegionWords(
                            queryData.Parts,
                            existingSuggestion.Subregions ?? new string[0],
                            remainingRegions.ToArray(),
                            existingSuggestion.Country,
                            out matchedRegions);

                        var postCodeMatch = PostCodeMatch(
                            queryData.Postcode,
                            existingSuggestion,
                            repo);

                        if (canUseSuggestion & houseNumberMatch & postCodeMatch &&
                            WhiteSpaceIssues(existingSuggestion, queryData, existingMatchesRegions) == false)
                        {
                            // The clone keeps the hint's suggestion object unchanged while its
                            // post code, region matches, suffix and score are rewritten.
                            var updatedSuggestion = existingSuggestion.Clone();
                            updatedSuggestion.QueryPostCodeData = queryData.Postcode;
                            updatedSuggestion.RegionMatches = matchedRegions;

                            if (updatedSuggestion.StreetData != null)
                            {
                                updatedSuggestion.StreetData.Region = queryData.Postcode;
                                updatedSuggestion.StreetData.Match = matchedRegions;

                                PostCodeMatchKind matchType;
                                updatedSuggestion.PostCode = GetPostCode(updatedSuggestion.StreetData, out matchType);
                                updatedSuggestion.PostCodeMatchType = matchType;
                            }

                            updatedSuggestion.Suffix = GetSuffix(updatedSuggestion, remainingCountryQuery);
                            updatedSuggestion.SearchedName = GetSearchedName(remainingCountryQuery, existingSuggestion.StreetData);

                            // A split point at or past the end of the trimmed query start is set
                            // to -1, which GetRemainingQuery treats as having no split.
                            if (remainingCountryQuery.QueryStart.Trim().Length <= updatedSuggestion.PrimaryQuerySplitLocation)
                            {
                                updatedSuggestion.PrimaryQuerySplitLocation = -1; // sentinel value
                            }

                            SuggestionScoring.ScoreSuggestion(updatedSuggestion, remainingCountryQuery, hintLocation);

                            returnValue.Add(updatedSuggestion);
                            // Only the first variant that passes is used, so one hint suggestion
                            // yields at most one updated suggestion.
                            break; // we've found a suitable suggestion, so don't include the others
                        }

                        // Checked only for variants that did not succeed, because a success breaks
                        // out of the loop first; any hit stops the country narrowing below.
                        if (UnusedWhiteSpaceProblem(queryData.Parts, existingSuggestion))
                        {
                            hasWhiteSpaceProblem = true;
                        }
                    }
                }
            }

            if (hasWhiteSpaceProblem == false)
            {
                countries = AdditionalQueryAttempts(resultsHint, originalQuery, repo, countries, countriesQueries, excludedResultTypes);
            }

            return returnValue;
        }

        /// <summary>
        /// Street suggestions keep their street's search text; all others use the primary query
        /// text.
        /// </summary>
        private static string GetSearchedName(AutocompleteQuery remainingQuery, StreetData streetData)
        {
            if (streetData == null)
                return remainingQuery.PrimaryQuery;

            return streetData.SearchText;
        }

        /// <summary>
        /// Starts from a copy of the country query and moves it to the suggestion's split point
        /// when that point lies inside QueryStart. It is then forced to lower case if any record
        /// excludes it, and the result feeds the region, postcode and name checks.
        /// </summary>
        private static AutocompleteQuery GetRemainingQuery(AutocompleteQuery kvpCountryQuery, AutocompleteGeocoderSuggestion existingSuggestion, AutocompleteGeocoderBase[] records)
        {
            AutocompleteQuery remainingQuery = new AutocompleteQuery(kvpCountryQuery);
            if (existingSuggestion.PrimaryQuerySplitLocation >= 0 &&
                kvpCountryQuery.QueryStart.Length > existingSuggestion.PrimaryQuerySplitLocation)
            {
                remainingQuery = kvpCountryQuery.AtOffset(existingSuggestion.PrimaryQuerySplitLocation);
            }

            foreach (var record in records)
            {
                if (record.IsExcluded(remainingQuery))
                {
                    remainingQuery.ForceLowerCase();
                }
            }

            return remainingQuery;
        }

        /// <summary>
        /// Applies only to suggestions with subregions and no street number. Returns true when the
        /// hint's text matched the suggestion's regions but this variant's parts no longer do, so
        /// the variant is rejected.
        /// </summary>
        private static bool WhiteSpaceIssues(AutocompleteGeocoderSuggestion existingSuggestion, AutocompleteQuery.QueryVariant queryData, bool existingMatchesRegions)
        {
            if (existingSuggestion.StreetNumberFull == null &&
                existingSuggestion.Subregions != null &&
                existingSuggestion.Subregions.Length != 0)
            {
                bool matchesRegions = MatchRegionWords(queryData.Parts, new string[0], existingSuggestion.Regions, existingSuggestion.Country);

                if (existingMatchesRegions && !matchesRegions)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flags a single-part query whose text starts some normalized house-number variation of a
        /// street suggestion. Only the first variation set is checked, and the first subregion is
        /// excluded from the comparison. A true result anywhere blocks country narrowing in
        /// GenerateSuggestions.
        /// </summary>
        private static bool UnusedWhiteSpaceProblem(List<string> queryParts, AutocompleteGeocoderSuggestion existingSuggestion)
        {
            if (existingSuggestion.ResultType == ResultType.Street &&
                queryParts.Count == 1 &&
                existingSuggestion.StreetData != null &&
                existingSuggestion.StreetData.HouseNumberAndExtensionVariations.Length != 0)
            {
                string prefix = queryParts[0];
                string lastSubregion = existingSuggestion.Subregions != null && existingSuggestion.Subregions.Length != 0
                    ? existingSuggestion.Subregions[0]
                    : null;

                if (ArrayUtils.Any<string>(existingSuggestion.StreetData.HouseNumberAndExtensionVariations[0], (cd) =>
                    cd != lastSubregion &&
                    NormalizeQueryString(cd, NormalizationLevel.ACGCStringBTree).StartsWith(prefix, StringComparison.Ordinal)
                    ))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects primary text shorter than two characters. When the suggestion carries a street
        /// number, or its convention puts the number last, the street numbers must be equal (both
        /// null also counts as equal). After that, any record that matches the name accepts the
        /// suggestion.
        /// </summary>
        private static bool IsSuggestionForCountry(AutocompleteGeocoderSuggestion existingSuggestion, AutocompleteQuery query, AutocompleteGeocoderBase[] records)
        {
            if (query.PrimaryQuery.Length < 2)
            {
                return false;
            }

            bool hasNumber = existingSuggestion.StreetNumberFull != null || existingSuggestion.AddressConvention == AddressConvention.StreetNumLast;

            if (existingSuggestion.StreetNumberFull != query.StreetNumber & hasNumber)
            {
                return false;
            }

            return ArrayUtils.Any<AutocompleteGeocoderBase>(records, record => MatchesSuggestionName(existingSuggestion, query, record));
        }

        /// <summary>
        /// Expands the query into name tokens using the record. For street suggestions,
        /// SetPostcodes runs on the suggestion's own StreetData and must leave HasPostcodeMatch
        /// true. Postcode suggestions are then compared by case-insensitive postcode text. Every
        /// other suggestion needs one token to appear in its normalized name at a word boundary.
        /// </summary>
        private static bool MatchesSuggestionName(AutocompleteGeocoderSuggestion suggestion, AutocompleteQuery query, AutocompleteGeocoderBase record)
        {
            Set<NameParsing.NameToken> tokenSet;
            List<NameParsing.NameToken> tokens;
            record.GetQueryPossibilities(query, out tokens, out tokenSet);

            string normalizedName = NormalizeQueryString(suggestion.Name, NormalizationLevel.ACGCStringBTree);

            if (suggestion.StreetData != null)
            {
                string[] streetWords = ArrayUtils.ConvertAll<NameParsing.NameToken, string>(tokenSet, token => token.Text);

                // The lambda does not use its token, so it gives the same answer for every token;
                // the check passes when tokens is non-empty and SetPostcodes leaves a postcode
                // match.
                if (!ArrayUtils.Any<NameParsing.NameToken>(tokens, token =>
                    {
                        suggestion.StreetData.SetPostcodes(streetWords, true);
                        return suggestion.StreetData.HasPostcodeMatch;
                    }))
                {
                    return false;
                }
            }

            if (suggestion.ResultType == ResultType.PostCode)
            {
                return query.PrimaryPostcode != null && suggestion.PostCode.ToLower() == query.PrimaryPostcode.PostcodeText.ToLower();
            }

            // For plain street queries a prefix token may start any word: name "old mill road"
            // with token "mi" matches through " mi". Other tokens must be whole words, so "mill"
            // matches through " mill " but "mil" does not.
            return ArrayUtils.Any<NameParsing.NameToken>(tokenSet, token =>
                {
                    if (query.IsPlainStreetQuery && token.IsPrefix)
                    {
                        return normalizedName.StartsWith(token.Text, StringComparison.Ordinal) ||
                               normalizedName.IndexOf(" " + token.Text, StringComparison.Ordinal) >= 0;
                    }

                    return normalizedName.Equals(token.Text) ||
                           normalizedName.EndsWith(" " + token.Text, StringComparison.Ordinal) ||
                           normalizedName.StartsWith(token.Text + " ", StringComparison.Ordinal) ||
                           normalizedName.IndexOf(" " + token.Text + " ", StringComparison.Ordinal) >= 0;
                });
        }

        /// <summary>
        /// Decides which countries still need a fresh search after hint reuse. All countries are
        /// kept when the hint was not complete or the new query does not extend the hint's text.
        /// Otherwise a country stays only if something that affects its results changed. Typing
        /// "mai" then "main" keeps the word count and prefix, so with nothing else changed that
        /// country is dropped and relies on the reused suggestions.
        /// </summary>
        private static List<Country> AdditionalQueryAttempts(AutocompleteGeocoderResultsHint resultsHint, string originalQuery, LocalRepository repo, List<Country> countries, Dictionary<Country, AutocompleteQuery> countriesQueries, ExcludedResults excludedResultTypes)
        {
            bool keepAllCountries = resultsHint.Status != SearchResult.SearchCompleted ||
                                    !originalQuery.StartsWith(resultsHint.Query, StringComparison.Ordinal);

            if (keepAllCountries)
            {
                return countries;
            }

            var stillSearchingFor = new List<Country>();

            foreach (Country country in countries)
            {
                AutocompleteQuery query = countriesQueries.ContainsKey(country)
                    ? countriesQueries[country]
                    : new AutocompleteQuery(originalQuery, excludedResultTypes, repo, country);
                AutocompleteQuery hintQuery = new AutocompleteQuery(resultsHint.Query, excludedResultTypes, repo, country);

                bool searchAgain = query.HasDistanceBias;

                if (!searchAgain)
                {
                    bool streetNumberChanged = query.StreetNumber != hintQuery.StreetNumber;
                    // Postcodes are compared by reference, so they count as unchanged only when
                    // both queries hold the same object or both hold null; differing variant sets
                    // also count as a change.
                    bool postcodeChanged = !ReferenceEquals(query.PrimaryPostcode, hintQuery.PrimaryPostcode) || !HaveSameVariants(query, hintQuery);
                    bool filterChanged = query.ResultFilter != hintQuery.ResultFilter;
                    // Adding a word counts as a change even when the text still starts with the
                    // hint: "main" to "main st" goes from 1 word to 2.
                    bool primaryQueryChanged = !query.PrimaryQuery.StartsWith(hintQuery.PrimaryQuery, StringComparison.Ordinal) ||
                                               query.PrimaryQuery.Trim().Split(' ').Length > hintQuery.PrimaryQuery.Trim().Split(' ').Length;
                    // Any hint suggestion with subregions and no street number for this country
                    // forces a new search.
                    bool hasSubregionSuggestion = ArrayUtils.Exists<AutocompleteGeocoderSuggestion>(resultsHint.Suggestions, s =>
                        s.Country == country &&
                        s.StreetNumberFull == null &&
                        s.Subregions != null &&
                        s.Subregions.Length != 0);
                    bool regionsChanged = !query.Regions.StartsWith(hintQuery.Regions, StringComparison.Ordinal);

                    // Non-short-circuit ORs; every flag is already computed, so the result is the
                    // same as with ||.
                    searchAgain = primaryQueryChanged | streetNumberChanged | postcodeChanged | filterChanged | hasSubregionSuggestion | regionsChanged;
                }

                if (searchAgain)
                {
                    stillSearchingFor.Add(country);
                }
            }

            return stillSearchingFor;
        }

        /// <summary>
        /// Moves both queries to their first space and compares the non-empty variant sets there.
        /// Equal counts plus the subset test mean the two sets hold the same items.
        /// </summary>
        private static bool HaveSameVariants(AutocompleteQuery first, AutocompleteQuery second)
        {
            first = first.AtOffset(first.PrimaryQuery.IndexOf(' '));
            second = second.AtOffset(second.PrimaryQuery.IndexOf(' '));

            Set<string> firstVariants = first.NonEmptyVariants;
            Set<string> secondVariants = second.NonEmptyVariants;

            return firstVariants.Count == secondVariants.Count && firstVariants.HasSubset(secondVariants);
        }

        /// <summary>
        /// Builds the text shown after the name: street data suffixes for streets, parent regions
        /// for regions, regions plus postcode for postcodes, and nothing for other types such as
        /// mile markers.
        /// </summary>
        private static string GetSuffix(AutocompleteGeocoderSuggestion suggestion, AutocompleteQuery remainingQuery)
        {
            if (suggestion.ResultType == ResultType.Street)
            {
                return GetStreetSearchText(suggestion.PostCode, suggestion.StreetData);
            }

            if (suggestion.ResultType == ResultType.Region)
            {
                return GetRegionSearchText(suggestion.Name, suggestion.Regions);
            }

            if (suggestion.ResultType == ResultType.PostCode)
            {
                return JoinRegionNames(suggestion.Regions, suggestion.PostCode);
            }

            return String.Empty;
        }

        /// <summary>
        /// True when the postcode part is absent or blank, or when a strict-length match against
        /// the street's postcodes gives a non-empty name.
        /// </summary>
        internal static bool HasStreetMatch(AutocompleteQuery.PostcodeInfo postcode, CachedStreetData streetData)
        {
            PostCodeMatchKind matchKind;
            int index;
            return postcode == null ||
                   string.IsNullOrEmpty(postcode.Query) ||
                   !string.IsNullOrEmpty(MatchStreetName(postcode, streetData, MatchFlags.StrictLength, null, out matchKind, out index));
        }

        internal static bool MatchRegionWords(List<string> queryParts, string[] subregions, string[] regions, Country country)
        {
            RegionMatchSet matches;
            return MatchRegionWords(queryParts, subregions, regions, country, out matches);
        }

        /// <summary>
        /// Street suggestions are tested against their street's postcodes. Region suggestions must
        /// match their region hierarchy without partial matching, and every other type passes.
        /// </summary>
        private static bool PostCodeMatch(AutocompleteQuery.PostcodeInfo postcode, AutocompleteGeocoderSuggestion suggestion, LocalRepository repo)
        {
            if (suggestion.StreetData != null)
            {
                return HasStreetMatch(postcode, suggestion.StreetData);
            }

            return suggestion.ResultType != ResultType.Region || MatchesRegionSuggestion(postcode, suggestion, repo, false);
        }

        internal static bool MatchRegionWords(List<string> queryParts, IEnumerable<string> words, Country country, int partIndex)
        {
            RegionMatchSet matches;
            return MatchRegionWords(queryParts, words, null, country, partIndex, out matches);
        }

        /// <summary>
        /// An empty query trivially matches. Otherwise the words are ordered subregions, then
        /// regions, then the country name, and matching starts at part 0.
        /// </summary>
        internal static bool MatchRegionWords(List<string> queryParts, string[] subregions, string[] regions, Country country, out RegionMatchSet matches)
        {
            if (queryParts.Count == 0)
            {
                matches = new RegionMatchSet();
                return true;
            }

            List<int> levels;
            List<string> words = BuildWordList(subregions, regions, country, out levels);

            return MatchRegionWords(queryParts, words, levels, country, 0, out matches);
        }

        /// <summary>
        /// Walks the words in order, and each word may consume text from the current query part.
        /// The call succeeds when all parts are consumed. With parts ["spring"] and words
        /// ["springfield", "illinois", ...], "springfield" takes all of "spring" as a prefix,
        /// partIndex becomes 1, and the call returns true with level 0 recorded.
        /// </summary>
        internal static bool MatchRegionWords(List<string> queryParts, IEnumerable<string> words, List<int> levels, Country country, int partIndex, out RegionMatchSet matches)
        {
            matches = new RegionMatchSet();

            if (queryParts.Count == 0)
            {
                return true;
            }

            int charIndex = 0;
            int wordIndex = 0;

            foreach (string word in words)
            {
                // When levels is null, as in the overload taking partIndex, nothing is recorded in
                // matches.
                int level = levels != null ? levels[wordIndex] : 0;

                if (!string.IsNullOrEmpty(word) &&
                    TryMatchWords(queryParts, ref partIndex, ref charIndex, word, country) &&
                    levels != null)
                {
                    matches.Add(level, null);
                }

                wordIndex++;
            }

            return partIndex >= queryParts.Count;
        }

        internal static bool TryMatchWords(List<string> queryParts, ref int partIndex, ref int charIndex, string word, Country country)
        {
            bool usedPrefix;
            return TryMatchWords(queryParts, ref partIndex, ref charIndex, word, country, out usedPrefix);
        }

        /// <summary>
        /// Matches one normalized word against the longest leading run of words left in the current
        /// part, dropping trailing words until something matches. A full match equals the word or
        /// its lengthened form. A partial prefix match is allowed only in the last part and only on
        /// the first try. On success the cursor moves past the consumed text and to the next part
        /// when the part is used up.
        /// </summary>
        internal static bool TryMatchWords(List<string> queryParts, ref int partIndex, ref int charIndex, string word, Country country, out bool usedPrefix)
        {
            usedPrefix = false;

            if (queryParts.Count <= partIndex)
            {
                return false;
            }

            string normalizedWord = NormalizeQueryString(word, NormalizationLevel.ACGCStringBTree);
            string remaining = queryParts[partIndex].Substring(charIndex);
            string trimmed = remaining.TrimStart();
            // Skips leading spaces while keeping charIndex pointing into the untrimmed part.
            charIndex = charIndex + (remaining.Length - trimmed.Length);
            remaining = trimmed;

            bool isLastPart = queryParts.Count == partIndex + 1;

            while (remaining.Length > 0)
            {
                int position = normalizedWord.IndexOf(remaining, StringComparison.Ordinal);
                string candidate = remaining;

                // When the word contains the text past its start and the same leading characters
                // were already consumed just before charIndex, the candidate is widened back to
                // the word's start and usedPrefix is reported.
                bool matchesPrefix = position > 0 &&
                                     charIndex >= position &&
                                     normalizedWord.Substring(0, position) == queryParts[partIndex].Substring(charIndex - position, position);

                if (matchesPrefix)
                {
                    candidate = normalizedWord.Substring(0, position + remaining.Length);
                    usedPrefix = true;
                }

                bool isPartialMatch = isLastPart && normalizedWord.StartsWith(candidate, StringComparison.Ordinal);
                string lengthened = StringUtil.Normalize(GeoCoderInt.LengthenState(candidate, country));
                bool isFullMatch = normalizedWord.Equals(candidate) || normalizedWord.Equals(lengthened);

                if (isPartialMatch | isFullMatch)
                {
                    // Cursor after the consumed text. With the part "springfield il" and the word
                    // "springfield", the candidate "springfield" gives 14 - 14 + 11 = 11. For the
                    // next word "illinois", the trimmed "il" partially matches, giving 14 - 2 + 2
                    // = 14, which ends the part.
                    charIndex = queryParts[partIndex].Length - trimmed.Length + remaining.Length;

                    if (charIndex == queryParts[partIndex].Length)
                    {
                        partIndex = partIndex + 1;
                        charIndex = 0;
                    }

                    return true;
                }

                int lastSpace = remaining.LastIndexOf(' ');
                // Drops the last space-separated word; with no interior space the text becomes
                // empty and the loop ends with no match.
                remaining = lastSpace > 0 ? remaining.Substring(0, lastSpace).TrimEnd() : string.Empty;
                isLastPart = false;
            }

            return false;
        }

        /// <summary>
        /// Lowercases all names into one list with parallel levels. Subregions get negative levels
        /// counting up to -1, regions get 0 upward, and the country gets regions.Length. Two
        /// subregions and two regions give levels -2, -1, 0, 1, 2.
        /// </summary>
        internal static List<string> BuildWordList(string[] subregions, string[] regions, Country country, out List<int> levels)
        {
            List<string> words = new List<string>();
            levels = new List<int>();

            for (int i = 0; i < subregions.Length; i++)
            {
                levels.Add(i - subregions.Length);
                words.Add(subregions[i].ToLower());
            }

            for (int i = 0; i < regions.Length; i++)
            {
                levels.Add(i);
                words.Add(regions[i].ToLower());
            }

            levels.Add(regions.Length);
            words.Add(CountryToString.GetLowerName(country));

            return words;
        }

        public static AutocompleteGeocoderResult Geocode(string query, Country country, LatLon locationHint, TimeSpan timeout)
        {
            return Geocode(new AutocompleteGeocoderArgs(query, country, locationHint, timeout));
        }

        public static AutocompleteGeocoderResult Geocode(string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout)
        {
            return Geocode(new AutocompleteGeocoderArgs(query, countriesZone, locationHint, timeout));
        }

        public static AutocompleteGeocoderResult Geocode(string query, Country country, LatLon locationHint, TimeSpan timeout, Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, AutocompleteGeocoderResultsHint resultsHint)
        {
            return Geocode(new AutocompleteGeocoderArgs(query, country, locationHint, timeout, incrementalResultsCallback, resultsHint));
        }

        public static AutocompleteGeocoderResult Geocode(string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout, Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, AutocompleteGeocoderResultsHint resultsHint)
        {
            return Geocode(new AutocompleteGeocoderArgs(query, countriesZone, locationHint, timeout, incrementalResultsCallback, resultsHint));
        }

        public static AutocompleteGeocoderResult Geocode(AutocompleteGeocoderArgs args)
        {
            // Works on a clone because later steps change ExcludedResultTypes and CountriesZone,
            // which would otherwise change the caller's args.
            return GeocodeWithSearcher(args.Clone(), cancelSource);
        }

        /// <summary>
        /// In server mode the whole array goes out as one batch call. Locally the arguments run one
        /// after another, and once one is cancelled, every later entry gets a cancelled result with
        /// no suggestions without being run.
        /// </summary>
        public static AutocompleteGeocoderResult[] BulkGeocode(AutocompleteGeocoderArgs[] bulkArgs)
        {
            if (Repository.server)
            {
                return Geocode_BulkJSONCall(Repository.CurrentThreadRepository as GeoStreamRepository, bulkArgs);
            }

            var results = new AutocompleteGeocoderResult[bulkArgs.Length];
            bool cancelled = false;

            for (int i = 0; i < bulkArgs.Length; i++)
            {
                if (cancelled)
                {
                    results[i] = new AutocompleteGeocoderResult
                    {
                        Suggestions = new AutocompleteGeocoderSuggestion[0],
                        Status = SearchResult.SearchCancelled
                    };
                }
                else
                {
                    results[i] = Geocode(bulkArgs[i]);
                    cancelled = results[i].Status == SearchResult.SearchCancelled;
                }
            }

            return results;
        }

        /// <summary>
        /// In server mode every registered call is aborted and any exception is swallowed; locally
        /// the shared source is cancelled.
        /// </summary>
        public static void Cancel()
        {
            if (Repository.server)
            {
                try
                {
                    lock (jsonCallsLock)
                    {
                        foreach (JSONCall call in jsonCalls)
                        {
                            call.Abort();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                cancelSource.Cancel();
            }
        }

        /// <summary>
        /// Rejects a non-positive limit and supplies an empty bounding box when no countries are
        /// given. It then forwards the request in server mode, returns an empty completed result
        /// for a repository with no countries, and otherwise runs the local search with or without
        /// a timer.
        /// </summary>
        internal static AutocompleteGeocoderResult GeocodeWithSearcher(AutocompleteGeocoderArgs args, CancelSource searcher)
        {
            if (args.ResultsLimit <= 0)
                throw new ArgumentOutOfRangeException("Results limit must be greater than zero");

            if (args.Countries == null || args.Countries.Length == 0)
            {
                if (args.CountriesZone == null)
                {
                    args.CountriesZone = new BoundingBox
                    {
                        P1 = LatLon.Empty,
                        P2 = LatLon.Empty,
                    };
                }
            }

            if (Repository.server) // send it across a GeoStreamRepository
            {
                GeoStreamRepository gsRepo = Repository.CurrentThreadRepository as GeoStreamRepository;
                return Geocode_Server(gsRepo, args);
            }

            LocalRepository repo = Repository.CurrentThreadRepository as LocalRepository;

            if (repo.Countries.Length == 0)
            {
                var emptyResult = new AutocompleteGeocoderResult();
                emptyResult.Status = SearchResult.SearchCompleted;
                emptyResult.Suggestions = new AutocompleteGeocoderSuggestion[0];

                return emptyResult;
            }

            var cancellationFlag = searcher.CreateFlag();

            // A zero timeout means no timer is started at all.
            if (args.Timeout == TimeSpan.Zero)
            {
                return Geocode_Client(repo, args, cancellationFlag);
            }

            return Geocode_Client_WithTimeout(repo, args, searcher, cancellationFlag);
        }

        /// <summary>
        /// Only plain requests can be forwarded, so a callback or results hint throws. Servers at
        /// or above MinSerializableVersion receive the args object; older ones receive positional
        /// values, with the zone preferred over the single country.
        /// </summary>
        private static AutocompleteGeocoderResult Geocode_Server(GeoStreamRepository repo, AutocompleteGeocoderArgs args)
        {
            // Send the request to the server to do the geocoding

            if (args.IncrementalResultsCallback != null)
            {
                throw new NotImplementedException("Incremental results callback not supported when using a GeoStreamRepository");
            }

            if (args.ResultsHint != null)
            {
                throw new NotImplementedException("Results hint not supported when using a GeoStreamRepository");
            }

            var serverVersion = new Version(repo.ServerVersion);

            object[] args2;
            if (serverVersion >= AutocompleteGeocoderArgs.MinSerializableVersion) // simply send the args object if the server version is late enough
            {
                args2 = new object[] { args };
            }
            else // this is the old interface
            {
                if (args.CountriesZone != null)
                {
                    args2 = new object[] { args.Query, args.CountriesZone, args.LocationHint, args.Timeout };
                }
                else
                {
                    args2 = new object[] { args.Query, args.Country, args.LocationHint, args.Timeout };
                }
            }

            return Geocode_JSONCall(repo, args2);
        }

        /// <summary>
        /// The result starts as empty and completed, so an aborted call returns empty suggestions
        /// marked cancelled. The call is registered for Cancel() during the request and removed in
        /// finally even on failure.
        /// </summary>
        private static AutocompleteGeocoderResult Geocode_JSONCall(GeoStreamRepository repo, object[] args2)
        {
            AutocompleteGeocoderResult result = new AutocompleteGeocoderResult();
            result.Suggestions = new AutocompleteGeocoderSuggestion[0];
            result.Status = SearchResult.SearchCompleted;

            JSONCall call = new JSONCall("autocompletegeocoder.ashx");

            lock (jsonCallsLock)
            {
                jsonCalls.Add(call);
            }

            try
            {
                result = (AutocompleteGeocoderResult)repo.Invoke(call, "Geocode", args2);
            }
            catch (GeoStreamRequestAbortedException)
            {
                result.Status = SearchResult.SearchCancelled;
            }
            finally
            {
                lock (jsonCallsLock)
                {
                    jsonCalls.Remove(call);
                }
            }

            return result;
        }

        private static AutocompleteGeocoderResult[] Geocode_BulkJSONCall(GeoStreamRepository repo, AutocompleteGeocoderArgs[] validArgs)
        {
            JSONCall call = new JSONCall("autocompletegeocoder.ashx");

            var results = new AutocompleteGeocoderResult[validArgs.Length];

            lock (jsonCallsLock)
            {
                jsonCalls.Add(call);
            }

            try
            {
                // One batch request carries every argument set, and each response entry is read
                // back by position.
                var response = (JSONResponse[])repo.ExecuteBatch(call, "Geocode", new object[][] { validArgs });

                for (int i = 0; i < response.Length; i++)
                {
                    results[i] = (AutocompleteGeocoderResult)response[i].result;
                }
            }
            catch (GeoStreamRequestAbortedException)
            {
                // An abort marks every entry cancelled, including any already filled from a
                // response.
                for (int i = 0; i < validArgs.Length; i++)
                {
                    results[i] = new AutocompleteGeocoderResult()
                    {
                        Suggestions = new AutocompleteGeocoderSuggestion[0],
                        Status = SearchResult.SearchCancelled
                    };
                }
            }
            finally
            {
                lock (jsonCallsLock)
                {
                    jsonCalls.Remove(call);
                }
            }

            return results;
        }

        /// <summary>
        /// A one-shot timer cancels the given source when the timeout expires. Because Status is
        /// set to Timeout before the cancelled check below, a timed-out result keeps the
        /// suggestions found so far, while a result cancelled by other means loses them.
        /// </summary>
        private static AutocompleteGeocoderResult Geocode_Client_WithTimeout(LocalRepository repo, AutocompleteGeocoderArgs args, CancelSource searcher, CancelSource.CancellationFlag cancellationFlag)
        {
            bool cancelThread = false;

            Timer timer = new Timer(
                delegate
                {
                    cancelThread = true;
                    searcher.Cancel();
                },
                null, // unused state
                args.Timeout > MaximumTimeoutInterval ? MaximumTimeoutInterval : args.Timeout,
                TimeSpan.FromMilliseconds(-1) // infinite, executes the timer function only once
                );

            AutocompleteGeocoderResult output = Geocode_Client(repo, args, cancellationFlag);

            // Changing both times to -1 stops the timer from firing if the search finished first.
            timer.Change(-1, -1); // stops the timer

            if (cancelThread)
            {
                output.Status = SearchResult.Timeout;
            }

            if (output.Status == SearchResult.SearchCancelled)
            {
                output.Suggestions = new AutocompleteGeocoderSuggestion[0];
            }

            return output;
        }

        /// <summary>
        /// Parses the query, then chooses and orders candidate countries, applies any result-type
        /// filter to the exclusions, and may return early from the results hint. Mile-marker and
        /// unusable countries are settled next. The remaining countries get one search per record,
        /// run by the cost-ordered driver when all searches use fuzzy matching and by the
        /// round-robin driver otherwise. The searches are always disposed.
        /// </summary>
        private static AutocompleteGeocoderResult Geocode_Client(LocalRepository repo, AutocompleteGeocoderArgs args, CancelSource.CancellationFlag cancellationFlag)
        {
            AutocompleteQuery normalizedQuery = new AutocompleteQuery(args.Query, args.ExcludedResultTypes);

            Country queryCountry;
            List<Country> candidateCountries = GetCandidateCountries(repo, normalizedQuery, args, out queryCountry);

            // A query filtered to streets excludes regions and postcodes, and a region filter
            // excludes streets and postcodes; this happens on the cloned args.
            if (normalizedQuery.ResultFilter == ResultType.Street)
            {
                args.ExcludedResultTypes |= ExcludedResults.Regions | ExcludedResults.PostCodes;
            }
            else if (normalizedQuery.ResultFilter == ResultType.Region)
            {
                args.ExcludedResultTypes |= ExcludedResults.Streets | ExcludedResults.PostCodes;
            }

            List<AutocompleteGeocoderSuggestion> returnValue = new List<AutocompleteGeocoderSuggestion>();

            SearchResult status;

            // The results hint is used only when every record of every candidate country uses
            // street numbers.
            if (CanSkipCountry(repo, candidateCountries))
            {
                var initialResult = CheckInitialRegionSuggestionsForCompleteMatches(
                    returnValue,
                    args.ResultsHint,
                    args.Query,
                    repo,
                    ref candidateCountries,
                    args.LocationHint,
                    args.IncrementalResultsCallback,
                    args.ResultsLimit,
                    args.ExcludedResultTypes);

                if (initialResult != null)
                {
                    return initialResult;
                }
            }

            // Countries that are unknown, too vague or answered with mile markers are removed
            // here, and their statuses become the starting status.
            status = RemoveSearchedForRegionsFromCandidateCountriesList(repo, args, normalizedQuery, ref candidateCountries, returnValue);

            var searches = CreateCandidateSearches(repo, args, cancellationFlag, normalizedQuery, returnValue, candidateCountries, queryCountry);

            try
            {
                if (AllUseFuzzyMatching(searches))
                {
                    status = Thread_GenerateOutput_Simple(searches, args, normalizedQuery, returnValue, status);
                }
                else
                {
                    status = GenerateOutput_Simple(searches, args, queryCountry, returnValue, status);
                }
            }
            finally
            {
                DisposeSearches(searches);
            }

            return new AutocompleteGeocoderResult
            {
                Suggestions = returnValue.ToArray(),
                Status = status
            };
        }

        private static void DisposeSearches(List<CandidateSearch> searches)
        {
            foreach (var search in searches)
            {
                search.Dispose();
            }
        }

        private static bool AllUseFuzzyMatching(List<CandidateSearch> searches)
        {
            return ArrayUtils.All<CandidateSearch>(searches, (s) => s.UsesFuzzyMatching);
        }

        /// <summary>
        /// Runs region and street steps from a queue ordered by current cost. Each step searches up
        /// to the next step's cost, then goes back in the queue if it has more. Running totals cap
        /// found results at streetLimit and searched items at streetLimit - cutoff. Suggestions
        /// above the lowest cost bound seen, or far costlier than the first, are then dropped. The
        /// list is trimmed, street names are updated and only new suggestions are reported.
        /// </summary>
        private static SearchResult Thread_GenerateOutput_Simple(List<CandidateSearch> searches, AutocompleteGeocoderArgs args, AutocompleteQuery normalizedQuery, List<AutocompleteGeocoderSuggestion> toReturn, SearchResult status)
        {
            var originalResults = new List<AutocompleteGeocoderSuggestion>(toReturn);
            var streetLimit = GetStreetLimit(args);
            var streetCutOff = GetStreetCutOff(args, streetLimit);

            foreach (var search in searches)
            {
                // Per-search callbacks are switched off because results are reported once at the
                // end, after filtering.
                search.IncrementalResultsCallback = null; // we'll fire them at the end based on the post processed results

                search.EmaxStartConstant = streetCutOff;
            }

            var threadResults = CreateThreadResults(searches, args, toReturn);

            // total and searched track every step's current counts: a step's counts are subtracted
            // before it runs and added back afterwards, so reruns are not counted twice.
            int total = 0;
            int searched = 0;
            int maxCost = int.MaxValue;

            while (threadResults.Count > 0 &&
                   streetLimit > toReturn.Count + total &&
                   streetLimit - streetCutOff > searched)
            {
                var thisStep = threadResults.Dequeue();

                // The next step's cost bounds this run, so the current step yields once it reaches
                // the cost the queue would pick next.
                int thisMaxCost = threadResults.Count > 0
                                      ? threadResults.Peek().MaxCostGetter()
                                      : int.MaxValue;

                int thisResultsLimit = streetLimit - toReturn.Count - total;

                total -= thisStep.ResultCountGetter();
                searched -= thisStep.Candidate.SearchedCount;

                // On a tie in cost the step may add at most 5 results before yielding; otherwise
                // its bound sits one below the next step's cost.
                if (thisMaxCost == thisStep.MaxCostGetter())
                {
                    thisResultsLimit = Math.Min(thisResultsLimit, 5);
                }
                else
                {
                    thisMaxCost--;
                }

                // maxCost is the lowest cost bound any step has reached, and it is pushed into
                // every later step so none searches past it.
                thisStep.Candidate.MaxCost = Math.Min(thisStep.Candidate.MaxCost, maxCost);

                // The limit passed is this step's existing count plus the room left.
                SearchResult thisStatus = thisStep.CostHandler(thisResultsLimit + thisStep.ResultCountGetter(), thisMaxCost);

                maxCost = Math.Min(maxCost, thisStep.Candidate.MaxCost);

                if (thisStatus == SearchResult.TooManyResults)
                {
                    threadResults.Enqueue(thisStep);
                }
                else
                {
                    thisStep.ReportResults(streetLimit);
                    status = MergeSearchResults(status, thisStatus);

                    if (status == SearchResult.SearchCancelled)
                        break;
                }

                searched += thisStep.Candidate.SearchedCount;
                total += thisStep.ResultCountGetter();
            }

            // Steps still queued are reported but not run, and their presence raises the status to
            // TooManyResults.
            bool cutShort = threadResults.Count > 0;
            while (threadResults.Count > 0)
            {
                var remainingStep = threadResults.Dequeue();
                remainingStep.ReportResults(streetLimit);
            }

            if (toReturn.Count > 0)
            {
                int minCost = toReturn[0].SearchCost;

                // Drops suggestions costlier than maxCost. Except at High depth, it also drops any
                // more than 190 above the first suggestion's cost: if the first costs 50, anything
                // above 240 is removed.
                toReturn.RemoveAll(s => s.SearchCost > maxCost ||
                                        (args.SearchDepth != SearchDepth.High && s.SearchCost > minCost + 190));
            }

            if (cutShort || toReturn.Count > args.ResultsLimit)
            {
                // trim off excess suggestions
                if (toReturn.Count > args.ResultsLimit)
                {
                    toReturn.RemoveRange(args.ResultsLimit, toReturn.Count - args.ResultsLimit);
                }

                status = MergeSearchResults(status, SearchResult.TooManyResults);
            }

            foreach (var result in toReturn)
            {
                result.UpdateStreetName();
            }

            // Suggestions that were already in the list before this method are removed from the
            // report, so only new ones reach the callback.
            if (args.IncrementalResultsCallback != null)
            {
                List<AutocompleteGeocoderSuggestion> toReport = new List<AutocompleteGeocoderSuggestion>(toReturn);
                foreach (var reported in originalResults)
                {
                    toReport.Remove(reported);
                }

                ReportPartialResults(args.IncrementalResultsCallback, toReport, normalizedQuery);
            }

            return status;
        }

        /// <summary>
        /// Keys suggestions 0 to n-1 and sends the raw query text. Unlike the other overload, this
        /// one invokes the callback even with an empty list.
        /// </summary>
        private static void ReportPartialResults(Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, List<AutocompleteGeocoderSuggestion> toReport, AutocompleteQuery normalizedQuery)
        {
            Dictionary<int, AutocompleteGeocoderSuggestion> suggestions = new Dictionary<int, AutocompleteGeocoderSuggestion>();
            for (int i = 0; i < toReport.Count; i++ )
            {
                suggestions[i] = toReport[i];
            }

            var resultsCallback = new AutocompleteGeocoderPartialResult
                                      {Suggestions = suggestions, Query = normalizedQuery.RawQuery};

            incrementalResultsCallback(resultsCallback);
        }

        /// <summary>
        /// Creates up to two steps per search. A region step is created only when the query has no
        /// street number and regions and postcodes are not both excluded, and it reports nothing. A
        /// street step is created unless streets are excluded. Each closure captures its own search
        /// and the list size at the start.
        /// </summary>
        private static PriorityQueue<CandidateSearchStep> CreateThreadResults(List<CandidateSearch> searches, AutocompleteGeocoderArgs args, List<AutocompleteGeocoderSuggestion> toReturn)
        {
            int initialCount = toReturn.Count;

            // The comparer calls the cost getters each time it compares, so the ordering follows
            // costs as searches advance.
            var threadResults = new PriorityQueue<CandidateSearchStep>((first, second) => second.MaxCostGetter() >= first.MaxCostGetter() ? 0 : 1);

            foreach (var search in searches)
            {
                var candidate = search;

                if (candidate.Query.IsWithoutStreetNumber)
                {
                    if ((args.ExcludedResultTypes & ExcludedResults.Regions) == 0 || (args.ExcludedResultTypes & ExcludedResults.PostCodes) == 0)
                    {
                        threadResults.Enqueue(new CandidateSearchStep
                        {
                            Candidate = candidate,
                            CostHandler = (resultsLimit, maxCost) => candidate.DynamicRegionCityPostCodeSearch(ref resultsLimit, maxCost),
                            MaxCostGetter = () => candidate.MinCost,
                            ResultCountGetter = () => candidate.RegionResultCount,
                            ReportResults = resultsLimit => { }
                        });
                    }
                }

                if ((args.ExcludedResultTypes & ExcludedResults.Streets) == 0)
                {
                    threadResults.Enqueue(new CandidateSearchStep
                    {
                        Candidate = candidate,
                        CostHandler = (resultsLimit, maxCost) => candidate.DynamicStreetSearch(ref resultsLimit, maxCost, initialCount),
                        MaxCostGetter = () => candidate.StreetMinCost,
                        ResultCountGetter = () => candidate.StreetResultCount,
                        ReportResults = resultsLimit => candidate.ReportStreetResults(ref resultsLimit)
                    });
                }
            }

            return threadResults;
        }

        /// <summary>
        /// With ResultsLimit 10 this gives 20 at Low, 70 at Medium and 200 at High; with
        /// ResultsLimit 150 at Low it gives 160.
        /// </summary>
        private static int GetStreetLimit(AutocompleteGeocoderArgs args)
        {
            var streetResultsPerSearch = args.SearchDepth == SearchDepth.Low
                                             ? LowDepthStreetLimit
                                             : (args.SearchDepth == SearchDepth.High
                                                    ? HighDepthStreetLimit
                                                    : MediumDepthStreetLimit);

            return Math.Max(streetResultsPerSearch, args.ResultsLimit + StreetLimitMargin);
        }

        /// <summary>
        /// With streetLimit 70 and ResultsLimit 10 at Medium the cut-off is 70 - 15 = 55, which
        /// leaves room for 15 searched items in Thread_GenerateOutput_Simple; High depth leaves
        /// ResultsLimit + 15.
        /// </summary>
        private static int GetStreetCutOff(AutocompleteGeocoderArgs args, int streetLimit)
        {
            var streetsPerChunk = (args.SearchDepth == SearchDepth.High)
                                      ? HighDepthCutOffMargin
                                      : LowDepthCutOffMargin;

            return streetLimit - (args.ResultsLimit + streetsPerChunk);
        }

        /// <summary>
        /// Gives each country an even share of the room left, recomputed after each country. With
        /// ResultsLimit 10, an empty list and 3 countries, the first gets ceil(10 / 3) = 4; if it
        /// adds 4, the second gets ceil(6 / 2) = 3. Only countries still answering Searching stay
        /// in the list.
        /// </summary>
        private static SearchResult RemoveSearchedForRegionsFromCandidateCountriesList(LocalRepository repo, AutocompleteGeocoderArgs args, AutocompleteQuery normalizedQuery, ref List<Country> candidateCountries, List<AutocompleteGeocoderSuggestion> suggestionsFinal)
        {
            List<Country> stillSearchingFor = new List<Country>();
            var status = SearchResult.SearchCompleted;

            for (int i = 0; i < candidateCountries.Count; i++)
            {
                Country country = candidateCountries[i];

                var remaining = (int)Math.Ceiling((args.ResultsLimit - suggestionsFinal.Count) /
                             (double)(candidateCountries.Count - i));

                var thisStatus = SearchCountryForRegion(repo, normalizedQuery, country,
                                           args.LocationHint, suggestionsFinal, remaining, args.IncrementalResultsCallback);

                if (thisStatus == SearchResult.Searching)
                {
                    stillSearchingFor.Add(country);
                }
                else
                {
                    status = MergeSearchResults(status, thisStatus);
                }
            }

            candidateCountries = stillSearchingFor;

            return status;
        }

        /// <summary>
        /// Records of the country the query is placed in are sorted nearest-first to the location
        /// hint. The same normalizedQuery object is re-initialised for each record before it is
        /// handed to that record's search. All searches write into the shared toReturn list.
        /// </summary>
        private static List<CandidateSearch> CreateCandidateSearches(LocalRepository repo, AutocompleteGeocoderArgs args, CancelSource.CancellationFlag cancellationFlag, AutocompleteQuery normalizedQuery, List<AutocompleteGeocoderSuggestion> toReturn, List<Country> candidateCountries, Country queryCountry)
        {
            double searchPeriod = args.SearchDepth == SearchDepth.Medium
                                      ? MediumDepthSearchPeriod
                                      : (args.SearchDepth == SearchDepth.High ? HighDepthSearchPeriod : LowDepthSearchPeriod);

            var searches = new List<CandidateSearch>();

            foreach (Country country in candidateCountries)
            {
                AutocompleteGeocoderBase[] records = GetSortedRecords(repo, country, args.LocationHint, country == queryCountry);

                foreach (AutocompleteGeocoderBase record in records)
                {
                    normalizedQuery.Init(repo, country, record.UsesFuzzyMatching, record.RepositoryId, record.Normalization);

                    if (normalizedQuery.PrimaryQuery.Length >= 2) // has to be at least two letters to start a search
                    {
                        var search = new CandidateSearch(
                            record, normalizedQuery, cancellationFlag, country, args.LocationHint, args.SearchDepth,
                            args.AllowedMatches, args.IncrementalResultsCallback, args.ExcludedResultTypes, TimeSpan.FromSeconds(searchPeriod), country == queryCountry);

                        search.ResultsOutputList = toReturn;
                        searches.Add(search);
                    }
                }
            }

            return searches;
        }

        /// <summary>
        /// Returns Searching when the country still needs a normal search. Unknown countries
        /// complete at once, and raw text under two characters is TooGeneric. Distance-biased
        /// queries are answered from the mile-marker index: the first resultsLimit candidates are
        /// added after scoring and sorting, and the status is TooManyResults when more existed.
        /// </summary>
        private static SearchResult SearchCountryForRegion(LocalRepository repo, AutocompleteQuery normalizedQuery, Country country,
                                                           LatLon hintLocation, List<AutocompleteGeocoderSuggestion> suggestionsFinal, int resultsLimit, Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback)
        {
            var status = SearchResult.Searching;

            if (country == Country.Unknown)
            {
                status = SearchResult.SearchCompleted;
            }
            else if (normalizedQuery.RawQuery.Trim().Length < 2) // too vague
            {
                status = SearchResult.TooGeneric;
            }
            else if (normalizedQuery.HasDistanceBias)
            {
                var markers = MileMarkerIndex.FindMileMarkers(repo, country, normalizedQuery.PrimaryQuery, normalizedQuery.DistanceBias);

                var candidates = GenerateSuggestion(markers, normalizedQuery.DistanceBias, normalizedQuery);

                IEnumerable<AutocompleteGeocoderSuggestion> output = ArrayUtils.Take<AutocompleteGeocoderSuggestion>(candidates, resultsLimit);

                SuggestionScoring.ApplyConfidence(output, normalizedQuery, hintLocation);
                output = SuggestionScoring.SortSuggestions(output);

                // The offset is the list size before adding, so the callback keys line up with the
                // positions in the final list.
                ReportPartialResults(incrementalResultsCallback, output, normalizedQuery.RawQuery, suggestionsFinal.Count);

                suggestionsFinal.AddRange(output);
                status = candidates.Count > resultsLimit
                             ? SearchResult.TooManyResults
                             : SearchResult.SearchCompleted;
            }

            return status;
        }

        /// <summary>
        /// Builds one mile-marker suggestion per marker, using its location for both Location and
        /// Intersection and its region name as the only region and as the suffix.
        /// </summary>
        private static List<AutocompleteGeocoderSuggestion> GenerateSuggestion(List<MileMarkerIndex.MileMarker2> markers, double distance, AutocompleteQuery query)
        {
            var returnValue = new List<AutocompleteGeocoderSuggestion>();
            foreach (var marker in markers)
            {
                AutocompleteGeocoderSuggestion suggestion = new AutocompleteGeocoderSuggestion();

                suggestion.ResultType = ResultType.MileMarker;
                suggestion.MileMarkerDistance = (float)distance;
                suggestion.Name = marker.Name;
                suggestion.Suffix = AddressSeparator + marker.RegionName;
                suggestion.Regions = new string[] { marker.RegionName };
                suggestion.Country = marker.Country;
                suggestion.Location = marker.Location;
                suggestion.Intersection = marker.Location;
                suggestion.SearchedName = query.PrimaryQuery;
                suggestion.Units = new AddressUnit[0];

                returnValue.Add(suggestion);
            }

            return returnValue;
        }

        private static AutocompleteGeocoderBase[] GetSortedRecords(LocalRepository repo, Country country, LatLon location, bool sortByDistance)
        {
            AutocompleteGeocoderBase[] records = repo.GetCountryRecords(country);

            // Sorting happens only when a hint exists and the country is the one the query is
            // placed in; records without a box sort last, because their distance is
            // double.MaxValue.
            if (!location.Equals(LatLon.Empty) & sortByDistance)
            {
                Array.Sort(records, (first, second) =>
                    GetDistanceToBoundingBox(first.GeocoderBoundingBox, location).CompareTo(
                        GetDistanceToBoundingBox(second.GeocoderBoundingBox, location)));
            }

            return records;
        }

        /// <summary>
        /// The source is a valid zone first, then the explicit country list (kept in repository
        /// order), then every country in the repository; the result is then reordered by
        /// PrioritizeCountries.
        /// </summary>
        private static List<Country> GetCandidateCountries(LocalRepository repo, AutocompleteQuery normalizedQuery, AutocompleteGeocoderArgs args, out Country queryCountry)
        {
            var candidateCountries = new List<Country>();

            if (args.CountriesZone != null && args.CountriesZone.IsValid)
            {
                candidateCountries.AddRange(repo.GetCountriesIn(args.CountriesZone));
            }
            else if (args.Countries != null && args.Countries.Length != 0)
            {
                candidateCountries.AddRange(ArrayUtils.FindAll<Country>(repo.Countries, country => ArrayUtils.Contains<Country>(args.Countries, country)));
            }
            else
            {
                candidateCountries.AddRange(repo.Countries);
            }

            PrioritizeCountries(ref candidateCountries, normalizedQuery, args, out queryCountry);

            return candidateCountries;
        }

        /// <summary>
        /// The country found by reverse geocoding a valid hint moves to the front and becomes
        /// queryCountry. Then the normalized text after the last comma, if at least two characters
        /// and the query is not distance-biased, is compared with country names. An exact name
        /// keeps only that country, and names starting with it move to the front in their existing
        /// order: "Main St, ca" brings every country whose name starts with "ca" forward.
        /// </summary>
        private static void PrioritizeCountries(ref List<Country> candidateCountries, AutocompleteQuery query, AutocompleteGeocoderArgs args, out Country queryCountry)
        {
            if (candidateCountries.Count == 0)
            {
                queryCountry = Country.Unknown;
                return;
            }

            queryCountry = Country.Unknown;

            LatLon location = args.LocationHint;
            if (location.IsValid)
            {
                Address address = GeoCoder.ReverseGeoCode(location);

                if (address != null && address.Country != Country.Unknown && candidateCountries.Contains(address.Country))
                {
                    queryCountry = address.Country;
                    candidateCountries.Remove(address.Country);
                    candidateCountries.Insert(0, address.Country);
                }
            }

            string lastRegionName = GetLastRegion(query.RawQuery);
            lastRegionName = !query.HasDistanceBias && lastRegionName != string.Empty
                                 ? StringUtil.Normalize(lastRegionName)
                                 : string.Empty;

            if (lastRegionName.Length >= 2)
            {
                int index = candidateCountries.FindIndex(country => lastRegionName == CountryToString.GetLowerName(country));

                if (index >= 0)
                {
                    candidateCountries = candidateCountries.GetRange(index, 1);
                    return;
                }

                List<Country> matching = candidateCountries.FindAll(country => CountryToString.GetLowerName(country).StartsWith(lastRegionName, StringComparison.Ordinal));

                foreach (Country country in matching)
                {
                    candidateCountries.Remove(country);
                }

                candidateCountries.InsertRange(0, matching);
            }
        }

        /// <summary>
        /// Keeps the more severe status in the order completed, too generic, too many results,
        /// timeout, cancelled: TooManyResults with Timeout gives Timeout. A status missing from
        /// this order, such as Searching, gets index -1, so the other status wins.
        /// </summary>
        internal static SearchResult MergeSearchResults(SearchResult first, SearchResult second)
        {
            SearchResult[] order = new SearchResult[]
                                       {
                                           SearchResult.SearchCompleted,
                                           SearchResult.TooGeneric,
                                           SearchResult.TooManyResults,
                                           SearchResult.Timeout,
                                           SearchResult.SearchCancelled
                                       };

            int firstIndex = ArrayUtils.FindIndex<SearchResult>(order, status => status == first);
            int secondIndex = ArrayUtils.FindIndex<SearchResult>(order, status => status == second);

            return order[Math.Max(firstIndex, secondIndex)];
        }

        /// <summary>
        /// Returns the cached result when one exists. Otherwise it applies the steps selected by
        /// the level's bits in a fixed order: basic normalization, quote removal, hyphens to
        /// spaces, empty comma segments, then one whitespace mode. The lock is not held while
        /// normalizing, so two threads may compute the same value, and both store the same result.
        /// </summary>
        [Unobfuscated]
        internal static string NormalizeQueryString(string value, NormalizationLevel normalizationLevel)
        {
            // Only the exact Trim value takes this shortcut and skips the cache; a level that
            // includes Trim among other bits goes through the full path.
            if (normalizationLevel == NormalizationLevel.Trim)
            {
                return value.Trim();
            }

            BoundedCache<string, string> caseStore;
            lock (queryCacheLock)
            {
                if (queryCache.ContainsKey((int)normalizationLevel) == false)
                    queryCache[(int)normalizationLevel] = new BoundedCache<string, string>(NormalizationCacheSize);

                caseStore = queryCache[(int)normalizationLevel];

                if (caseStore.ContainsKey(value))
                    return caseStore[value];
            }

            string tempValue = value;

            if ((normalizationLevel & NormalizationLevel.Basic) > 0)
            {
                tempValue = StringUtil.Normalize(value);
            }

            if ((normalizationLevel & NormalizationLevel.StripQuotes) > 0)
            {
                tempValue = tempValue.Replace("\"", "");
                tempValue = tempValue.Replace("'", "");
            }

            if ((normalizationLevel & NormalizationLevel.Separators) > 0)
            {
                tempValue = tempValue.Replace("-", " ");
            }

            if ((normalizationLevel & NormalizationLevel.StripExtraCommas) > 0)
            {
                tempValue = RemoveEmptyCommaSegments(tempValue);
            }

            // Whitespace wins over standardised spacing, and Trim applies only when neither
            // whitespace bit is set.
            if ((normalizationLevel & NormalizationLevel.Whitespace) > 0)
            {
                tempValue = NormalizeSeparators(tempValue, false);
            }
            else if ((normalizationLevel & NormalizationLevel.WhitespaceWithStandardisedSpacing) > 0)
            {
                tempValue = NormalizeSeparators(tempValue, true);
            }
            else if ((normalizationLevel & NormalizationLevel.Trim) > 0)
            {
                tempValue = tempValue.Trim();
            }

            lock (queryCacheLock)
            {
                caseStore[value] = tempValue;
            }

            return tempValue;
        }

        /// <summary>
        /// The standardised form keeps the spacing from StringUtil; the other form also collapses
        /// every ", " to ",".
        /// </summary>
        internal static string NormalizeSeparators(string value, bool standardisedSpacing)
        {
            if (standardisedSpacing)
            {
                return StringUtil.NormalizeWhiteSpaceAroundCommas(value, true);
            }

            return StringUtil.NormalizeWhiteSpaceAroundCommas(value, false).Replace(AddressSeparator, ",");
        }

        /// <summary>
        ///  This function accepts a string containing a city,street list
        ///  and strips extra commas such as "CITY, , STREET".
        /// </summary>
        /// <param name="str">The text to parse for errant commas.</param>
        /// <returns>The modified text.</returns>
        internal static string RemoveEmptyCommaSegments(string str)
        {
            // Trace with "CITY, , STREET": the comma at index 4 sets startOfSearch to 5. The
            // second comma at 6 then cuts out text 5 through 6, giving "CITY, STREET", and
            // scanning resumes at 5. Only whitespace between two commas keeps startOfSearch alive;
            // any other character resets it.
            int i = 0;
            int startOfSearch = -1;
            while (i < str.Length)
            {
                if (str[i] == ',')
                {
                    if (startOfSearch != -1)
                    {
                        str = str.Substring(0, startOfSearch) + str.Substring(i + 1);
                        i = startOfSearch;
                        continue;
                    }
                    startOfSearch = i + 1;
                }
                else if (!Char.IsWhiteSpace(str[i]))
                {
                    startOfSearch = -1;
                }
                i++;
            }

            return str;
        }

        /// <summary>
        /// A missing hint or box gives double.MaxValue, so such records sort after every record
        /// with a real distance.
        /// </summary>
        internal static double GetDistanceToBoundingBox(BoundingBox countriesZone, LatLon hintLocation)
        {
            if (hintLocation.Equals(LatLon.Empty) || countriesZone == null)
            {
                return double.MaxValue;
            }

            var point = countriesZone.ClosestPointTo(hintLocation);

            return MathUtil.ApproximateDistanceTo(hintLocation, point);
        }

        /// <summary>
        /// Uses the street's localized postcode when it has one, classifying it against the typed
        /// region if a region was typed. Otherwise it takes the best match of the typed region
        /// among the street's postcodes. If nothing matched and the street has exactly one
        /// postcode, that postcode's localized name is used.
        /// </summary>
        internal static string GetPostCode(CachedStreetData streetData, out PostCodeMatchKind matchType)
        {
            string localizedPostcode;
            string result = streetData.GetLocalizedPostcode(out localizedPostcode);

            if (result != null)
            {
                matchType = streetData.Region == null
                                ? PostCodeMatchKind.NotSpecified
                                : ClassifyMatch(() => result, localizedPostcode, streetData.Region, MatchFlags.Fuzzy | MatchFlags.StrictLength, null);
                return result;
            }

            int index;
            string postCode = MatchStreetName(streetData.Region, streetData, MatchFlags.Fuzzy | MatchFlags.StrictLength, null, out matchType, out index);

            if (postCode == null && streetData.SortedPostcodes.Length == 1)
            {
                localizedPostcode = streetData.SortedPostcodes[0];
                postCode = DefaultProfiles.GetLocalizedName(streetData.RepositoryId, streetData.Country, localizedPostcode, streetData.StreetNumber, streetData.Names);
            }

            return postCode;
        }

        /// <summary>
        /// With no typed postcode text the result is null and the kind stays NotSpecified.
        /// </summary>
        internal static string MatchStreetName(AutocompleteQuery.PostcodeInfo postcode, CachedStreetData streetData, MatchFlags flags, DefaultProfiles profiles, out PostCodeMatchKind matchKind, out int index)
        {
            index = -1;
            matchKind = PostCodeMatchKind.NotSpecified;

            if (postcode != null && !string.IsNullOrEmpty(postcode.Query))
            {
                return FindBestName(streetData, postcode, flags, profiles, out matchKind, out index);
            }

            return null;
        }

        /// <summary>
        /// Classifies each postcode and keeps the name of the best kind, treating smaller enum
        /// values as better. The kind equal to the enum's default value returns at once. Starting
        /// from NoMatch means a NoMatch result never yields a name. The display name is looked up
        /// lazily and at most once per postcode.
        /// </summary>
        private static string FindBestName(CachedStreetData streetData, AutocompleteQuery.PostcodeInfo postcode, MatchFlags flags, DefaultProfiles profiles, out PostCodeMatchKind matchKind, out int index)
        {
            string bestName = null;
            index = -1;
            matchKind = PostCodeMatchKind.NoMatch;

            foreach (string name in streetData.SortedPostcodes)
            {
                string cachedName = null;
                int nameIndex = -1;

                Func<string> getName = () =>
                    {
                        if (cachedName == null)
                        {
                            cachedName = LookupRegionName(name, postcode, streetData, out nameIndex);
                        }

                        return cachedName;
                    };

                PostCodeMatchKind kind = ClassifyMatch(getName, name, postcode, flags, profiles);

                if (kind == default(PostCodeMatchKind))
                {
                    matchKind = kind;
                    index = nameIndex;
                    return getName();
                }

                if (kind < matchKind)
                {
                    bestName = getName();
                    matchKind = kind;
                    index = nameIndex;
                }
            }

            return bestName;
        }

        /// <summary>
        /// With a known street number the localized name is used directly. Otherwise the typed
        /// characters beyond the name's length are passed as the remainder, so an 8-character typed
        /// text and a 5-character name give the last 3 characters. index is set only for a longer,
        /// unambiguous completion with a valid index.
        /// </summary>
        internal static string LookupRegionName(string name, AutocompleteQuery.PostcodeInfo postcode, CachedStreetData streetData, out int index)
        {
            index = -1;
            string result;

            if (streetData.StreetNumber >= 0)
            {
                result = DefaultProfiles.GetLocalizedName(streetData.RepositoryId, streetData.Country, name, streetData.StreetNumber, streetData.Names);
            }
            else
            {
                string remainder = postcode.OriginalText.Length > name.Length
                                       ? postcode.OriginalText.Substring(name.Length)
                                       : string.Empty;

                bool isAmbiguous;
                int completionIndex;
                result = DefaultProfiles.CompleteName(streetData.RepositoryId, streetData.Country, name, remainder, streetData.Names, out isAmbiguous, out completionIndex);

                if (result.Length > name.Length && !isAmbiguous && completionIndex >= 0)
                {
                    index = completionIndex;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks run in a fixed order: a locality hit first, then a prefix hit, then fuzzy
        /// distance, then geographic closeness. With Fuzzy, candidate "abcdef" and typed "abcdex"
        /// share 5 characters, so the difference is 6 - 5 = 1, which is NearExact. A larger
        /// difference that is not a misspelling but is at most half the name's length is
        /// CommonPrefix.
        /// </summary>
        internal static PostCodeMatchKind ClassifyMatch(Func<string> getName, string name, AutocompleteQuery.PostcodeInfo postcode, MatchFlags flags, DefaultProfiles profiles)
        {
            if (string.IsNullOrEmpty(postcode.OriginalText))
            {
                return PostCodeMatchKind.NotSpecified;
            }

            string candidate = name.ToLower();
            string typed = postcode.OriginalText;

            if (postcode.Locality.Length > 0 &&
                postcode.Locality.Length <= postcode.OriginalText.Length &&
                candidate == postcode.Locality.ToLower())
            {
                // Locality matches are Exact only when the typed text equals the full display
                // name, which is fetched only in this case.
                if (typed == getName().ToLower())
                {
                    return PostCodeMatchKind.Exact;
                }

                return PostCodeMatchKind.LocalityMatch;
            }

            if (candidate.StartsWith(typed, StringComparison.Ordinal))
            {
                // Without StrictLength a candidate that merely starts with the typed text is not
                // accepted.
                if ((flags & MatchFlags.StrictLength) == 0)
                {
                    return PostCodeMatchKind.NoMatch;
                }

                return PostCodeMatchKind.PartialMatch;
            }

            if ((flags & MatchFlags.Fuzzy) != 0)
            {
                if ((flags & MatchFlags.StrictLength) == 0 && candidate.Length > typed.Length)
                {
                    return PostCodeMatchKind.NoMatch;
                }

                int difference = candidate.Length - CommonPrefixLength(candidate, typed);

                if (difference <= 1)
                {
                    return PostCodeMatchKind.NearExact;
                }

                bool prefixOnly;
                if (IsMisspelling(typed, candidate, (flags & MatchFlags.StrictLength) != 0, out prefixOnly))
                {
                    if (!prefixOnly)
                    {
                        return PostCodeMatchKind.Misspelt;
                    }

                    return PostCodeMatchKind.MisspeltPrefix;
                }

                if (difference <= name.Length / 2)
                {
                    return PostCodeMatchKind.CommonPrefix;
                }
            }

            if (profiles != null && (flags & MatchFlags.Geo) != 0)
            {
                LatLon location = profiles.GetLocation(name);

                // With Geo and profiles, a candidate within 20 km of the typed postcode's location
                // is Nearby.
                if (location.IsValid &&
                    postcode.Location.IsValid &&
                    location.QuickDistanceTo(postcode.Location, DistanceUnit.KILOMETERS) < 20d)
                {
                    return PostCodeMatchKind.Nearby;
                }
            }

            return PostCodeMatchKind.NoMatch;
        }

        /// <summary>
        /// Compares with transpositions allowed and a required first-character match, treating a
        /// negative distance as no match. Longer typed text is cut to the candidate's length. When
        /// partial input is allowed, typed text of at most half the candidate's length is rejected
        /// here, because it is shorter than the candidate and cannot equal it. A match through the
        /// prefix distance counts only when the matched prefix is longer than half the candidate,
        /// and it sets prefixOnly.
        /// </summary>
        private static bool IsMisspelling(string typed, string candidate, bool allowPartial, out bool prefixOnly)
        {
            prefixOnly = false;

            bool allowPrefix = typed.Length < candidate.Length & allowPartial;

            if (typed.Length > candidate.Length)
            {
                typed = typed.Substring(0, candidate.Length);
            }
            else if (allowPrefix && typed.Length <= candidate.Length / 2)
            {
                return typed == candidate;
            }

            EditDistance2.EditDistanceResult distance = EditDistance2.Compute(candidate, typed,
                MathUtil.EditDistanceOptions.AllowTranspositions | MathUtil.EditDistanceOptions.RequireFirstCharacterMatch, 1);

            if (allowPrefix && distance.Distance != distance.PrefixDistance)
            {
                if (distance.PrefixLength <= candidate.Length / 2)
                {
                    return false;
                }

                prefixOnly = true;
                return distance.PrefixDistance >= 0;
            }

            return distance.Distance >= 0;
        }

        /// <summary>
        /// Counts leading equal characters: "abcx" and "abcy" give 3, and "ab" with "abc" gives 2.
        /// </summary>
        private static int CommonPrefixLength(string first, string second)
        {
            int length = Math.Min(first.Length, second.Length);

            for (int i = 0; i < length; i++)
            {
                if (first[i] != second[i])
                {
                    return i;
                }
            }

            return length;
        }

        /// <summary>
        /// Finds the record with the suggestion's repository id; when none exists and a locality
        /// was typed, MatchesRegionHierarchy returns false.
        /// </summary>
        internal static bool MatchesRegionSuggestion(AutocompleteQuery.PostcodeInfo postcode, AutocompleteGeocoderSuggestion suggestion, LocalRepository repo, bool allowPartial)
        {
            AutocompleteGeocoderBase record = ArrayUtils.Find<AutocompleteGeocoderBase>(
                repo.GetCountryRecords(suggestion.Country),
                r => r.RepositoryId == suggestion.RegionSuggestion.RepositoryId);

            return MatchesRegionHierarchy(postcode, suggestion.RegionSuggestion, record, allowPartial);
        }

        /// <summary>
        /// With no typed locality any region matches; otherwise the record must accept the locality
        /// at the region's level.
        /// </summary>
        internal static bool MatchesRegionHierarchy(AutocompleteQuery.PostcodeInfo postcode, RegionHierarchy region, AutocompleteGeocoderBase record, bool allowPartial)
        {
            if (!string.IsNullOrEmpty(postcode.Locality))
            {
                if (record == null)
                {
                    return false;
                }

                return record.MatchesAddressPart(postcode.Locality, region.Level, allowPartial);
            }

            return true;
        }

        /// <summary>
        /// Copies the regions into a new list, so adding the postcode never changes the caller's
        /// array.
        /// </summary>
        internal static string JoinRegionNames(string[] regions, string postCode)
        {
            return JoinNonEmpty(new List<string>(regions), postCode);
        }

        internal static string GetStreetSearchText(string postCode, StreetData streetData)
        {
            var preventDupe = new List<string>();

            preventDupe.AddRange(streetData.StreetSuffix);
            preventDupe.AddRange(streetData.RegionSuffix);

            return JoinNonEmpty(preventDupe, postCode);
        }

        /// <summary>
        /// Drops the first region when it repeats the name: "Springfield" with ["Springfield",
        /// "Illinois"] gives ", Illinois".
        /// </summary>
        internal static string GetRegionSearchText(string name, string[] regions)
        {
            var preventDupe = new List<string>(regions);

            if (preventDupe.Count > 0 && name == preventDupe[0])
            {
                preventDupe.RemoveAt(0);
            }

            return MergeToSuffix(preventDupe);
        }

        /// <summary>
        /// Adds value to the list passed in, so callers pass a list of their own.
        /// </summary>
        internal static string JoinNonEmpty(List<string> values, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                values.Add(value);
            }

            return MergeToSuffix(values);
        }

        /// <summary>
        /// Removes duplicate parts, then prefixes the separator: ["Illinois", "62701"] gives ",
        /// Illinois, 62701", and an empty list gives an empty string.
        /// </summary>
        private static string MergeToSuffix(List<string> preventDupe)
        {
            preventDupe = new List<string>(StringUtil.RemoveDuplicates(preventDupe));

            string suffix = (preventDupe.Count > 0 ? AddressSeparator + string.Join(AddressSeparator, preventDupe.ToArray())
                                                   : string.Empty);

            return suffix;
        }

        /// <summary>
        /// Returns an empty string when the query has no comma, because the group of a failed match
        /// has an empty value.
        /// </summary>
        internal static string GetLastRegion(string query)
        {
            return LastRegionRegex.Match(query).Groups["lastRegion"].Value;
        }

        /// <summary>
        /// Bundles one phase of a CandidateSearch as closures, so the queue driver can run, rank,
        /// count and report region and street phases the same way.
        /// </summary>
        private class CandidateSearchStep
        {
            public CandidateSearch Candidate;
            public SearchStepHandler CostHandler;
            public Func<int> MaxCostGetter;
            public Func<int> ResultCountGetter;
            public Action<int> ReportResults;

            public delegate SearchResult SearchStepHandler(int resultsLimit, int maxCost);
        }

        /// <summary>
        /// Strict covers bits 0 to 7 and Permissive bits 0 to 23, so Permissive includes every
        /// single-bit option below while Strict includes none of them.
        /// </summary>
        [JSONSerializeAsInt]
        public enum AllowedMatches
        {
            Strict = 255,
            Permissive = 16777215,
            NearbyRegions = 256,
            SpellingErrors = 512,
            WordErrors = 1024,
            PostCodeErrors = 2048,
            FuzzyMatch = 4096,
            SingleMatch = 8192,
            Possibility = 16384,
        }

        [Flags]
        public enum ExcludedResults
        {
            None = 0,
            StreetsWithoutNumberMatch = 1,
            Streets = 2,
            Regions = 4,
            PostCodes = 8,
            CrossStreets = 16,
            /// <summary>
            /// An alias with the same value as StreetsWithoutNumberMatch.
            /// </summary>
            StreetNumber = StreetsWithoutNumberMatch,
        }

        /// <summary>
        /// The named composites combine the single bits: ACGCStringBTree and
        /// NormalizationProfileWriting are 9 (Basic and Whitespace), and ACGCLocationTrie and
        /// CompactNormalization are 15 (Basic, quotes, separators, whitespace). 83 combines Basic,
        /// quotes, standardised spacing and comma stripping, 36 combines separators and Trim, and 6
        /// combines quotes and separators.
        /// </summary>
        [Flags]
        [Unobfuscated]
        internal enum NormalizationLevel
        {
            None = 0,
            Basic = 1,
            StripQuotes = 2,
            Separators = 4,
            Whitespace = 8,
            WhitespaceWithStandardisedSpacing = 16,
            Trim = 32,
            StripExtraCommas = 64,
            ACGCStringBTree = 9,
            ACGCLocationTrieWithQueryTreeSafeIndexing = 83,
            ACGCLocationTrieQueryTreeFinalization = 36,
            ACGCLocationTrie = 15,
            CompactNormalization = 15,
            NormalizationProfileReading = 6,
            NormalizationProfileWriting = 9,
        }

        public enum ResultType
        {
            None = 0,
            Standard = None,
            Street = 1,
            Region = 2,
            PostCode = 3,
            MileMarker = 4,
        }

        /// <summary>
        /// Compared only for equality in this code, with Medium and High selecting the larger
        /// budgets and periods.
        /// </summary>
        public enum SearchDepth
        {
            Low = 0,
            Medium = 10,
            High = 20,
        }

        [Flags]
        internal enum MatchFlags
        {
            None2 = 0,
            Fuzzy = 1,
            StrictLength = 2,
            Geo = 4,
            RangeMatch = 8,
            CategoriseAsPlaceName = 16,
        }
    }
}
