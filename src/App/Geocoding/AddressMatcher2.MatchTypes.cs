/*
 * Defines the nested helper types the address matcher passes between its matching steps. QueryNode
 * wraps one query fragment with its substitution kind and extra data, and keeps its child group's
 * PendingNodes list in step with its Group property. MatchResult2 records how far a match reached;
 * ExtractSuffix rebuilds the matched text by walking back along its AddressRange chain of node
 * indices. LevelCounts is a tally of city, street, region and country counts: each Add returns a
 * new instance, or the same one when nothing changes. It converts to and from Tariff segments and
 * weights the counts with the same cost constants QueryNode.Priority uses. MatchOptions,
 * MatchContext and TokenSequence hold settings and word sequences, with copy and equality support.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Normalization;

namespace App.Geocoding
{
    internal partial class AddressMatcher2
    {
        internal partial class QueryNode
        {
            /// <summary>
            /// Copy.
            /// </summary>
            /// <param name="source"></param>
            public QueryNode(QueryNode source)
            {
                // Copies only these five members; Group, ParentNodeInfo and LevelMask are not
                // assigned here, and ExtraData ends up referring to the same object as the source.
                Query = source.Query;
                IsOriginalPath = source.IsOriginalPath;
                SubstituteType = source.SubstituteType;
                ExtraData = source.ExtraData;
                NodeIndex = source.NodeIndex;
            }

            /// <summary>
            /// Tests whether the node's LevelMask shares any bit with the profile's mask for this
            /// region template; for example, a LevelMask of 0b0110 and a region mask of 0b0100 give
            /// 4, so the result is true.
            /// </summary>
            internal bool IsLevelSet(int regionTemplateIndex)
            {
                UInt16 regionMask = NormalizationProfile.GetRegionLevelMask(regionTemplateIndex);
                return (LevelMask & regionMask) > 0;
            }

            public String Query
            {
                get
                {
                    return query;
                }
                set
                {
                    query = value;
                }
            }

            public int NodeIndex
            {
                get
                {
                    return nodeIndex;
                }
                set
                {
                    nodeIndex = value;
                }
            }

            /// <summary>
            /// The setter keeps membership in step: the node leaves the old group's PendingNodes
            /// before joining the new one's, and assigning null only detaches it.
            /// </summary>
            public NodeGroup Group
            {
                get
                {
                    return childGroup;
                }
                set
                {
                    // Reassigning the current group does nothing, so the node is neither removed
                    // from nor re-added to PendingNodes.
                    if(childGroup == value)
                        return;
                    if(childGroup != null)
                        childGroup.PendingNodes.Remove(this);

                    if(value != null)
                        value.PendingNodes.Add(this);

                    childGroup = value;
                }
            }

            /// <summary>
            /// Unlike Group, this setter only stores the value and never touches any PendingNodes
            /// list.
            /// </summary>
            public NodeGroup ParentNodeInfo
            {
                get
                {
                    return parentGroup;
                }
                set
                {
                    parentGroup = value;
                }
            }

            public Boolean IsOriginalPath
            {
                get
                {
                    return isOriginalPath;
                }
                set
                {
                    isOriginalPath = value;
                }
            }

            /// <summary>
            /// The first matching flag wins: abbreviation, then marker data, then postcode,
            /// otherwise 0. A node that is both an abbreviation and has a postcode gets
            /// MaxCandidateCost only. Each constant equals the weight LevelCounts gives to the
            /// count that LevelCounts.Add(QueryNode) increments for that flag.
            /// </summary>
            public int Priority
            {
                get
                {
                    if(IsAbbreviation)
                        return MaxCandidateCost;
                    else if(HasMarkerData)
                        return PenaltyThreshold;
                    else if(HasPostcode)
                        return WordCostLimit;
                    return 0;
                }
            }

            public SubstituteKind SubstituteType
            {
                get
                {
                    return substituteKind;
                }
                set
                {
                    substituteKind = value;
                }
            }

            public object ExtraData
            {
                get
                {
                    return extra;
                }
                set
                {
                    extra = value;
                }
            }

            /// <summary>
            /// Query must not be null, since its Length is read first. The node is blank when the
            /// text is empty, a substitute kind is set, and either none of the
            /// RegionsUpToIncludingNamedRegion bits are set or there is no extra data.
            /// </summary>
            public Boolean IsBlankQuery
            {
                get
                {
                    return (Query.Length == 0 && SubstituteType != SubstituteKind.None
                        && ((SubstituteType & SubstituteKind.RegionsUpToIncludingNamedRegion) == 0 || ExtraData == null));
                }
            }

            /// <summary>
            /// True when SubstituteType shares any bit with NamedRegionUpToIncludingNamedRegionOf.
            /// </summary>
            public Boolean IsAbbreviation
            {
                get
                {
                    return ((int)SubstituteType & (int)SubstituteKind.NamedRegionUpToIncludingNamedRegionOf) > 0;
                }
            }

            /// <summary>
            /// Marker data means ExtraData holds an AutocompleteQuery.ExclusionMatch; any other
            /// object counts as no marker.
            /// </summary>
            public Boolean HasMarkerData
            {
                get
                {
                    if(ExtraData == null)
                        return false;
                    return (ExtraData is AutocompleteQuery.ExclusionMatch);
                }
            }
        }

        /// <summary>
        /// Pairs a match state with an offset; the state is passed by ref but stored in the
        /// Position field.
        /// </summary>
        internal class CursorPosition
        {
            public MatchState2 Position;
            public int Offset;

            public CursorPosition(ref MatchState2 position, int offset)
            {
                Position = position;
                Offset = offset;
            }
        }

        /// <summary>
        /// One result of a matching step: the state reached, the chain of node indices it used
        /// (StartNode), its level counts and its edit-distance score.
        /// </summary>
        internal class MatchResult2
        {
            public MatchState2 Position;
            public LevelCounts Levels;
            public AddressRange StartNode;
            public int MatchedCount;
            public global::App.Geocoding.AddressRange Rules;
            public AddressPart Part;
            public bool IsFinal;
            public bool IsPrefix;
            public bool IsReversed;
            public MatchFlags Level;
            public EditDistance2.EditDistanceResult Score;

            /// <summary>
            /// Copies every field through the main constructor; Levels, StartNode and Rules still
            /// refer to the same objects as the source.
            /// </summary>
            public MatchResult2(MatchResult2 source)
                : this(source.Position, source.Levels, source.Score, source.StartNode, source.MatchedCount,
                       source.IsFinal, source.IsPrefix, source.Rules, source.Part, source.IsReversed, source.Level)
            {
            }

            public MatchResult2(MatchState2 position, LevelCounts levels, EditDistance2.EditDistanceResult score,
                AddressRange startNode, int matchedCount, bool isFinal, bool isPrefix,
                global::App.Geocoding.AddressRange rules, AddressPart part, bool isReversed, MatchFlags level)
            {
                Position = position;
                Levels = levels;
                Score = score;
                StartNode = startNode;
                MatchedCount = matchedCount;
                IsFinal = isFinal;
                IsPrefix = isPrefix;
                Rules = rules;
                Part = part;
                IsReversed = isReversed;
                Level = level;
            }

            public bool HasMatches
            {
                get
                {
                    return MatchedCount > 0;
                }
            }

            /// <summary>
            /// True only for prefix results whose score distance is negative.
            /// </summary>
            public bool IsPrefixMismatch
            {
                get
                {
                    return IsPrefix && Score.Distance < 0;
                }
            }

            /// <summary>
            /// Builds the last length characters of text between state.Position and this result's
            /// Position. It prepends each node's Query from the StartNode chain, with the parent
            /// group's text in between while more is needed. It stops at the chain end, at the
            /// state's node or once long enough, trimming from the left. Example: with length 5,
            /// the nodes "St" then "Main" and a group text " ", the suffix grows "St", " St", "Main
            /// St", then trims to "in St". A length of zero or less returns an empty string.
            /// </summary>
            public string ExtractSuffix(AddressMatcher2 matcher, MatchState2 state)
            {
                int length = Position.Position - state.Position;
                string suffix = string.Empty;
                AddressRange range = StartNode;
                bool reachedState = false;
                while(suffix.Length < length && range != null && !reachedState)
                {
                    QueryNode node = matcher.Nodes[range.Index];
                    range = range.Previous;
                    suffix = node.Query + suffix;
                    // The check runs after stepping back, so when state.HasPrefix is set the node
                    // at state.NodeIndex3 is never added, and no separator follows the last node
                    // added.
                    reachedState = range == null || (range.Index == state.NodeIndex3 && state.HasPrefix);
                    if(suffix.Length < length && !reachedState)
                        suffix = node.ParentNodeInfo.ToString() + suffix;
                    if(suffix.Length > length)
                        suffix = suffix.Substring(suffix.Length - length);
                }
                return suffix;
            }
        }

        /// <summary>
        /// Counts of matched levels; the fields are readonly, so every change yields a new instance
        /// or returns this one.
        /// </summary>
        internal class LevelCounts
        {
            public readonly int CityCount;
            public readonly int StreetCount;
            public readonly int RegionCount;
            public readonly int CountryCount;

            private static LevelCounts empty = new LevelCounts(0, 0, 0, 0);

            public LevelCounts(int cityCount, int streetCount, int regionCount, int countryCount)
            {
                CityCount = cityCount;
                StreetCount = streetCount;
                RegionCount = regionCount;
                CountryCount = countryCount;
            }

            /// <summary>
            /// Maps Resumed to streets, Paused to cities, Cancelled to regions and Failed to
            /// countries, summing Units; segments of any other mode are ignored.
            /// </summary>
            public LevelCounts(IEnumerable<Tariff> segments)
            {
                CityCount = 0;
                StreetCount = 0;
                RegionCount = 0;
                CountryCount = 0;
                foreach(Tariff segment in segments)
                {
                    if(segment.Mode == LinkEventKind.Resumed)
                        StreetCount += segment.Units;
                    else if(segment.Mode == LinkEventKind.Paused)
                        CityCount += segment.Units;
                    else if(segment.Mode == LinkEventKind.Cancelled)
                        RegionCount += segment.Units;
                    else if(segment.Mode == LinkEventKind.Failed)
                        CountryCount += segment.Units;
                }
            }

            public static LevelCounts Empty
            {
                get
                {
                    return empty;
                }
            }

            /// <summary>
            /// Weighted sum; for example, one city and two streets give MaxTotalCost + 2 *
            /// MaxCandidateCost.
            /// </summary>
            public int Weight
            {
                get
                {
                    return CityCount * MaxTotalCost
                        + StreetCount * MaxCandidateCost
                        + RegionCount * PenaltyThreshold
                        + CountryCount * WordCostLimit;
                }
            }

            public bool IsEmpty
            {
                get
                {
                    return CityCount == 0 && StreetCount == 0 && RegionCount == 0 && CountryCount == 0;
                }
            }

            /// <summary>
            /// Returns this same instance when the other tally is empty, so no object is allocated
            /// in that case.
            /// </summary>
            public LevelCounts Add(LevelCounts other)
            {
                if(other.IsEmpty)
                    return this;
                int cities = CityCount + other.CityCount;
                int streets = StreetCount + other.StreetCount;
                int regions = RegionCount + other.RegionCount;
                int countries = CountryCount + other.CountryCount;
                return new LevelCounts(cities, streets, regions, countries);
            }

            public LevelCounts Add(int cities, int streets, int regions, int countries)
            {
                if(cities == 0 && streets == 0 && regions == 0 && countries == 0)
                    return this;
                return new LevelCounts(CityCount + cities, StreetCount + streets, RegionCount + regions, CountryCount + countries);
            }

            /// <summary>
            /// Abbreviations count as streets, marker data as regions and postcodes as countries;
            /// cities are never added here. Unlike Priority, a node with several flags adds to each
            /// count.
            /// </summary>
            public LevelCounts Add(QueryNode node)
            {
                return Add(0, node.IsAbbreviation ? 1 : 0, node.HasMarkerData ? 1 : 0, node.HasPostcode ? 1 : 0);
            }

            public LevelCounts AddRegion(int regions)
            {
                if(regions == 0)
                    return this;
                return new LevelCounts(CityCount, StreetCount, RegionCount + regions, CountryCount);
            }

            public LevelCounts AddCity(int cities)
            {
                if(cities == 0)
                    return this;
                return new LevelCounts(CityCount + cities, StreetCount, RegionCount, CountryCount);
            }

            public LevelCounts AddStreet(int streets)
            {
                if(streets == 0)
                    return this;
                return new LevelCounts(CityCount, StreetCount + streets, RegionCount, CountryCount);
            }

            /// <summary>
            /// Emits streets, regions, then countries, each tagged with the given level. CityCount
            /// has no segment here, so rebuilding with the segment constructor restores only the
            /// other three counts.
            /// </summary>
            public List<Tariff> ToSegments(int level = 8)
            {
                List<Tariff> segments = new List<Tariff>();
                if(StreetCount > 0)
                    segments.Add(new Tariff(level, LinkEventKind.Resumed, StreetCount));
                if(RegionCount > 0)
                    segments.Add(new Tariff(level, LinkEventKind.Cancelled, RegionCount));
                if(CountryCount > 0)
                    segments.Add(new Tariff(level, LinkEventKind.Failed, CountryCount));
                return segments;
            }
        }

        /// <summary>
        /// Plain holder for a match state, its option ranges and level counts.
        /// </summary>
        internal class MatchResult
        {
            public MatchState2 Position;
            public global::App.Geocoding.AddressRange Options;
            public LevelCounts Levels;
        }

        /// <summary>
        /// Singly linked list of node indices, head first; ExtractSuffix walks it backwards through
        /// Previous.
        /// </summary>
        internal class AddressRange
        {
            public AddressRange Previous;
            public int Index;

            public AddressRange(int index, AddressRange previous)
            {
                Index = index;
                Previous = previous;
            }

            /// <summary>
            /// Returns previous unchanged when it is null or its head already has this index, so
            /// repeated indices collapse. For example, Prepend(3, 3→1) gives 3→1 and Prepend(4,
            /// 3→1) gives 4→3→1. Prepend(5, null) returns null, so a list must start with the
            /// constructor.
            /// </summary>
            public static AddressRange Prepend(int index, AddressRange previous)
            {
                if(previous == null || index == previous.Index)
                    return previous;
                return new AddressRange(index, previous);
            }
        }

        internal class MatchOptions
        {
            public int Precision;
            public bool AllowAbbreviations;
            public bool KeepCase;
            public bool IncludeRegion;
            public bool IncludePostcode;
            public bool UseSpaces;
            public bool StripPunctuation;
            public bool FuzzyMatch;
            public bool Reverse;
            public int? MaxResults;
            public AddressFormatFlags AddressFormat = AddressFormatFlags.StreetNumFirst;

            /// <summary>
            /// Shallow clone; the bool, int and int? fields are values, so changing them on the
            /// copy leaves the original unchanged.
            /// </summary>
            public MatchOptions Copy()
            {
                return (MatchOptions)MemberwiseClone();
            }
        }

        /// <summary>
        /// LevelMask starts with all 16 bits set, so an AND with any nonzero mask is nonzero until
        /// a caller narrows it.
        /// </summary>
        internal class MatchContext
        {
            public NormalizationProfile.ComponentPosition Profile;
            public bool IsCaseSensitive;
            public object Tag;
            public ushort LevelMask = ushort.MaxValue;
            public SubstituteKind DefaultSubstitute = SubstituteKind.Default3;
        }

        /// <summary>
        /// Equality compares Words only; Tokens plays no part.
        /// </summary>
        internal class TokenSequence
        {
            public List<Tariff> Tokens;
            public string[] Words;

            public override bool Equals(object obj)
            {
                TokenSequence other = obj as TokenSequence;
                if(other == null)
                    return false;
                return Zennetia.GeoBase.ArrayUtils.Equals<string>(Words, other.Words);
            }

            /// <summary>
            /// Words must not be null. Summing the word hashes ignores order, so the same words in
            /// a different order give the same hash.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 0;
                foreach(string word in Words)
                    hash += word.GetHashCode();
                return hash;
            }
        }
    }
}
