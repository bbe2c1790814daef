using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using App.Geocoding;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Normalization
{
    /// <summary>
    /// The substitutes, patterns and address conventions of a country, read from the repository's
    /// normalization_profile.gbd (schema in NormalizationProfileSchema). Read-only once built.
    /// </summary>
    internal class NormalizationProfile
    {
        internal const string FileName = "normalization_profile.gbd";
        private const string DefaultCrossStreetPattern = @"^(?<first>.+?)\s*(?<split>&|/|\band\b)\s*\S.*$";
        private static readonly Dictionary<string, List<Substitute2>> NoSubstitutes = new Dictionary<string, List<Substitute2>>();
        private static NormalizationProfile defaultProfile;

        private readonly List<Substitute2> substitutes = new List<Substitute2>();
        private readonly Dictionary<int, Dictionary<string, List<Substitute2>>> substituteSets = new Dictionary<int, Dictionary<string, List<Substitute2>>>();
        private readonly Dictionary<int, Dictionary<string, List<Substitute2>>> prefixSubstituteSets = new Dictionary<int, Dictionary<string, List<Substitute2>>>();
        private readonly Dictionary<SubstituteType, NormalizationIndex> normIndexes = new Dictionary<SubstituteType, NormalizationIndex>();

        private NormalizationProfile()
        {
            SubstituteDetector = new AddressNormalizer(this);
            CrossStreetRegex = new Regex(DefaultCrossStreetPattern, RegexOptions.IgnoreCase);
            ExclusionRegexes = new List<StreetNumberPriorityRegex>();
        }

        /// <summary>
        /// A repository without the profile file gives a profile without substitutes.
        /// </summary>
        public NormalizationProfile(Country country, SimpleRepository repository)
            : this()
        {
            if (repository.HasNormalizationProfile)
            {
                using (var database = new DBConnection(repository.FileName + "!" + FileName, DBOpenFlags.OPEN_READONLY))
                {
                    Load(database, country);
                }
            }
        }

        /// <summary>
        /// A profile without substitutes, for queries not bound to a repository.
        /// </summary>
        public static NormalizationProfile GetDefaultNormalizationProfile()
        {
            return defaultProfile ?? (defaultProfile = new NormalizationProfile());
        }

        public AddressNormalizer SubstituteDetector { get; private set; }
        public Regex PostcodeRegex { get; private set; }
        public Regex CrossStreetRegex { get; private set; }
        public List<StreetNumberPriorityRegex> ExclusionRegexes { get; private set; }
        public AddressFormatFlags AddressFormatFlags { get; private set; }
        public int CountryRegionLevel { get; private set; }

        /// <summary>
        /// Null when the profile names no unit words.
        /// </summary>
        public AddressUnitDetector AddressUnitDetector { get; private set; }

        /// <summary>
        /// The bit of a region level in a level mask.
        /// </summary>
        public static ushort GetRegionLevelMask(int level)
        {
            return level >= 0 && level < 16 ? (ushort)(1 << level) : (ushort)0;
        }

        /// <summary>
        /// Maps every spelling of the substitute sets of the type and position to the sets holding it.
        /// </summary>
        public Dictionary<string, List<Substitute2>> GetIndexedSubstituteSetsOfTypeAndWordPosition(SubstituteType type, WordPosition position)
        {
            Dictionary<string, List<Substitute2>> sets;
            return substituteSets.TryGetValue(Key(type, position), out sets) ? sets : NoSubstitutes;
        }

        /// <summary>
        /// Maps every proper leading part of those spellings to the sets holding the spelling.
        /// </summary>
        public Dictionary<string, List<Substitute2>> GetIndexedPrefixSubstituteSetsOfTypeAndWordPosition(SubstituteType type, WordPosition position)
        {
            Dictionary<string, List<Substitute2>> sets;
            return prefixSubstituteSets.TryGetValue(Key(type, position), out sets) ? sets : NoSubstitutes;
        }

        /// <summary>
        /// The spellings of the type and position with at most maxWords words, sorted with the
        /// default string comparer (the one Array.BinarySearch uses).
        /// </summary>
        public IEnumerable<string> GetTokensOfType(SubstituteType type, WordPosition position, int maxWords)
        {
            var tokens = new List<string>();
            foreach (var spelling in GetIndexedSubstituteSetsOfTypeAndWordPosition(type, position).Keys)
            {
                if (CountWords(spelling) <= maxWords)
                {
                    tokens.Add(spelling);
                }
            }
            tokens.Sort();
            return tokens;
        }

        /// <summary>
        /// Maps each lower-cased first letter of the single-word whole-word tokens to the index of
        /// the last token starting with it.
        /// </summary>
        public Dictionary<char, int> GetLetterIndicesOfType(SubstituteType type)
        {
            var indices = new Dictionary<char, int>();
            var tokens = new List<string>(GetTokensOfType(type, WordPosition.WholeWord, 1));
            for (int i = 0; i < tokens.Count; i++)
            {
                indices[char.ToLower(tokens[i][0])] = i;
            }
            return indices;
        }

        /// <summary>
        /// The most words in any spelling of the type, 0 when it has no substitutes.
        /// </summary>
        public int GetMaxWordCountOfType(SubstituteType type)
        {
            int max = 0;
            foreach (var substitute in substitutes)
            {
                if (substitute.Type == type)
                {
                    foreach (var spelling in Spellings(substitute))
                    {
                        max = Math.Max(max, CountWords(spelling));
                    }
                }
            }
            return max;
        }

        public NormalizationIndex GetNormIndexOfType(SubstituteType type)
        {
            NormalizationIndex index;
            return normIndexes.TryGetValue(type, out index) ? index : new NormalizationIndex();
        }

        private void Load(DBConnection database, Country country)
        {
            var countryName = country.ToString();
            using (var statement = Select(database, NormalizationProfileSchema.SelectSettings, countryName))
            {
                while (statement.Read())
                {
                    ApplySetting(statement.ReadText(0), statement.ReadText(1));
                }
            }

            using (var statement = Select(database, NormalizationProfileSchema.SelectSubstitutes, countryName))
            {
                Substitute2 current = null;
                int currentId = 0;
                // Rows come ordered by set, one row per value.
                while (statement.Read())
                {
                    int id = statement.ReadInt(0);
                    if (current == null || id != currentId)
                    {
                        var kind = statement.ReadText(6);
                        current = new Substitute2
                        {
                            Type = Parse<SubstituteType>(statement.ReadText(1)),
                            Position = Parse<WordPosition>(statement.ReadText(2)),
                            Substitute = statement.ReadText(3),
                            IsUnidirectional = statement.ReadInt(4) != 0,
                            ComponentPosition = Parse<ComponentPosition>(statement.ReadText(5)),
                            DefaultSubstitute = string.IsNullOrEmpty(kind) ? AddressMatcher2.SubstituteKind.Default3 : Parse<AddressMatcher2.SubstituteKind>(kind),
                            RegionLevelMask = (ushort)statement.ReadInt(7),
                            Language = statement.ReadText(8)
                        };
                        currentId = id;
                        substitutes.Add(current);
                    }
                    current.Values.Add(new SubstituteVariant(statement.ReadText(9), statement.ReadInt(10) != 0));
                }
            }
            foreach (var substitute in substitutes)
            {
                // A two-way set substitutes its own spelling too.
                if (!substitute.IsUnidirectional && !substitute.Values.Exists(v => v.Substitute == substitute.Substitute))
                {
                    substitute.Values.Insert(0, new SubstituteVariant(substitute.Substitute, false));
                }
                Index(substitute);
            }

            var unitWords = new Dictionary<string, UnitType>();
            using (var statement = Select(database, NormalizationProfileSchema.SelectUnitWords, countryName))
            {
                while (statement.Read())
                {
                    unitWords[statement.ReadText(0)] = Parse<UnitType>(statement.ReadText(1));
                }
            }
            if (unitWords.Count > 0)
            {
                AddressUnitDetector = new AddressUnitDetector(unitWords);
            }

            using (var statement = Select(database, NormalizationProfileSchema.SelectExclusionRegexes, countryName))
            {
                while (statement.Read())
                {
                    ExclusionRegexes.Add(new StreetNumberPriorityRegex
                    {
                        Regex = new Regex(statement.ReadText(0), RegexOptions.IgnoreCase),
                        WordMatchMusts = statement.ReadInt(1) != 0,
                        TokenMatchMusts = statement.ReadInt(2) != 0
                    });
                }
            }
        }

        private static PreparedStatement Select(DBConnection database, string sql, string country)
        {
            var statement = database.Prepare(sql);
            statement.Bind("country", country);
            return statement;
        }

        private void ApplySetting(string name, string value)
        {
            switch (name)
            {
                case "postcode_regex":
                    PostcodeRegex = new Regex(value, RegexOptions.IgnoreCase);
                    break;
                case "cross_street_regex":
                    CrossStreetRegex = new Regex(value, RegexOptions.IgnoreCase);
                    break;
                case "address_format":
                    AddressFormatFlags = Parse<AddressFormatFlags>(value);
                    break;
                case "country_region_level":
                    CountryRegionLevel = int.Parse(value, CultureInfo.InvariantCulture);
                    break;
            }
        }

        private void Index(Substitute2 substitute)
        {
            var key = Key(substitute.Type, substitute.Position);
            NormalizationIndex normIndex;
            if (!normIndexes.TryGetValue(substitute.Type, out normIndex))
            {
                normIndexes[substitute.Type] = normIndex = new NormalizationIndex();
            }
            foreach (var spelling in Spellings(substitute))
            {
                AddToSets(substituteSets, key, spelling, substitute);
                for (int length = 1; length < spelling.Length; length++)
                {
                    AddToSets(prefixSubstituteSets, key, spelling.Substring(0, length), substitute);
                }
                normIndex.Add(spelling, substitute);
            }
        }

        private static void AddToSets(Dictionary<int, Dictionary<string, List<Substitute2>>> index, int key, string spelling, Substitute2 substitute)
        {
            Dictionary<string, List<Substitute2>> sets;
            if (!index.TryGetValue(key, out sets))
            {
                index[key] = sets = new Dictionary<string, List<Substitute2>>();
            }
            List<Substitute2> list;
            if (!sets.TryGetValue(spelling, out list))
            {
                sets[spelling] = list = new List<Substitute2>();
            }
            if (!list.Contains(substitute))
            {
                list.Add(substitute);
            }
        }

        /// <summary>
        /// The values of the set and, for a one-way set, the substitute it turns them into.
        /// </summary>
        private static IEnumerable<string> Spellings(Substitute2 substitute)
        {
            var spellings = new List<string>();
            foreach (var value in substitute.Values)
            {
                if (!spellings.Contains(value.Substitute))
                {
                    spellings.Add(value.Substitute);
                }
            }
            if (!spellings.Contains(substitute.Substitute))
            {
                spellings.Add(substitute.Substitute);
            }
            return spellings;
        }

        private static int Key(SubstituteType type, WordPosition position)
        {
            return (int)type << 8 | (int)position;
        }

        private static int CountWords(string text)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        private static T Parse<T>(string name)
        {
            return (T)Enum.Parse(typeof(T), name, true);
        }

        internal enum SubstituteType
        {
            Address,
            Precommand,
            Postcommand,
            Prefix,
            Suffix,
            PreRoadType,
            PostRoadType
        }

        /// <summary>
        /// Where in a word a substitute may stand. Callers enumerate all values.
        /// </summary>
        internal enum WordPosition
        {
            WholeWord,
            Prefix,
            Suffix,
            Any
        }

        /// <summary>
        /// Where in a street name a substitute applies; Whole (0) is the default.
        /// </summary>
        internal enum ComponentPosition
        {
            Whole,
            Any,
            Anywhere,
            Directional,
            Exact,
            Qualifier,
            StreetType,
            Strict
        }

        /// <summary>
        /// A set of spellings that substitute for each other, or, when one-way, for Substitute only.
        /// </summary>
        internal class Substitute2
        {
            public string Substitute;
            public bool IsUnidirectional;
            public List<SubstituteVariant> Values = new List<SubstituteVariant>();
            public ComponentPosition ComponentPosition;
            public AddressMatcher2.SubstituteKind DefaultSubstitute = AddressMatcher2.SubstituteKind.Default3;
            public ushort RegionLevelMask = ushort.MaxValue;
            internal SubstituteType Type;
            internal WordPosition Position;
            internal string Language;
        }

        /// <summary>
        /// One spelling of a substitute set.
        /// </summary>
        internal class SubstituteVariant
        {
            public readonly string Substitute;
            public readonly bool ComponentSubstitution;

            public SubstituteVariant(string substitute, bool componentSubstitution)
            {
                Substitute = substitute;
                ComponentSubstitution = componentSubstitution;
            }
        }

        /// <summary>
        /// A pattern whose matches are excluded from a query, and whether a match must keep its word
        /// (space) and token (comma) boundaries.
        /// </summary>
        internal class StreetNumberPriorityRegex
        {
            public Regex Regex;
            public bool WordMatchMusts;
            public bool TokenMatchMusts;
        }
    }
}
