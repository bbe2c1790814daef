/*
 * Street result that adds per-query region matching, house-number zip tracking, cross-street
 * pairing and cached locations to StreetData. FindMatch drives a query: a MatchContext's TryMatch
 * calls back into ResolveCrossStreet, ValidateRegion and ValidateCrossStreet, while rejected and
 * accepted region lookups are cached under 64-bit keys built from query id, zip and a forced flag.
 * MergeFrom folds another candidate with the same result name into the stored one, combining
 * streets, zips, match sets and zip counts. Zip data read through GBMarshalHelper fills region
 * names, tokens and the primary postcode, with the zip on the house number's side taking
 * precedence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Indexes;
using Zennetia.GeoBase.Util;

namespace App.Geocoding
{
    internal sealed partial class CachedStreetData : StreetData
    {
        internal AutocompleteQuery.PostcodeInfo Region;
        internal AddressRange Locality;
        internal List<Tariff> Tags;
        internal bool IsAutocomplete;
        internal bool HasNewStreets;
        internal CachedStreetData Parent;
        /// <summary>
        /// Maps a segment's street offset to the region match recorded for it, so ToSegment can
        /// give split segments their own match; created on the first RecordMatch.
        /// </summary>
        private Dictionary<uint, RegionMatchSet> matchesBySegment;
        /// <summary>
        /// Tariff that FindBestName last added to Tags for the best name's edit distance, kept so
        /// the next call can remove it before adding a new one.
        /// </summary>
        private Tariff nameMatchTariff;
        internal bool IgnoreCase;
        /// <summary>
        /// Counter shared by all instances that hands out ids for new cross-street entries; an id
        /// becomes a result name through FormatCrossStreetKey.
        /// </summary>
        private static int nextCrossStreetId;
        /// <summary>
        /// Set by ResolveCrossStreet; while non-null the result is named by crossStreetId and zip
        /// counts are collected.
        /// </summary>
        private RouteOptions crossStreet;
        private int crossStreetId;
        private RTree crossStreetTree;
        /// <summary>
        /// Counts the segments made by CreateSegment that carry a cross street.
        /// </summary>
        private int crossStreetHits;
        /// <summary>
        /// Postcode of the zip holding the house number; when set, Postcodes returns only it and
        /// SortedPostcodes moves it to the front.
        /// </summary>
        private string primaryPostcode;
        /// <summary>
        /// cachedNumber, cachedSegmentCount, cachedLocation, cachedSecondLocation and cachedFeature
        /// cache GetLocation; adding a street raises StreetOffsets.Count and so misses the cache.
        /// </summary>
        private int cachedNumber;
        private int cachedSegmentCount;
        private FeatureInfo cachedFeature;
        private RegionMatchSet match;
        /// <summary>
        /// Lowest rank seen; MergeFrom keeps the minimum of both sides.
        /// </summary>
        internal int bestRank = int.MaxValue;
        internal bool IsCrossStreetMatch;
        private string[] sortedPostcodes;
        internal bool HasChanged;
        /// <summary>
        /// The three per-query caches are created together on the first FindMatch: keys whose
        /// region lookup failed, failed keys whose validation skipped lazy loading, and successful
        /// lookups by key.
        /// </summary>
        private Set<ulong> rejectedKeys;
        private Set<ulong> lazySkippedKeys;
        private Dictionary<ulong, CachedMatch> matchCache;
        /// <summary>
        /// Flags read by IsRejectedByAllowedMatches and FindBestName.
        /// </summary>
        internal AutocompleteGeocoder.AllowedMatches allowedMatches = AutocompleteGeocoder.AllowedMatches.Permissive;
        /// <summary>
        /// How often each zip occurs on counted streets; filled only while a cross street is set
        /// and used to pick the most common zip.
        /// </summary>
        private Dictionary<uint, int> zipCounts = new Dictionary<uint, int>();
        internal AutocompleteGeocoderSuggestion Suggestion;
        /// <summary>
        /// Distinct region match sets recorded for this result; sets found equivalent during merges
        /// share one entry.
        /// </summary>
        private List<RegionMatchSet> matches = new List<RegionMatchSet>();
        /// <summary>
        /// Zips on the side of the street that holds the house number, gathered from the segments.
        /// </summary>
        private Set<uint> numberZips = new Set<uint>();
        private LatLon cachedLocation = LatLon.Empty;
        private LatLon cachedSecondLocation = LatLon.Empty;
        internal bool HasPrimaryMatch;
        /// <summary>
        /// Link index from the last GetPointAlongLink call made for cachedNumber; -1 until one is
        /// recorded.
        /// </summary>
        private int cachedLinkIndex = -1;
        internal CachedStreetData(Country country, string[] segmentNameIndex)
            : base(country, segmentNameIndex)
        {
        }
        internal CachedStreetData(StreetData streetData, Country country)
            : base(streetData, country)
        {
        }
        /// <summary>
        /// Returns -1 when there is no locality; callers treat negative values as no house number.
        /// </summary>
        internal int StreetNumber
        {
            get
            {
                if (Locality == null)
                {
                    return -1;
                }
                return Locality.PrimaryUnitNumber;
            }
        }
        internal RouteOptions CrossStreet
        {
            get
            {
                return crossStreet;
            }
        }
        internal string CrossStreetName
        {
            get
            {
                if (crossStreet == null)
                {
                    return null;
                }
                return crossStreet.Name;
            }
        }
        /// <summary>
        /// The listed fields are carried over to the copy; the per-query caches, match list, zip
        /// counts and number zips are not copied.
        /// </summary>
        internal override StreetData Clone()
        {
            return new CachedStreetData(this, Country)
            {
                Region = Region,
                Match = Match,
                Locality = Locality,
                IsAutocomplete = IsAutocomplete,
                bestRank = bestRank,
                Tags = Tags,
                allowedMatches = allowedMatches,
                crossStreet = crossStreet,
                crossStreetId = crossStreetId,
                HasChanged = HasChanged
            };
        }
        internal int CrossStreetHits
        {
            get
            {
                return crossStreetHits;
            }
        }
        protected override string NormalizeStreetName(string name)
        {
            // Autocomplete results normalize at the location-trie level of the autocomplete
            // normalizer, all others with the general string normalizer.
            if (!IsAutocomplete)
            {
                return StringUtil.Normalize(name);
            }
            return AutocompleteGeocoder.NormalizeQueryString(name, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
        }
        internal RegionMatchSet Match
        {
            get
            {
                return match;
            }
            // Assigning a match also records whether its zips miss all house-number zips, judged
            // against numberZips at the time of assignment.
            set
            {
                match = value;
                if (match != null)
                {
                    match.MissesNumberZips = !MatchesNumberZips(match);
                }
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override string[] Postcodes
        {
            // Once the house-number postcode is known, it is the only postcode reported.
            get
            {
                if (primaryPostcode != null)
                {
                    return new string[]
                    {
                        primaryPostcode
                    };
                }
                return base.Postcodes;
            }
        }
        /// <summary>
        /// Outputs the primary postcode and returns its localized name; both are null when no
        /// primary postcode is set.
        /// </summary>
        internal string GetLocalizedPostcode(out string postcode)
        {
            postcode = primaryPostcode;
            if (postcode != null)
            {
                return DefaultProfiles.GetLocalizedName(RepositoryId, Country, postcode, StreetNumber, Names);
            }
            return postcode;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string[] SortedPostcodes
        {
            // Built once and cached until AddZip or CopyFrom clears it.
            get
            {
                if (sortedPostcodes == null)
                {
                    Set<uint> resolvedZips = GetResolvedZips();
                    // Resolved zips that narrow the full zip set mean the postcodes come from the
                    // current match's zips, deduplicated; otherwise the base postcode list is
                    // used.
                    if (resolvedZips.Count > 0 && resolvedZips.Count != Zips.Count)
                    {
                        uint[] zips = Match.Zips.ToArray();
                        Set<string> postcodes = new Set<string>(ArrayUtils.ConvertAll(zips, new Function<string, uint>(GetZipPostcode)));
                        sortedPostcodes = postcodes.ToArray();
                    }
                    else
                    {
                        sortedPostcodes = base.Postcodes;
                    }
                    if (!string.IsNullOrEmpty(primaryPostcode))
                    {
                        // The primary postcode is swapped into slot 0, e.g. [A, B, P] becomes [P,
                        // B, A]; index 0 needs no swap and -1 means it is not listed.
                        int index = Array.IndexOf<string>(sortedPostcodes, primaryPostcode);
                        if (index > 0)
                        {
                            string first = sortedPostcodes[0];
                            sortedPostcodes[0] = primaryPostcode;
                            sortedPostcodes[index] = first;
                        }
                    }
                }
                return sortedPostcodes;
            }
        }
        /// <summary>
        /// A cross-street result stays whole; so does a street with no segment groups. Otherwise
        /// each segment that passes SubsetFilter comes back with its own recorded match and this
        /// result as parent.
        /// </summary>
        internal CachedStreetData[] GetCrossStreetSegments()
        {
            if (crossStreet != null)
            {
                return new CachedStreetData[]
                {
                    this
                };
            }
            IEnumerable<List<uint>> segmentGroups = GetSegmentGroups();
            if (segmentGroups == null)
            {
                return new CachedStreetData[]
                {
                    this
                };
            }
            StreetData[] segments = FilterSegments(segmentGroups);
            return Array.ConvertAll<StreetData, CachedStreetData>(segments, new Converter<StreetData, CachedStreetData>(ToSegment));
        }
        private StreetData[] FilterSegments(IEnumerable<List<uint>> segmentGroups)
        {
            SubsetFilter subsetFilter = new SubsetFilter();
            subsetFilter.Owner = this;
            // Zip validation is skipped when there is no house number or this street has no valid
            // location for it; then every segment is kept.
            subsetFilter.SkipValidation = (StreetNumber < 0 || !GetLocation(StreetNumber).IsValid);
            subsetFilter.AllowedZips = GetAllowedZips();
            Func<StreetData, bool> validStreetFilter = new Func<StreetData, bool>(subsetFilter.Accepts);
            return SplitIntoSegments(segmentGroups, validStreetFilter);
        }
        /// <summary>
        /// An empty set drops every segment lacking a valid location for the number, since nothing
        /// intersects it; with several matches, the zips of all matches tied at the best distance
        /// are allowed.
        /// </summary>
        private Set<uint> GetAllowedZips()
        {
            if (HasNoMatchZips() || matches.Count == 1)
            {
                return new Set<uint>();
            }
            return GetTiedMatchZips();
        }
        /// <summary>
        /// Runs AddCandidate for the query's street offset with TryMatch as validator and returns
        /// its result as CachedStreetData.
        /// </summary>
        internal CachedStreetData FindMatch(BTreeRowContext query, bool skipRegion, CachedStreetData.RegionValidator validator, CachedStreetData.ValidationCallback callback)
        {
            MatchContext matchContext = new MatchContext();
            matchContext.Owner = this;
            matchContext.Query = query;
            matchContext.SkipRegion = skipRegion;
            matchContext.Validator = validator;
            matchContext.Callback = callback;
            // The caches persist across later FindMatch calls; the query id inside each key keeps
            // different queries apart.
            if (rejectedKeys == null)
            {
                rejectedKeys = new Set<ulong>();
                matchCache = new Dictionary<ulong, CachedMatch>();
                lazySkippedKeys = new Set<ulong>();
            }
            return (CachedStreetData)AddCandidate(matchContext.Query.Offset, new StreetData.CandidateValidator(matchContext.TryMatch));
        }
        /// <summary>
        /// Lets a candidate take over the previous candidate's result when both have the same
        /// cross-street situation and an equal locality; then only the matched primary text is set
        /// as its postcode.
        /// </summary>
        private bool TryReusePrevious(CachedStreetData streetData, BTreeRowContext query)
        {
            CrossStreetFilter crossStreetFilter = new CrossStreetFilter();
            crossStreetFilter.Query = query;
            if (streetData.PreviousCandidate == null)
            {
                return false;
            }
            CachedStreetData previous
                = streetData.PreviousCandidate as CachedStreetData;
            bool crossStreetDiffers = false;
            if (crossStreetFilter.Query.CrossStreet != null)
            {
                // With a requested cross street, the previous result must already hold an
                // intersection with this street offset and the requested cross-street offset.
                crossStreetDiffers = (previous.CrossStreet == null || !previous.CrossStreet.Intersections.Exists(new Predicate<RouteOptions.Intersection>(crossStreetFilter.MatchesCrossStreet)));
            }
            else if (previous.CrossStreet != null)
            {
                crossStreetDiffers = true;
            }
            if (!crossStreetDiffers && streetData.Locality.Equals(previous.Locality))
            {
                streetData.SetPostcodes(new string[]
                {
                    crossStreetFilter.Query.PrimaryQueryMatched
                }, false);
                return true;
            }
            // A mismatch drops the previous candidate so it is not consulted again.
            streetData.PreviousCandidate = null;
            return false;
        }
        /// <summary>
        /// Builds the intersection between the candidate street and the query's cross street. Equal
        /// offsets give a self-reference link, which TryMatch turns into a plain street search.
        /// </summary>
        private RouteOptions.Intersection ResolveCrossStreet(CachedStreetData streetData, BTreeRowContext query, bool skipRegion, CachedStreetData.RegionValidator validator, CachedStreetData.ValidationCallback callback)
        {
            if (query.Offset == query.CrossStreet.CrossStreetOffset)
            {
                return new RouteOptions.Intersection
                {
                    StreetOffset = query.Offset,
                    IsSelfReference = true
                };
            }
            // A subset holding only the cross-street offset is region-validated like a normal
            // candidate; a failure returns null and rejects the candidate.
            CachedStreetData crossStreetData = (CachedStreetData)CreateSubset(new uint[]
            {
                query.CrossStreet.CrossStreetOffset
            }, (StreetData candidate) => true);
            crossStreetData.IsCrossStreetMatch = true;
            crossStreetData.Tags = query.CrossStreet.Tariffs;
            crossStreetData.Locality = new AddressRange();
            if (!ValidateRegion(crossStreetData, query, query.CrossStreet.Name, skipRegion, validator, callback))
            {
                return null;
            }
            crossStreetData.ChooseCollatedName();
            // The query's cross street is rewritten with the collated name, tariffs and street
            // data, so later candidates of this query see the validated cross street.
            query.CrossStreet.Name = crossStreetData.CollatedName;
            query.CrossStreet.Tariffs = crossStreetData.Tags;
            query.CrossStreet.CrossStreetName = crossStreetData;
            RouteOptions.Intersection link = new RouteOptions.Intersection
            {
                CrossStreetPoints = query.CrossStreet.CrossStreetPoints,
                StreetOffset = query.Offset,
                CrossStreetOffset = query.CrossStreet.CrossStreetOffset,
                IntersectionPoint = query.CrossStreet.IntersectionPoint,
                DisplayPoint = query.CrossStreet.DisplayPoint
            };
            query.CrossStreet.AddIntersection(link);
            streetData.crossStreet = query.CrossStreet;
            // A new list is made so that appending the cross-street tariffs leaves the query's own
            // tariff list unchanged.
            streetData.Tags = new List<Tariff>(query.Tariffs);
            streetData.Tags.AddRange(crossStreetData.Tags);
            return link;
        }
        /// <summary>
        /// Rejects a pair whose primary names overlap, and a pair where each street's names reach
        /// the other's primary names; a one-way overlap is accepted but marked on the link. The
        /// link is then registered in the spatial index, and a mirrored duplicate rejects the
        /// candidate.
        /// </summary>
        private bool ValidateCrossStreet(CachedStreetData streetData, BTreeRowContext query, RouteOptions.Intersection link, string[] streetNames)
        {
            Set<string> crossPrimaryNames = new Set<string>(query.CrossStreet.CrossStreetName.PrimaryNames);
            Set<string> primaryNames = new Set<string>(streetData.PrimaryNames);
            Set<string> crossNames = new Set<string>(query.CrossStreet.CrossStreetName.Names);
            Set<string> names = new Set<string>(streetNames);
            if (crossPrimaryNames.Intersects(primaryNames))
            {
                return false;
            }
            bool namesMatchCross = names.Intersects(crossPrimaryNames);
            bool crossMatchesPrimary = crossNames.Intersects(primaryNames);
            if (namesMatchCross && crossMatchesPrimary)
            {
                return false;
            }
            if (namesMatchCross || crossMatchesPrimary)
            {
                link.NamesOverlap = true;
            }
            link.StreetHasPrimaryMatch = streetData.HasPrimaryMatch;
            link.CrossStreetHasPrimaryMatch = query.CrossStreet.CrossStreetName.HasPrimaryMatch;
            bool isDuplicate;
            // The returned id becomes this result's name through Name, so intersections merged
            // into one entry share a result.
            streetData.crossStreetId = RegisterCrossStreet(link, crossPrimaryNames, primaryNames, out isDuplicate);
            return !isDuplicate;
        }
        private bool IsRejectedByAllowedMatches()
        {
            // Without the NearbyRegions flag, any nearby-region match rejects the result.
            if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.NearbyRegions) == 0)
            {
                if (Match.Matches.Exists(Predicates.Instance.IsNearbyRegion))
                {
                    return true;
                }
            }
            // Without the PostCodeErrors flag, a rank from Mismatch through Unmatched rejects; the
            // range test relies on the declared order of PostCodeMatchKind.
            if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.PostCodeErrors) == 0
                && Match.Rank >= PostCodeMatchKind.Mismatch
                && Match.Rank <= PostCodeMatchKind.Unmatched)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Checks a candidate's region through the validator, using per-query caches keyed by zip.
        /// Rejections caused by region errors are remembered, and single-zip successes store their
        /// match for reuse.
        /// </summary>
        private bool ValidateRegion(CachedStreetData streetData, BTreeRowContext query, string primaryQueryMatched, bool skipRegion, CachedStreetData.RegionValidator validator, CachedStreetData.ValidationCallback callback)
        {
            KeyConverter keyConverter = new KeyConverter();
            keyConverter.Query = query;
            bool wasRegionValidationError = false;
            Set<ulong> keys = new Set<ulong>((IEnumerable<ulong>)ArrayUtils.ConvertAll<uint, ulong>(streetData.Zips, new Function<ulong, uint>(keyConverter.ToKey)));
            // When every key of the candidate is already rejected, it fails at once; the callback
            // is told whether that rejection came from skipped lazy loading, judged by one
            // representative key.
            if (rejectedKeys.HasSubset(keys))
            {
                bool skippedLazyLoading = lazySkippedKeys.Contains(keys.Any());
                callback(streetData, skippedLazyLoading);
                return false;
            }
            // With region checks skipped, a street without a valid location for its number is
            // rejected.
            if (skipRegion && !streetData.GetLocation(streetData.StreetNumber).IsValid)
            {
                return false;
            }
            CachedMatch cachedMatch = null;
            // Only single-zip candidates use the match cache, since one cached match can't stand
            // for several zips.
            if (keys.Count == 1)
            {
                matchCache.TryGetValue(keys.Any(), out cachedMatch);
            }
            bool hasCachedMatch = cachedMatch != null;
            if (hasCachedMatch)
            {
                streetData.Match = cachedMatch.Match;
                streetData.Region = cachedMatch.Region;
            }
            bool skippedLazyLoadingNodes = false;
            CachedMatch matchInformation = null;
            // A missing validator accepts every candidate. The cache hit is passed as
            // skipRegionValidation and the forced flag as allowLazyLoadedSubstituteValidation.
            bool rejected = validator != null && !validator(streetData, primaryQueryMatched, hasCachedMatch, keyConverter.Query.IsForced, out wasRegionValidationError, out skippedLazyLoadingNodes, out matchInformation);
            // An unforced query that loaded all nodes also stores its outcome under the forced
            // keys, so a later forced run of the same query id finds it without validating.
            bool rememberForced = !keyConverter.Query.IsForced && !skippedLazyLoadingNodes;
            if (rejected)
            {
                if (wasRegionValidationError)
                {
                    // Only region-validation errors are remembered; other rejections leave the
                    // caches untouched so later candidates are validated again.
                    rejectedKeys.AddRange(keys);
                    if (rememberForced)
                    {
                        rejectedKeys.AddRange(ArrayUtils.ConvertAll<uint, ulong>(streetData.Zips, new Function<ulong, uint>(keyConverter.ToKeyForced)));
                    }
                    else if (skippedLazyLoadingNodes)
                    {
                        lazySkippedKeys.AddRange(keys);
                    }
                }
                return false;
            }
            if (!hasCachedMatch && keys.Count == 1)
            {
                // When the validator supplies no match information, the candidate's current match
                // and region are cached.
                if (matchInformation == null)
                {
                    matchInformation = new CachedMatch
                    {
                        Match = streetData.Match,
                        Region = streetData.Region
                    };
                }
                ulong key = keys.Any();
                matchCache[key] = matchInformation;
                if (rememberForced)
                {
                    // Same key as ToKeyForced yields for this single zip.
                    key = MakeKey(keyConverter.Query.QueryId, streetData.Zips.Any(), true);
                    matchCache[key] = matchInformation;
                }
            }
            return true;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal override string Name
        {
            // A cross-street result is named "CrossStreet_" plus its id, so results registered
            // with the same id share one key in ResultsByName.
            get
            {
                if (crossStreet != null)
                {
                    return FormatCrossStreetKey(crossStreetId);
                }
                return base.Name;
            }
        }
        private string FormatCrossStreetKey(int id)
        {
            return "CrossStreet_" + id;
        }

        /// <summary>
        /// Packs the query id into the upper 32 bits and the zip into the lower 32; forced sets bit
        /// 31 of the query id, the top bit of the key. E.g. query 5, zip 7, forced gives
        /// 0x8000000500000007.
        /// </summary>
        private static ulong MakeKey(uint queryId, uint zip, bool forced)
        {
            if (forced)
            {
                queryId |= 2147483648u;
            }
            ulong key = (ulong)queryId << 32;
            key |= zip;
            return key;
        }
        internal delegate void ValidationCallback(CachedStreetData streetData, bool validationDidSkipLazyLoadingNodes);
        /// <summary>
        /// Returns false to reject; the out values report a region error, skipped lazy-loaded nodes
        /// and an optional match to cache.
        /// </summary>
        internal delegate bool RegionValidator(CachedStreetData streetData, string primaryQueryMatched, bool skipRegionValidation, bool allowLazyLoadedSubstituteValidation, out bool wasRegionValidationError, out bool validationDidSkipLazyLoadingNodes, out CachedStreetData.CachedMatch matchInformation);
        
        /// <summary>
        /// Examines only a same-named result that has a house number. Returning false lets TryMatch
        /// accept the candidate for merging.
        /// </summary>
        private bool IsWorseDuplicate(string name, uint offset, double distance)
        {
            if (ResultsByName.ContainsKey(name))
            {
                CachedStreetData existing = (CachedStreetData)ResultsByName[name];
                if (existing.StreetNumber >= 0)
                {
                    bool existingIsValid = existing.GetLocation(existing.StreetNumber).IsValid;
                    LatLonPair point = existing.GetPointAlongLink(existing.StreetNumber, offset);
                    bool pointIsValid = point.First.IsValid;
                    // The existing result places its number but the new offset can't, so the
                    // candidate counts as a worse duplicate unless it is strictly closer.
                    if (existingIsValid && !pointIsValid)
                    {
                        return distance >= existing.Match.Distance;
                    }
                    if (pointIsValid)
                    {
                        // A number placed on the new offset replaces the existing result's cached
                        // location and feature.
                        existing.cachedLocation = point.First;
                        existing.cachedSecondLocation = point.Second;
                        existing.cachedFeature = new FeatureInfo
                        {
                            file = RepositoryId,
                            offset = offset
                        };
                    }
                    // Raising cachedSegmentCount by one keeps the cache check in GetLocation
                    // matching once one more street offset is added.
                    existing.cachedSegmentCount++;
                }
            }
            return false;
        }
        /// <summary>
        /// Each new segment records its match under its first street offset as a new entry;
        /// cross-street segments are counted on this instance.
        /// </summary>
        internal override StreetData CreateSegment(StreetData streetData, string name)
        {
            CachedStreetData segment = base.CreateSegment(streetData, name) as CachedStreetData;
            segment.RecordMatch(streetData.StreetOffsets.Any(), 
                segment.Match, true);
            if (segment.CrossStreet != null)
            {
                crossStreetHits++;
            }
            return segment;
        }
        /// <summary>
        /// Folds a candidate into the result already stored under the same name. Streets are added
        /// without invalidating names, the cached suggestion is dropped and the lower rank kept.
        /// </summary>
        internal override void MergeFrom(StreetData streetData, uint offset, string name)
        {
            CachedStreetData other = streetData as CachedStreetData;
            CachedStreetData existing = (CachedStreetData)ResultsByName[name];
            foreach (Street current in other.Streets)
            {
                existing.AddStreetCore(current);
            }
            existing.Suggestion = null;
            existing.bestRank = Math.Min(existing.bestRank, other.bestRank);
            // Locality and region move over when the existing result has a number it can't place
            // and the other has none, or when only the other has a number it can place.
            bool existingLostNumber = existing.StreetNumber != -1 
                && other.StreetNumber == -1
                && !existing.GetLocation(existing.StreetNumber).IsValid;
            bool otherHasNumber = existing.StreetNumber == -1 
                && other.StreetNumber != -1
                && other.GetLocation(other.StreetNumber).IsValid;
            bool takeLocality = (existingLostNumber | otherHasNumber);
            if (takeLocality)
            {
                existing.Locality = other.Locality;
                existing.Region = other.Region;
            }
            RegionMatchSet mergedMatch = other.Match;
            RegionMatchSet equivalentMatch
                = existing.FindEquivalentMatch(mergedMatch);
            // An equivalent match set keeps the smaller rank and unions the zips, and zip counts
            // are pooled.
            if (equivalentMatch != null)
            {
                equivalentMatch.Rank = (PostCodeMatchKind)Math.Min((int)mergedMatch.Rank, (int)equivalentMatch.Rank);
                // Reference comparison: when both already share one zip set, nothing is unioned.
                if (equivalentMatch.Zips != mergedMatch.Zips)
                {
                    if (equivalentMatch.Zips == null)
                    {
                        equivalentMatch.Zips = new Set<uint>();
                    }
                    equivalentMatch.Zips.AddRange(mergedMatch.Zips);
                    mergedMatch = equivalentMatch;
                    // The zips grew, so the number-zip flag is recomputed for the merged set.
                    mergedMatch.MissesNumberZips
                        = !existing.MatchesNumberZips(mergedMatch);
                }
                else
                {
                    mergedMatch = equivalentMatch;
                }
                existing.MergeZipCounts(other.zipCounts);
            }
            else
            {
                double otherDistance = mergedMatch.Distance;
                double existingDistance = existing.Match.Distance;
                // Without an equivalent set, the other result's data wins when strictly closer.
                if (otherDistance < existingDistance)
                {
                    existing.CopyFrom(other);
                }
                else if (!takeLocality && mergedMatch.TokenIndices.Count > existing.Match.TokenIndices.Count
                    && !existing.Locality.Equals(other.Locality))
                {
                    existing.CopyFrom(other);
                    existing.Locality = other.Locality;
                    existing.Region = other.Region;
                }
                else if (otherDistance == existingDistance)
                {
                    existing.MergeZipCounts(other.zipCounts);
                }
            }
            // Only a match with no equivalent joins the distinct list; otherwise the equivalent
            // set is recorded again for this offset.
            bool isNewMatch = equivalentMatch == null;
            existing.RecordMatch(offset, mergedMatch, isNewMatch);
            if (existing.CrossStreet != null)
            {
                existing.CrossStreet.MergeIntersections(other.CrossStreet);
            }
            existing.HasChanged |= other.HasChanged;
        }
        /// <summary>
        /// Takes over match, zips, zip counts, region data and primary postcode; the zip set and
        /// counts are copied into new collections, so later additions here don't change source.
        /// </summary>
        internal void CopyFrom(CachedStreetData source)
        {
            // Assigning through Match recomputes MissesNumberZips against this result's own number
            // zips.
            Match = source.Match;
            Zips = new Set<uint>(source.Zips);
            zipCounts = new Dictionary<uint, int>(source.zipCounts);
            // After the reload, region names and tokens are overwritten with source's values,
            // whatever the reload set.
            RegionNames = null;
            ReloadZipData();
            RegionNames = source.RegionNames;
            RegionTokens = source.RegionTokens;
            sortedPostcodes = null;
            primaryPostcode = source.primaryPostcode;
        }
        /// <summary>
        /// Linear search for a recorded set with equal token indices and equal region matches;
        /// distance and zips are not compared.
        /// </summary>
        private RegionMatchSet FindEquivalentMatch(RegionMatchSet target)
        {
            foreach (RegionMatchSet candidate in matches)
            {
                if (AreEquivalent(candidate, target))
                {
                    return candidate;
                }
            }
            return null;
        }
        private bool AreEquivalent(RegionMatchSet first, RegionMatchSet second)
        {
            return ArrayUtils.AreEqual(first.TokenIndices, second.TokenIndices) 
                && ArrayUtils.AreEqual(first.Matches, second.Matches);
        }
        /// <summary>
        /// True when nothing can be checked (no number zips, no match zips) or when the match
        /// shares a zip with the house-number zips.
        /// </summary>
        private bool MatchesNumberZips(RegionMatchSet candidate)
        {
            return numberZips.Count == 0 
                || candidate.Zips == null 
                || candidate.Zips.Count == 0 
                || candidate.Zips.Intersects(numberZips);
        }
        /// <summary>
        /// A later call for the same offset overwrites that segment's match; isNewMatch decides
        /// whether the set also joins the distinct list.
        /// </summary>
        private void RecordMatch(uint offset, RegionMatchSet regionMatch, bool isNewMatch)
        {
            if (matchesBySegment == null)
            {
                matchesBySegment = new Dictionary<uint, RegionMatchSet>();
            }
            matchesBySegment[offset] = regionMatch;
            if (isNewMatch)
            {
                matches.Add(regionMatch);
            }
        }

        /// <summary>
        /// Match and region stored per key by ValidateRegion; the validator may supply one, or it
        /// is built from the candidate.
        /// </summary>
        internal class CachedMatch
        {
            public RegionMatchSet Match;

            public AutocompleteQuery.PostcodeInfo Region;
        }
        /// <summary>
        /// Both sides are counted, so a street with the same zip left and right adds two to it;
        /// nothing is counted without a cross street.
        /// </summary>
        internal void CountZips(Street street)
        {
            IncrementZipCount(zipCounts, street.LeftZip);
            IncrementZipCount(zipCounts, street.RightZip);
        }

        /// <summary>
        /// Also invalidates names; MergeFrom calls AddStreetCore directly and leaves names as they
        /// are.
        /// </summary>
        internal void AddStreet(Street street)
        {
            AddStreetCore(street);
            InvalidateNames();
        }

        /// <summary>
        /// Adds the street's offset and zips. With a house number, the zip on the number's side is
        /// looked up.
        /// </summary>
        private void AddStreetCore(Street street)
        {
            uint offset = street.FeatureInfo.offset;
            StreetOffsets.Add(offset);
            HasNewStreets = true;
            uint numberZip = 0u;
            if (StreetNumber >= 0)
            {
                numberZip = GetZipForNumber(offset);
            }
            // While no number zip is known, the postcode location is reset, and a number zip that
            // is one of this street's own zips supplies region names, tokens and primary postcode.
            if (numberZips.Count == 0)
            {
                PostcodeLocation = LatLon.Empty;
                if (numberZip > 0u && (numberZip == street.LeftZip || numberZip == street.RightZip))
                {
                    GBMarshalHelper.FakeZip zipData = GBMarshalHelper.ReadFakeZipCached(RepositoryId, (int)numberZip);
                    RegionNames = zipData.Names;
                    RegionTokens = zipData.Regions;
                    primaryPostcode = zipData.Postcode;
                }
            }
            if (numberZip > 0u)
            {
                numberZips.Add(numberZip);
            }
            // Zips already present are not added again, and a right zip equal to the left is
            // skipped.
            bool addLeft = !Zips.Contains(street.LeftZip);
            bool addRight = street.RightZip != street.LeftZip && !Zips.Contains(street.RightZip);
            if (!addLeft && !addRight)
            {
                return;
            }
            if (addLeft)
            {
                AddZip(street.LeftZip);
            }
            if (!addRight)
            {
                return;
            }
            AddZip(street.RightZip);
        }
        /// <summary>
        /// Asks the native library which side of the street at this offset holds the house number
        /// and returns that side's zip, or 0 when neither side matches.
        /// </summary>
        private uint GetZipForNumber(uint offset)
        {
            FeatureInfo featureInfo = new FeatureInfo
            {
                file = RepositoryId,
                offset = offset
            };
            ZipSide side = (ZipSide)NativeGeoBaseMethods.GetSideOfStreetForNumber(featureInfo, (uint)StreetNumber);
            if (side != ZipSide.None)
            {
                Street street = GBMarshalHelper.QueryStreet(featureInfo);
                if (side == ZipSide.Left)
                {
                    return street.LeftZip;
                }
                if (side == ZipSide.Right)
                {
                    return street.RightZip;
                }
            }
            return 0u;
        }

        private enum ZipSide
        {
            Left,
            Right,
            None = 4
        }

        /// <summary>
        /// All zips when no match zips exist; the best match's zips when one match was recorded;
        /// otherwise the union of all matches tied at the best distance.
        /// </summary>
        internal override Set<uint> GetResolvedZips()
        {
            if (HasNoMatchZips())
            {
                return Zips;
            }
            if (matches.Count == 1)
            {
                return match.Zips;
            }
            return GetTiedMatchZips();
        }
        private bool HasNoMatchZips()
        {
            return match == null
                || match.Zips == null 
                || match.Zips.Count == 0 
                || matches.Count == 0;
        }
        /// <summary>
        /// Ties use exact distance equality. E.g. matches holds the current match at 3.0 with {1},
        /// another at 3.0 with {2} and one at 4.5 with {3}: the result is {1, 2}.
        /// </summary>
        private Set<uint> GetTiedMatchZips()
        {
            double distance = match.Distance;
            RegionMatchSet[] tiedMatches = ArrayUtils.FindAll(matches, (RegionMatchSet candidate) => candidate.Distance == distance);
            if (tiedMatches.Length <= 1)
            {
                return match.Zips;
            }
            Set<uint> zips = new Set<uint>(match.Zips);
            for (int i = 0; i < tiedMatches.Length; i++)
            {
                RegionMatchSet tiedMatch = tiedMatches[i];
                zips.AddRange(tiedMatch.Zips);
            }
            return zips;
        }
        /// <summary>
        /// Without a number zip, region names and tokens come from the zip GetPrimaryZip chooses.
        /// </summary>
        internal override void EnsureZip()
        {
            if (numberZips.Count == 0)
            {
                uint zip = GetPrimaryZip();
                GBMarshalHelper.FakeZip zipData = GBMarshalHelper.ReadFakeZipCached(RepositoryId, (int)zip);
                RegionNames = zipData.Names;
                RegionTokens = zipData.Regions;
            }
        }
        /// <summary>
        /// FindNumberZip queries every segment again on each call; a zip equal to the house-number
        /// zip sets the primary postcode.
        /// </summary>
        internal override void SetPostcode(uint zip, string postcode)
        {
            base.SetPostcode(zip, postcode);
            uint numberZip = FindNumberZip();
            if (zip == numberZip)
            {
                primaryPostcode = postcode;
            }
        }
        /// <summary>
        /// Prefers the house-number zip. With match zips: for a cross street, the most common zip
        /// among them; else the first street's left zip if the match holds it, otherwise its right
        /// zip. Without match zips: the most common zip for a cross street, else the first left
        /// zip; 0 with no streets.
        /// </summary>
        private uint GetPrimaryZip()
        {
            uint zip = FindNumberZip();
            if (zip != 0u)
            {
                return zip;
            }
            if (Streets != null && Streets.Count > 0)
            {
                if (match != null && match.Zips != null && match.Zips.Count > 0)
                {
                    if (crossStreet != null && zipCounts.Count > 0)
                    {
                        zip = GetMostCommonZip(match.Zips);
                        if (zip != 0u)
                        {
                            return zip;
                        }
                    }
                    if (!match.Zips.Contains(Streets[0].LeftZip))
                    {
                        return Streets[0].RightZip;
                    }
                    return Streets[0].LeftZip;
                }
                else
                {
                    if (crossStreet != null && zipCounts.Count > 0)
                    {
                        return GetMostCommonZip(null);
                    }
                    return Streets[0].LeftZip;
                }
            }
            return 0u;
        }
        /// <summary>
        /// The first zip reaching the highest count wins and ties keep the zip seen first; 0 when
        /// none qualifies. E.g. counts {10:2, 11:3} with allowed {10} gives 10.
        /// </summary>
        private uint GetMostCommonZip(Set<uint> allowedZips = null)
        {
            int bestCount = 0;
            uint result = 0u;
            foreach (uint current in zipCounts.Keys)
            {
                if (allowedZips == null || allowedZips.Contains(current))
                {
                    int count = zipCounts[current];
                    if (count > bestCount)
                    {
                        bestCount = count;
                        result = current;
                    }
                }
            }
            return result;
        }
        private void IncrementZipCount(Dictionary<uint, int> counts, uint zip)
        {
            if (crossStreet == null)
            {
                return;
            }
            if (counts.ContainsKey(zip))
            {
                counts[zip]++;
                return;
            }
            counts[zip] = 1;
        }
        /// <summary>
        /// Adds the other counts to this result's counts. If the most common zip changes, region
        /// names and tokens are cleared, e.g. {10:3, 11:1} plus {11:4} moves the top zip from 10 to
        /// 11.
        /// </summary>
        private void MergeZipCounts(Dictionary<uint, int> otherCounts)
        {
            if (crossStreet == null)
            {
                return;
            }
            Dictionary<uint, int> counts = zipCounts;
            uint previousZip = GetMostCommonZip(null);
            foreach (uint current in otherCounts.Keys)
            {
                if (counts.ContainsKey(current))
                {
                    counts[current] += otherCounts[current];
                }
                else
                {
                    counts[current] = otherCounts[current];
                }
            }
            uint currentZip = GetMostCommonZip(null);
            if (previousZip != currentZip)
            {
                RegionNames = null;
                RegionTokens = null;
            }
        }
        /// <summary>
        /// Called for its side effect of filling numberZips.
        /// </summary>
        private void RefreshNumberZips()
        {
            FindNumberZip();
        }
        /// <summary>
        /// Needs a house number above zero; scans every segment, adds each zip found to numberZips
        /// and returns the last one found, or 0.
        /// </summary>
        private uint FindNumberZip()
        {
            uint result = 0u;
            if (StreetNumber > 0)
            {
                foreach (uint current in StreetOffsets)
                {
                    uint zip = GetZipForNumber(current);
                    if (zip != 0u)
                    {
                        result = zip;
                        numberZips.Add(zip);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Clears derived data and the sorted postcode cache before adding, then merges the zip's
        /// names, regions and postcode into the variation sets.
        /// </summary>
        private void AddZip(uint zip)
        {
            ResetDerivedData();
            Zips.Add(zip);
            sortedPostcodes = null;
            GBMarshalHelper.FakeZip zipData = GBMarshalHelper.ReadFakeZipCached(RepositoryId, (int)zip);
            AddZipNames(zipData);
        }
        /// <summary>
        /// Expects the variation arrays to exist with at least as many slots as the zip has names
        /// and regions; LoadZip sizes them from the first zip.
        /// </summary>
        private void AddZipNames(GBMarshalHelper.FakeZip zipData)
        {
            for (int i = 0; i < zipData.Names.Length; i++)
            {
                HouseNumberAndExtensionVariations[i].Add(zipData.Names[i]);
            }
            for (int j = 0; j < zipData.Regions.Length; j++)
            {
                RegionTokenVariations[j].Add(zipData.Regions[j]);
            }
            if (!string.IsNullOrEmpty(zipData.Postcode))
            {
                ZipPostcodes.Add(zipData.Postcode);
            }
        }

        /// <summary>
        /// Every value is collected, but the current value is overwritten only for the primary zip,
        /// so displayed values come from that zip while all variants stay known.
        /// </summary>
        internal override void FillZipData(uint zip, string[] values, ref string[] currentValues, ref Set<string>[] collectedValues)
        {
            uint primaryZip = GetPrimaryZip();
            for (int i = 0; i < currentValues.Length; i++)
            {
                collectedValues[i].Add(values[i]);
                if (values[i] != currentValues[i] && zip == primaryZip)
                {
                    currentValues[i] = values[i];
                }
            }
        }
        /// <summary>
        /// Sets HasPrimaryMatch only for the primary name; it is never cleared here.
        /// </summary>
        internal override void MarkPrimaryMatch(string name, bool isPrimary)
        {
            if (name == PrimaryName)
            {
                HasPrimaryMatch = true;
            }
        }
        internal override string FindBestName()
        {
            string result = null;
            // Name matching runs only for autocomplete results that have search names and flag bit
            // 1024 set; otherwise result stays null.
            if (NormalizedSearchNames != null 
                && ((uint)allowedMatches & 1024u) > 0u 
                && IsAutocomplete)
            {
                Set<string> keys = new Set<string>(NameCounts.Keys);
                int bestDistance = -1;
                string bestSearchName = null;
                string[] normalizedSearchNames = NormalizedSearchNames;
                for (int i = 0; i < normalizedSearchNames.Length; i++)
                {
                    string searchName = normalizedSearchNames[i];
                    foreach (string current in keys)
                    {
                        string candidate = NormalizedNames[current];
                        int distance = EditDistance2.EditDistance(searchName, candidate, 1, IgnoreCase);
                        // Negative distances mean no match; the strict comparison keeps the first
                        // pair found on ties.
                        if (distance >= 0 && (distance < bestDistance || bestDistance < 0))
                        {
                            bestDistance = distance;
                            result = current;
                            bestSearchName = searchName;
                        }
                    }
                }
                // The previous name-match tariff is removed, so at most one is ever present in
                // Tags.
                if (nameMatchTariff != null)
                {
                    Tags.Remove(nameMatchTariff);
                    nameMatchTariff = null;
                }
                if (bestDistance >= 0)
                {
                    SearchText = bestSearchName;
                    // The tariff goes onto a new copy of Tags, so a list shared with the query or
                    // other results is not changed.
                    Tags = new List<Tariff>(Tags);
                    nameMatchTariff = new Tariff(LinkEventKind.Finished, bestDistance);
                    Tags.Add(nameMatchTariff);
                }
            }
            MarkPrimaryMatch(result, true);
            return result;
        }

        internal override bool SupportsNameSearch
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Rebuilds postcode and variation sets from every zip, refreshing number zips first so
        /// LoadZip can recognize them. Without a loader it returns true; with one, the candidate
        /// built while loading is passed to it, and its result fills region tokens and names only
        /// when no zip set them.
        /// </summary>
        internal bool TryLoadZips(Func<MatchCandidate, AutocompleteIndex.MatchResult> indexLoader)
        {
            ZipPostcodes = new Set<string>();
            MatchCandidate candidate = null;
            bool isFirst = true;
            RefreshNumberZips();
            bool buildIndex = indexLoader != null;
            foreach (uint current in Zips)
            {
                LoadZip(current, isFirst, ref candidate, buildIndex);
                isFirst = false;
            }
            if (indexLoader == null)
            {
                return true;
            }
            // The candidate is created while loading the first zip, so a loader call expects Zips
            // to be non-empty.
            candidate.Prepare();
            AutocompleteIndex.MatchResult matchResult = indexLoader(candidate);
            if (matchResult != null && RegionNames == null)
            {
                RegionTokens = matchResult.Prefix;
                RegionNames = matchResult.Suffix;
            }
            return matchResult != null;
        }
        /// <summary>
        /// The first zip sizes the variation arrays and creates the index candidate; every zip adds
        /// its path and names.
        /// </summary>
        private void LoadZip(uint zip, bool isFirst, ref MatchCandidate candidate, bool buildIndex)
        {
            GBMarshalHelper.FakeZip zipData
                = GBMarshalHelper.ReadFakeZipCached(RepositoryId, (int)zip);
            if (isFirst)
            {
                HouseNumberAndExtensionVariations = new Set<string>[zipData.Names.Length];
                RegionTokenVariations = new Set<string>[zipData.Regions.Length];
                for (int i = 0; i < zipData.Names.Length; i++)
                {
                    HouseNumberAndExtensionVariations[i] = new Set<string>();
                }
                for (int j = 0; j < zipData.Regions.Length; j++)
                {
                    RegionTokenVariations[j] = new Set<string>();
                }
            }
            if (buildIndex)
            {
                if (isFirst)
                {
                    candidate = new MatchCandidate(zipData.Regions.Length, zipData.Names.Length, Country, 0);
                }
                candidate.AddPath(zipData.Regions, zipData.Names, zip);
            }
            AddZipNames(zipData);
            // A house-number zip always sets region names, tokens and the primary postcode;
            // without an index, the first zip fills region data when none is set.
            if (numberZips.Contains(zip) || (!buildIndex && RegionNames == null))
            {
                RegionNames = zipData.Names;
                RegionTokens = zipData.Regions;
                if (numberZips.Contains(zip))
                {
                    primaryPostcode = zipData.Postcode;
                }
            }
        }
        /// <summary>
        /// Returns a new set of the resolved zips plus the house-number zips.
        /// </summary>
        internal override Set<uint> GetAllZips()
        {
            Set<uint> zips = new Set<uint>(GetResolvedZips());
            zips.AddRange(numberZips);
            return zips;
        }
        internal LatLon GetLocation(int number)
        {
            LatLon secondLocation;
            return GetLocation(number, out secondLocation);
        }
        /// <summary>
        /// Returns the first segment in StreetOffsets order where the number can be placed, with
        /// its second point; both are Empty when none can. The lock on this instance covers the
        /// cache check and update.
        /// </summary>
        internal LatLon GetLocation(int number, out LatLon secondLocation)
        {
            LatLon result = LatLon.Empty;
            secondLocation = LatLon.Empty;
            lock (this)
            {
                if (number == cachedNumber 
                    && StreetOffsets.Count == cachedSegmentCount)
                {
                    secondLocation = cachedSecondLocation;
                    return cachedLocation;
                }
                // cachedNumber is set before the loop so GetPointAlongLink records the link index
                // of each try, leaving the hit's index for GetStreetLink.
                cachedNumber = number;
                FeatureInfo featureInfo = new FeatureInfo
                {
                    file = RepositoryId
                };
                foreach (uint current in StreetOffsets)
                {
                    featureInfo.offset = current;
                    LatLonPair point = GetPointAlongLink(featureInfo, number);
                    if (point.First.IsValid)
                    {
                        result = point.First;
                        secondLocation = point.Second;
                        break;
                    }
                }
                cachedLocation = result;
                cachedSecondLocation = secondLocation;
                cachedSegmentCount = StreetOffsets.Count;
                cachedFeature = featureInfo;
            }
            return result;
        }
        private LatLonPair GetPointAlongLink(int number, uint offset)
        {
            FeatureInfo featureInfo = new FeatureInfo
            {
                file = RepositoryId,
                offset = offset
            };
            return GetPointAlongLink(featureInfo, number);
        }
        /// <summary>
        /// For a positive number, refreshes the location cache if needed and builds the link from
        /// the cached feature and link index; otherwise falls back to the first street link. The
        /// nested lock in GetLocation works because monitor locks are re-entrant.
        /// </summary>
        internal StreetLink GetStreetLink(int number)
        {
            if (number > 0)
            {
                lock (this)
                {
                    if (number != cachedNumber 
                        || StreetOffsets.Count != cachedSegmentCount)
                    {
                        GetLocation(number);
                    }
                    if (cachedLinkIndex >= 0)
                    {
                        return LocalStreetLink.GetStreetLink(cachedFeature, (uint)cachedLinkIndex);
                    }
                }
            }
            return GetFirstStreetLink();
        }
        /// <summary>
        /// Records the link index only for the number currently cached, so lookups for other
        /// numbers, as from IsWorseDuplicate, leave it unchanged.
        /// </summary>
        internal override LatLonPair GetPointAlongLink(FeatureInfo featureInfo, int number)
        {
            int linkIndex;
            LatLonPair pointAlongLinkFromNumber = GBMarshalHelper.GetPointAlongLinkFromNumber(featureInfo, number, out linkIndex);
            if (number == cachedNumber)
            {
                cachedLinkIndex = linkIndex;
            }
            return pointAlongLinkFromNumber;
        }
        internal void SetPostcodes(string[] postcodes, bool replace)
        {
            // The postcode match is updated right after, so it reflects the new postcodes.
            SetQueryPostcodes(postcodes, replace);
            UpdatePostcodeMatch();
        }
        public override string ToString()
        {
            // Stays empty until region names are loaded.
            if (RegionNames == null)
            {
                return string.Empty;
            }
            return base.ToString();
        }
        /// <summary>
        /// Indexes the intersection by the cross street's points. If a nearby cross-street result
        /// already holds the mirrored intersection, that one is moved to the front and this one is
        /// reported as a duplicate with id 0, without being inserted.
        /// </summary>
        private int RegisterCrossStreet(RouteOptions.Intersection link, Set<string> primaryNames, Set<string> otherNames, out bool isDuplicate)
        {
            LinkFilter linkFilter = new LinkFilter();
            linkFilter.Link = link;
            if (crossStreetTree == null)
            {
                crossStreetTree = new RTree();
            }
            RTreeEntry entry = new RTreeEntry(linkFilter.Link.CrossStreetPoints, primaryNames, otherNames);
            IEnumerable<IRTreeItem> nearbyItems = crossStreetTree.Query(entry.SearchRect);
            bool merged = false;
            isDuplicate = false;
            foreach (IRTreeItem item in nearbyItems)
            {
                RTreeEntry nearbyEntry = item as RTreeEntry;
                string key = FormatCrossStreetKey(nearbyEntry.Id);
                CachedStreetData nearbyStreet = ResultsByName.ContainsKey(key) ? ResultsByName[key] as CachedStreetData : null;
                RouteOptions.Intersection reverseLink = null;
                if (nearbyStreet != null)
                {
                    // The mirror predicate is created once per call, on the first nearby result
                    // found.
                    if (linkFilter.LinkPredicate == null)
                    {
                        linkFilter.LinkPredicate = new Predicate<RouteOptions.Intersection>(linkFilter.MatchesLink);
                    }
                    reverseLink = nearbyStreet.CrossStreet.FindIntersection(linkFilter.LinkPredicate);
                }
                if (reverseLink != null)
                {
                    nearbyStreet.CrossStreet.MoveIntersectionToFront(reverseLink);
                    isDuplicate = true;
                    return 0;
                }
                // Otherwise the first nearby entry whose name sets overlap lends its id; with
                // none, a new id comes from the shared counter.
                if (entry.TryMerge(nearbyEntry))
                {
                    merged = true;
                    break;
                }
            }
            if (!merged)
            {
                entry.Id = nextCrossStreetId++;
            }
            crossStreetTree.Insert(entry);
            return entry.Id;
        }
        private string GetZipPostcode(uint zip)
        {
            return GBMarshalHelper.ReadFakeZipCached(RepositoryId, (int)zip).Postcode;
        }
        /// <summary>
        /// Gives the segment the match recorded for its first street's offset, when there is one,
        /// and links it back to this result.
        /// </summary>
        private CachedStreetData ToSegment(StreetData streetData)
        {
            CachedStreetData segment = (CachedStreetData)streetData;
            if (matchesBySegment != null)
            {
                uint offset = segment.Streets[0].FeatureInfo.offset;
                if (matchesBySegment.ContainsKey(offset))
                {
                    segment.Match = matchesBySegment[offset];
                }
            }
            segment.Parent = this;
            return segment;
        }
    }
}
