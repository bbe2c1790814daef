/*
 * Finds which normalization substitutes from a NormalizationProfile apply to a piece of address
 * text, and turns each one into an AddressCandidate with its span and match options.
 * FindSubstitutions is the entry point. It asks GetNormalizationSubstitutes for raw matches, and
 * that method picks which keys to look up from the word position (whole word, prefix, suffix or
 * any), then runs them through the two ComputeNormalizations overloads. Each raw match is a
 * CandidateMatch that holds the offset, the key length, an end-of-string flag, the profile entry
 * and the chosen variant. FindSubstitutions expands each match into one candidate per usable
 * substitute, using ShouldExcludeMatch and CreateMatchedWordInfo, while the leading and trailing
 * parts of searched strings are cached per instance, each cache behind its own lock.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Normalization;

namespace App.Geocoding
{
    /// <summary>
    /// After construction, the only fields that change are the two part caches, and both are
    /// locked, so calls on one instance share nothing else that is mutable.
    /// </summary>
    internal class AddressNormalizer
    {
        private NormalizationProfile normalizationProfile;
        /// <summary>
        /// Capacity given to both BoundedCache instances below.
        /// </summary>
        private const int NormalizationCacheSize = 1000;
        /// <summary>
        /// Maps a string to its leading parts as built by GetAkiaSuffixes; read and written only
        /// under prefixLock.
        /// </summary>
        private BoundedCache<string, List<string>> prefixDictionary = new BoundedCache<string, List<string>>(NormalizationCacheSize);
        /// <summary>
        /// Maps a string to its trailing parts as built by GetAkiaPreffixes; read and written only
        /// under suffixLock.
        /// </summary>
        private BoundedCache<string, List<string>> suffixDictionary = new BoundedCache<string, List<string>>(NormalizationCacheSize);
        /// <summary>
        /// Exact ordinal equality: a substitute counts only when it is identical to the looked-up
        /// key.
        /// </summary>
        private Func<string, string, bool> compareValues = (x, y) => x == y;
        /// <summary>
        /// The first argument is the substitute and the second is the key, so this accepts
        /// substitutes that begin with the key. It is used with the prefix-indexed sets, where the
        /// text may hold only the start of a longer substitute.
        /// </summary>
        private Func<string, string, bool> startsWith = (x, y) => x.StartsWith(y, StringComparison.Ordinal);
        /// <summary>
        /// Called as (key, searched string), it returns the single position where the key ends
        /// flush with the string; for example, key "st" in "mainst" gives 6 - 2 = 4, so AtEnd is
        /// true for every match it yields.
        /// </summary>
        private Func<string, string, List<int>> prefixPositions = (substitute, word) => { return new List<int>() { word.Length - substitute.Length }; };
        /// <summary>
        /// Reports position 0 only, for keys that are the whole searched string or one of its
        /// leading parts.
        /// </summary>
        private Func<string, string, List<int>> wholeWordPositions = (substitute, word) => { return new List<int>() { 0 }; };

        /// <summary>
        /// Separate locks let prefix and suffix cache lookups run without waiting on each other.
        /// </summary>
        private object prefixLock = new object();
        private object suffixLock = new object();

        public AddressNormalizer(NormalizationProfile normalizationProfile)
        {
            this.normalizationProfile = normalizationProfile;
        }

        /// <summary>
        /// Returns a list of word matches that make up a string, and their substitutions.
        /// </summary>
        public List<AddressCandidate> FindSubstitutions(
            string stringToSearch,
            int baseOffset, int endOffset,
            bool includesEndOfStringMatches, bool noPartialWords,
            NormalizationProfile.SubstituteType normalizationType,
            NormalizationProfile.WordPosition wordType, bool isFirstWord = true)
        {
            List<AddressCandidate> ret = new List<AddressCandidate>();

            // The word position is only flagged on the matches of the first word
            // when looking up WholeWord or Suffix substitutes.
            var useWordPosition = (wordType == NormalizationProfile.WordPosition.WholeWord 
                || wordType == NormalizationProfile.WordPosition.Suffix)
                && isFirstWord;
            // Raw matches for every key tried; each still carries the whole profile entry, and the
            // entry's values are expanded below.
            var normalizationSubstitueLists = GetNormalizationSubstitutes(
                stringToSearch, wordType, normalizationType, includesEndOfStringMatches, noPartialWords);

            foreach (var normalizationSubstitueList in normalizationSubstitueLists)
            {
                var normalizationValue = normalizationSubstitueList.Substitute;
                var substituteValue = normalizationSubstitueList.Variant;
                // A unidirectional entry gives one candidate from its own Substitute, with the
                // case flag taken from the variant alone; any other entry gives one candidate per
                // value in Values.
                if (normalizationValue.IsUnidirectional)
                {
                    if (ShouldExcludeMatch(normalizationValue.Substitute, normalizationSubstitueList, stringToSearch,
                                           endOffset, includesEndOfStringMatches))
                    {
                        continue;
                    }

                    var matchInfo = CreateMatchedWordInfo(baseOffset, endOffset, normalizationSubstitueList,
                                                          normalizationValue.Substitute, substituteValue.ComponentSubstitution, useWordPosition, normalizationValue);
                    ret.Add(matchInfo);
                }
                else
                {
                    foreach (var kvp in normalizationValue.Values)
                    {
                        if (ShouldExcludeMatch(kvp.Substitute, normalizationSubstitueList, stringToSearch,
                                               endOffset, includesEndOfStringMatches))
                        {
                            continue;
                        }

                        // IsCaseSensitive is set when either the variant's combined flag or this
                        // value's own ComponentSubstitution flag is true.
                        var matchInfo = CreateMatchedWordInfo(baseOffset, endOffset,
                                                              normalizationSubstitueList, kvp.Substitute,
                                                              substituteValue.ComponentSubstitution || kvp.ComponentSubstitution, useWordPosition, normalizationValue);
                        ret.Add(matchInfo);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Excludes only when end-of-string matches are on, the substitute begins with the searched
        /// text, and the variant text differs from it. For example, with text "ab" and substitute
        /// "abc", the match is dropped unless the variant's Substitute is exactly "ab".
        /// </summary>
        private bool ShouldExcludeMatch(string substitute, CandidateMatch normalizationPair, string stringToSearch, int endOffset, bool includesEndOfStringMatches)
        {
            if (includesEndOfStringMatches && substitute.StartsWith(stringToSearch, StringComparison.Ordinal) && normalizationPair.Variant.Substitute != stringToSearch)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Helper method to create an instance of AddressCandidate and initialise its members.
        /// </summary>
        private AddressCandidate CreateMatchedWordInfo(
            int baseOffset, int endOffset, CandidateMatch normalizationPair, 
            string substitute, bool componentSubstitutionOrSubstituteFlag, bool useWordPosition, 
            NormalizationProfile.Substitute2 normalizationValue)
        {
            // The HasSplitChars flag is OR-ed into DefaultSubstitute only for Whole component
            // positions whose substitute contains any of DrillDownGeoCoder.SplitChars.
            var hasSplitChars = normalizationValue.ComponentPosition == NormalizationProfile.ComponentPosition.Whole
                && substitute.IndexOfAny(DrillDownGeoCoder.SplitChars) >= 0;
            // Start shifts the match offset by baseOffset. When the key reaches the end of the
            // searched string, Length becomes endOffset - Offset instead of the key length; for
            // example, Offset 4, key length 2 and endOffset 9 give a Length of 5.
            AddressCandidate ret = new AddressCandidate()
            {
                Start = baseOffset + normalizationPair.Offset,
                Length = normalizationPair.AtEnd ? endOffset - normalizationPair.Offset : normalizationPair.Length,
                Text = substitute,
                IsFlagged = useWordPosition,
                Options = new AddressMatcher2.MatchContext()
                {
                    LevelMask = normalizationValue.RegionLevelMask,
                    Profile = normalizationValue.ComponentPosition,
                    DefaultSubstitute = hasSplitChars
                        ? normalizationValue.DefaultSubstitute | AddressMatcher2.SubstituteKind.HasSplitChars
                        : normalizationValue.DefaultSubstitute,
                    IsCaseSensitive = componentSubstitutionOrSubstituteFlag
                }
            };

            return ret;
        }

        /// <summary>
        /// Returns the substitutes of the given type and word position that match within stringToSearch,
        /// together with their matching positions.
        /// </summary>
        private List<CandidateMatch> GetNormalizationSubstitutes(string stringToSearch,
            NormalizationProfile.WordPosition wordType, NormalizationProfile.SubstituteType normalizationType, bool includesEndOfStringMatches, bool noPartialWords)
        {
            List<CandidateMatch> ret = new List<CandidateMatch>();

            // Whole word: the entire string is the only key, and every match is at position 0.
            if (wordType == NormalizationProfile.WordPosition.WholeWord)
            {
                var wholeWordNormalizationLists = normalizationProfile.GetIndexedSubstituteSetsOfTypeAndWordPosition(normalizationType, wordType);
                if (includesEndOfStringMatches)
                {
                    var normalizationSuffixLists =
                        normalizationProfile.GetIndexedPrefixSubstituteSetsOfTypeAndWordPosition(normalizationType,
                                                                                                 wordType);
                    // End-of-string matches are added before exact ones, so they come first in the
                    // returned list and in the candidates built from it.
                    ret.AddRange(ComputeNormalizations(stringToSearch, normalizationSuffixLists, new List<string>() { stringToSearch },
                                                       startsWith, wholeWordPositions, noPartialWords));
                }
                ret.AddRange(ComputeNormalizations(stringToSearch, wholeWordNormalizationLists,
                                                   new List<string>() { stringToSearch }, compareValues, wholeWordPositions, noPartialWords));
            }
            else if (wordType == NormalizationProfile.WordPosition.Prefix)
            {
                // Prefix with end-of-string matches: the prefix-indexed sets are keyed by the
                // whole string and accept substitutes that start with it.
                if (includesEndOfStringMatches)
                {
                    var normalizationSuffixLists =
                        normalizationProfile.GetIndexedPrefixSubstituteSetsOfTypeAndWordPosition(normalizationType,
                                                                                                 NormalizationProfile.
                                                                                                     WordPosition.
                                                                                                     Prefix);
                    ret.AddRange(ComputeNormalizations(stringToSearch, normalizationSuffixLists, new List<string>() { stringToSearch },
                                                       startsWith, wholeWordPositions, noPartialWords));
                }

                var prefixNormalizationLists =
                    normalizationProfile.GetIndexedSubstituteSetsOfTypeAndWordPosition(normalizationType, wordType);
                // The cached list is copied before stringToSearch is appended, because
                // GetAkiaSuffixes returns the instance stored in the cache and adding to it would
                // change later lookups. For "abc" the keys become "a" and "ab", plus "abc" when
                // end-of-string matches are on.
                var list = new List<string>(GetAkiaSuffixes(stringToSearch));
                if (includesEndOfStringMatches)
                {
                    list.Add(stringToSearch);
                }
                ret.AddRange(ComputeNormalizations(stringToSearch, prefixNormalizationLists, list,
                                                   compareValues, wholeWordPositions, noPartialWords));
            }
            else if (wordType == NormalizationProfile.WordPosition.Suffix)
            {
                // Suffix: the keys are the trailing parts of the string, and each match is placed
                // where its key ends the string.
                if (includesEndOfStringMatches)
                {
                    var normalizationSuffixLists =
                        normalizationProfile.GetIndexedPrefixSubstituteSetsOfTypeAndWordPosition(normalizationType,
                                                                                                 wordType);
                    ret.AddRange(ComputeNormalizations(
                        stringToSearch, normalizationSuffixLists, GetAkiaPreffixes(stringToSearch), 
                        startsWith, prefixPositions, noPartialWords));
                }

                var suffixNormalizationLists =
                    normalizationProfile.GetIndexedSubstituteSetsOfTypeAndWordPosition(normalizationType, wordType);
                // Exact-equality lookup of the same trailing parts; the cached list is passed as
                // is because ComputeNormalizations only reads it.
                ret.AddRange(ComputeNormalizations(stringToSearch, suffixNormalizationLists, 
                    GetAkiaPreffixes(stringToSearch), compareValues, prefixPositions, noPartialWords));
            }
            else
            {
                // Returns a list of the start positions where substitute occurs in word
                Func<string, string, List<int>> anyWordPositions = (substitute, word) =>
                {
                    // Gathers every start position of the key in the word, so one key can yield
                    // several matches.
                    List<int> startPositions = new List<int>();
                    StringUtil.IndexOf(substitute, word, i =>
                    {
                        startPositions.Add(i);
                        return true;
                        // We just return true here to say that we want to keep searching the string
                        // for more occurences.
                    });

                    return startPositions;
                };

                // Any position: every key of the Any sets is tried, and only keys the string
                // contains go on to be matched at each of their occurrences.
                foreach (var keyValuePair in normalizationProfile.GetIndexedSubstituteSetsOfTypeAndWordPosition(normalizationType, NormalizationProfile.WordPosition.Any))
                {
                    if (stringToSearch.Contains(keyValuePair.Key))
                    {
                        ret.AddRange(ComputeNormalizations(stringToSearch, keyValuePair.Value, keyValuePair.Key, compareValues, anyWordPositions, noPartialWords));
                    }
                }

                if (includesEndOfStringMatches)
                {
                    // Keys that end the string are looked up in the prefix-indexed Any sets,
                    // accepting substitutes that start with the key, at the end position only.
                    foreach (var keyValuePair in normalizationProfile.GetIndexedPrefixSubstituteSetsOfTypeAndWordPosition(normalizationType, NormalizationProfile.WordPosition.Any))
                    {
                        if (stringToSearch.EndsWith(keyValuePair.Key))
                        {
                            ret.AddRange(ComputeNormalizations(stringToSearch, keyValuePair.Value, keyValuePair.Key, startsWith, prefixPositions, noPartialWords));
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the matches of every comparison value that is a key of the normalization lists.
        /// </summary>
        /// <param name="stringToSearch">The string of the address we're trying to 'normalize'</param>
        /// <param name="normalizationLists">The indexed normalization lists (e.g. suffix normalizations)</param>
        /// <param name="comparisonValues">The keys to look up in the normalization lists</param>
        /// <param name="comparisonType">Should we do a '==', or check starts with?</param>
        private List<CandidateMatch> ComputeNormalizations(
            string stringToSearch, Dictionary<string, List<NormalizationProfile.Substitute2>> normalizationLists, 
            List<string> comparisonValues, Func<string, string, bool> comparisonType,
            Func<string, string, List<int>> indexPositions, bool noPartialWords)
        {
            // Keys missing from the dictionary are skipped, and results follow the order of
            // comparisonValues.
            var results = new List<CandidateMatch>();
            foreach (var akiaKey in comparisonValues)
            {
                if (normalizationLists.ContainsKey(akiaKey))
                {
                    results.AddRange(ComputeNormalizations(stringToSearch, normalizationLists[akiaKey], akiaKey,
                                                           comparisonType, indexPositions, noPartialWords));
                }
            }

            return results;
        }

        private List<CandidateMatch> ComputeNormalizations(string stringToSearch,
            List<NormalizationProfile.Substitute2> normalizations,
            string keyValue, Func<string, string, bool> comparisonType, Func<string, string, List<int>> indexPositions, bool noPartialWords)
        {
            var results = new List<CandidateMatch>();

            foreach (var normalizationProfileEntry in normalizations)
            {
                // These defaults hold when no value passes the comparison: substitution stays
                // null, the flag stays true, and the entry still produces matches below.
                bool combineSubstitutions = true;
                string substitution = null;
                // A unidirectional entry whose own Substitute passes the comparison is skipped
                // when noPartialWords is false; otherwise its own text is used with the combined
                // flag false. A unidirectional entry that fails the comparison falls through and
                // scans its Values.
                if (normalizationProfileEntry.IsUnidirectional
                        && comparisonType(normalizationProfileEntry.Substitute, keyValue))
                {
                    if (!noPartialWords)
                    {
                        continue;
                    }

                    combineSubstitutions = false;
                    substitution = normalizationProfileEntry.Substitute;
                }
                else
                {
                    foreach (var value in normalizationProfileEntry.Values)
                    {
                        if (!comparisonType(value.Substitute, keyValue))
                        {
                            continue;
                        }

                        // The first matching value sets the text, and any later matching value
                        // without ComponentSubstitution replaces it. For example, matching values
                        // A (component), B (not) and C (component) give B with the combined flag
                        // false, because the flag stays true only if every matching value is a
                        // component substitution.
                        if (substitution == null || !value.ComponentSubstitution)
                        {
                            substitution = value.Substitute;
                        }
                        combineSubstitutions &= value.ComponentSubstitution;
                    }
                }

                // One CandidateMatch is added per position; Length is the key's length, not the
                // substitute's.
                foreach (var position in indexPositions(keyValue, stringToSearch))
                {
                    results.Add(new CandidateMatch()
                    {
                        Offset = position,
                        Length = keyValue.Length,
                        AtEnd = (position + keyValue.Length == stringToSearch.Length),
                        Substitute = normalizationProfileEntry,
                        Variant = new NormalizationProfile.SubstituteVariant(
                            substitution, combineSubstitutions)
                    });
                }
            }

            return results;
        }

        #region Caching methods

        /// <summary>
        /// Returns the cached list of leading parts of the string, or produces and caches it if it doesn't exist.
        /// </summary>
        private List<string> GetAkiaSuffixes(string original)
        {
            // The test, build and read happen under one lock, so two threads cannot interleave
            // between the ContainsKey check and the store.
            lock (prefixLock)
            {
                if (!prefixDictionary.ContainsKey(original))
                {
                    List<string> suffixes = new List<string>();
                    /*
                     * We don't want to get the whole word, so end this on the penultimate character
                     */
                    for (var i = 1; i < original.Length; i++)
                    {
                        // Builds leading parts of length 1 to Length - 1; for example, "abcd"
                        // gives "a", "ab" and "abc", and an empty or one-character string caches
                        // an empty list.
                        suffixes.Add(original.Substring(0, i));
                    }
                    prefixDictionary[original] = suffixes;
                }
                // Returns the cached instance itself, so callers that add to it must copy it
                // first, as the Prefix branch does.
                return prefixDictionary[original];
            }
        }

        /// <summary>
        /// Returns the cached list of trailing parts of the string, or produces and caches it if it doesn't exist.
        /// </summary>
        private List<string> GetAkiaPreffixes(string original)
        {
            lock (suffixLock)
            {
                if (!suffixDictionary.ContainsKey(original))
                {
                    List<string> suffixes = new List<string>();
                    // Builds trailing parts from shortest to longest; for example, "abcd" gives
                    // "d", "cd" and "bcd", never the whole string.
                    for (var i = 1; i < original.Length; i++)
                    {
                        suffixes.Add(original.Substring(original.Length - i));
                    }
                    suffixDictionary[original] = suffixes;
                }
                return suffixDictionary[original];
            }
        }

        #endregion

        /// <summary>
        /// One key hit inside the searched string, carrying the profile entry and the text and flag
        /// chosen for it.
        /// </summary>
        private class CandidateMatch
        {
            /// <summary>
            /// Position of the key within the searched string; CreateMatchedWordInfo adds
            /// baseOffset to it.
            /// </summary>
            public int Offset;
            public int Length;
            public NormalizationProfile.Substitute2 Substitute;
            /// <summary>
            /// Text and combined component flag chosen by ComputeNormalizations; the text may be
            /// null when no value matched.
            /// </summary>
            public NormalizationProfile.SubstituteVariant Variant;
            /// <summary>
            /// True when the key ends the searched string; CreateMatchedWordInfo then stretches the
            /// candidate's length to endOffset.
            /// </summary>
            public bool AtEnd;
        }
    }
}
