/*
 * Extra per-link data holding a traffic signal location, mirrored natively and serialized to JSON.
 */
namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    [MakeNativeStruct("linkExtraData.h", "LinkExtraData")]
    [JSONSerializable]
    public struct LinkExtraData
    {
        [Serialize]
        public TrafficSignalLocation TrafficSignal;
    }
}
