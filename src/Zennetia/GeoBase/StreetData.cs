using System;
using System.Collections.Generic;
using App.Geocoding;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A street found by a name search: the street records (links) that carry one of the searched
    /// names, the fake zips on their sides with the place names and postcodes of those zips, and
    /// the results grouped by name when the object is the search itself.
    /// </summary>
    internal abstract class StreetData
    {
        /// <summary>Decides whether a candidate street is a match.</summary>
        internal delegate bool c1b15c1424411a0c14c50d26a0cf85499(StreetData candidate);

        private readonly Country country;
        private readonly string[] names;
        private string[] normalizedSearchNames;
        private string searchText;
        private List<Street> streets = new List<Street>();
        private Set<uint> loadedOffsets = new Set<uint>();
        private Dictionary<string, int> nameCounts;
        private Dictionary<string, string> normalizedNames;
        private int namesBuiltFor = -1;
        private string collatedName;
        private string primaryName;
        private string[] postcodes;
        private List<string> queryPostcodes;
        private Dictionary<uint, StreetData> previousByOffset;

        public uint RepositoryId { get; set; }

        /// <summary>Offsets of the street records.</summary>
        internal Set<uint> cb9c10bd17205bcaa1df56f6a9c4d74de = new Set<uint>();

        /// <summary>Fake zips on either side of the street records.</summary>
        internal Set<uint> c735aeac5869e9989d784ae41eee4bcff = new Set<uint>();

        /// <summary>City and subregion names of the street's main zip, nearest first.</summary>
        internal string[] RegionNames;

        /// <summary>Region names (county, state ...) of the street's main zip, nearest first.</summary>
        internal string[] RegionTokens;

        /// <summary>Every city and subregion name seen per level over all zips.</summary>
        internal Set<string>[] HouseNumberAndExtensionVariations;

        /// <summary>Every region name seen per level over all zips.</summary>
        internal Set<string>[] cf00c1c476247bf9289c7c7ea90a69e89;

        /// <summary>Postcodes of all zips.</summary>
        internal Set<string> cff80ac1c9f31f410d9e72735308eab51 = new Set<string>();

        /// <summary>Location of the house number's postcode; Empty when not known.</summary>
        internal LatLon c277d46760868830387316d6eb6a76a87 = LatLon.Empty;

        /// <summary>On the search object: the results, by name.</summary>
        internal Dictionary<string, StreetData> ca61c1d0937d1352645fa3c517bdd8b32;

        /// <summary>The candidate matched earlier for the same street record, or null.</summary>
        internal StreetData c5531248f37b3b103216f4a99b7967539;

        protected StreetData(Country country, string[] names)
        {
            this.country = country;
            this.names = names ?? new string[0];
        }

        /// <summary>Copies the source; collections are copied, arrays shared.</summary>
        protected StreetData(StreetData source, Country country)
            : this(country, source.names)
        {
            RepositoryId = source.RepositoryId;
            searchText = source.searchText;
            streets = new List<Street>(source.streets);
            loadedOffsets = new Set<uint>(source.loadedOffsets);
            cb9c10bd17205bcaa1df56f6a9c4d74de = new Set<uint>(source.cb9c10bd17205bcaa1df56f6a9c4d74de);
            c735aeac5869e9989d784ae41eee4bcff = new Set<uint>(source.c735aeac5869e9989d784ae41eee4bcff);
            RegionNames = source.RegionNames;
            RegionTokens = source.RegionTokens;
            HouseNumberAndExtensionVariations = CopySets(source.HouseNumberAndExtensionVariations);
            cf00c1c476247bf9289c7c7ea90a69e89 = CopySets(source.cf00c1c476247bf9289c7c7ea90a69e89);
            cff80ac1c9f31f410d9e72735308eab51 = new Set<string>(source.cff80ac1c9f31f410d9e72735308eab51);
            c277d46760868830387316d6eb6a76a87 = source.c277d46760868830387316d6eb6a76a87;
        }

        public Country Country
        {
            get
            {
                return country;
            }
        }

        /// <summary>The names searched for.</summary>
        public string[] Names
        {
            get
            {
                return names;
            }
        }

        public string[] SearchedNames
        {
            get
            {
                return names;
            }
        }

        internal string[] NormalizedSearchNames
        {
            get
            {
                if (normalizedSearchNames == null)
                {
                    normalizedSearchNames = Array.ConvertAll(names, NormalizeStreetName);
                }
                return normalizedSearchNames;
            }
        }

        /// <summary>The searched name the street matched.</summary>
        internal string SearchText
        {
            get
            {
                return searchText ?? (names.Length > 0 ? names[0] : CollatedName);
            }
            set
            {
                searchText = value;
            }
        }

        internal List<Street> Streets
        {
            get
            {
                foreach (uint offset in cb9c10bd17205bcaa1df56f6a9c4d74de)
                {
                    if (loadedOffsets.Add(offset))
                    {
                        Street street = GBMarshalHelper.QueryStreet(new FeatureInfo { file = RepositoryId, offset = offset });
                        if (street != null)
                        {
                            streets.Add(street);
                        }
                    }
                }
                return streets;
            }
        }

        /// <summary>How many streets of each name the records carry.</summary>
        internal Dictionary<string, int> c5c4df07a9391823a0305f98757c089e9
        {
            get
            {
                BuildNames();
                return nameCounts;
            }
        }

        /// <summary>The normalized form of each street name.</summary>
        internal Dictionary<string, string> caaca2f4aa499efa431163ca1ccb2f5ab
        {
            get
            {
                BuildNames();
                return normalizedNames;
            }
        }

        /// <summary>The names of the street records.</summary>
        internal string[] PrimaryNames
        {
            get
            {
                return new List<string>(c5c4df07a9391823a0305f98757c089e9.Keys).ToArray();
            }
        }

        /// <summary>The name most of the street records carry (the first on a tie), or null.</summary>
        internal string cd6dad7c34a54cf99519b24bde5457d98
        {
            get
            {
                if (primaryName == null)
                {
                    int best = 0;
                    foreach (KeyValuePair<string, int> entry in c5c4df07a9391823a0305f98757c089e9)
                    {
                        if (entry.Value > best)
                        {
                            best = entry.Value;
                            primaryName = entry.Key;
                        }
                    }
                }
                return primaryName;
            }
        }

        /// <summary>The name to show: the best matching street name, else the primary name.</summary>
        internal string CollatedName
        {
            get
            {
                if (collatedName == null)
                {
                    cd8cf8fd0eaa7841dc7bd9d689f0d1ecb();
                }
                return collatedName;
            }
        }

        internal string StreetName
        {
            get
            {
                return CollatedName;
            }
        }

        internal string NormalizedName
        {
            get
            {
                return NormalizeStreetName(CollatedName);
            }
        }

        internal virtual string Name
        {
            get
            {
                return CollatedName;
            }
        }

        /// <summary>On the search object: how many distinct streets it found.</summary>
        internal int NumberOfIndividualStreets
        {
            get
            {
                return ca61c1d0937d1352645fa3c517bdd8b32 == null ? 0 : ca61c1d0937d1352645fa3c517bdd8b32.Count;
            }
        }

        /// <summary>Whether one of the words given to c28baa9b… starts one of the street's postcodes.</summary>
        internal bool HasPostcodeMatch { get; private set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual string[] Postcodes
        {
            get
            {
                if (postcodes == null)
                {
                    postcodes = cff80ac1c9f31f410d9e72735308eab51.ToArray();
                    Array.Sort(postcodes, StringComparer.Ordinal);
                }
                return postcodes;
            }
        }

        internal string[] StreetSuffix
        {
            get
            {
                return RegionNames ?? new string[0];
            }
        }

        internal string[] RegionSuffix
        {
            get
            {
                return RegionTokens ?? new string[0];
            }
        }

        internal virtual bool SupportsNameSearch
        {
            get
            {
                return false;
            }
        }

        internal virtual StreetData Clone()
        {
            return (StreetData)MemberwiseClone();
        }

        protected virtual string NormalizeStreetName(string name)
        {
            return StringUtil.Normalize(name);
        }

        internal virtual Set<uint> GetResolvedZips()
        {
            return c735aeac5869e9989d784ae41eee4bcff;
        }

        internal virtual Set<uint> GetAllZips()
        {
            return c735aeac5869e9989d784ae41eee4bcff;
        }

        /// <summary>Makes sure the place names of a zip are known.</summary>
        internal virtual void EnsureZip()
        {
            if (RegionNames == null && c735aeac5869e9989d784ae41eee4bcff.Count > 0)
            {
                LoadZipData(c735aeac5869e9989d784ae41eee4bcff.Any());
            }
        }

        internal virtual void SetPostcode(uint zip, string postcode)
        {
            if (!string.IsNullOrEmpty(postcode) && cff80ac1c9f31f410d9e72735308eab51.Add(postcode))
            {
                postcodes = null;
            }
        }

        /// <summary>
        /// Collects the names of zip per level; currentValues are the names the street shows.
        /// </summary>
        internal virtual void FillZipData(uint zip, string[] values, ref string[] currentValues, ref Set<string>[] collectedValues)
        {
            for (int i = 0; i < values.Length; i++)
            {
                collectedValues[i].Add(values[i]);
            }
        }

        internal virtual void MarkPrimaryMatch(string name, bool isPrimary)
        {
        }

        /// <summary>
        /// The street name that equals a searched name, else the first one a searched name starts,
        /// after normalization; null when none does.
        /// </summary>
        internal virtual string FindBestName()
        {
            string result = null;
            foreach (string searchName in NormalizedSearchNames)
            {
                foreach (KeyValuePair<string, string> entry in caaca2f4aa499efa431163ca1ccb2f5ab)
                {
                    if (entry.Value == searchName)
                    {
                        MarkPrimaryMatch(entry.Key, true);
                        return entry.Key;
                    }
                    if (result == null && searchName.Length > 0 && entry.Value.StartsWith(searchName, StringComparison.Ordinal))
                    {
                        result = entry.Key;
                    }
                }
            }
            MarkPrimaryMatch(result, true);
            return result;
        }

        internal virtual LatLonPair GetPointAlongLink(FeatureInfo featureInfo, int number)
        {
            int linkIndex;
            return GBMarshalHelper.GetPointAlongLinkFromNumber(featureInfo, number, out linkIndex);
        }

        /// <summary>The first result of a name; CreateSegment makes it from the matched candidate.</summary>
        internal virtual StreetData CreateSegment(StreetData streetData, string name)
        {
            return streetData;
        }

        /// <summary>Adds the street records of a candidate to the result of the same name.</summary>
        internal virtual void MergeFrom(StreetData streetData, uint offset, string name)
        {
            StreetData existing = ca61c1d0937d1352645fa3c517bdd8b32[name];
            foreach (Street street in streetData.Streets)
            {
                existing.AddStreetRecord(street);
            }
            existing.cdbcdfb79254dc321d8c005b9b8106445();
        }

        /// <summary>
        /// On the search object: makes the candidate of the street record at offset and, when
        /// accept takes it, files it under its name. Returns the new result, or null when the
        /// candidate was rejected or merged into an earlier result of the same name.
        /// </summary>
        internal StreetData cba3075c26e0ac03bb2358b13a0a8f7f5(uint offset, c1b15c1424411a0c14c50d26a0cf85499 accept)
        {
            if (previousByOffset == null)
            {
                previousByOffset = new Dictionary<uint, StreetData>();
                ca61c1d0937d1352645fa3c517bdd8b32 = new Dictionary<string, StreetData>();
            }
            StreetData candidate = cae854b07a9ab4853077473a65cc3e1bf(new uint[] { offset }, null);
            StreetData previous;
            previousByOffset.TryGetValue(offset, out previous);
            candidate.c5531248f37b3b103216f4a99b7967539 = previous;
            if (!accept(candidate))
            {
                return null;
            }
            previousByOffset[offset] = candidate;
            string name = candidate.Name;
            if (ca61c1d0937d1352645fa3c517bdd8b32.ContainsKey(name))
            {
                MergeFrom(candidate, offset, name);
                return null;
            }
            StreetData segment = CreateSegment(candidate, name);
            ca61c1d0937d1352645fa3c517bdd8b32[name] = segment;
            return segment;
        }

        /// <summary>
        /// A copy of this object that holds the street records at offsets and their zips; null
        /// when filter rejects it.
        /// </summary>
        internal StreetData cae854b07a9ab4853077473a65cc3e1bf(uint[] offsets, Func<StreetData, bool> filter)
        {
            StreetData result = Clone();
            result.ClearStreets();
            foreach (uint offset in offsets)
            {
                result.cb9c10bd17205bcaa1df56f6a9c4d74de.Add(offset);
            }
            result.cdbcdfb79254dc321d8c005b9b8106445();
            return filter == null || filter(result) ? result : null;
        }

        /// <summary>
        /// Groups the street records into runs that touch end to end; null when they form a
        /// single run.
        /// </summary>
        internal IEnumerable<List<uint>> cdfa972bc57c31161edc210ac09966ebf()
        {
            List<Street> all = Streets;
            if (all.Count < 2)
            {
                return null;
            }
            int[] group = new int[all.Count];
            for (int i = 0; i < group.Length; i++)
            {
                group[i] = i;
            }
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    if (Touch(all[i], all[j]))
                    {
                        int a = Root(group, i);
                        int b = Root(group, j);
                        group[Math.Max(a, b)] = Math.Min(a, b);
                    }
                }
            }
            Dictionary<int, List<uint>> groups = new Dictionary<int, List<uint>>();
            List<List<uint>> result = new List<List<uint>>();
            for (int i = 0; i < all.Count; i++)
            {
                int root = Root(group, i);
                List<uint> offsets;
                if (!groups.TryGetValue(root, out offsets))
                {
                    offsets = new List<uint>();
                    groups[root] = offsets;
                    result.Add(offsets);
                }
                offsets.Add(all[i].FeatureInfo.offset);
            }
            return result.Count > 1 ? result : null;
        }

        /// <summary>One copy of this street per group of street records, those filter accepts.</summary>
        internal StreetData[] cfffdd894a6906e19a2ed03915d8f363d(IEnumerable<List<uint>> segmentGroups, Func<StreetData, bool> filter)
        {
            List<StreetData> result = new List<StreetData>();
            foreach (List<uint> offsets in segmentGroups)
            {
                StreetData segment = Clone();
                segment.ClearStreets();
                segment.ca61c1d0937d1352645fa3c517bdd8b32 = null;
                foreach (Street street in Streets)
                {
                    if (offsets.Contains(street.FeatureInfo.offset))
                    {
                        segment.AddStreetRecord(street);
                    }
                }
                if (filter(segment))
                {
                    result.Add(segment);
                }
            }
            return result.ToArray();
        }

        /// <summary>Adds the zips of street records not counted yet and loads their place names.</summary>
        internal void cdbcdfb79254dc321d8c005b9b8106445()
        {
            foreach (Street street in Streets)
            {
                AddZipOf(street.LeftZip);
                AddZipOf(street.RightZip);
            }
            EnsureZip();
        }

        /// <summary>Reloads the place names and postcodes of all zips.</summary>
        internal void cb7b4709058609caaf9a11c0af22cae80()
        {
            HouseNumberAndExtensionVariations = null;
            cf00c1c476247bf9289c7c7ea90a69e89 = null;
            cff80ac1c9f31f410d9e72735308eab51 = new Set<string>();
            foreach (uint zip in c735aeac5869e9989d784ae41eee4bcff)
            {
                LoadZipData(zip);
            }
            c9bff8611c32286c1cd0be64e4148bb58();
        }

        /// <summary>Rebuilds the name data after street records were added.</summary>
        internal void ce5610695c280511cb1c9b31206fd3a71()
        {
            namesBuiltFor = -1;
            c9bff8611c32286c1cd0be64e4148bb58();
        }

        /// <summary>Forgets the derived names and postcode list so they are rebuilt on next use.</summary>
        internal void c9bff8611c32286c1cd0be64e4148bb58()
        {
            collatedName = null;
            primaryName = null;
            postcodes = null;
        }

        /// <summary>Chooses the collated name now.</summary>
        internal void cd8cf8fd0eaa7841dc7bd9d689f0d1ecb()
        {
            collatedName = FindBestName() ?? cd6dad7c34a54cf99519b24bde5457d98 ?? (names.Length > 0 ? names[0] : string.Empty);
        }

        /// <summary>The first link of the first street record, or null.</summary>
        internal StreetLink c4edf0ada53794e752e9d34e30e0b0623()
        {
            List<Street> all = Streets;
            return all.Count > 0 ? LocalStreetLink.GetStreetLink(all[0].FeatureInfo, 0u) : null;
        }

        /// <summary>Sets (replace) or adds the query words that may be postcodes of the street.</summary>
        internal void c28baa9b0ec59c3d15a76ae4cc242b9cd(string[] words, bool replace)
        {
            if (replace || queryPostcodes == null)
            {
                queryPostcodes = new List<string>();
            }
            foreach (string word in words)
            {
                if (!string.IsNullOrEmpty(word))
                {
                    queryPostcodes.Add(CompactPostcode(word));
                }
            }
        }

        /// <summary>Recomputes HasPostcodeMatch from the query words.</summary>
        internal void c1e379b4f12f5ea10e1ebf1130867e724()
        {
            HasPostcodeMatch = false;
            if (queryPostcodes == null)
            {
                return;
            }
            foreach (string postcode in cff80ac1c9f31f410d9e72735308eab51)
            {
                string compact = CompactPostcode(postcode);
                if (queryPostcodes.Exists(word => compact.StartsWith(word, StringComparison.Ordinal)))
                {
                    HasPostcodeMatch = true;
                    return;
                }
            }
        }

        public override string ToString()
        {
            List<string> parts = new List<string> { CollatedName };
            foreach (string name in StreetSuffix)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    parts.Add(name);
                }
            }
            return string.Join(", ", parts.ToArray());
        }

        private void ClearStreets()
        {
            streets = new List<Street>();
            loadedOffsets = new Set<uint>();
            cb9c10bd17205bcaa1df56f6a9c4d74de = new Set<uint>();
            c735aeac5869e9989d784ae41eee4bcff = new Set<uint>();
            RegionNames = null;
            RegionTokens = null;
            HouseNumberAndExtensionVariations = null;
            cf00c1c476247bf9289c7c7ea90a69e89 = null;
            cff80ac1c9f31f410d9e72735308eab51 = new Set<string>();
            namesBuiltFor = -1;
            c9bff8611c32286c1cd0be64e4148bb58();
        }

        private void AddStreetRecord(Street street)
        {
            uint offset = street.FeatureInfo.offset;
            if (cb9c10bd17205bcaa1df56f6a9c4d74de.Add(offset))
            {
                loadedOffsets.Add(offset);
                streets.Add(street);
                ce5610695c280511cb1c9b31206fd3a71();
            }
        }

        private void AddZipOf(uint zip)
        {
            if (zip != 0u && c735aeac5869e9989d784ae41eee4bcff.Add(zip))
            {
                LoadZipData(zip);
            }
        }

        private void LoadZipData(uint zip)
        {
            GBMarshalHelper.FakeZip data = GBMarshalHelper.ReadFakeZipCached(RepositoryId, (int)zip);
            if (HouseNumberAndExtensionVariations == null || cf00c1c476247bf9289c7c7ea90a69e89 == null)
            {
                HouseNumberAndExtensionVariations = NewSets(data.Names.Length);
                cf00c1c476247bf9289c7c7ea90a69e89 = NewSets(data.Regions.Length);
            }
            string[] current = RegionNames ?? (string[])data.Names.Clone();
            if (current.Length == data.Names.Length && HouseNumberAndExtensionVariations.Length == data.Names.Length)
            {
                FillZipData(zip, data.Names, ref current, ref HouseNumberAndExtensionVariations);
            }
            RegionNames = current;
            current = RegionTokens ?? (string[])data.Regions.Clone();
            if (current.Length == data.Regions.Length && cf00c1c476247bf9289c7c7ea90a69e89.Length == data.Regions.Length)
            {
                FillZipData(zip, data.Regions, ref current, ref cf00c1c476247bf9289c7c7ea90a69e89);
            }
            RegionTokens = current;
            SetPostcode(zip, data.c348c0f757712f2f362940ef1139f7159);
        }

        private void BuildNames()
        {
            List<Street> all = Streets;
            if (namesBuiltFor == all.Count && nameCounts != null)
            {
                return;
            }
            nameCounts = new Dictionary<string, int>();
            normalizedNames = new Dictionary<string, string>();
            foreach (Street street in all)
            {
                if (string.IsNullOrEmpty(street.Name))
                {
                    continue;
                }
                int count;
                nameCounts.TryGetValue(street.Name, out count);
                nameCounts[street.Name] = count + 1;
                if (!normalizedNames.ContainsKey(street.Name))
                {
                    normalizedNames[street.Name] = NormalizeStreetName(street.Name);
                }
            }
            namesBuiltFor = all.Count;
            primaryName = null;
        }

        private static bool Touch(Street first, Street second)
        {
            if (first.Points == null || second.Points == null || first.Points.Length == 0 || second.Points.Length == 0)
            {
                return false;
            }
            LatLon a1 = first.Points[0], a2 = first.Points[first.Points.Length - 1];
            LatLon b1 = second.Points[0], b2 = second.Points[second.Points.Length - 1];
            return a1 == b1 || a1 == b2 || a2 == b1 || a2 == b2;
        }

        private static int Root(int[] group, int i)
        {
            while (group[i] != i)
            {
                i = group[i];
            }
            return i;
        }

        private static Set<string>[] NewSets(int count)
        {
            Set<string>[] sets = new Set<string>[count];
            for (int i = 0; i < count; i++)
            {
                sets[i] = new Set<string>();
            }
            return sets;
        }

        private static Set<string>[] CopySets(Set<string>[] sets)
        {
            return sets == null ? null : Array.ConvertAll(sets, set => new Set<string>(set));
        }

        private static string CompactPostcode(string text)
        {
            return text.Replace(" ", string.Empty).ToLowerInvariant();
        }
    }
}
