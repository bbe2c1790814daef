/*
 * Selects what a cost measures: distance (0), time (1) or a weighted mix (2).
 */
namespace App.Geocoding
{
    internal enum CostKind : int
    {
        Distance = 0,
        Time = 1,
        Weighted = 2
    }
}
