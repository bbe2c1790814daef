using System.Collections.Generic;

namespace App.Geocoding
{
    /// <summary>
    /// One row found by an index search (string B-tree or location trie), handed to the
    /// candidate selector together with what the search knew when it found it.
    /// </summary>
    internal class BTreeRowContext
    {
        /// <summary>Offset of the street record the row points at.</summary>
        public uint Offset;

        /// <summary>Street number, units and other address parts of the query.</summary>
        public AddressRange Address;

        /// <summary>Whether the row was found by prefix rather than exact matching.</summary>
        public bool IsPrefix;

        /// <summary>Region code of a trie row, resolved through the region code table.</summary>
        public uint Key;

        public uint RowId;

        /// <summary>Match state at the row; a field, so matching can update it by reference.</summary>
        public AddressMatcher2.MatchState2 Level;

        /// <summary>Query tokens left unmatched when the row was reached.</summary>
        public string Name;

        /// <summary>Mask of the region levels the row may match.</summary>
        public ushort Round;

        /// <summary>Costs of the edits made to the query to reach the row.</summary>
        public List<Tariff> Tariffs = new List<Tariff>();

        /// <summary>The cross street of an intersection query; null for a plain street.</summary>
        public RouteOptions CrossStreet;

        /// <summary>The query part matched as the primary name (a cross-street name when that street is the row's own).</summary>
        public string PrimaryQueryMatched;

        /// <summary>Id of the query, part of the key under which matches are cached.</summary>
        public uint QueryId;

        /// <summary>Whether matches are cached as forced and lazily loaded substitutes may be validated.</summary>
        public bool IsForced;

        /// <summary>Whether names are matched regardless of case.</summary>
        public bool IgnoreCase;
    }
}
