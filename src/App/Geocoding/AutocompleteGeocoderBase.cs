/*
 * Base class for autocomplete geocoders bound to one repository and one country. The constructor
 * loads the normalization profile and the street-type detectors from the repository, then merges
 * the repository's bounding boxes into one. Subclasses supply search sessions, index searches and
 * matching. The base class supplies BuildOutcome, which stores each match and settles the search
 * status, plus street-number validation. SearchLimit holds a results budget and a timeout that
 * cancels the search. Dispose and the finalizer both route to ReleaseResources.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
namespace App.Geocoding
{
    using Zennetia.GeoBase.Normalization;
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Repositories;
    using Zennetia.GeoBase.Geocoding;

    internal abstract class AutocompleteGeocoderBase : IDisposable
    {
        /// <summary>
        /// BuildOutcome calls continueSearch only once at least this many matches are collected,
        /// and then on every later match.
        /// </summary>
        private const int MaxMatchesBeforeCheck = 10;
        private readonly uint repositoryId;
        private readonly Country country;
        private BoundingBox boundingBox;
        /// <summary>
        /// Read through AddressUnitDetector, so it must be set by InitializeRepository before that
        /// property is used.
        /// </summary>
        internal NormalizationProfile Normalization;
        private StreetNormalizationProfile typeBeforeDetector;
        private NameParsing typeAfterDetector;

        public abstract ISearchSession CreateSearchSession();

        public abstract IStreetIndexSearch CreateStreetIndexSearch();

        public abstract bool MatchesAddressPart(string text, int index, bool isPrefix);

        public abstract List<int> GetMatchingIndexes(AutocompleteQuery query);

        public abstract ICountedItem StartSearch(AutocompleteQuery query, LatLon location, Country searchCountry,
            AutocompleteGeocoder.SearchDepth depth, CancelSource.CancellationFlag cancelFlag);

        public abstract bool IsSearchComplete(ICountedItem item);

        public abstract bool UsesStreetNumbers { get; }

        public abstract bool UsesFuzzyMatching { get; }

        public AutocompleteGeocoderBase(uint repositoryId, Country country)
        {
            this.repositoryId = repositoryId;
            this.country = country;
            // Both virtual calls run before any derived constructor body, so overrides cannot rely
            // on state set there. The fields above are assigned first because InitializeRepository
            // reads this.repositoryId and this.country.
            InitializeRepository(repositoryId, country);
            GeocoderBoundingBox = ComputeBoundingBox();
        }

        /// <summary>
        /// Matches digits optionally followed by one lowercase letter at the start of a string, for
        /// example "12b" in "12b main".
        /// </summary>
        internal static readonly Regex LeadingNumberPattern = new Regex("^[0-9]+[a-z]?", RegexOptions.Compiled);

        /// <summary>
        /// Same shape as LeadingNumberPattern, anchored at the end of the string instead.
        /// </summary>
        internal static readonly Regex TrailingNumberPattern = new Regex("[0-9]+[a-z]?$", RegexOptions.Compiled);

        public AddressUnitDetector AddressUnitDetector
        {
            get { return Normalization.AddressUnitDetector; }
        }

        public BoundingBox GeocoderBoundingBox
        {
            get { return boundingBox; }
            private set { boundingBox = value; }
        }

        public uint RepositoryId
        {
            get { return repositoryId; }
        }

        public Country SearchCountry
        {
            get { return country; }
        }

        protected StreetNormalizationProfile TypeBeforeDetector
        {
            get { return typeBeforeDetector; }
            set { typeBeforeDetector = value; }
        }

        protected NameParsing TypeAfterDetector
        {
            get { return typeAfterDetector; }
            set { typeAfterDetector = value; }
        }

        protected virtual void InitializeRepository(uint repositoryId, Country country)
        {
            Normalization = SimpleRepository.GetRepository(repositoryId).GetNormalizationProfile(country);
            TypeBeforeDetector = new StreetNormalizationProfile(this.repositoryId, this.country);
            TypeAfterDetector = new NameParsing(this.repositoryId, this.country);
        }

        /// <summary>
        /// Returns the union of the repository's boxes, or null when it has none. The lock
        /// serializes this with any other code locking this instance.
        /// </summary>
        protected virtual BoundingBox ComputeBoundingBox()
        {
            lock (this)
            {
                var repository = SimpleRepository.GetRepository(repositoryId);
                BoundingBox ret = null;
                // The first box is copied so that Add never changes a box the repository holds.
                // For boxes A, null, B the result is a copy of A, the null is skipped, and then B
                // is added.
                foreach (BoundingBox box in repository.BoundingBoxes)
                    if (ret == null) ret = new BoundingBox(box);
                    else if (box != null) ret.Add(box);
                return ret;
            }
        }

        /// <summary>
        /// Fuzzy matching on the subclass decides whether the cached data is flagged as
        /// autocomplete.
        /// </summary>
        public CachedStreetData CreateSearch(string[] names, AutocompleteQuery query, AutocompleteGeocoder.AllowedMatches allowed)
        {
            return new CachedStreetData(country, names)
            {
                RepositoryId = repositoryId,
                IsAutocomplete = UsesFuzzyMatching,
                allowedMatches = allowed
            };
        }

        internal virtual void PrepareSearch(AutocompleteQuery query, AutocompleteGeocoder.SearchDepth depth)
        {
        }

        internal virtual bool IsExcluded(AutocompleteQuery query)
        {
            return false;
        }

        /// <summary>
        /// Throws unless a subclass overrides it, so callers may only use it with geocoders that
        /// support it.
        /// </summary>
        public virtual void GetQueryPossibilities(AutocompleteQuery query,
            out List<NameParsing.NameToken> possibilities,
            out Set<NameParsing.NameToken> possibilitySet)
        {
            throw new NotSupportedException("GetQueryPossibilities called with unsupported index");
        }

        protected virtual SearchOutcome BuildOutcome(BTreeRowContext row, AutocompleteQuery query,
            CancelSource.CancellationFlag cancelFlag, SearchLimit limit, AutocompleteGeocoder.ExcludedResults excluded,
            CachedStreetData cachedData, List<CachedStreetData> matches, CachedStreetData.RegionValidator validator,
            CachedStreetData.ValidationCallback callback, Func<List<CachedStreetData>, bool> continueSearch)
        {
            // True only when the row carries an address with a street number and the excluded
            // flags include StreetNumber. The value is passed on to FindMatch.
            bool ret = row.Address != null
                && row.Address.StreetNumber != null
                && (excluded & AutocompleteGeocoder.ExcludedResults.StreetNumber) > 0;
            var match = cachedData.FindMatch(row, ret, validator, callback);
            SearchResult result = SearchResult.Searching;
            if (match != null)
            {
                matches.Add(match);
                // With the 10 match threshold, the 9th match never calls continueSearch. The 10th
                // match calls it, and a false answer marks the outcome as TooManyResults.
                if (matches.Count >= MaxMatchesBeforeCheck && !continueSearch(matches))
                    result = SearchResult.TooManyResults;
            }
            // Cancellation and limit checks run after the match is stored. A TooManyResults set
            // just above is kept unless the search was cancelled, and the match still counts.
            if (cancelFlag.IsCancelled)
                result = SearchResult.SearchCancelled;
            else if (limit != null && limit.Cancelled)
                result = SearchResult.TooManyResults;
            else if (result != SearchResult.TooManyResults)
                result = SearchResult.Searching;
            // IsTruncated is not set here, so it stays false. The counts are read from cachedData
            // after FindMatch has run.
            return new SearchOutcome()
            {
                NumberOfIndividualStreets = cachedData.NumberOfIndividualStreets,
                StreetCount = cachedData.CrossStreetHits,
                Result = result
            };
        }

        /// <summary>
        /// Default formatting only returns the locality's primary unit. Subclasses may override
        /// this.
        /// </summary>
        public virtual string GetFormattedAddress(CachedStreetData street, AutocompleteQuery query)
        {
            return street.Locality.PrimaryUnit;
        }

        /// <summary>
        /// Returns true when the address has no street number or the number resolves to a valid
        /// location on the street. Only an unresolved number gets the name checks below.
        /// </summary>
        internal static bool ValidateStreetNumber(AutocompleteQuery query, AddressRange address, CachedStreetData street, string text)
        {
            bool ret = true;
            if (address.StreetNumber != null)
            {
                if (!street.GetLocation(address.StreetNumberAsInt).IsValid)
                {
                    string streetName = street.StreetName.ToLower();
                    // If the raw text contains the lowercased street name, the number is accepted
                    // without further checks.
                    if (text != null && text.IndexOf(streetName, StringComparison.Ordinal) >= 0)
                        return true;
                    // StreetNumFirst is tested first, so it wins when both flags are set. With
                    // neither flag the number is accepted. The comparisons are ordinal against the
                    // lowercased name, so "12A" does not match a name starting with "12a".
                    if ((query.FormatFlags & AddressFormatFlags.StreetNumFirst) > 0)
                        ret = !LeadingNumberPattern.Match(streetName).Success
                            || streetName.StartsWith(address.StreetNumber, StringComparison.Ordinal);
                    else if ((query.FormatFlags & AddressFormatFlags.StreetNumLastFlagged) > 0)
                        ret = !TrailingNumberPattern.Match(streetName).Success
                            || streetName.EndsWith(address.StreetNumber, StringComparison.Ordinal);
                }
            }
            return ret;
        }

        internal virtual void ReleaseResources(bool disposing)
        {
        }

        /// <summary>
        /// Runs ReleaseResources(false) only if Dispose did not run first.
        /// </summary>
        ~AutocompleteGeocoderBase()
        {
            ReleaseResources(false);
        }

        public void Dispose()
        {
            // Suppressing finalization after release keeps ReleaseResources from running a second
            // time through the finalizer.
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Tracks a results budget. Once the budget is used up, the search is cancelled at once or
        /// after a timeout. BuildOutcome reads Cancelled and reports TooManyResults.
        /// </summary>
        public class SearchLimit
        {
            private Timer timer;
            private TimeSpan timeout;
            private bool cancelled;
            private int resultsRemaining;

            public SearchLimit(TimeSpan timeout)
            {
                this.timeout = timeout;
            }

            public bool Cancelled
            {
                get { return cancelled; }
                set { cancelled = value; }
            }

            public int ResultsRemaining
            {
                get { return resultsRemaining; }
                set { resultsRemaining = value; }
            }

            /// <summary>
            /// Clamps the remaining count at zero and starts the timeout. For example, 3 remaining
            /// minus 5 gives -2, which is stored as 0 and starts the timer. The timer is started
            /// again on every later call that leaves the count at zero, but StartTimeout guards
            /// that case.
            /// </summary>
            public void ConsumeResults(int count)
            {
                ResultsRemaining -= count;
                if (ResultsRemaining <= 0)
                {
                    ResultsRemaining = 0;
                    StartTimeout();
                }
            }

            private void StartTimeout()
            {
                // A timeout of exactly zero cancels immediately without creating a timer.
                if (timeout.TotalSeconds == 0)
                    Cancelled = true;
                else if (timer == null && !Cancelled)
                {
                    var callback = new TimerCallback(OnTimeout);
                    // The period of -1 makes the timer fire once. It is created only once per
                    // instance and not after cancellation.
                    timer = new Timer(callback, null, (int)timeout.TotalMilliseconds, -1);
                }
            }

            ~SearchLimit()
            {
                // Stops a pending timer so it cannot fire and cancel after the finalizer has run.
                lock (this)
                {
                    if (timer != null)
                        timer.Change(-1, -1);
                }
            }

            private void OnTimeout(object state)
            {
                // Clearing the timer reference under the same lock as the finalizer keeps the
                // finalizer from changing a timer that has already fired.
                lock (this)
                {
                    Cancelled = true;
                    timer = null;
                }
            }
        }

        /// <summary>
        /// Result of handling one index row. It carries the street counts from the cached data and
        /// the search status for that step.
        /// </summary>
        internal class SearchOutcome
        {
            public int NumberOfIndividualStreets;
            public int StreetCount;
            public SearchResult Result;
            public bool IsTruncated;
        }

        /// <summary>
        /// A search session runs searches over a range given by start and count. It builds index
        /// searches on demand through the supplied factory and forwards continueSearch for the
        /// match-count check.
        /// </summary>
        public interface ISearchSession : IDisposable
        {
            void RunSearch(AutocompleteQuery query, AutocompleteGeocoder.AllowedMatches allowed, ref CachedStreetData cachedData);

            bool WaitForCompletion(Func<bool> isCancelled);

            SearchResult Search(AutocompleteQuery query, LatLon location, AutocompleteGeocoder.SearchDepth depth,
                AutocompleteGeocoder.AllowedMatches allowed, ICountedItem item, CancelSource.CancellationFlag cancelFlag,
                SearchLimit limit, AutocompleteGeocoder.ExcludedResults excluded, CachedStreetData cachedData,
                int start, int count, int maxResults, Func<IStreetIndexSearch> createIndexSearch,
                Func<List<CachedStreetData>, bool> continueSearch);
        }

        /// <summary>
        /// A street index search is prepared with a query that it may replace through the ref
        /// parameter. It then searches up to maxResults and reports its match count and whether
        /// more results remain.
        /// </summary>
        public interface IStreetIndexSearch : IDisposable
        {
            void Prepare(ref AutocompleteQuery query, LatLon location, AutocompleteGeocoder.SearchDepth depth);

            bool HasMoreResults { get; }

            int MatchCount { get; }

            int ResultLimit { get; set; }

            SearchResult SearchIndex(AutocompleteQuery query, LatLon location, AutocompleteGeocoder.SearchDepth depth,
                AutocompleteGeocoder.AllowedMatches allowed, CancelSource.CancellationFlag cancelFlag, int maxResults,
                Func<RegionHierarchy, bool> continueSearch);
        }
    }
}
