/*
 * Builds address substitution candidates for a query by cutting it into words and asking the
 * profile's substitute detector for matches in three passes, whose results Split concatenates in a
 * fixed order: secondary-type whole words, partial matches inside the first word, then
 * primary-type words with their compounds. Every pass shares one list of word start indexes with
 * the query length appended. Derived classes decide how a word or compound span is cut out, joined
 * and offset, and which substitute types count as primary and secondary. Profile and Detector are
 * set once in the constructor and used by every lookup.
 */
namespace App.Geocoding
{
    using System.Collections.Generic;

    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Normalization;
    using Zennetia.GeoBase.Repositories;

    /// <summary>
    /// This class handles the logic for substitution. It breaks up the string into words, looks up the substitution table
    /// and forms the possible substitutions for single words, for parts of the first word and for compound words.
    /// </summary>
    internal abstract class CompoundSplitter
    {
        #region Constructors

        /// <summary>
        /// The profile is looked up per country, and the detector is taken from that profile, so
        /// one instance serves exactly one country's substitution table.
        /// </summary>
        public CompoundSplitter(SimpleRepository normalizationProvider, Country country)
        {
            Profile = normalizationProvider.GetNormalizationProfile(country);
            Detector = Profile.SubstituteDetector;   
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Profile supplies the per-type maximum word counts that cap every loop below; Detector
        /// performs all FindSubstitutions calls.
        /// </summary>
        protected NormalizationProfile Profile;
        protected AddressNormalizer Detector;

        #region Members overridden by derived classes

        /// <summary>
        /// These hooks define the spans used for lookups; the loops here call them with wordIndex
        /// and compoundIndex starting at 1, and GetWordEnd also receives the full query length.
        /// </summary>
        protected abstract int ComputeOffset(int startOffset);
        protected abstract string JoinWords(string first, string second);
        protected abstract int GetStartOffset(List<int> idxTypeLocationsAndEnd, int compoundIndex, int wordIndex);
        protected abstract string GetCompoundWord(string queryString, List<int> idxTypeLocationsAndEnd, int compoundIndex, int wordIndex);
        protected abstract int GetEndOffset(List<int> idxTypeLocationsAndEnd, int compoundIndex, int wordIndex);
        protected abstract int GetWordStart(List<int> idxTypeLocationsAndEnd, int wordIndex);
        protected abstract string GetWord(string queryString, List<int> idxTypeLocationsAndEnd, int wordIndex);
        protected abstract int GetWordEnd(List<int> idxTypeLocationsAndEnd, int wordIndex, int length);
        
        /// <summary>
        /// PrimaryWordType drives the per-word pass in getSubstitutions; SecondaryWordType drives
        /// the whole-word pass, the compound lookups and the word-break lookups, and its maximum
        /// word count also bounds compound size.
        /// </summary>
        protected abstract NormalizationProfile.SubstituteType PrimaryWordType { get; }
        protected abstract NormalizationProfile.SubstituteType SecondaryWordType { get; }
        
        #endregion

        #endregion

        #region Public Members

        /// <summary>
        /// preProcessing reaches the whole-word and first-word lookups, but compound and word-break
        /// lookups always pass false; createAll only matters when a compound matches.
        /// </summary>
        public List<AddressCandidate> Split(string queryString, bool preProcessing, bool createAll, bool coalesce = false)
        {
            List<AddressCandidate> result = new List<AddressCandidate>();
            // An empty query returns before any index lookup is made.
            if (queryString == string.Empty)
            {
                return result;
            }

            // Get the word locations and end
            List<int> idxTypeLocationsAndEnd = AddressCandidate.GetWordStartIndexes( queryString );
            
            // With no word starts there is nothing to substitute, and appending the end would
            // otherwise create a list with a boundary but no word.
            if (idxTypeLocationsAndEnd.Count < 1)
                return new List<AddressCandidate>();

            // Appending the length gives the last word a closing boundary: starts [0, 5] for a
            // 9-character query become [0, 5, 9], and getWordCount then yields 2.
            idxTypeLocationsAndEnd.Add(queryString.Length);

            // The order of these three calls fixes the order of candidates in the returned list.
            result.AddRange(getWordSubstitutors(queryString, idxTypeLocationsAndEnd, preProcessing, coalesce));
            result.AddRange(getFirstWordSubstitutions(queryString, idxTypeLocationsAndEnd, preProcessing, coalesce));
            result.AddRange(getSubstitutions(queryString, idxTypeLocationsAndEnd, preProcessing, createAll, coalesce));
            
            return result;
        }

        /// <summary>
        /// This method goes through the words of the query and returns the whole word substitutions of the secondary word type.
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="idxTypeLocationsAndEnd"></param>
        /// <returns></returns>
        private List<AddressCandidate> getWordSubstitutors(string queryString, List<int> idxTypeLocationsAndEnd, bool preProcessing, bool coalesce)
        {
            List<AddressCandidate> substitutorsForQuery = new List<AddressCandidate>();

            // Only the first maxWords words are tried: with 5 words and a secondary maximum of 3,
            // words 1 to 3 are looked up and words 4 and 5 never are.
            int maxWords = System.Math.Min(getWordCount(idxTypeLocationsAndEnd), Profile.GetMaxWordCountOfType(SecondaryWordType));
            for (int s = 1; s <= maxWords; s++)
            {
                string word = GetWord(queryString, idxTypeLocationsAndEnd, s);

                List<AddressCandidate> curInnerTypeInstanceSubstitutors = getWholeWordSubstitutions(SecondaryWordType, queryString, idxTypeLocationsAndEnd, s, word, preProcessing, coalesce);

                substitutorsForQuery.AddRange(curInnerTypeInstanceSubstitutors);
            }

            return substitutorsForQuery;
        }

        /// <summary>
        /// This method substitutes parts of the first word, for both the secondary and the primary word type.
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="idxTypeLocationsAndEnd"></param>
        /// <returns></returns>
        private List<AddressCandidate> getFirstWordSubstitutions(string queryString, List<int> idxTypeLocationsAndEnd, bool preProcessing, bool coalesce)
        {
            List<AddressCandidate> curTypeInnerSubstitutors = new List<AddressCandidate>();

            // Partial lookups are made only for word 1, secondary type first and then primary,
            // each covering suffix, prefix and any-position matches.
            int curInstanceStart = GetWordStart(idxTypeLocationsAndEnd, 1);
            string curInstance = GetWord(queryString, idxTypeLocationsAndEnd, 1);
            int curInstanceEnd = GetWordEnd(idxTypeLocationsAndEnd, 1, queryString.Length);

            curTypeInnerSubstitutors.AddRange(getPartialSubstitutions(curInstance, curInstanceStart, curInstanceEnd, preProcessing, coalesce, SecondaryWordType));
            curTypeInnerSubstitutors.AddRange(getPartialSubstitutions(curInstance, curInstanceStart, curInstanceEnd, preProcessing, coalesce, PrimaryWordType));

            return curTypeInnerSubstitutors;
        }       

        /// <summary>
        /// This method substitutes each word with the primary word type and, where it matches, joins it with the preceding words to form compound substitutions.
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="idxTypeLocationsAndEnd"></param>
        /// <returns></returns>
        private List<AddressCandidate> getSubstitutions(string queryString, List<int> idxTypeLocationsAndEnd, bool preProcessing, bool createAll, bool coalesce)
        {
            List<AddressCandidate> typesInnerSubstitutionMap = new List<AddressCandidate>();

            // One less than the word count, so a compound never spans every word; with 4 words and
            // a secondary maximum of 5 this gives 3.
            int maxCompoundWords = System.Math.Min(getWordCount(idxTypeLocationsAndEnd) - 1, Profile.GetMaxWordCountOfType(SecondaryWordType));
            int maxWords = System.Math.Min(getWordCount(idxTypeLocationsAndEnd), Profile.GetMaxWordCountOfType(PrimaryWordType));

            for (int wordIndex = 1; wordIndex <= maxWords; wordIndex++)
            {
                string word = GetWord(queryString, idxTypeLocationsAndEnd, wordIndex);

                List<AddressCandidate> typeInnerSubstitutors = 
                    getWholeWordSubstitutions(PrimaryWordType, queryString, idxTypeLocationsAndEnd, wordIndex, word, preProcessing, coalesce);

                typesInnerSubstitutionMap.AddRange(typeInnerSubstitutors);

                // Compounds are tried only around a word that already has a primary whole-word
                // match.
                if (typeInnerSubstitutors.Count > 0)
                {
                    // Count - 1 - wordIndex is the number of words after wordIndex: with 4 words
                    // (Count 5) and wordIndex 2 it is 2, then capped by maxCompoundWords.
                    int maxCompoundIndex = System.Math.Min(idxTypeLocationsAndEnd.Count - 1 - wordIndex, maxCompoundWords);

                    for (int compoundIndex = 1; compoundIndex <= maxCompoundIndex; compoundIndex++)
                    {
                        string compound = GetCompoundWord(queryString, idxTypeLocationsAndEnd, compoundIndex, wordIndex);

                        List<AddressCandidate> compoundSubstitutors = getCompoundWordSubstitutions(queryString, idxTypeLocationsAndEnd, compoundIndex, wordIndex, compound, coalesce);

                        if (compoundSubstitutors.Count > 0)
                        {
                            // With createAll, every compound match is paired with every word
                            // match; otherwise the compound matches are added on their own.
                            if (createAll)
                            {
                                List<AddressCandidate> combined = combineSubstitutions(queryString, idxTypeLocationsAndEnd, wordIndex, compoundIndex, word, compound, compoundSubstitutors, typeInnerSubstitutors);
                                typesInnerSubstitutionMap.AddRange(combined);
                            }
                            else
                            {
                                typesInnerSubstitutionMap.AddRange(compoundSubstitutors);
                            }
                        }
                    }

                    // A word-break lookup on the one-word compound follows only when at least one
                    // compound size was allowed, and it runs without preprocessing.
                    if (maxCompoundIndex > 0)
                    {
                        typesInnerSubstitutionMap.AddRange(getWordBreakSubstitutions(queryString, idxTypeLocationsAndEnd, false, coalesce, wordIndex));
                    }
                }
            }
            
            return typesInnerSubstitutionMap;
        }        

        private int getWordCount(List<int> idxTypeLocationsAndEnd)
        {
            // The list holds the word start indexes plus the appended query length, so the word
            // count here is Count minus 1; with 3 starts plus the end (Count 4) this gives 3.
            return idxTypeLocationsAndEnd.Count - 1;
        }

        /// <summary>
        /// The span for the lookup comes from the derived class's word bounds, and the match must
        /// cover the whole word.
        /// </summary>
        private List<AddressCandidate> getWholeWordSubstitutions(NormalizationProfile.SubstituteType type, string queryString, List<int> idxTypeLocationsAndEnd, int wordIndex, string word, bool preProcessing, bool coalesce)
        {
            int wordStart = GetWordStart(idxTypeLocationsAndEnd, wordIndex);
            int wordEnd = GetWordEnd(idxTypeLocationsAndEnd, wordIndex, queryString.Length);

            return Detector.FindSubstitutions(word, wordStart, wordEnd, preProcessing, coalesce, type, NormalizationProfile.WordPosition.WholeWord, true);
        }

        /// <summary>
        /// Compound lookups always use the secondary type and skip preprocessing regardless of what
        /// Split received.
        /// </summary>
        private List<AddressCandidate> getCompoundWordSubstitutions(string queryString, List<int> idxTypeLocationsAndEnd, int compoundIndex, int wordIndex, string compound, bool coalesce)
        {
            int endOffset = GetEndOffset(idxTypeLocationsAndEnd, compoundIndex, wordIndex);
            int startOffset = GetStartOffset(idxTypeLocationsAndEnd, compoundIndex, wordIndex);

            return Detector.FindSubstitutions(compound, startOffset, endOffset, false, coalesce, SecondaryWordType, NormalizationProfile.WordPosition.WholeWord, true);
        }

        /// <summary>
        /// Produces the cross product: 2 compound matches and 3 word matches give 6 candidates,
        /// each with its text joined compound first as in JoinWords.
        /// </summary>
        private List<AddressCandidate> combineSubstitutions(string queryString, List<int> idxTypeLocationsAndEnd, int wordIndex, int compoundIndex, string word, string compound, List<AddressCandidate> compoundSubstitutors, List<AddressCandidate> wordSubstitutors)
        {
            string joined = JoinWords(compound, word);
            int startOffset = GetStartOffset(idxTypeLocationsAndEnd, compoundIndex, wordIndex);
            // Start and Length come from the original joined text, not from the substitutes, so
            // all combined candidates share one span however long their replacement text is.
            int start = ComputeOffset(startOffset);
            int length = joined.Length;

            List<AddressCandidate> result = new List<AddressCandidate>();
            foreach (AddressCandidate compoundSubstitute in compoundSubstitutors)
            {
                foreach (AddressCandidate wordSubstitute in wordSubstitutors)
                {
                    result.Add(new AddressCandidate()
                    {
                        Start = start,
                        Length = length,
                        Text = JoinWords(compoundSubstitute.Text, wordSubstitute.Text),
                        IsFlagged = wordSubstitute.IsFlagged
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Only the compound of size 1 is examined here, whatever maxCompoundIndex allowed in the
        /// caller.
        /// </summary>
        private List<AddressCandidate> getWordBreakSubstitutions(string queryString, List<int> idxTypeLocationsAndEnd, bool preProcessing, bool coalesce, int wordIndex)
        {
            string compound = GetCompoundWord(queryString, idxTypeLocationsAndEnd, 1, wordIndex);
            int startOffset = GetStartOffset(idxTypeLocationsAndEnd, 1, wordIndex);
            int endOffset = GetEndOffset(idxTypeLocationsAndEnd, 1, wordIndex);

            return getPartialSubstitutions(compound, startOffset, endOffset, preProcessing, coalesce, SecondaryWordType);
        }

        /// <summary>
        /// Runs three lookups over the same span, suffix, prefix and any position, and concatenates
        /// them in that order with no deduplication, so one match may appear more than once.
        /// </summary>
        private List<AddressCandidate> getPartialSubstitutions(string text, int start, int end, bool preProcessing, bool coalesce, NormalizationProfile.SubstituteType type)
        {
            List<AddressCandidate> result = new List<AddressCandidate>();

            result.AddRange(Detector.FindSubstitutions(text, start, end, preProcessing, coalesce, type, NormalizationProfile.WordPosition.Suffix, true));
            result.AddRange(Detector.FindSubstitutions(text, start, end, preProcessing, coalesce, type, NormalizationProfile.WordPosition.Prefix, true));
            result.AddRange(Detector.FindSubstitutions(text, start, end, preProcessing, coalesce, type, NormalizationProfile.WordPosition.Any, true));

            return result;
        }

        #endregion
    }
}
