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
        public Set<uint> c39250ca7e8423fac0b53e7da345cf5f6;

        /// <summary>Set when the match's zips miss every zip that holds the house number.</summary>
        public bool c67e57acbf5eb20b00493e2a88963faff;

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
            c39250ca7e8423fac0b53e7da345cf5f6 = other.c39250ca7e8423fac0b53e7da345cf5f6 != null ? new Set<uint>(other.c39250ca7e8423fac0b53e7da345cf5f6) : null;
            c67e57acbf5eb20b00493e2a88963faff = other.c67e57acbf5eb20b00493e2a88963faff;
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
        public double cf65817aa5ca6d7235b657b28f204b92e
        {
            get
            {
                return cef0f127671e070fa1fe4e4f1472c466f(Matches, true) + (Flags != null ? cef0f127671e070fa1fe4e4f1472c466f(Flags, true) : 0);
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
            c39250ca7e8423fac0b53e7da345cf5f6 = c39250ca7e8423fac0b53e7da345cf5f6 == null ? new Set<uint>(zips) : c39250ca7e8423fac0b53e7da345cf5f6.IntersectionWith(zips);
        }

        /// <summary>
        /// The summed charge of the tariffs; partial-word (Started) charges count only with
        /// includePartial.
        /// </summary>
        public static double cef0f127671e070fa1fe4e4f1472c466f(List<Tariff> tariffs, bool includePartial)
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
