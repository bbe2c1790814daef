/*
 * Base for one running search from a single source: subclasses produce results, attempt
 * cancellation, and may adjust suggestions before merging.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding{
    public abstract class LocationSearchOperation
    {
        public abstract LocationSearchResult FindResults();
        public abstract bool TryCancel();

        /// <summary>
        /// The default does nothing; overrides receive both lists, so they can change this source's
        /// suggestions against the others'.
        /// </summary>
        public virtual void PreprocessResultsBeforeMerge(List<LocationSearchSuggestion> suggestionsFromOtherSources,
                                                         List<LocationSearchSuggestion> suggestionsFromThisSource){}
    }
}
