/*
 * Abstract base for a search source, which states the result types it handles, its priority and
 * name, and creates the operation that runs each search. By default a source applies to every
 * search, ignores no result types, adds no custom arguments and does not search remotely.
 */
namespace Zennetia.GeoBase.Geocoding{
    public abstract class LocationSearchSource
    {
        /// <summary>
        /// These preset values for PriorityForSearch rise in steps of ten from 50 up to
        /// MaximumPriority at 100.
        /// </summary>
        public const int DefaultGeocodingPriority = 50;
        public const int DefaultPoiPriority = 60;
        public const int DefaultRelativePoiPriority = 70;
        public const int PriorityToStartRemoteSources = 80;
        public const int DefaultReverseGeocodingPriority = 90;
        public const int MaximumPriority = 100;

        public abstract LocationSearchOperation CreateSearchOperation(LocationSearchArgs args);

        public virtual bool IsApplicableToSearch(LocationSearchArgs args){ return true; }
        public virtual LocationSearch.ResultType GetIgnoredTypesForApplicableSearches(LocationSearchArgs args) { return LocationSearch.ResultType.None; }
        public virtual LocationSearch.ResultType GetIgnoredTypesForMatchingSearches(LocationSearchArgs args){ return LocationSearch.ResultType.None; }
        public virtual CustomArg[] GetCustomSearchArgs(){ return new CustomArg[0]; }

        public virtual bool SearchesRemotely{ get { return false; } }

        public abstract LocationSearch.ResultType HandledResultTypes{ get; }
        public abstract int PriorityForSearch(LocationSearchArgs args);
        public abstract string Name{ get; }
        public virtual string GroupName{ get { return null; } }

        /// <summary>
        /// A source without a GroupName falls back to its own Name, so it forms its own group
        /// unless it overrides GroupName.
        /// </summary>
        internal string EffectiveGroupName { get { return GroupName ?? Name; } }
    }
}
