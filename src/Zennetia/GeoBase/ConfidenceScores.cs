/*
 * Per-field match confidence for a geocoded address, from number to subregion. Every field is
 * marked for JSON serialization, and no code here assigns them, which is why warning 649 (field
 * never assigned) is suppressed around them. The order of the fields is the order in which they
 * are declared for serialization.
 */
namespace Zennetia.GeoBase
{
    using Internal;

    [JSONSerializable]
    public struct ConfidenceScores
    {
// ReSharper disable UnassignedReadonlyField
#pragma warning disable 649
// ReSharper disable InconsistentNaming
        [Serialize] public float Number;
        [Serialize] public float TypeBefore;
        [Serialize] public float Prefix;
        [Serialize] public float Name;
        [Serialize] public float Suffix;
        [Serialize] public float TypeAfter;
        [Serialize] public float City;
        [Serialize] public float Region;
        [Serialize] public float Postcode;
        [Serialize] public float Subregion;
// ReSharper restore InconsistentNaming        
#pragma warning restore 649
// ReSharper restore UnassignedReadonlyField
    }

}
