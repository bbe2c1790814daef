/*
 * Holds a tile's expiry time and stores it in JSON as ticks under "exp". A missing value becomes
 * the latest possible time, and the value read back is marked as UTC whatever its kind was when
 * written.
 */
using System;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.GeoStream.Server
{
    public class TileMetaData : IJSONSerializable
    {
        public DateTime Expiry { get; set; }

        public string JSONName { get { return "__TileMetaData"; } }

        public JSONObject ToJSON()
        {
            return new JSONObject { { EXPIRY, Expiry.Ticks } };
        }

        public void FromJSON(JSONObject source)
        {
            Expiry = new DateTime(source.Get(EXPIRY, DateTime.MaxValue.Ticks), DateTimeKind.Utc);
        }

        private const string EXPIRY = "exp";
    }
}
