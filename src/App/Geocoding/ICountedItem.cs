/*
 * An item with a length and a settable position, which can be refreshed.
 */
namespace App.Geocoding
{
    internal interface ICountedItem
    {
        void Refresh();
        int Length { get; }
        int Position { get; set; }
    }
}
