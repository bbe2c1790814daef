namespace App.Geocoding
{
    /// <summary>
    /// A region of a country index. Levels count up from 0 (the lowest region level) to the top
    /// level; subregions have negative levels.
    /// </summary>
    internal interface IRegion
    {
        int Id { get; }

        int Level { get; }

        string Name { get; }

        /// <summary>The index the region comes from.</summary>
        CountryIndex Owner { get; }

        /// <summary>The parent's id, -1 at the top.</summary>
        int ParentId { get; }

        /// <summary>The parent region, null at the top.</summary>
        IRegion Parent { get; }

        /// <summary>True when region is this region or one of its ancestors, and for a null region.</summary>
        bool IsChildOf(IRegion region);
    }
}
