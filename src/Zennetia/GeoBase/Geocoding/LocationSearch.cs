using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// A location search over the registered search sources; plug-in sources are added at start-up.
    /// </summary>
    public class LocationSearch
    {
        [Flags]
        public enum ResultType
        {
            None = 0,
            Street = 1,
            StreetNumber = 2,
            City = 4,
            IndividualPointOfInterest = 8,
            IndividualLocalPointOfInterest = 16,
            RelativePointOfInterest = 32,
            RelativeLocalPointOfInterest = 64,
            ReverseGeocode = 128,
            Any = Street | StreetNumber | City | IndividualPointOfInterest | IndividualLocalPointOfInterest |
                  RelativePointOfInterest | RelativeLocalPointOfInterest | ReverseGeocode
        }

        /// <summary>
        /// The built-in local sources; plug-ins add theirs at start-up.
        /// </summary>
        private static readonly List<LocationSearchSource> searchSources = new List<LocationSearchSource>
        {
            new App.Geocoding.ReverseGeocodeSource(),
            new App.Geocoding.RelativePoiSearchSource(),
            new App.Geocoding.PoiSearchSource()
        };

        /// <summary>
        /// Registers a source for every later search; a source already registered is not added twice.
        /// </summary>
        public static void AddSearchSource(LocationSearchSource source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            lock (searchSources)
            {
                if (!searchSources.Contains(source))
                    searchSources.Add(source);
            }
        }

        /// <summary>
        /// Orders suggestions by confidence, highest first.
        /// </summary>
        public static readonly Comparison<LocationSearchSuggestion> SortByConfidenceDescending =
            (a, b) => b.Confidence.CompareTo(a.Confidence);

        private readonly LocationSearchArgs args;
        private readonly object syncObject = new object();
        private readonly List<LocationSearchOperation> running = new List<LocationSearchOperation>();
        private bool cancelled;

        public LocationSearch(LocationSearchArgs args)
        {
            if (args == null)
                throw new ArgumentNullException("args");
            this.args = args;
        }

        /// <summary>
        /// Runs the applicable sources, highest priority first (only the best of each group, and
        /// remote sources only when no local source reaches PriorityToStartRemoteSources), then
        /// merges their suggestions by confidence up to ResultsLimit.
        /// </summary>
        public LocationSearchResult Search()
        {
            List<LocationSearchSource> sources = ChooseSources();
            var operations = new List<KeyValuePair<LocationSearchSource, LocationSearchOperation>>();
            var results = new List<LocationSearchSuggestion[]>();
            var errors = new List<string>();
            bool tooMany = false;
            foreach (LocationSearchSource source in sources)
            {
                LocationSearchOperation operation = source.CreateSearchOperation(args.CloneForSource(source));
                lock (syncObject)
                {
                    if (cancelled)
                        break;
                    running.Add(operation);
                }
                try
                {
                    LocationSearchResult result = operation.FindResults();
                    operations.Add(new KeyValuePair<LocationSearchSource, LocationSearchOperation>(source, operation));
                    results.Add(result.Suggestions ?? new LocationSearchSuggestion[0]);
                    if (result.Errors != null)
                        errors.AddRange(result.Errors);
                    tooMany |= result.Status == SearchResult.TooManyResultsReturned;
                }
                catch (Exception e)
                {
                    errors.Add(source.Name + ": " + e.Message);
                }
                finally
                {
                    lock (syncObject)
                        running.Remove(operation);
                }
            }

            // A source that found something may hide other sources' results of some types.
            ResultType ignored = ResultType.None;
            for (int i = 0; i < operations.Count; i++)
            {
                if (results[i].Length != 0)
                    ignored |= operations[i].Key.GetIgnoredTypesForMatchingSearches(args);
            }

            var merged = new List<LocationSearchSuggestion>();
            for (int i = 0; i < operations.Count; i++)
            {
                var own = new List<LocationSearchSuggestion>();
                var others = new List<LocationSearchSuggestion>();
                for (int j = 0; j < operations.Count; j++)
                {
                    foreach (LocationSearchSuggestion suggestion in results[j])
                    {
                        if ((suggestion.ResultType & ignored) == 0 || suggestion.ResultType == ResultType.None)
                            (i == j ? own : others).Add(suggestion);
                    }
                }
                operations[i].Value.PreprocessResultsBeforeMerge(others, own);
                merged.AddRange(own);
            }

            // A stable sort keeps the higher priority source first among equal confidences.
            LocationSearchSuggestion[] suggestions = ArrayUtils.StableSort(merged, SortByConfidenceDescending).ToArray();
            if (suggestions.Length > args.ResultsLimit)
            {
                suggestions = ArrayUtils.SubArray(suggestions, 0, args.ResultsLimit);
                tooMany = true;
            }
            return new LocationSearchResult
            {
                Suggestions = suggestions,
                Errors = errors.ToArray(),
                Status = cancelled ? SearchResult.SearchCancelled
                    : tooMany ? SearchResult.TooManyResultsReturned : SearchResult.SearchCompleted,
            };
        }

        /// <summary>
        /// Stops starting sources and asks the running operations to stop.
        /// </summary>
        public void Cancel()
        {
            lock (syncObject)
            {
                cancelled = true;
                foreach (LocationSearchOperation operation in running)
                    operation.TryCancel();
            }
        }

        private List<LocationSearchSource> ChooseSources()
        {
            var applicable = new List<LocationSearchSource>();
            lock (searchSources)
            {
                foreach (LocationSearchSource source in searchSources)
                {
                    if ((source.HandledResultTypes & args.ResultTypes) != 0 && source.IsApplicableToSearch(args))
                        applicable.Add(source);
                }
            }
            ResultType ignored = ResultType.None;
            foreach (LocationSearchSource source in applicable)
                ignored |= source.GetIgnoredTypesForApplicableSearches(args);

            var priorities = new Dictionary<LocationSearchSource, int>();
            foreach (LocationSearchSource source in applicable)
                priorities[source] = source.PriorityForSearch(args);
            applicable.Sort((a, b) => priorities[b].CompareTo(priorities[a]));

            bool localIsEnough = applicable.Exists(s => !s.SearchesRemotely && priorities[s] >= LocationSearchSource.PriorityToStartRemoteSources);
            var groups = new List<string>();
            var chosen = new List<LocationSearchSource>();
            foreach (LocationSearchSource source in applicable)
            {
                if ((source.HandledResultTypes & ~ignored & args.ResultTypes) == 0 || groups.Contains(source.EffectiveGroupName)
                    || (source.SearchesRemotely && localIsEnough))
                    continue;
                groups.Add(source.EffectiveGroupName);
                chosen.Add(source);
            }
            return chosen;
        }
    }
}
