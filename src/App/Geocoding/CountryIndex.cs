using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// The region index of one country.
    /// </summary>
    internal abstract class CountryIndex : IDisposable
    {
        private static readonly Regex Spaces = new Regex(@"\s+");
        private static readonly Regex Punctuation = new Regex(@"[^\w\s'&-]");
        private const int MaxFakeZipsPerPostcode = 1024;

        protected int levelCount;
        protected int subregionLevelCount;
        protected internal readonly uint dataFile;
        protected internal readonly Country countryId;
        private bool disposed;

        protected CountryIndex(uint id, Country country)
        {
            dataFile = id;
            countryId = country;
        }

        /// <summary>
        /// Collapses each run of white space to one space and trims the ends.
        /// </summary>
        internal static string NormalizeSpacing(string text)
        {
            return Spaces.Replace(text, " ").Trim();
        }

        /// <summary>
        /// The street name as the street index stores it: punctuation becomes a space, spacing is collapsed.
        /// </summary>
        internal static string NormalizeStreetName(string name)
        {
            return NormalizeSpacing(Punctuation.Replace(name, " "));
        }

        internal abstract RegionData[] FindRegions(int level, IRegion parent, string name, ElementKind kind, uint maxResults, bool includeLowerLevels, Func<bool> isCancelled, out SearchResult result, CancelSource.CancellationFlag cancelFlag);

        internal abstract IRegion GetParentRegion(IRegion region);

        internal abstract uint[] GetFakeZipIds(IRegion region);

        internal abstract uint[] GetNeighbouringFakeZipIds(IRegion region);

        internal abstract BoundingBox[] GetBoundingBoxes(IRegion region);

        internal abstract List<string> GetTopLevelRegionNames();

        internal abstract SearchResult SearchStreets(string streetName, int maxResults, CancelSource.CancellationFlag cancelFlag, List<StreetCandidate> candidates, List<IRegion> regions, string qualifier, bool allowPartial, string postcode, bool allowFallback);

        internal abstract SearchResult SearchFakeZip(string streetName, List<StreetCandidate> candidates, CancelSource.CancellationFlag cancelFlag, string postcode);

        internal int NumRegionLevels
        {
            get { return levelCount; }
        }

        internal int NumSubregionLevels
        {
            get { return subregionLevelCount; }
        }

        /// <summary>The query-array index of the i-th region level counted from the top (i ancestors above it; 0 is the top level).</summary>
        protected int LevelAt(int i)
        {
            if (i < 0 || i >= levelCount)
                throw new ArgumentOutOfRangeException("i");
            return levelCount - 1 - i;
        }

        /// <summary>The query-array index of the i-th subregion level (0 is the deepest, level -subregionLevelCount).</summary>
        protected int SubregionLevelAt(int i)
        {
            if (i < 0 || i >= subregionLevelCount)
                throw new ArgumentOutOfRangeException("i");
            return i;
        }

        protected void CheckNotDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>
        /// Calls action with each search form of the name and the set of names it stands for: the
        /// name itself, or its expansions when a postcode is embedded in it.
        /// </summary>
        protected void ForEachNameVariant(string name, Action<string, Set<string>> action)
        {
            string[] expanded;
            Set<string> postcodes;
            if (!PostcodeLookup.TryExpand(name, out expanded, out postcodes))
                expanded = new[] { name };
            foreach (string variant in expanded)
            {
                string key = NormalizeStreetName(variant);
                if (variant.EndsWith(" ", StringComparison.Ordinal) && key.Length > 0)
                    key += " ";
                action(key, new Set<string> { NormalizeSpacing(variant) });
            }
        }

        /// <summary>
        /// The fake zips of the postcode (or postcode prefix) from the native postcode reader.
        /// allowPartial is true when the text names several fake zips, i.e. it is only part of a postcode.
        /// </summary>
        protected unsafe int[] GetFakeZipsForPostcode(string postcode, out bool allowPartial)
        {
            allowPartial = false;
            if (string.IsNullOrEmpty(postcode))
                return new int[0];
            IntPtr reader = NativeMethods.OpenDataset((int)dataFile, (int)countryId);
            IntPtr text = StringUtil.ANSIStringToIntPtr(postcode.Replace(" ", string.Empty).ToUpper());
            try
            {
                uint[] buffer = new uint[MaxFakeZipsPerPostcode];
                uint count = (uint)buffer.Length;
                fixed (uint* zips = buffer)
                    NativeMethods.GetFeatureAttribute(reader, text, (IntPtr)zips, ref count);
                count = Math.Min(count, (uint)buffer.Length);
                int[] ids = new int[count];
                for (int i = 0; i < ids.Length; i++)
                    ids[i] = (int)buffer[i];
                allowPartial = ids.Length > 1;
                return ids;
            }
            finally
            {
                Marshal.FreeHGlobal(text);
                NativeMethods.CloseHandle4(reader);
            }
        }

        /// <summary>
        /// Adds the street to candidates unless a street of the same names and region was found
        /// before, in which case the offset and zips are merged into that one. nameFilter (the
        /// searched postcode) is recorded on the candidate.
        /// </summary>
        internal static void AddCandidate(bool allowPartial, ICollection<StreetCandidate> candidates, bool isPrimary, Dictionary<string, StreetCandidate> byKey, ref int count, string nameFilter, uint offset, uint[] zips, StreetCandidate candidate)
        {
            StreetCandidate existing;
            if (byKey.TryGetValue(candidate.CandidateKey, out existing))
            {
                existing.AddOffset(offset, zips);
                existing.IsPrimary |= isPrimary;
                return;
            }
            candidate.IsPrimary = isPrimary;
            candidate.SearchedPostcode = nameFilter;
            candidate.AddOffset(offset, zips);
            byKey[candidate.CandidateKey] = candidate;
            candidates.Add(candidate);
            count++;
        }

        /// <summary>
        /// Orders the found streets: primary before fallback, inside the searched regions before
        /// outside; and records the searched text and postcode on each.
        /// </summary>
        protected void FinishStreetSearch(List<IRegion> regions, List<StreetCandidate> candidates, string searchedName, string postcode)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                candidates[i].SearchedName = searchedName;
                if (candidates[i].SearchedPostcode == null)
                    candidates[i].SearchedPostcode = postcode;
                candidates[i].FoundOrder = i;
            }
            candidates.Sort((a, b) =>
            {
                int c = b.IsPrimary.CompareTo(a.IsPrimary);
                if (c == 0)
                    c = a.IsOutsideRegion.CompareTo(b.IsOutsideRegion);
                return c != 0 ? c : a.FoundOrder.CompareTo(b.FoundOrder);
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }
    }
}
