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
        internal delegate bool CandidateValidator(StreetData candidate);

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
        internal Set<uint> StreetOffsets = new Set<uint>();

        /// <summary>Fake zips on either side of the street records.</summary>
        internal Set<uint> Zips = new Set<uint>();

        /// <summary>City and subregion names of the street's main zip, nearest first.</summary>
        internal string[] RegionNames;

        /// <summary>Region names (county, state ...) of the street's main zip, nearest first.</summary>
        internal string[] RegionTokens;

        /// <summary>Every city and subregion name seen per level over all zips.</summary>
        internal Set<string>[] HouseNumberAndExtensionVariations;

        /// <summary>Every region name seen per level over all zips.</summary>
        internal Set<string>[] RegionTokenVariations;

        /// <summary>Postcodes of all zips.</summary>
        internal Set<string> ZipPostcodes = new Set<string>();

        /// <summary>Location of the house number's postcode; Empty when not known.</summary>
        internal LatLon PostcodeLocation = LatLon.Empty;

        /// <summary>On the search object: the results, by name.</summary>
        internal Dictionary<string, StreetData> ResultsByName;

        /// <summary>The candidate matched earlier for the same street record, or null.</summary>
        internal StreetData PreviousCandidate;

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
            StreetOffsets = new Set<uint>(source.StreetOffsets);
            Zips = new Set<uint>(source.Zips);
            RegionNames = source.RegionNames;
            RegionTokens = source.RegionTokens;
            HouseNumberAndExtensionVariations = CopySets(source.HouseNumberAndExtensionVariations);
            RegionTokenVariations = CopySets(source.RegionTokenVariations);
            ZipPostcodes = new Set<string>(source.ZipPostcodes);
            PostcodeLocation = source.PostcodeLocation;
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
                foreach (uint offset in StreetOffsets)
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
        internal Dictionary<string, int> NameCounts
        {
            get
            {
                BuildNames();
                return nameCounts;
            }
        }

        /// <summary>The normalized form of each street name.</summary>
        internal Dictionary<string, string> NormalizedNames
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
                return new List<string>(NameCounts.Keys).ToArray();
            }
        }

        /// <summary>The name most of the street records carry (the first on a tie), or null.</summary>
        internal string PrimaryName
        {
            get
            {
                if (primaryName == null)
                {
                    int best = 0;
                    foreach (KeyValuePair<string, int> entry in NameCounts)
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
                    ChooseCollatedName();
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
                return ResultsByName == null ? 0 : ResultsByName.Count;
            }
        }

        /// <summary>Whether one of the words given to SetQueryPostcodes starts one of the street's postcodes.</summary>
        internal bool HasPostcodeMatch { get; private set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual string[] Postcodes
        {
            get
            {
                if (postcodes == null)
                {
                    postcodes = ZipPostcodes.ToArray();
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
            return Zips;
        }

        internal virtual Set<uint> GetAllZips()
        {
            return Zips;
        }

        /// <summary>Makes sure the place names of a zip are known.</summary>
        internal virtual void EnsureZip()
        {
            if (RegionNames == null && Zips.Count > 0)
            {
                LoadZipData(Zips.Any());
            }
        }

        internal virtual void SetPostcode(uint zip, string postcode)
        {
            if (!string.IsNullOrEmpty(postcode) && ZipPostcodes.Add(postcode))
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
                foreach (KeyValuePair<string, string> entry in NormalizedNames)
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
            StreetData existing = ResultsByName[name];
            foreach (Street street in streetData.Streets)
            {
                existing.AddStreetRecord(street);
            }
            existing.AddStreetZips();
        }

        /// <summary>
        /// On the search object: makes the candidate of the street record at offset and, when
        /// accept takes it, files it under its name. Returns the new result, or null when the
        /// candidate was rejected or merged into an earlier result of the same name.
        /// </summary>
        internal StreetData AddCandidate(uint offset, CandidateValidator accept)
        {
            if (previousByOffset == null)
            {
                previousByOffset = new Dictionary<uint, StreetData>();
                ResultsByName = new Dictionary<string, StreetData>();
            }
            StreetData candidate = CreateSubset(new uint[] { offset }, null);
            StreetData previous;
            previousByOffset.TryGetValue(offset, out previous);
            candidate.PreviousCandidate = previous;
            if (!accept(candidate))
            {
                return null;
            }
            previousByOffset[offset] = candidate;
            string name = candidate.Name;
            if (ResultsByName.ContainsKey(name))
            {
                MergeFrom(candidate, offset, name);
                return null;
            }
            StreetData segment = CreateSegment(candidate, name);
            ResultsByName[name] = segment;
            return segment;
        }

        /// <summary>
        /// A copy of this object that holds the street records at offsets and their zips; null
        /// when filter rejects it.
        /// </summary>
        internal StreetData CreateSubset(uint[] offsets, Func<StreetData, bool> filter)
        {
            StreetData result = Clone();
            result.ClearStreets();
            foreach (uint offset in offsets)
            {
                result.StreetOffsets.Add(offset);
            }
            result.AddStreetZips();
            return filter == null || filter(result) ? result : null;
        }

        /// <summary>
        /// Groups the street records into runs that touch end to end; null when they form a
        /// single run.
        /// </summary>
        internal IEnumerable<List<uint>> GetSegmentGroups()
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
        internal StreetData[] SplitIntoSegments(IEnumerable<List<uint>> segmentGroups, Func<StreetData, bool> filter)
        {
            List<StreetData> result = new List<StreetData>();
            foreach (List<uint> offsets in segmentGroups)
            {
                StreetData segment = Clone();
                segment.ClearStreets();
                segment.ResultsByName = null;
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
        internal void AddStreetZips()
        {
            foreach (Street street in Streets)
            {
                AddZipOf(street.LeftZip);
                AddZipOf(street.RightZip);
            }
            EnsureZip();
        }

        /// <summary>Reloads the place names and postcodes of all zips.</summary>
        internal void ReloadZipData()
        {
            HouseNumberAndExtensionVariations = null;
            RegionTokenVariations = null;
            ZipPostcodes = new Set<string>();
            foreach (uint zip in Zips)
            {
                LoadZipData(zip);
            }
            ResetDerivedData();
        }

        /// <summary>Rebuilds the name data after street records were added.</summary>
        internal void InvalidateNames()
        {
            namesBuiltFor = -1;
            ResetDerivedData();
        }

        /// <summary>Forgets the derived names and postcode list so they are rebuilt on next use.</summary>
        internal void ResetDerivedData()
        {
            collatedName = null;
            primaryName = null;
            postcodes = null;
        }

        /// <summary>Chooses the collated name now.</summary>
        internal void ChooseCollatedName()
        {
            collatedName = FindBestName() ?? PrimaryName ?? (names.Length > 0 ? names[0] : string.Empty);
        }

        /// <summary>The first link of the first street record, or null.</summary>
        internal StreetLink GetFirstStreetLink()
        {
            List<Street> all = Streets;
            return all.Count > 0 ? LocalStreetLink.GetStreetLink(all[0].FeatureInfo, 0u) : null;
        }

        /// <summary>Sets (replace) or adds the query words that may be postcodes of the street.</summary>
        internal void SetQueryPostcodes(string[] words, bool replace)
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
        internal void UpdatePostcodeMatch()
        {
            HasPostcodeMatch = false;
            if (queryPostcodes == null)
            {
                return;
            }
            foreach (string postcode in ZipPostcodes)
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
            StreetOffsets = new Set<uint>();
            Zips = new Set<uint>();
            RegionNames = null;
            RegionTokens = null;
            HouseNumberAndExtensionVariations = null;
            RegionTokenVariations = null;
            ZipPostcodes = new Set<string>();
            namesBuiltFor = -1;
            ResetDerivedData();
        }

        private void AddStreetRecord(Street street)
        {
            uint offset = street.FeatureInfo.offset;
            if (StreetOffsets.Add(offset))
            {
                loadedOffsets.Add(offset);
                streets.Add(street);
                InvalidateNames();
            }
        }

        private void AddZipOf(uint zip)
        {
            if (zip != 0u && Zips.Add(zip))
            {
                LoadZipData(zip);
            }
        }

        private void LoadZipData(uint zip)
        {
            GBMarshalHelper.FakeZip data = GBMarshalHelper.ReadFakeZipCached(RepositoryId, (int)zip);
            if (HouseNumberAndExtensionVariations == null || RegionTokenVariations == null)
            {
                HouseNumberAndExtensionVariations = NewSets(data.Names.Length);
                RegionTokenVariations = NewSets(data.Regions.Length);
            }
            string[] current = RegionNames ?? (string[])data.Names.Clone();
            if (current.Length == data.Names.Length && HouseNumberAndExtensionVariations.Length == data.Names.Length)
            {
                FillZipData(zip, data.Names, ref current, ref HouseNumberAndExtensionVariations);
            }
            RegionNames = current;
            current = RegionTokens ?? (string[])data.Regions.Clone();
            if (current.Length == data.Regions.Length && RegionTokenVariations.Length == data.Regions.Length)
            {
                FillZipData(zip, data.Regions, ref current, ref RegionTokenVariations);
            }
            RegionTokens = current;
            SetPostcode(zip, data.Postcode);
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
