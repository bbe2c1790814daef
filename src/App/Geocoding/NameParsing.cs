using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// Finds the street types written after a street name ("main st") and their substitutions.
    /// The mirror of StreetNormalizationProfile: words are counted from the end of the text.
    /// </summary>
    internal class NameParsing : CompoundSplitter
    {
        private readonly Dictionary<string, List<NormalizationProfile.Substitute2>> typesAfter;

        public NameParsing(uint repositoryId, Country country)
            : base(SimpleRepository.GetRepository(repositoryId), country)
        {
            typesAfter = Profile.GetIndexedSubstituteSetsOfTypeAndWordPosition(NormalizationProfile.SubstituteType.Postcommand, NormalizationProfile.WordPosition.WholeWord);
        }

        /// <summary>
        /// The substitutions of the text, like CompoundSplitter.Split.
        /// </summary>
        public List<AddressCandidate> Expand(string text, bool preProcessing, bool createAll, bool coalesce)
        {
            return Split(text, preProcessing, createAll, coalesce);
        }

        /// <summary>
        /// Whether the word is a street type written after the name.
        /// </summary>
        public bool IsAfter(string word)
        {
            return typesAfter.ContainsKey(word.ToLower());
        }

        public bool ContainsType(string text)
        {
            return Array.Exists(text.Split(DrillDownGeoCoder.SplitChars, StringSplitOptions.RemoveEmptyEntries), IsAfter);
        }

        /// <summary>
        /// The texts to look a street up by: the text itself, searched as a prefix for a plain
        /// street query, and, when it ends in a street type, the name with each spelling of the
        /// type and the bare name as a prefix.
        /// </summary>
        public List<NameToken> GetTypeLookups(string text, bool isPlainStreetQuery)
        {
            var lookups = new List<NameToken> { new NameToken(text, isPlainStreetQuery) };
            var words = text.Split(DrillDownGeoCoder.SplitChars, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 1 && IsAfter(words[words.Length - 1]))
            {
                var name = string.Join(" ", words, 0, words.Length - 1);
                foreach (var substitute in typesAfter[words[words.Length - 1].ToLower()])
                {
                    foreach (var variant in substitute.Values)
                    {
                        var token = new NameToken(name + " " + variant.Substitute, false);
                        if (!lookups.Contains(token))
                        {
                            lookups.Add(token);
                        }
                    }
                }
                lookups.Add(new NameToken(name, true));
            }
            return lookups;
        }

        protected override int ComputeOffset(int index)
        {
            return index;
        }

        protected override string JoinWords(string first, string second)
        {
            // The compound stands before the trailing words.
            return first + " " + second;
        }

        protected override int GetStartOffset(List<int> indices, int count, int start)
        {
            return indices[indices.Count - 1 - start - count];
        }

        protected override string GetCompoundWord(string text, List<int> indices, int count, int start)
        {
            // The count words before the last start words.
            int end = indices[indices.Count - 1 - start];
            int begin = indices[indices.Count - 1 - start - count];
            return text.Substring(begin, end - begin).Trim(DrillDownGeoCoder.SplitChars);
        }

        protected override int GetEndOffset(List<int> indices, int count, int start)
        {
            return indices[indices.Count - 1 - start] - indices[indices.Count - 1 - start - count] - 1;
        }

        protected override int GetWordStart(List<int> indices, int index)
        {
            return indices[indices.Count - 1 - index];
        }

        protected override string GetWord(string text, List<int> indices, int index)
        {
            // The last index words; the final entry of indices is the text length.
            return text.Substring(indices[indices.Count - 1 - index]).Trim(DrillDownGeoCoder.SplitChars);
        }

        protected override int GetWordEnd(List<int> indices, int index, int length)
        {
            // The length of the words, as the end is taken relative to their start.
            return length - indices[indices.Count - 1 - index];
        }

        protected override NormalizationProfile.SubstituteType PrimaryWordType
        {
            get { return NormalizationProfile.SubstituteType.Postcommand; }
        }

        protected override NormalizationProfile.SubstituteType SecondaryWordType
        {
            get { return NormalizationProfile.SubstituteType.Precommand; }
        }

        /// <summary>
        /// A text to look up, as a whole or as a prefix.
        /// </summary>
        internal class NameToken
        {
            public NameToken(string text, bool isPrefix)
            {
                Text = text;
                IsPrefix = isPrefix;
            }

            public string Text { get; private set; }
            public bool IsPrefix { get; private set; }

            public override bool Equals(object obj)
            {
                var other = obj as NameToken;
                return other != null && other.Text == Text && other.IsPrefix == IsPrefix;
            }

            public override int GetHashCode()
            {
                return (Text ?? string.Empty).GetHashCode() ^ IsPrefix.GetHashCode();
            }
        }
    }
}
