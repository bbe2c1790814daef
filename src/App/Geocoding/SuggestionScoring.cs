/*
 * Computes a confidence value for each autocomplete geocoder suggestion and orders suggestions by
 * it. ScoreSuggestion picks one of three scorer lists built in the static constructor (mile
 * marker, post code or default), adds up each scorer's weighted score, and divides by that list's
 * precomputed total of maximum points. Each nested MatchScorer returns a raw score, and
 * WeightedScore multiplies it by the scorer's MaximumScore. ApplyConfidence scores only
 * suggestions whose Confidence is still zero. SortSuggestions and FindInsertIndex both order by
 * descending confidence with an ordinal suffix tie-break, through a comparison delegate that is
 * created once and then cached.
 */
using System;
using System.Collections.Generic;

using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Normalization;

namespace App.Geocoding
{
    /// <summary>
    /// Calculates and sets the <see cref="AutocompleteGeocoderSuggestion.Confidence"/> of <see cref="AutocompleteGeocoderSuggestion"/>(s).
    /// </summary>
    internal class SuggestionScoring
    {
        #region Normalization constants

        public const double ZeroScore = 0.0;

        /// <summary>
        /// Applied after the earned points are divided by the list's maximum total, so with 1.0 a
        /// suggestion that earns every scorer's full points gets confidence 1.
        /// </summary>
        private const double ConfidenceScale = 1.0;

        /// <summary>
        /// Point budgets handed to the scorers as MaximumScore. A scorer's raw score is multiplied
        /// by its budget, so these values set how much each criterion counts against the others in
        /// the same list.
        /// </summary>
        internal const int NameMaxScore = 90;
        internal const int DistanceMaxScore = 50;
        internal const int StreetMaxScore = 50;
        internal const int RegionMaxScore = 25;
        internal const int HierarchyMaxScore = 50;
        internal const int BoundingBoxMaxScore = 25;
        internal const int PostCodeMaxScore = 30;
        internal const int PostCodeQueryMaxScore = 70;
        #endregion

        /// <summary>
        /// Shared by every call and filled once by the static constructor. Nothing in this class
        /// changes them afterwards.
        /// </summary>
        private static readonly List<MatchScorer> DefaultScorers = new List<MatchScorer>();
        private static readonly List<MatchScorer> MileMarkerScorers = new List<MatchScorer>();
        private static readonly List<MatchScorer> PostCodeScorers = new List<MatchScorer>();
        /// <summary>
        /// Each holds the sum of MaximumScore over the matching list and serves as the divisor in
        /// ScoreSuggestion.
        /// </summary>
        private static readonly double DefaultMaxTotal;
        private static readonly double MileMarkerMaxTotal;
        private static readonly double PostCodeMaxTotal;

        /// <summary>
        /// Each list is filled before its total is summed. A scorer added after the summing loop
        /// would earn points that the divisor never counts.
        /// </summary>
        static SuggestionScoring()
        {
            // The default list's budgets add up to 90+50+50+25+50+25+30+70 = 390. The hierarchy
            // scorer gets RegionMaxScore and the region match scorer gets HierarchyMaxScore.
            DefaultScorers.Add(new NameMatchScorer { MaximumScore = NameMaxScore });
            DefaultScorers.Add(new DistanceScorer { MaximumScore = DistanceMaxScore });
            DefaultScorers.Add(new StreetMatchScorer { MaximumScore = StreetMaxScore });
            DefaultScorers.Add(new RegionHierarchyScorer { MaximumScore = RegionMaxScore });
            DefaultScorers.Add(new RegionMatchScorer { MaximumScore = HierarchyMaxScore });
            DefaultScorers.Add(new BoundingBoxScorer { MaximumScore = BoundingBoxMaxScore });
            DefaultScorers.Add(new PostCodeMatchScorer { MaximumScore = PostCodeMaxScore });
            DefaultScorers.Add(new PostCodeQueryScorer { MaximumScore = PostCodeQueryMaxScore });

            DefaultMaxTotal = 0.0;
            foreach (MatchScorer scorer in DefaultScorers)
            {
                DefaultMaxTotal += scorer.MaximumScore;
            }

            // The mile marker list uses the distance budget for both of its scorers, which gives a
            // total of 100.
            MileMarkerScorers.Add(new MileMarkerScorer { MaximumScore = DistanceMaxScore });
            MileMarkerScorers.Add(new DistanceScorer { MaximumScore = DistanceMaxScore });

            MileMarkerMaxTotal = 0;
            foreach (MatchScorer scorer in MileMarkerScorers)
            {
                MileMarkerMaxTotal += scorer.MaximumScore;
            }

            // The post code list drops the name, region, hierarchy and bounding box scorers, which
            // gives a total of 50+50+30+70 = 200.
            PostCodeScorers.Add(new DistanceScorer { MaximumScore = DistanceMaxScore });
            PostCodeScorers.Add(new StreetMatchScorer { MaximumScore = StreetMaxScore });
            PostCodeScorers.Add(new PostCodeMatchScorer { MaximumScore = PostCodeMaxScore });
            PostCodeScorers.Add(new PostCodeQueryScorer { MaximumScore = PostCodeQueryMaxScore });

            PostCodeMaxTotal = 0.0;
            foreach (MatchScorer scorer in PostCodeScorers)
            {
                PostCodeMaxTotal += scorer.MaximumScore;
            }
        }

        /// <summary>
        /// Sorts the suggestions by descending confidence.
        /// </summary>
        /// <param name="suggestions">The suggestions to sort.</param>
        public static List<AutocompleteGeocoderSuggestion> SortSuggestions(IEnumerable<AutocompleteGeocoderSuggestion> suggestions)
        {
            // stable sort is used.  The previous order is preserved if there is a tie.
            return ArrayUtils.StableSort(suggestions, ConfidenceComparison);
        }

        /// <summary>
        /// Sorts the specified suggestion into the suggestions list.
        /// </summary>
        /// <param name="suggestion">The suggestion to sort into the suggestions list.</param>
        /// <param name="suggestions">The suggestion list.</param>
        /// <returns>The index at which the suggestion belongs.</returns>
        public static int FindInsertIndex(AutocompleteGeocoderSuggestion suggestion, List<AutocompleteGeocoderSuggestion> suggestions)
        {
            // List.BinarySearch needs an IComparer, so the cached Comparison delegate is wrapped.
            // The list must already be sorted by this same comparison (descending confidence, then
            // suffix), or the search result means nothing.
            IComparer<AutocompleteGeocoderSuggestion> comparer = new DelegateComparer(ConfidenceComparison);

            // Find the index of the new suggestion
            int index = suggestions.BinarySearch(suggestion, comparer);

            // A negative result is the bitwise complement of the position of the first entry that
            // sorts after the suggestion. The postfix increment is overwritten by the assignment,
            // so a return of -3 gives 2.
            if (index < 0)
            {
                // The insertion place is the bitwise complement of the returned index
                index = ~index++;
            }
            else // Place it after the entries that compare equal.
            {
                // BinarySearch may land on any of several equal entries. The loop steps past it
                // and keeps going while neighbours compare equal (same confidence and same
                // normalised suffix), so the new suggestion goes after all ties, as a stable sort
                // would place it. For example, with [0.9, 0.7, 0.7, 0.5] and a hit at 1, the index
                // moves to 2, then to 3, and stops before 0.5.
                index++;

                while (index < suggestions.Count &&
                    comparer.Compare(suggestions[index - 1], suggestions[index]) == 0)
                {
                    index++;
                }
            }

            // The result can equal suggestions.Count, which means the suggestion belongs at the
            // end.
            return index;
        }

        /// <summary>
        /// Builds the delegate from SortCache.Instance on first use and stores it in a static
        /// field, so later sorts and insert searches reuse the same delegate.
        /// </summary>
        private static Comparison<AutocompleteGeocoderSuggestion> ConfidenceComparison
        {
            get
            {
                return SortCache.CachedComparison ?? (SortCache.CachedComparison =
                    SortCache.Instance.CompareByConfidence);
            }
        }

        /// <summary>
        /// Scores every suggestion that has no confidence yet.
        /// </summary>
        public static void ApplyConfidence(IEnumerable<AutocompleteGeocoderSuggestion> suggestions, AutocompleteQuery query, LatLon location)
        {
            // A Confidence of zero is treated as "not yet scored". A suggestion whose computed
            // score was exactly zero is scored again on each call. One with a nonzero confidence
            // keeps it, even if the query or location passed here differs.
            foreach (AutocompleteGeocoderSuggestion suggestion in suggestions)
            {
                if (suggestion.Confidence == 0)
                {
                    ScoreSuggestion(suggestion, query, location);
                }
            }
        }

        /// <summary>
        /// Calculates and sets the confidence of a single suggestion.
        /// </summary>
        public static void ScoreSuggestion(AutocompleteGeocoderSuggestion suggestion, AutocompleteQuery query, LatLon location)
        {
            // A mile marker takes precedence over the post code result type. Every other
            // suggestion, including region and street results, uses the default list.
            List<MatchScorer> scorers = suggestion.IsMileMarker
                ? MileMarkerScorers
                : suggestion.ResultType == AutocompleteGeocoder.ResultType.PostCode ? PostCodeScorers : DefaultScorers;

            // Must pick the total belonging to the same list as the scorers above. If the two
            // choices went out of step, the confidence would be normalised against the wrong
            // maximum.
            double maxTotal = suggestion.IsMileMarker
                ? MileMarkerMaxTotal
                : suggestion.ResultType == AutocompleteGeocoder.ResultType.PostCode ? PostCodeMaxTotal : DefaultMaxTotal;

            // Adding the scorers up does not depend on their order in the list. Each contributes
            // at most its own budget times its raw score.
            double total = 0.0;
            foreach (MatchScorer scorer in scorers)
            {
                double weighted = scorer.WeightedScore(suggestion, query, location);
                total += weighted;
            }

            // For example, a default-list suggestion that earns 312 of 390 points gets confidence
            // 0.8.
            suggestion.Confidence = total / maxTotal * ConfidenceScale;
        }

        #region Nested type: DelegateComparer
        
        /// <summary>
        /// Adapts a Comparison delegate to IComparer so that FindInsertIndex can pass it to
        /// List.BinarySearch.
        /// </summary>
        private class DelegateComparer : IComparer<AutocompleteGeocoderSuggestion>
        {
            private readonly Comparison<AutocompleteGeocoderSuggestion> comparison;

            public DelegateComparer(Comparison<AutocompleteGeocoderSuggestion> comparison)
            {
                this.comparison = comparison;
            }

            public int Compare(AutocompleteGeocoderSuggestion suggestion1, AutocompleteGeocoderSuggestion suggestion2)
            {
                return comparison(suggestion1, suggestion2);
            }
        }

        #endregion

        /// <summary>
        /// A generalized interface for implementing a calculator.
        /// This calculator asigns a score from 0 - 1 to a given suggestion.
        /// The closer to 1 the better the suggestion is.
        /// </summary>
        internal abstract class MatchScorer
        {
            /// <summary>
            /// The maximum amount of points to multiply the score by.
            /// </summary>
            public int MaximumScore { get; set; }

            /// <summary>
            /// Calculates the unweighted score of the suggestion.
            /// </summary>
            public abstract double Score(AutocompleteGeocoderSuggestion suggestion,
                AutocompleteQuery query, LatLon location);

            /// <summary>
            /// Returns the score times the <see cref="MaximumScore"/>
            /// </summary>
            public double WeightedScore(AutocompleteGeocoderSuggestion suggestion,
                AutocompleteQuery query, LatLon location)
            {
                // For example, a raw score of 0.8 from a scorer with a budget of 90 contributes 72
                // points.
                return Score(suggestion, query,
                    location) * MaximumScore;
            }
        }

        #region Nested type: NameMatchScorer

        /// <summary>
        /// Region results always get 1. Other results get 1 when StreetNumberFull is set and 0.95
        /// when the name carries a street number. When no street number is known at all, they get
        /// 0.9 with a known location or 0.8 without one. They get 0 when the street data has a
        /// number that the name check did not confirm.
        /// </summary>
        internal class NameMatchScorer : MatchScorer
        {
            private const double WholeWordMatchFactor = 1;

            /// <summary>
            /// This score for a suggestion which involves street number matching
            /// </summary>
            private const double StreetNumberMatchScore = 1;

            /// <summary>
            /// This score for a suggestion whose name contains a possible street number
            /// </summary>
            private const double NameNumberMatchScore = 0.95;

            /// <summary>
            /// This score for an invalid suggestion
            /// </summary>
            const double InvalidScore = 0.0;

            /// <summary>
            /// This score for a potential suggestion
            /// </summary>
            const double PotentialScore = 0.9;

            /// <summary>
            /// Score for a potential suggestion when no location is known
            /// </summary>
            const double DefaultScore = 0.8;

            public override double Score(AutocompleteGeocoderSuggestion suggestion,
                                                     AutocompleteQuery query,
                                                     LatLon location)
            {
                // With a query graph, the name counts as carrying a number only when the street
                // data has none and one of the query's possible street numbers occurs anywhere in
                // the name. So with a graph, street data that does have a number and no
                // StreetNumberFull always falls through to 0.
                bool hasQueryGraph = query.QueryGraph != null;

                // Stays null when the suggestion has no street data, which sends it toward the
                // default or potential score below.
                string streetNumber = suggestion.StreetData != null
                    ? suggestion.StreetData.Locality.StreetNumber
                    : null;

                bool nameHasStreetNumber;
                if (hasQueryGraph)
                {
                    nameHasStreetNumber =
                        streetNumber == null &&
                        query.PossibleStreetNumbers.Count > 0 &&
                        query.PossibleStreetNumbers.Exists(match =>
                                                                         suggestion.Name.IndexOf(match.SubStreet.StreetNumber,
                                                                                                        StringComparison.Ordinal) >= 0);
                }
                else
                {
                    // Without a query graph, the street data's own number must appear at the very
                    // start of the name, compared ordinally and case-sensitively.
                    nameHasStreetNumber = streetNumber != null
                        && suggestion.Name.StartsWith(streetNumber, StringComparison.Ordinal);
                }

                if (suggestion.ResultType != AutocompleteGeocoder.ResultType.Region)
                {
                    if (suggestion.StreetNumberFull == null)
                    {
                        if (!nameHasStreetNumber)
                        {
                            if (streetNumber == null)
                            {
                                // This is the default score for potential suggestions
                                return location == LatLon.Empty ? DefaultScore
                                                                                         : PotentialScore;
                            }
                            return InvalidScore;
                        }
                        return NameNumberMatchScore;
                    }
                    return StreetNumberMatchScore;
                }
                return StreetNumberMatchScore;
            }
        }

        #endregion

        #region Nested type: DistanceScorer

        /// <summary>
        /// Measures closeness between the suggestion and the caller's location. It uses the
        /// suggestion's point, or the centre of its bounding box when the point is empty. If both
        /// are missing, LatLon.Empty is passed on as the centre.
        /// </summary>
        internal class DistanceScorer : MatchScorer
        {
            public override double Score(AutocompleteGeocoderSuggestion suggestion,
                                                     AutocompleteQuery query,
                                                     LatLon location)
            {
                LatLon distanceCenter = suggestion.Location;
                if (distanceCenter == LatLon.Empty && suggestion.BoundingBox != null)
                {
                    distanceCenter = suggestion.BoundingBox.Center;
                }

                const double regionScale = 0.15;
                const double streetScale = 0.25;

                // Street results use the 0.25 scale. Every other result type, including post codes
                // and regions, uses 0.15. The scale is passed unchanged to
                // MathUtil.GetDistanceDissipationScore.
                double scale = suggestion.ResultType == AutocompleteGeocoder.ResultType.Street
                    ? streetScale
                    : regionScale;

                return MathUtil.GetDistanceDissipationScore(distanceCenter, location, scale);
            }
        }

        #endregion

        #region Nested type: StreetMatchScorer

        /// <summary>
        /// Scores how closely the searched text matches the street name. It combines five error
        /// measures, each turned into 1/(n*0.25+1), into a weighted sum, then applies
        /// multiplicative penalties for split queries, suffixes alongside region tokens,
        /// cross-street traits and changed street data.
        /// </summary>
        internal class StreetMatchScorer : MatchScorer
        {
            /// <summary>
            /// Weight of the edit distance score.
            /// </summary>
            const double EditWeight = 0.6;

            /// <summary>
            /// Weight of the unmatched prefix score.
            /// </summary>
            const double PrefixWeight = 0.3;

            /// <summary>
            /// Weight of the region error score.
            /// </summary>
            const double RegionErrorWeight = 0.15;

            /// <summary>
            /// Weight of the first kind of query match error score.
            /// </summary>
            const double TypeOneErrorWeight = 0.1;

            /// <summary>
            /// Weight of the second kind of query match error score,
            /// also the penalty factor for split or suffixed matches.
            /// </summary>
            const double PenaltyFactor = 0.75;

            const double RegionMatchFactor = 0.25;

            const double CollatedFactor = 0.25;

            const double DictionaryFactor = 0.25;

            /// <summary>
            /// The amount by which we scale the effect which street number errors have on the confidence score.
            /// </summary>
            const int StreetNumberErrorScale = 3;

            const int SecondaryErrorScale = 3;

            /// <summary>
            /// Deductions from the intended confidence score under specified circumstances.
            /// </summary>
            const double NumberedDeduction = 0.05;
            const double UnmatchedDeduction = 0.1;
            const double AffixDeduction = 0.15;

            public override double Score(AutocompleteGeocoderSuggestion suggestion,
                                                     AutocompleteQuery query,
                                                     LatLon location)
            {
                // For a cross street, two comparisons are made and their distances, prefix lengths
                // and suffix lengths are added: the cross street's search text against its name,
                // and the street's search text against the collated name.
                CachedStreetData csd = suggestion.StreetData;
                EditResult sd1;

                if (csd != null && csd.CrossStreet != null)
                {
                    string rawQueryString = csd.CrossStreet.CrossStreetName.SearchText;
                    string rawResultString = suggestion.StreetData.SearchText;
                    string crossStreetName = csd.CrossStreetName;
                    string collatedName = csd.CollatedName;

                    EditResult sd1a =
                        ComputeEditResult(rawQueryString, crossStreetName);
                    EditResult sd2 = ComputeEditResult(rawResultString, collatedName);

                    sd1 = new EditResult
                            {
                                Distance = sd1a.Distance + sd2.Distance,
                                PrefixLength = sd1a.PrefixLength + sd2.PrefixLength,
                                SuffixLength = sd1a.SuffixLength + sd2.SuffixLength
                            };
                }
                else
                {
                    string searchedName = suggestion.SearchedName;
                    string name = suggestion.Name;

                    // Only when there is neither a full street number nor a query graph, the
                    // query's street number is put back onto the searched name. It goes on the
                    // side the format flags mark, and only if the suggestion name begins or ends
                    // with that number, so both compared strings carry it on the same side. For
                    // example, searched name "main st" with number "12" and name "12 main st"
                    // becomes "12 main st".
                    if (suggestion.StreetNumberFull == null && query.QueryGraph == null)
                    {
                        if ((query.FormatFlags &
                             AddressFormatFlags.StreetNumFirstFlagged) > 0 && // prefixMatched
                            query.StreetNumber != null &&
                            name.StartsWith(query.StreetNumber, StringComparison.Ordinal))
                        {
                            searchedName = query.StreetNumber + " " + searchedName;
                        }
                        else if ((query.FormatFlags &
                                  AddressFormatFlags.StreetNumLastFlagged) > 0 && // suffixMatched
                                 query.StreetNumber != null &&
                                 name.EndsWith(query.StreetNumber, StringComparison.Ordinal))
                        {
                            searchedName = searchedName + " " + query.StreetNumber;
                        }
                    }

                    sd1 = ComputeEditResult(searchedName, name);
                }

                const int streetNumberErrorScale = StreetNumberErrorScale;

                // Street number errors count three times their severity. For example, an edit
                // distance of 2 plus a severity of 1 gives 5 errors, and an editScore of
                // 1/(1.25+1) ≈ 0.444.
                int editErrors = sd1.Distance + GetStreetNumberErrorSeverity(suggestion, query) * streetNumberErrorScale;
                // The suffix length of the edit result is the fallback region error count when no
                // query graph or no match errors are available.
                int regionErrors = GetRegionErrorCount(suggestion, query, sd1.SuffixLength);

                // Each of these maps a count n to 1/(n*0.25+1): 0 gives 1, 4 gives 0.5 and 12
                // gives 0.25.
                double editScore = 1.0 / (editErrors * 0.25 + 1);
                double prefixScore = 1.0 / (sd1.PrefixLength * 0.25 + 1);
                double regionErrorScore = 1.0 / (regionErrors * 0.25 + 1);
                // Type one errors are the match error entries in Cancelled mode. A null or empty
                // error list counts as zero. The predicate is built once and cached in
                // PredicateCache.
                int typeOneErrors = !ArrayUtils.IsNullOrEmpty(suggestion.PrimaryQueryMatchErrors)
                    ? ArrayUtils.Count(suggestion.PrimaryQueryMatchErrors, PredicateCache.ErrorTypeOnePredicate ??
                                                                        (PredicateCache.ErrorTypeOnePredicate =
                            PredicateCache.Instance.IsErrorTypeOne))
                    : 0;

                double typeOneScore = 1.0 / (typeOneErrors * 0.25 + 1);
                // Type two errors are the match error entries in Failed mode, counted the same
                // way.
                int typeTwoErrors = !ArrayUtils.IsNullOrEmpty(suggestion.PrimaryQueryMatchErrors)
                    ? ArrayUtils.Count(suggestion.PrimaryQueryMatchErrors, PredicateCache.ErrorTypeTwoPredicate ??
                                                                        (PredicateCache.ErrorTypeTwoPredicate =
                            PredicateCache.Instance.IsErrorTypeTwo))
                    : 0;

                double typeTwoScore = 1.0 / (typeTwoErrors * 0.25 + 1);

                // Equal to the sum of the five weights, so subtracting it and adding 1 gives 1
                // when every component is 1. Each shortfall then lowers the score by its weight.
                // For example, an editScore of 0.5 with the others at 1 gives
                // 0.3+0.15+0.3+0.1+0.75-1.9+1 = 0.7.
                const double normalizing_constant = 1.9000000000000001;

                // Math.Max keeps the result from going negative. If every component were 0, the
                // sum would be -0.9, which becomes 0.
                double score =
                    Math.Max(0, editScore * EditWeight // 0.6
                              + regionErrorScore * RegionErrorWeight // 0.15
                              + prefixScore * PrefixWeight // 0.3
                              + typeOneScore * TypeOneErrorWeight // 0.1
                              + typeTwoScore * PenaltyFactor // 0.75
                              - normalizing_constant + 1 //1.9
                        );

                // A query that was split at a position greater than zero keeps only 75% of the
                // score, for example 0.7 becomes 0.525.
                if (suggestion.PrimaryQuerySplitLocation > 0)
                {
                    score *= PenaltyFactor;
                }

                // Unmatched text after the matched part, together with query tokens that matched
                // regions, costs another factor of 0.75. It stacks with the split penalty, for
                // example to 0.39375.
                if (sd1.SuffixLength > 0 &&
                    suggestion.RegionMatches.TokenIndices.Count > 0)
                {
                    score *= PenaltyFactor;
                }

                // The cross-street deductions and the changed-data deduction exclude each other. A
                // numbered cross street matched starting with a suffix gets both cross-street
                // factors: 0.95 * 0.85 = 0.8075.
                if (suggestion.StreetData != null)
                {
                    if (suggestion.StreetData.CrossStreet != null)
                    {
                        if (suggestion.StreetData.CrossStreet.IsNumbered)
                        {
                            score *= 1 - NumberedDeduction; // 0.95
                        }

                        // Relies on the order of RoadNameResult.MatchType values.
                        // StartingWithSuffix and every value declared after it take the affix
                        // deduction.
                        if (suggestion.StreetData.CrossStreet.MatchType >=
                            RoadNameResult.MatchType.StartingWithSuffix)
                        {
                            score *= 1 - AffixDeduction; // 0.85
                        }
                    }
                    else if (suggestion.StreetData.HasChanged)
                    {
                        score *= 1 - UnmatchedDeduction; // 0.9
                    }
                }

                return score;
            }

            /// <summary>
            /// Lowercases the query and applies basic normalisation to the result. When the query
            /// occurs inside the result, the text before and after it becomes the prefix and
            /// suffix, and the query is padded with them, so the edit distance is 0 and the
            /// mismatch is carried by the lengths instead. For example, query "main" in "main
            /// street" gives distance 0, prefix 0 and suffix 7.
            /// </summary>
            private EditResult ComputeEditResult(string query,
                                                                        string result)
            {
                query = query.ToLower();

                result =
                    AutocompleteGeocoder.NormalizeQueryString(result,
                                                              AutocompleteGeocoder.NormalizationLevel.Basic);

                string suffix = string.Empty;
                string prefix = string.Empty;

                int index =
                    result.IndexOf(query, StringComparison.Ordinal);

                // When the query does not occur in the result, the prefix and suffix stay empty,
                // and the full edit distance between the two strings measures the difference.
                if (index >= 0)
                {
                    suffix = result.Substring(index + query.Length);
                    prefix = result.Substring(0, index);
                    query = prefix + query + suffix;
                }

                // An empty query is found at index 0, so the whole result becomes the suffix and
                // the distance is 0.
                int distance = MathUtil.EditDistance(result, query);

                return new EditResult
                {
                    Distance = distance,
                    PrefixLength = prefix.Length,
                    SuffixLength = suffix.Length
                };
            }

            /// <summary>
            /// Counts the units of the exact query match errors, or returns the fallback count when there are none.
            /// </summary>
            private int GetRegionErrorCount(AutocompleteGeocoderSuggestion suggestion, AutocompleteQuery query, int fallbackCount)
            {
                // Only with a query graph and a non-empty error list does this add up the Units of
                // the entries in Started mode. In every other case the caller's fallback, the
                // suffix length, is returned unchanged.
                bool hasQueryGraph = query.QueryGraph != null;
                if (hasQueryGraph && !ArrayUtils.IsNullOrEmpty(suggestion.PrimaryQueryMatchErrors))
                {
                    return ArrayUtils.Aggregate(suggestion.PrimaryQueryMatchErrors.FindAll(PredicateCache.ExactErrorPredicate ??
                                 (PredicateCache.ExactErrorPredicate =
                                  PredicateCache.Instance.IsExactError))
                                                   .ConvertAll(PredicateCache.ErrorCountConverter ??
                                                               (PredicateCache.ErrorCountConverter =
                                                                PredicateCache.Instance.GetErrorCount)),
                                                   PredicateCache.AddFunction ?? (PredicateCache.AddFunction =
                        PredicateCache.Instance.AddCounts));
                }

                return fallbackCount;
            }

            /// <summary>
            /// Sums the severities of the street number errors of the query.
            /// </summary>
            private int GetStreetNumberErrorSeverity(AutocompleteGeocoderSuggestion suggestion, AutocompleteQuery query)
            {
                // Paused entries count their Units once and Finished entries count them three
                // times. For example, a Paused entry with 1 unit and a Finished entry with 2 units
                // give 1+6 = 7, which Score multiplies by 3 again to 21 edit errors. Without a
                // query graph or errors, this returns 0.
                bool hasQueryGraph = query.QueryGraph != null;
                if (hasQueryGraph && !ArrayUtils.IsNullOrEmpty(suggestion.PrimaryQueryMatchErrors))
                {
                    List<int> queryMatchErrors = suggestion.PrimaryQueryMatchErrors.FindAll(PredicateCache.SeverityPredicate ??
                                                                           (PredicateCache.SeverityPredicate =
                                                                            PredicateCache.Instance.IsSeverityError))
                                                            .ConvertAll(PredicateCache.SeverityConverter ??
                                                                        (PredicateCache.SeverityConverter =
                                                                         PredicateCache.Instance.GetSeverity));

                    return ArrayUtils.Aggregate(queryMatchErrors, PredicateCache.AddSeverityFunction ?? (PredicateCache.AddSeverityFunction =
                                                                                      PredicateCache.Instance.AddSeverities));
                }
                return 0;
            }

            /// <summary>
            /// Holds one comparison's edit distance and the lengths of the result text before and
            /// after the query. For cross streets, two of these are added field by field.
            /// </summary>
            private sealed class EditResult
            {
                public int Distance;
                public int PrefixLength;
                public int SuffixLength;
            }

            /// <summary>
            /// Supplies the filter, converter and summing delegates used above. Each static
            /// delegate field starts null and is filled from the single Instance on first use by
            /// the ?? expressions in Score and its helpers, so the same delegate is reused
            /// afterwards.
            /// </summary>
            [Serializable]
            private sealed class PredicateCache
            {
                public static readonly PredicateCache Instance = new PredicateCache();

                public static Predicate<Tariff> ErrorTypeOnePredicate;

                public static Predicate<Tariff> ErrorTypeTwoPredicate;

                public static Predicate<Tariff> ExactErrorPredicate;

                public static Converter<Tariff, int> ErrorCountConverter;

                public static Func<int, int, int> AddFunction;

                public static Predicate<Tariff> SeverityPredicate;

                public static Converter<Tariff, int> SeverityConverter;

                public static Func<int, int, int> AddSeverityFunction;

                /// <summary>
                /// Selects the Cancelled entries that Score counts as type one errors.
                /// </summary>
                public bool IsErrorTypeOne(Tariff error)
                {
                    return error.Mode == LinkEventKind.Cancelled;
                }

                /// <summary>
                /// Selects the Failed entries that Score counts as type two errors.
                /// </summary>
                public bool IsErrorTypeTwo(Tariff error)
                {
                    return error.Mode == LinkEventKind.Failed;
                }

                /// <summary>
                /// Selects the Started entries whose Units make up the region error count.
                /// </summary>
                public bool IsExactError(Tariff error)
                {
                    return error.Mode == LinkEventKind.Started;
                }

                public int GetErrorCount(Tariff error)
                {
                    return error.Units;
                }

                public int AddCounts(int first, int second)
                {
                    return first + second;
                }

                /// <summary>
                /// Paused and Finished entries both count toward the street number severity.
                /// </summary>
                public bool IsSeverityError(Tariff error)
                {
                    return error.Mode == LinkEventKind.Paused ||
                         error.Mode == LinkEventKind.Finished;
                }

                /// <summary>
                /// A Finished entry weighs three times its Units and a Paused one weighs its Units
                /// as they are.
                /// </summary>
                public int GetSeverity(Tariff error)
                {
                    return error.Units *
                            (error.Mode == LinkEventKind.Finished ? 3 : 1);
                }

                public int AddSeverities(int first, int second)
                {
                    return first + second;
                }
            }
        }

        #endregion

        #region Nested type: RegionMatchScorer

        /// <summary>
        /// Starts at 1 and subtracts 0.2 when some query tokens matched no region. Then, for each
        /// match with nonzero Units, it subtracts weight * tokenFactor * (1 - 1/(units+1)), and the
        /// result is floored at 0. With no region tokens at all, it returns 1.
        /// </summary>
        internal class RegionMatchScorer : MatchScorer
        {
            private const double PausedWeight = 0.7;

            private const double FinishedWeight = 0.9;

            private const double StartedWeight = 0.2;

            private const double ResumedWeight = 0.8;

            private const double InRepositoryWeight = 1;

            private const double CancelledWeight = 0.5;

            private const double FailedWeight = 0.75;

            /// <summary>
            /// Amount added to the units of a started match.
            /// </summary>
            private const int StartedUnitBonus = 5;

            /// <summary>
            /// Deduction when query tokens did not map to any region.
            /// </summary>
            private const double UnmatchedTokenPenalty = 0.2;

            public override double Score(AutocompleteGeocoderSuggestion suggestion,
                                                     AutocompleteQuery query,
                                                     LatLon location)
            {
                int tokenCount = suggestion.RegionMatches.TokenIndices.Count;
                if (tokenCount == 0)
                {
                    return 1;
                }

                // Region token indices are read as ascending here, so the last entry marks the
                // final region token. Only a Started match on that token keeps the Started weight.
                int lastTokenIndex = suggestion.RegionMatches.TokenIndices[tokenCount - 1];

                double score = 1;
                // If there are primary query tokens which did not map to any region
                if (suggestion.RegionMatches.HasUnmatchedTokens)
                {
                    score -= UnmatchedTokenPenalty; // 0.2
                }

                // Spreads the penalty over the tokens but caps the share at two thirds: one token
                // gives 2/3, two give 0.5 and three give 1/3.
                double tokenFactor = Math.Min(1.0 / tokenCount, 0.66666666666666663);

                foreach (Tariff match in suggestion.RegionMatches.Matches)
                {
                    if (match.Units == 0)
                    {
                        continue;
                    }

                    LinkEventKind mode = match.Mode;

                    // A Started match anywhere but on the last region token is scored as Paused,
                    // with weight 0.7 instead of 0.2 and no unit bonus.
                    if (mode == LinkEventKind.Started && match.Threshold != lastTokenIndex)
                    {
                        mode = LinkEventKind.Paused;
                    }

                    double weight;

                    switch (mode)
                    {
                        case LinkEventKind.Paused:
                            weight = PausedWeight; //0.7
                            break;

                        case LinkEventKind.Failed:
                            weight = FailedWeight; //0.75
                            break;

                        case LinkEventKind.Cancelled:
                            weight = CancelledWeight; //0.5
                            break;

                        case LinkEventKind.Finished:
                            weight = FinishedWeight; //0.9
                            break;

                        case LinkEventKind.Resumed:
                            weight = ResumedWeight; //0.8
                            break;

                        case LinkEventKind.Started:
                            weight = StartedWeight; //0.2
                            break;

                        // Any mode not listed in this switch subtracts nothing.
                        default:
                            weight = 0;
                            break;
                    }

                    int units = match.Units;
                    if (mode == LinkEventKind.Started)
                    {
                        // The bonus pushes (1 - 1/(units+1)) close to 1 for Started matches, but
                        // their low weight keeps the deduction small.
                        units += StartedUnitBonus;
                    }

                    // For example, with one token, a Paused match with 1 unit subtracts 0.7 * 2/3
                    // * 0.5 ≈ 0.233. A Started match on the last token with 1 unit (6 after the
                    // bonus) subtracts 0.2 * 2/3 * 6/7 ≈ 0.114.
                    score -= weight * tokenFactor * (1 - (1.0 / (units * 1 + 1)));
                }

                return Math.Max(0, score);
            }
        }

        #endregion

        #region Nested type: BoundingBoxScorer

        /// <summary>
        /// Region results at level 0 or below with a bounding box score by area when RegionSize is
        /// -2, and by RegionSize otherwise. Regions above level 0 score 0.6 if they have parent
        /// Regions entries and 0.9 if not. Every other case scores 0.7.
        /// </summary>
        internal class BoundingBoxScorer : MatchScorer
        {
            // Bounding box area from which the area score is at its maximum
            const double FullScoreArea = 0.1;

            const int SizeDivisor = 7;

            const double SubRegionScore = 0.6;
            const double TopRegionScore = 0.9;
            const double DefaultScore = 0.7;

            public override double Score(AutocompleteGeocoderSuggestion suggestion,
                                                     AutocompleteQuery query,
                                                     LatLon location)
            {
                if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region &&
                    suggestion.RegionLevel <= 0 && suggestion.BoundingBox != null)
                {
                    if (suggestion.RegionSize == -2)
                    {
                        return GetAreaScore(suggestion);
                    }
                    else
                    {
                        return GetRegionSizeScore(suggestion);
                    }
                }

                if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region &&
                    suggestion.RegionLevel > 0)
                {
                    return suggestion.Regions.Length != 0 ? SubRegionScore : TopRegionScore;
                }

                return DefaultScore;
            }

            private double GetRegionSizeScore(AutocompleteGeocoderSuggestion suggestion)
            {
                // Maps the size linearly: RegionSize 7 gives 1.0, 0 gives 0.125 and -1 gives 0.
                return (((double)suggestion.RegionSize) + 1) / 8.0;
            }

            private double GetAreaScore(AutocompleteGeocoderSuggestion suggestion)
            {
                double area = suggestion.BoundingBox.Width * suggestion.BoundingBox.Height;
                // Width times height of the box in its own units. The area reaches 1 at 0.1 or
                // more and falls off as a square root below that, so an area of 0.025 gives
                // sqrt(0.25) = 0.5.
                double score = Math.Sqrt(Math.Min(1.0, area / FullScoreArea));
                return score;
            }
        }

        #endregion

        #region Nested type: PostCodeMatchScorer

        /// <summary>
        /// Maps the suggestion's post code match kind to a fixed raw score, from 1.0 for an exact
        /// match down to 0.1 for a mismatch.
        /// </summary>
        internal class PostCodeMatchScorer : MatchScorer
        {
            const double ExactScore = 1.0;
            const double PartialScore = 0.8;
            const double PrefixScore = 0.65;
            const double NearbyScore = 0.5;
            const double RegionScore = 0.4;
            const double NoMatchScore = 0.2;
            const double MismatchScore = 0.1;
            const double ZeroMatchScore = 0;

            const double UnverifiedScore = 0.8;

            public override double Score(AutocompleteGeocoderSuggestion suggestion,
                                                     AutocompleteQuery query,
                                                     LatLon location)
            {
                return GetPostCodeMatchScore(suggestion.PostCodeMatchType);

            }

            public double GetPostCodeMatchScore(PostCodeMatchKind matchKind)
            {
                switch (matchKind)
                {
                    case PostCodeMatchKind.ExactMatch:
                        return ExactScore;

                    case PostCodeMatchKind.PartialMatch:
                        return PartialScore;

                    case PostCodeMatchKind.PrefixMatch:
                        return PrefixScore;

                    case PostCodeMatchKind.NearbyMatch:
                        return NearbyScore;

                    case PostCodeMatchKind.RegionMatch:
                        return RegionScore;

                    // An unset kind scores the same as an explicit no match.
                    case PostCodeMatchKind.NoMatch:
                    case PostCodeMatchKind.Unset:
                        return NoMatchScore;

                    case PostCodeMatchKind.Mismatch:
                        return MismatchScore;

                    // Unverified gets the same 0.8 as a partial match.
                    case PostCodeMatchKind.Unverified:
                        return PartialScore;
                }
                // Any kind not listed in the switch scores 0.
                return ZeroMatchScore;
            }
        }

        #endregion

        #region Nested type: PostCodeQueryScorer

        /// <summary>
        /// Scores only region results against the query's post code. Every other result type gets
        /// 1, as does a region match kind this switch does not handle.
        /// </summary>
        internal class PostCodeQueryScorer : MatchScorer
        {
            private const double PartialScore = 0.5;

            private const double MaxDistance = 20000;
            private const double DistanceWeight = 0.5;
            private const double PrefixScore = 0.3;
            private const double NearbyScore = 0.75;

            public override double Score(AutocompleteGeocoderSuggestion suggestion,
                                                     AutocompleteQuery query,
                                                     LatLon location)
            {
                if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region)
                {
                    // When the query carries no post code text, a region scores 1 if the post code
                    // query string is also empty, and 0.5 if it is not.
                    if (string.IsNullOrEmpty(suggestion.QueryPostCodeData.PostcodeText))
                    {
                        return string.IsNullOrEmpty(suggestion.QueryPostCodeData.Query)
                            ? 1.0
                            : PartialScore;
                    }

                    PostCodeMatchKind matchKind = suggestion.RegionMatches.PostCodeMatch;

                    switch (matchKind)
                    {
                        case PostCodeMatchKind.Unverified:
                            // The region is checked against the query's post code data in the
                            // current repository. A confirmed match gets full marks.
                            bool validPostCode = AutocompleteGeocoder.MatchesRegionSuggestion(suggestion.QueryPostCodeData,
                                                                                                 suggestion,
                                                                                                 query.CurrentRepository,
                                                                                                 true);
                            if (validPostCode)
                            {
                                return 1.0;
                            }
                            
                            // An unconfirmed post code with a known location scores by distance to
                            // the region's box against MaxDistance squared (400,000,000). For
                            // example, a distance of 100,000,000 gives closeness 0.75 and a score
                            // of 0.375. The result is floored at 0.
                            if (suggestion.QueryPostCodeData.Location != LatLon.Empty)
                            {
                                double distance = AutocompleteGeocoder.GetDistanceToBoundingBox(suggestion.BoundingBox,
                                                                                            suggestion.QueryPostCodeData
                                                                                                                       .
                                                                                                                       Location);
                                double closeness = 1 - (distance / (MaxDistance * MaxDistance));
                                return Math.Max(0, PartialScore * closeness);
                            }

                            // With no location but some query text, an unconfirmed region scores
                            // 0. With neither, the break falls through to 1.
                            if (!string.IsNullOrEmpty(suggestion.QueryPostCodeData.Query))
                            {
                                return 0;
                            }

                            break;

                        case PostCodeMatchKind.Unset:
                        case PostCodeMatchKind.PrefixMatch:
                            return PrefixScore; //0.3

                        case PostCodeMatchKind.NearbyMatch:
                            return NearbyScore; //0.75
                    }
                }
                return 1.0;
            }

        }

        #endregion

        #region Nested type: MileMarkerScorer

        /// <summary>
        /// Splits the primary query at its first comma. The name part is compared with the
        /// suggestion's name, and the rest is compared with the suggestion's suffix plus ", " plus
        /// its country text. Both comparisons ignore case, and the name counts for 75% of the
        /// score.
        /// </summary>
        internal class MileMarkerScorer : MatchScorer
        {
            const double NameWeight = 0.75;
            const double SuffixWeight = 0.25;

            public override double Score(AutocompleteGeocoderSuggestion suggestion,
                                                     AutocompleteQuery query,
                                                     LatLon location)
            {
                int commaIndex = query.PrimaryQuery.IndexOf(',');

                if (commaIndex < 0)
                {
                    commaIndex = query.PrimaryQuery.Length;
                }

                string namePart = query.PrimaryQuery.Substring(0, commaIndex).Trim();
                // The rest starts at the comma itself, so "Mile 12, NY" yields "Mile 12" and ",
                // NY".
                string suffixPart = query.PrimaryQuery.Substring(commaIndex).Trim();

                if (suffixPart.Length == 0)
                {
                    // With no comma in the query, the rest becomes ", " so that it still has a
                    // comma-separated shape to compare against.
                    suffixPart = ", ";
                }

                int editDistance = MathUtil.EditDistance(suggestion.Name.ToLower(), namePart.ToLower());

                string suggestionSuffix = suggestion.Suffix + ", " + CountryToString.ToString(suggestion.Country);
                int editDistance2 = MathUtil.EditDistance(suggestionSuffix.ToLower(), suffixPart.ToLower());

                // Both edit distances are scaled by 0.25. For example, name distance 0 and suffix
                // distance 4 give 0.75*1 + 0.25*0.5 = 0.875.
                double nameScore = 1 / (editDistance * SuffixWeight + 1.0);
                double suffixScore = 1 / (editDistance2 * SuffixWeight + 1.0);

                double score = nameScore * NameWeight + suffixScore * SuffixWeight;
                return score;
            }
        }
        #endregion

        #region Nested type: RegionHierarchyScorer

        /// <summary>Scores suggestions by the hierarchy levels of the regions the query matched.</summary>
        internal class RegionHierarchyScorer : MatchScorer
        {
            /// <summary>Weights of the region levels.</summary>
            private static readonly Dictionary<int, int> LevelWeights;

            /// <summary>Caches cumulative sums of the descending-sorted level weights.</summary>
            private static readonly Dictionary<int, Dictionary<int, List<int>>> CumulativeWeightsCache = new Dictionary<int, Dictionary<int, List<int>>>();

            /// <summary>Protects the cumulative weights cache.</summary>
            private static readonly object CacheLock = new object();

            /// <summary>
            /// Has the same value as the level 0 weight, 16.
            /// </summary>
            internal static readonly int DefaultLevelWeight = StateLevelWeight;
            internal const int CountryLevelWeight = 14;
            internal const int StateLevelWeight = 16;
            internal const int CountyLevelWeight = 6;
            internal const int CityLevelWeight = 13;
            internal const int LocalLevelWeight = 4;

            /// <summary>
            /// The highest key in LevelWeights. GetLevelWeight maps maxLevel onto this key.
            /// </summary>
            internal static readonly int RootLevel;

            static RegionHierarchyScorer()
            {
                // Weights are keyed by levels -1 through 3: 14, 16, 6, 13 and 4. Any level that
                // GetLevelWeight resolves outside this range is missing from the dictionary.
                LevelWeights = new Dictionary<int, int>();
                RootLevel = 3;
                LevelWeights[-1] = CountryLevelWeight;
                LevelWeights[0] = StateLevelWeight;
                LevelWeights[1] = CountyLevelWeight;
                LevelWeights[2] = CityLevelWeight;
                LevelWeights[RootLevel] = LocalLevelWeight;
            }

            /// <summary>Gets the cumulative sums of the descending-sorted level weights.</summary>
            private static Dictionary<int, List<int>> GetCumulativeWeights(int maxLevel)
            {
                // The lock covers both the check and the insert on the shared dictionary, so each
                // maxLevel is built once. The lists returned are shared by every caller and must
                // not be modified.
                lock (CacheLock)
                {
                    if (!CumulativeWeightsCache.ContainsKey(maxLevel))
                        CumulativeWeightsCache[maxLevel] = BuildCumulativeWeights(maxLevel);

                    return CumulativeWeightsCache[maxLevel];
                }
            }

            /// <summary>
            /// For each start level from -1 up to maxLevel, takes the weights of the levels from
            /// that start to maxLevel, sorts them in descending order and turns them into running
            /// sums. Entry k is then the best total that k+1 tokens could reach. For example,
            /// maxLevel 2 gives [16,30,43,47] for start -1 and [16,29,33] for start 0.
            /// </summary>
            private static Dictionary<int, List<int>> BuildCumulativeWeights(int maxLevel)
            {
                Dictionary<int, List<int>> cumulativeWeights = new Dictionary<int, List<int>>();
                for (int level = -1; level <= maxLevel; level++)
                {
                    var levels = new int[maxLevel - level + 1];

                    for (int c = 0; c < levels.Length; c++)
                    {
                        levels[c] = level + c;
                    }

                    int[] weights = ArrayUtils.ConvertAll(levels,
                        index => GetLevelWeight(index, maxLevel));

                    cumulativeWeights[level] =
                        ArrayUtils.StableSort(weights, (first, second) => second.CompareTo(first));

                    // Adds each element to the running total in place, so the sorted list becomes
                    // the cumulative sums.
                    for (int c = 1; c < cumulativeWeights[level].Count; ++c)
                    {
                        cumulativeWeights[level][c] += cumulativeWeights[level][
                            c - 1];
                    }
                }
                return cumulativeWeights;
            }

            public override double Score(AutocompleteGeocoderSuggestion suggestion,
                                                     AutocompleteQuery query,
                                                     LatLon location)
            {
                // With no region tokens, and for a non-region result, the suggestion scores 1.
                int[] tokenIndices = GetRegionTokenIndices(suggestion);
                if (tokenIndices.Length == 0)
                {
                    return 1.0;
                }

                int score = 0;

                // Always at least 0, so the cumulative table always has entries for start levels
                // -1 and 0. Region results add their own level plus 1. For example, 2 Regions for
                // a region result at level 1 give 4.
                int maxLevel = suggestion.Regions.Length +
                                      (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region
                                           ? Math.Max(suggestion.RegionLevel + 1, 0)
                                           : 0);

                int[] bestIndices = SelectBestIndices(suggestion, tokenIndices, maxLevel);

                foreach (int index in bestIndices)
                {
                    score += GetLevelWeight(index, maxLevel);
                }

                Dictionary<int, List<int>> cumulativeWeights = GetCumulativeWeights(maxLevel);

                int startLevel = suggestion.ResultType == AutocompleteGeocoder.ResultType.Region &&
                                             suggestion.RegionLevel >= 0
                                                 ? 0
                                                 : -1;

                // The denominator is the best sum that this many tokens could reach starting from
                // the chosen level. For example, non-region maxLevel 2 with chosen levels 0 and 2
                // gives (16+4)/30 ≈ 0.667.
                int maxScore = cumulativeWeights[startLevel][tokenIndices.Length - 1];

                return (double)score / (double)maxScore;
            }

            /// <summary>
            /// Selects the best choices of regions to score by (especially cases where RegionLevel and Subregions overlap).
            /// </summary>
            /// <param name="suggestion">The Geocoder Suggestion under consideration.</param>
            /// <param name="tokenIndices">The token indices returned by the <see cref="GetRegionTokenIndices"/> method.</param>
            /// <param name="maxLevel">Index of the final token.</param>
            /// <returns>The chosen level for each token index.</returns>
            private int[] SelectBestIndices(AutocompleteGeocoderSuggestion suggestion, int[] tokenIndices, int maxLevel)
            {
                // Walks the tokens from the highest level down. Each token starts at its own level
                // and may move up, at most to the level already chosen for the next token above it
                // (or to maxLevel for the top one). It moves only when the candidate level has the
                // same name and a larger weight. The bound is inclusive, so two tokens can end up
                // on the same level.
                int count = tokenIndices.Length;
                int[] bestIndices = new int[count];

                // Iterate over the query tokens that map to regions, from the highest levels down
                for (int c = count - 1; c >= 0; c--)
                {
                    int index = tokenIndices[c];
                    bestIndices[c] = index;

                    string levelName = GetLevelName(suggestion, index, maxLevel);

                    int upperIndex = c < count - 1 ? bestIndices[c + 1] : maxLevel;
                    for (int candidate = index + 1; candidate <= upperIndex; candidate++)
                    {
                        // For region results, a token at or below the suggestion's own RegionLevel
                        // skips every candidate, so it stays at its original level.
                        if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region && index <= suggestion.RegionLevel)
                        {
                            continue;
                        }

                        string candidateName = GetLevelName(suggestion, candidate, maxLevel);

                        if (candidateName == levelName &&
                            GetLevelWeight(candidate, maxLevel) >
                            GetLevelWeight(bestIndices[c], maxLevel))
                        {
                            bestIndices[c] = candidate;
                        }
                    }
                }
                return bestIndices;
            }

            /// <summary>
            /// Levels -1 and 0 are looked up directly. Higher levels are shifted so that maxLevel
            /// lands on RootLevel, and anything that would fall below 1 is clamped to 1. For
            /// example, with maxLevel 5, level 5 weighs 4, level 4 weighs 13 and levels 1 to 3
            /// weigh 6.
            /// </summary>
            internal static int GetLevelWeight(int index, int maxLevel)
            {
                return index >= 1 ? LevelWeights[Math.Max(1,
                                                        index +
                                                        RootLevel - maxLevel)] : LevelWeights[index];
            }

            private string GetLevelName(AutocompleteGeocoderSuggestion suggestion, int index, int maxLevel)
            {
                // A region result's own level returns the suggestion's Name. Otherwise, negative
                // levels index Subregions from the end (-1 is the last element), and maxLevel
                // returns the country text.
                if (!(suggestion.ResultType == AutocompleteGeocoder.ResultType.Region &&
                      index == suggestion.RegionLevel))
                {
                    if (index < 0)
                    {
                        return suggestion.Subregions[index + suggestion.Subregions.Length];
                    }
                    else if (index == maxLevel)
                    {
                        // the top level is the country
                        return CountryToString.ToString(suggestion.Country);
                    }
                    else
                    {
                        // For a region result, levels at or below its own level return null.
                        // Levels above it index Regions from just past the region level, so at
                        // RegionLevel 1, level 3 reads Regions[1]. Non-region results index
                        // Regions directly.
                        if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region &&
                            index <= suggestion.RegionLevel)
                        {
                            return null;
                        }
                        return suggestion.ResultType == AutocompleteGeocoder.ResultType.Region
                                   ? suggestion.Regions[index - suggestion.RegionLevel - 1]
                                   : suggestion.Regions[index];
                    }
                }
                return suggestion.Name;
            }

            /// <summary>
            /// Gets the token indices mapping to regions.
            /// </summary>
            private int[] GetRegionTokenIndices(AutocompleteGeocoderSuggestion suggestion)
            {
                // The set drops duplicate token indices. Region results add their own level, so
                // their array is never empty. The ascending sort is what lets Score and
                // SelectBestIndices treat the last entry as the highest level.
                var set = new Set<int>(suggestion.RegionMatches.TokenIndices);

                if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region)
                {
                    set.Add(suggestion.RegionLevel);
                }

                int[] indices = set.ToArray();
                Array.Sort(indices);

                return indices;
            }
        }

        #endregion

        /// <summary>
        /// Holds the single instance whose method backs the cached confidence comparison. The
        /// private constructor means Instance is the only object of this type.
        /// </summary>
        [Serializable]
        private sealed class SortCache
        {
            public static readonly SortCache Instance = new SortCache();

            /// <summary>
            /// Starts null and is filled by ConfidenceComparison on first use.
            /// </summary>
            public static Comparison<AutocompleteGeocoderSuggestion> CachedComparison;

            private SortCache()
            {
            }

            public int CompareByConfidence(AutocompleteGeocoderSuggestion first, AutocompleteGeocoderSuggestion second)
            {
                // The arguments are swapped so higher confidence sorts first, for example 0.8
                // before 0.6.
                int num = second.Confidence.CompareTo(first.Confidence);

                // Equal confidences are ordered by an ordinal comparison of the normalised
                // suffixes in ascending order, which lets FindInsertIndex tell such suggestions
                // apart.
                if (num == 0)
                    num = string.CompareOrdinal(StringUtil.Normalize(first.Suffix), StringUtil.Normalize(second.Suffix));

                return num;
            }
        }
    }
}
