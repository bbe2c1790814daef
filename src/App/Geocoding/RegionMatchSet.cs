using System.Collections.Generic;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// How the region part of a query matched a street or region: the matched levels, the costs of
    /// the matches, the fake zips consistent with them and how the postcode matched.
    /// </summary>
    internal class RegionMatchSet
    {
        /// <summary>Region levels the query tokens matched, in match order.</summary>
        public List<int> TokenIndices = new List<int>();

        /// <summary>Costs of the region matches.</summary>
        public List<Tariff> Matches = new List<Tariff>();

        /// <summary>Extra costs of the match; null when there are none.</summary>
        public List<Tariff> Flags;

        /// <summary>How the postcode or region name matched; lower is better.</summary>
        public PostCodeMatchKind Rank;

        public int RankCode = -1;

        public int MatchScore;

        /// <summary>How the street's link matched; two Unset links combine to Valid.</summary>
        public PostCodeMatchKind Link;

        /// <summary>Whether primary query tokens were left that map to no region.</summary>
        public bool HasUnmatchedTokens;

        /// <summary>Fake zips consistent with every matched region; null when no region narrowed them.</summary>
        public Set<uint> Zips;

        /// <summary>Set when the match's zips miss every zip that holds the house number.</summary>
        public bool MissesNumberZips;

        public RegionMatchSet()
        {
        }

        public RegionMatchSet(RegionMatchSet other)
        {
            TokenIndices = new List<int>(other.TokenIndices);
            Matches = new List<Tariff>(other.Matches);
            Flags = other.Flags != null ? new List<Tariff>(other.Flags) : null;
            Rank = other.Rank;
            RankCode = other.RankCode;
            MatchScore = other.MatchScore;
            Link = other.Link;
            HasUnmatchedTokens = other.HasUnmatchedTokens;
            Zips = other.Zips != null ? new Set<uint>(other.Zips) : null;
            MissesNumberZips = other.MissesNumberZips;
        }

        public PostCodeMatchKind PostCodeMatch
        {
            get
            {
                return Rank;
            }
        }

        /// <summary>
        /// The cost of the match: the charges of its matches and extra costs. Lower is closer.
        /// </summary>
        public double Distance
        {
            get
            {
                return SumCharges(Matches, true) + (Flags != null ? SumCharges(Flags, true) : 0);
            }
        }

        public void Add(int level, IEnumerable<Tariff> tariffs)
        {
            AddLevel(level, tariffs);
        }

        /// <summary>Records a matched region level and the costs of matching it.</summary>
        public void AddLevel(int level, IEnumerable<Tariff> tariffs)
        {
            TokenIndices.Add(level);
            if (tariffs != null)
            {
                Matches.AddRange(tariffs);
            }
        }

        /// <summary>Narrows the zips to those of a matched region.</summary>
        public void AddRegion(Set<uint> zips)
        {
            if (zips == null)
            {
                return;
            }
            Zips = Zips == null ? new Set<uint>(zips) : Zips.IntersectionWith(zips);
        }

        /// <summary>
        /// The summed charge of the tariffs; partial-word (Started) charges count only with
        /// includePartial.
        /// </summary>
        public static double SumCharges(List<Tariff> tariffs, bool includePartial)
        {
            double total = 0;
            if (tariffs != null)
            {
                foreach (Tariff tariff in tariffs)
                {
                    if (includePartial || tariff.Mode != LinkEventKind.Started)
                    {
                        total += tariff.Charge;
                    }
                }
            }
            return total;
        }
    }
}
