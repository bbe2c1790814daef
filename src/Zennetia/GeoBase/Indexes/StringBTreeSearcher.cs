using System;
using System.Collections.Generic;
using App.Geocoding;

namespace Zennetia.GeoBase.Indexes
{
    /// <summary>
    /// Searches a native string B-tree of a repository. The tree holds one inner tree (or several)
    /// per region (cluster) id; -1 is the tree of streets without a region.
    /// </summary>
    internal sealed class StringBTreeSearcher : IDisposable
    {
        private const int RowsPerRead = 64;

        /// <summary>
        /// Takes one row; returns the number of results so far and sets result to Searching to go on.
        /// </summary>
        internal delegate int RowCallback(StringBTreeSearchRow row, out SearchResult result);

        private StringBTreeSearchRow[] rows = new StringBTreeSearchRow[RowsPerRead];

        public static bool HasIndex(uint repositoryId, string indexName)
        {
            return BTreeHelper.DataPointerExists(repositoryId, indexName);
        }

        /// <summary>
        /// Reads the rows whose key matches text (by prefix, exactly, or all keys) in the inner trees
        /// of the filter's region ids, from the filter's Position on, and passes them to callback.
        /// Stops with TooManyResults when callback reports limit results or shouldContinue says no
        /// after a region, and with the callback's own result when it is not Searching.
        /// </summary>
        public unsafe SearchResult Search(uint repositoryId, string indexName, StringSearchFlags flags, string text,
            OffsetFilter filter, int limit, RowCallback callback, Func<bool> shouldContinue)
        {
            if (rows == null)
                throw new ObjectDisposedException("StringBTreeSearcher");
            int repository = (int)repositoryId;
            string start = flags == StringSearchFlags.MatchAll ? string.Empty : text;
            string end = flags == StringSearchFlags.MatchAll ? string.Empty
                : flags == StringSearchFlags.ExactMatch ? text + "\u0001" : StringUtil.LexicalIncrement(text);
            int[] regions = filter == null || filter.Offsets.Length == 0 ? new[] { -1 } : filter.Offsets;
            for (int i = filter == null ? 0 : Math.Max(0, filter.Position); i < regions.Length; i++)
            {
                if (filter != null)
                    filter.Position = i;
                uint inner = 0;
                while (true)
                {
                    uint next = NativeMethods.ExecuteUIntQuery(repository, indexName, regions[i], inner);
                    if (next == 0 || next == inner)
                        break;
                    inner = next;
                    StringBTreeSearchMeta meta = new StringBTreeSearchMeta();
                    NativeMethods.SearchStringBTree(repository, indexName, start, end, regions[i], inner, ref meta);
                    int read;
                    do
                    {
                        fixed (StringBTreeSearchRow* buffer = rows)
                            read = NativeMethods.SearchStringBTreeNext(repository, indexName, ref meta, (IntPtr)buffer, rows.Length);
                        for (int r = 0; r < read && r < rows.Length; r++)
                        {
                            SearchResult result;
                            int count = callback(rows[r], out result);
                            if (result != SearchResult.Searching)
                                return result;
                            if (count >= limit)
                                return SearchResult.TooManyResults;
                        }
                    }
                    while (read > 0 && meta.finished == 0);
                }
                if (shouldContinue != null && !shouldContinue())
                {
                    if (filter != null)
                        filter.Position = i + 1;
                    return SearchResult.TooManyResults;
                }
            }
            if (filter != null)
                filter.Position = regions.Length;
            return SearchResult.SearchCompleted;
        }

        public void Dispose()
        {
            rows = null;
        }

        /// <summary>
        /// The region (cluster) ids a search runs over, in search order; Position is the next one to search.
        /// </summary>
        internal sealed class OffsetFilter : ICountedItem
        {
            public OffsetFilter(IEnumerable<int> offsets)
            {
                Offsets = new List<int>(offsets).ToArray();
            }

            public int[] Offsets { get; private set; }

            public int Length
            {
                get { return Offsets.Length; }
            }

            public int Position { get; set; }

            public void Refresh()
            {
                Position = 0;
            }
        }
    }
}
