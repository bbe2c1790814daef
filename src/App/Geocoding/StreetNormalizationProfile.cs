/*
 * Expands street text into variants by stripping type words from its front and builds normalized
 * lookup keys from the known substitutes of the stripped words. The constructor loads two word
 * sets from the profile, precommand and postcommand, each as a name array, a first-letter index
 * into that array and a substitute map. TryNormalize lowercases the input, GetVariants splits it
 * with precommand words and then with postcommand words, and BuildKeys crosses the substitutes of
 * each stripped word with the word that is left. The overrides at the end supply offsets, word
 * slices and a reversed word join to the CompoundSplitter base.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zennetia.GeoBase;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// Street normalization profile.
    /// </summary>
    internal class StreetNormalizationProfile : CompoundSplitter
    {
        /// <summary>
        /// Precommand words that MatchesOfType tries to strip from the front of the text; it
        /// reaches them through precommandLetters.
        /// </summary>
        private readonly string[] precommandNames;
        /// <summary>
        /// Maps a first letter to an index in precommandNames; MatchesOfType starts there and walks
        /// down while the names still begin with that letter.
        /// </summary>
        private readonly Dictionary<char, int> precommandLetters;
        /// <summary>
        /// Whole-word precommand substitute sets keyed by word, read by GetSubstitutes for a
        /// variant's Remainder.
        /// </summary>
        private readonly Dictionary<string, List<NormalizationProfile.Substitute2>> precommandSubstitutes;
        /// <summary>
        /// Postcommand words, used by FinalTransforms through MatchesOfType and searched with
        /// Array.BinarySearch in IsSubstituteWord.
        /// </summary>
        private readonly string[] postcommandNames;
        private readonly Dictionary<char, int> postcommandLetters;
        private readonly Dictionary<string, List<NormalizationProfile.Substitute2>> postcommandSubstitutes;

        /// <summary>
        /// Shortest type word that may be stripped when no split character follows it, so very
        /// short words are not cut off the front of ordinary names.
        /// </summary>
        private const int MinimumStripLength = 3;

        /// <summary>
        /// Looks up the repository by id and then builds the profile from it with the other
        /// constructor.
        /// </summary>
        public StreetNormalizationProfile(uint repositoryId, Country country)
            : this(SimpleRepository.GetRepository(repositoryId), country)
        {
        }

        public StreetNormalizationProfile(SimpleRepository repository, Country country)
            : base(repository, country)
        {
            // Each name array and its letter index come from the same substitute type, so an index
            // from the letter map points into the matching array.
            precommandNames = Profile.GetTokensOfType(NormalizationProfile.SubstituteType.Precommand, NormalizationProfile.WordPosition.WholeWord, 1).ToArray();
            precommandLetters = Profile.GetLetterIndicesOfType(NormalizationProfile.SubstituteType.Precommand);
            precommandSubstitutes = Profile.GetIndexedSubstituteSetsOfTypeAndWordPosition(NormalizationProfile.SubstituteType.Precommand, NormalizationProfile.WordPosition.WholeWord);
            postcommandNames = Profile.GetTokensOfType(NormalizationProfile.SubstituteType.Postcommand, NormalizationProfile.WordPosition.WholeWord, 1).ToArray();
            postcommandLetters = Profile.GetLetterIndicesOfType(NormalizationProfile.SubstituteType.Postcommand);
            postcommandSubstitutes = Profile.GetIndexedSubstituteSetsOfTypeAndWordPosition(NormalizationProfile.SubstituteType.Postcommand, NormalizationProfile.WordPosition.WholeWord);
        }

        /// <summary>
        /// Split the text and shift every candidate by the given offset.
        /// </summary>
        public List<AddressCandidate> ExpandWithOffset(string text, bool reverse, int offset = 0)
        {
            // The split runs on the text as given; every candidate's position is relative to text
            // until it is shifted below.
            List<AddressCandidate> candidates = Split(text, false, false, reverse);
            foreach (AddressCandidate candidate in candidates)
            {
                // Moves the start by offset so it refers to a position in a larger string that
                // contains text.
                candidate.Start += offset;
                // Clears only the Compound flag and leaves the other default substitute flags set.
                candidate.Options.DefaultSubstitute &= ~AddressMatcher2.SubstituteKind.Compound;
            }
            return candidates;
        }

        /// <summary>
        /// Check if we contain a specific substitute.
        /// </summary>
        public bool TryNormalize(string value, out string[] intersections, out Set<string> potentialSubsitutes)
        {
            // MatchesOfType compares the first character with lowercased name initials and uses
            // ordinal StartsWith, so an uppercase input would match no type word.
            value = value.ToLower();
            AddressVariant[] potentialStreets = GetVariants(value);

            // The variant words, the input itself and any duplicates are merged through a Set, so
            // each string appears once in intersections.
            intersections = ArrayUtils.ConvertAll<AddressVariant, string>(potentialStreets, p => p.Word);
            var resultSet = new Set<string>();
            resultSet.AddRange(intersections);
            resultSet.Add(value);
            intersections = resultSet.ToArray();

            bool resultConstructed = false;
            potentialSubsitutes = new Set<string>();

            foreach (AddressVariant potentialStreet in potentialStreets)
            {
                // A non-empty Remainder or SubstitutedRemainder means a type word was stripped,
                // which makes the method return true.
                if (!String.IsNullOrEmpty(potentialStreet.Remainder) || !String.IsNullOrEmpty(potentialStreet.SubstitutedRemainder))
                {
                    resultConstructed = true;
                }

                // Keys from every variant are pooled; the Set drops keys that several variants
                // produce.
                List<string> streetNames = BuildKeys(potentialStreet);
                potentialSubsitutes.AddRange(streetNames);
            }

            return resultConstructed;
        }

        public bool GetSanitisedBefore(string value, out string[] intersections, out Set<string> potentialSubsitutes)
        {
            return TryNormalize(value, out intersections, out potentialSubsitutes);
        }

        /// <summary>
        /// True when a type word stands in front of the text.
        /// </summary>
        public bool IsBefore(string value)
        {
            string[] intersections;
            Set<string> potentialSubsitutes;
            return TryNormalize(value, out intersections, out potentialSubsitutes);
        }

        /// <summary>
        /// Parse a string and return all the breakdowns which confirm a subsitution.
        /// </summary>
        /// <param name="remaining"></param>
        internal AddressVariant[] GetVariants(string remaining)
        {
            // MatchesOfType always returns the input as its first match, so both calls yield a
            // variant whose Word is the whole input.
            List<AddressVariant> potentialMatches = InitialTransforms(remaining);
            potentialMatches.AddRange(FinalTransforms(remaining, null));

            if (potentialMatches.Count == 0)
            {
                //No results return the whole thing
                var potentialStreet = new AddressVariant { Word = remaining };
                potentialMatches.Add(potentialStreet);
            }
            return potentialMatches.ToArray();
        }

        /// <summary>
        /// Matches to Precommand
        /// </summary>
        private List<AddressVariant> InitialTransforms(string remaining)
        {
            List<AddressVariant> potentials = new List<AddressVariant>();

            // The first entry is always the whole input; any later entries hold the text after a
            // stripped precommand word.
            string[] matches = MatchesOfType(remaining, precommandNames, precommandLetters);

            foreach (string nextMatch in matches)
            {
                // Entries from a punctuation split start with a space, which Trim removes before
                // the text is located in remaining.
                string cleanedUpMatch = nextMatch.Trim();
                // Assuming a space is a split character, "rue royale" with the match " royale"
                // gives Word "royale" and Remainder "rue"; the whole-input match gives an empty
                // Remainder.
                var potentialStreet =
                    new AddressVariant
                    {
                        Remainder =
                            string.IsNullOrEmpty(cleanedUpMatch)
                                ? string.Empty
                                : remaining.Remove(remaining.LastIndexOf(cleanedUpMatch, StringComparison.Ordinal), cleanedUpMatch.Length).Trim(DrillDownGeoCoder.SplitChars),
                        Word = cleanedUpMatch.Trim(DrillDownGeoCoder.SplitChars)
                    };
                potentials.Add(potentialStreet);
                // The text left after a precommand is checked again for a postcommand, carrying
                // the precommand word along in the variant.
                potentials.AddRange(FinalTransforms(potentialStreet.Word, potentialStreet));
            }

            return potentials;
        }

        /// <summary>
        /// Matches to Postcommand
        /// </summary>
        private List<AddressVariant> FinalTransforms(string remaining, AddressVariant previousStreet)
        {
            List<AddressVariant> potentials = new List<AddressVariant>();

            // The postcommand names are matched at the front of the text, the same way as
            // precommands.
            string[] finalMatches = MatchesOfType(remaining, postcommandNames, postcommandLetters);

            if (finalMatches.Length != 0)
            {
                foreach (string nextMatch in finalMatches)
                {
                    // After a precommand, only matches from a punctuation split are kept, which
                    // start with a space; the whole word and a strip made without punctuation are
                    // dropped.
                    if (previousStreet != null && nextMatch.StartsWith(" ", StringComparison.Ordinal))
                    {
                        potentials.Add(new AddressVariant
                        {
                            Remainder = previousStreet.Remainder,
                            SubstitutedRemainder =
                                previousStreet.Word.Replace(nextMatch, string.Empty)
                                    .Trim(DrillDownGeoCoder.SplitChars),
                            Word = nextMatch.Trim(DrillDownGeoCoder.SplitChars)
                        });
                    }
                    else if (previousStreet == null)
                    {
                        // Without a previous variant every match is kept, including the whole
                        // input, whose SubstitutedRemainder ends up empty.
                        potentials.Add(new AddressVariant
                        {
                            SubstitutedRemainder = string.IsNullOrEmpty(nextMatch) ? string.Empty : remaining.Remove(remaining.LastIndexOf(nextMatch.Trim(), StringComparison.Ordinal), nextMatch.Trim().Length).Trim(DrillDownGeoCoder.SplitChars),
                            Word = nextMatch.Trim(DrillDownGeoCoder.SplitChars)
                        });
                    }
                }
            }
            return potentials;
        }

        private static string[] MatchesOfType(string remainingForMatches, string[] typeNames, Dictionary<char, int> mapOfLetters)
        {
            int position;

            // An empty text or one whose first letter starts no type word gives just the text
            // itself.
            if (remainingForMatches.Length == 0 || !mapOfLetters.TryGetValue(remainingForMatches[0], out position))
            {
                //We don't start with relevant letter do't bother searching
                return new[] { remainingForMatches };
            }
            else
            {
                //We have relevant start letter
                List<string> potentialStreetNames = new List<string>();
                // The unsplit text always comes first, so the result is never empty.
                potentialStreetNames.Add(remainingForMatches);
                var hadPunctuationCount = 0;
                // The scan walks down from the index given for this letter and stops at the first
                // name outside the array or with another initial.
                for (int i = position; i >= 0; i--)
                {
                    if (i >= typeNames.Length || typeNames[i].ToLower()[0] != remainingForMatches[0])
                    {
                        //We've had a chance to find matches with this first letter
                        break;
                    }

                    string potentialPrecommand = typeNames[i];

                    // One entry is added for each split character that follows the type word
                    // directly in the text.
                    foreach (char punctuation in ArrayUtils.FindAll(DrillDownGeoCoder.SplitChars, c => remainingForMatches.StartsWith(potentialPrecommand + c, StringComparison.Ordinal)))
                    {
                        // The leading space marks the entry as a punctuation split, which
                        // FinalTransforms checks for.
                        potentialStreetNames.Add(" " + remainingForMatches.Substring(potentialPrecommand.Length).Trim(DrillDownGeoCoder.SplitChars));
                        hadPunctuationCount++;
                    }
                    // hadPunctuationCount counts over the whole scan, so once any name has split
                    // the text, no later name is stripped without punctuation.
                    if (potentialPrecommand.Length >= MinimumStripLength && hadPunctuationCount == 0)
                    {
                        if (remainingForMatches.StartsWith(potentialPrecommand, StringComparison.Ordinal))
                        {
                            string indistinctStripTestCaseLeadingText = remainingForMatches.Substring(potentialPrecommand.Length);
                            if (!String.IsNullOrEmpty(indistinctStripTestCaseLeadingText))
                            {
                                // This entry is not trimmed and has no leading space, e.g. name
                                // "street" and text "streetview" give "view".
                                potentialStreetNames.Add(indistinctStripTestCaseLeadingText);
                                hadPunctuationCount++;
                            }
                        }
                    }
                }
                return potentialStreetNames.ToArray();
            }
        }

        /// <summary>
        /// Return all the possible words in the given string which match the given substitute set.
        /// </summary>
        /// <param name="potentialStreet"></param>
        internal List<string> BuildKeys(AddressVariant potentialStreet)
        {
            var result = new List<string>();

            // Substitutes of the stripped precommand word; a null Remainder yields one empty
            // string, so the cross product below is never empty just from a missing word.
            var combinedSubs = new List<string>(ArrayUtils.ConvertAll<NormalizationProfile.SubstituteVariant, string>(
                GetSubstitutes(potentialStreet.Remainder, precommandSubstitutes), p => p.Substitute));

            // Substitutes of the stripped postcommand word, with the same null handling.
            var combinedPostSubs = new List<string>(ArrayUtils.ConvertAll<NormalizationProfile.SubstituteVariant, string>(
                GetSubstitutes(potentialStreet.SubstitutedRemainder, postcommandSubstitutes), p => p.Substitute));

            //Combine all possible permutations and return.
            foreach (string sub in combinedSubs)
            {
                foreach (string postSub in combinedPostSubs)
                {
                    // Empty parts are dropped before the join, e.g. sub "rue", postSub "" and Word
                    // "royale" give "rue royale".
                    string[] c = ArrayUtils.FindAll(new[] { sub, postSub, potentialStreet.Word }, i => !String.IsNullOrEmpty(i));
                    string tidiedCombination = string.Join(" ", c);
                    result.Add(CountryIndex.NormalizeSpacing(tidiedCombination));
                }
            }
            return result;
        }

        /// <summary>
        /// Return every substitute known for the given word.
        /// </summary>
        private List<NormalizationProfile.SubstituteVariant> GetSubstitutes(string name,
            Dictionary<string, List<NormalizationProfile.Substitute2>> sourceSubstituteMap)
        {
            var substitutes = new List<NormalizationProfile.SubstituteVariant>();
            // A null word yields a single empty substitute instead of no substitutes.
            if (name != null)
            {
                // A word without an entry stands for itself; a word with an entry may yield
                // nothing if none of its sets lists it.
                if (sourceSubstituteMap.ContainsKey(name))
                {
                    foreach (NormalizationProfile.Substitute2 substitute in sourceSubstituteMap[name])
                    {
                        // A set contributes only when it lists the word among its values.
                        NormalizationProfile.SubstituteVariant match = substitute.Values.Find(v => v.Substitute == name);
                        if (match != null)
                        {
                            bool isReverse = match.ComponentSubstitution;
                            // A one-way set maps the word to the set's own substitute only;
                            // otherwise every value of the set is returned, with the word's flag
                            // merged into each.
                            if (substitute.IsUnidirectional)
                            {
                                substitutes.Add(new NormalizationProfile.SubstituteVariant(substitute.Substitute, isReverse));
                            }
                            else
                            {
                                substitutes.AddRange(ArrayUtils.ConvertAll<NormalizationProfile.SubstituteVariant, NormalizationProfile.SubstituteVariant>(
                                    substitute.Values, v => new NormalizationProfile.SubstituteVariant(v.Substitute, v.ComponentSubstitution | isReverse)));
                            }
                        }
                    }
                }
                else
                {
                    substitutes.Add(new NormalizationProfile.SubstituteVariant(name, false));
                }
            }
            else
            {
                substitutes.Add(new NormalizationProfile.SubstituteVariant(string.Empty, false));
            }
            return substitutes;
        }

        /// <summary>
        /// Check whether the word is a known postcommand.
        /// </summary>
        public bool IsSubstituteWord(string word)
        {
            word = word.ToLower();
            // The search needs postcommandNames in the order of the default string comparer; the
            // array is used as the profile returned it.
            return Array.BinarySearch(postcommandNames, word) >= 0;
        }

        protected override int ComputeOffset(int index)
        {
            return 0;
        }

        protected override string JoinWords(string first, string second)
        {
            // Puts the second word first, e.g. "a" and "b" give "b a".
            return second + " " + first;
        }

        protected override int GetStartOffset(List<int> indices, int count, int start)
        {
            return indices[start];
        }

        protected override string GetCompoundWord(string text, List<int> indices, int count, int start)
        {
            // With indices [0, 4, 9], start 0 and count 2 the slice is text[0..9) with split
            // characters trimmed from both ends.
            int length = indices[start + count] - indices[start];
            return text.Substring(indices[start], length).Trim(DrillDownGeoCoder.SplitChars);
        }

        protected override int GetEndOffset(List<int> indices, int count, int start)
        {
            // With the same indices this gives 8, the last character of the slice measured from
            // its start.
            return indices[count + start] - indices[start] - 1;
        }

        protected override int GetWordStart(List<int> indices, int index)
        {
            return 0;
        }

        protected override string GetWord(string text, List<int> indices, int index)
        {
            // Every word is a prefix of text that ends at indices[index], which matches
            // GetWordStart always returning 0.
            return text.Substring(0, indices[index]).Trim(DrillDownGeoCoder.SplitChars);
        }

        protected override int GetWordEnd(List<int> indices, int index, int count)
        {
            // The last character before the boundary at indices[index].
            return indices[index] - 1;
        }

        protected override NormalizationProfile.SubstituteType PrimaryWordType
        {
            get { return NormalizationProfile.SubstituteType.Precommand; }
        }

        protected override NormalizationProfile.SubstituteType SecondaryWordType
        {
            get { return NormalizationProfile.SubstituteType.Postcommand; }
        }

        /// <summary>
        /// A breakdown of the input into the stripped words and the remaining word.
        /// </summary>
        internal class AddressVariant
        {
            /// <summary>
            /// The precommand word stripped from the front, or empty when none was.
            /// </summary>
            public string Remainder;
            /// <summary>
            /// The postcommand word stripped from the front, or null when no postcommand split was
            /// made.
            /// </summary>
            public string SubstitutedRemainder;
            /// <summary>
            /// The text left after the stripped words, or the whole input.
            /// </summary>
            public string Word;
        }
    }
}
