using System;
using System.Globalization;
using System.Xml;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// The XML form of a vehicle spec: a VehicleSpec element with one attribute per field.
    /// </summary>
    static class VehicleSpecXml
    {
        internal const string ElementName = "VehicleSpec";

        internal static void WriteVehicleSpec(VehicleSpec spec, XmlElement parent)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(ElementName);
            element.SetAttribute("Type", ((int)spec.Type).ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("Height", spec.HeightMeters.ToString("R", CultureInfo.InvariantCulture));
            element.SetAttribute("Width", spec.WidthMeters.ToString("R", CultureInfo.InvariantCulture));
            element.SetAttribute("Length", spec.LengthMeters.ToString("R", CultureInfo.InvariantCulture));
            element.SetAttribute("Weight", spec.WeightTonnes.ToString("R", CultureInfo.InvariantCulture));
            parent.AppendChild(element);
        }

        internal static VehicleSpec ReadVehicleSpec(XmlNode node)
        {
            var element = (XmlElement)node;
            return new VehicleSpec
            {
                Type = (VehicleType)int.Parse(element.GetAttribute("Type"), CultureInfo.InvariantCulture),
                HeightMeters = float.Parse(element.GetAttribute("Height"), CultureInfo.InvariantCulture),
                WidthMeters = float.Parse(element.GetAttribute("Width"), CultureInfo.InvariantCulture),
                LengthMeters = float.Parse(element.GetAttribute("Length"), CultureInfo.InvariantCulture),
                WeightTonnes = float.Parse(element.GetAttribute("Weight"), CultureInfo.InvariantCulture)
            };
        }
    }
}
