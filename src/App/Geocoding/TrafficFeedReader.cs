using System;
using System.Globalization;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Traffic;

namespace App.Geocoding
{
    internal static class TrafficFeedReader
    {
        /// <summary>
        /// Walks the reader forward until the closing RWS element, remembering the country code,
        /// link id, quality and matched TMC locations from earlier elements. Each CF or P element
        /// then sends one native real-time entry per location through the handle. Of the options,
        /// only UnitSystem is read.
        /// </summary>
        internal static void ReadTrafficFeed(XmlReader reader, ulong time, ulong duration, IntPtr handle, TmcLinkTable.FeedOptions options)
        {
            string linkId = null;
            string countryCode = null;
            string quality = null;
            // CF and P elements apply to the locations from the most recent TMC element; while
            // this is null, both are skipped.
            TmcLocation[] locations = null;

            while (reader.NodeType != XmlNodeType.EndElement ||
                   reader.Name != "RWS")
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "RWS":
                            countryCode = reader.GetAttribute("EBU_COUNTRY_CODE");
                            break;
                        case "RW":
                            linkId = reader.GetAttribute("LI");
                            break;
                        case "TMC":
                            {
                                string pointCode = reader.GetAttribute("PC");
                                quality = reader.GetAttribute("QD");
                                // The link id comes from the last RW element read, so it is null
                                // if a TMC element comes before any RW.
                                locations = TmcLinkTable.FindLocations(linkId, pointCode, quality);
                                break;
                            }
                        case "CF":
                            if (locations != null && reader.GetAttribute("TY") == "TR")
                            {
                                // The invariant culture makes "52.5" parse the same under any
                                // locale.
                                double speedValue = double.Parse(reader.GetAttribute("SP"), NumberFormatInfo.InvariantInfo);
                                if (options.UnitSystem == Utils.UnitOfMeasure.Metric)
                                {
                                    // Only with metric output and country code C, F or E1 is SP
                                    // converted from mph to km/h, so 60 becomes about 96.56 and is
                                    // sent as 97.
                                    if (countryCode == "C" || countryCode == "F")
                                        speedValue = MathUtil.ConvertUnits(speedValue, SpeedUnit.MilesPerHour, SpeedUnit.KilometersPerHour);
                                    else if (countryCode == "E1")
                                        speedValue = MathUtil.ConvertUnits(speedValue, SpeedUnit.MilesPerHour, SpeedUnit.KilometersPerHour);
                                }

                                foreach (TmcLocation tmcLocation in locations)
                                {
                                    // The entry covers a window centred on time, so time 1000 with
                                    // duration 300 gives 700 to 1300.
                                    TrafficNative.AddRealTimeEntry(handle, time - duration, time + duration, LinkIdToTMC.PackTMC(tmcLocation.ToString()), Convert.ToInt32(Math.Round(speedValue)));
                                }
                            }
                            break;
                        case "P":
                            {
                                double speed = double.Parse(reader.GetAttribute("SP"), NumberFormatInfo.InvariantInfo);
                                int minutesAhead = int.Parse(reader.GetAttribute("UT"), NumberFormatInfo.InvariantInfo);

                                if (locations != null)
                                {
                                    foreach (TmcLocation tmcLocation in locations)
                                    {
                                        // UT is in minutes, so UT 15 starts the window 900 units
                                        // after time. The speed is truncated and never converted,
                                        // so 47.9 is sent as 47.
                                        TrafficNative.AddRealTimeEntry(handle, time + (ulong)minutesAhead * 60, time + (ulong)minutesAhead * 60 + duration, LinkIdToTMC.PackTMC(tmcLocation.ToString()), (int)speed);
                                    }
                                }
                                break;
                            }
                    }
                }

                // NodeType None means nothing has been read yet or the stream has ended, so the
                // loop stops here if no closing RWS ever appears.
                if (reader.NodeType == XmlNodeType.None) break;
                reader.Read();
            }
        }
    }
}
