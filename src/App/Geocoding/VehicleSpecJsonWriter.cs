using System;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// The JSON form of a vehicle spec in routing-server requests and replies.
    /// </summary>
    static class VehicleSpecJsonWriter
    {
        internal static JSONObject WriteVehicleSpec(VehicleSpec spec)
        {
            var node = new JSONObject();
            node.put("Type", (int)spec.Type);
            node.put("Height", spec.HeightMeters);
            node.put("Width", spec.WidthMeters);
            node.put("Length", spec.LengthMeters);
            node.put("Weight", spec.WeightTonnes);
            return node;
        }

        internal static VehicleSpec ReadVehicleSpec(JSONObject node)
        {
            return new VehicleSpec
            {
                Type = (VehicleType)Convert.ToInt32(node["Type"]),
                HeightMeters = Convert.ToSingle(node["Height"]),
                WidthMeters = Convert.ToSingle(node["Width"]),
                LengthMeters = Convert.ToSingle(node["Length"]),
                WeightTonnes = Convert.ToSingle(node["Weight"])
            };
        }
    }
}
