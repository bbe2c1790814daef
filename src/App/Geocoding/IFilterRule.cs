/*
 * A named rule that applies a string value to an item and reports whether it is active.
 */
namespace App.Geocoding
{
    using Zennetia.GeoBase.Geocoding;

    internal interface IFilterRule<TItem>
    {
        string Key { get; }
        bool IsActive { get; }
        void Apply(TItem item, string value);
    }
}
