/*
 * Asks a remote routing service for a truck route through a list of stops and turns its reply into
 * Directions. The caller writes the request with WriteQueryString, which builds an ASCII
 * form-style string with an optional signature, the stop coordinates and fixed service options,
 * and then hands the reply stream to ReadResponse. ReadResponse collects key=value lines,
 * ParseValues turns the numbered Dir entries into RouteStep objects stored in movements, and
 * CreateDirections joins their points into one list before the result goes to the callback.
 * Timeout scales with the number of stops unless set explicitly.
 */
namespace App.Geocoding
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Exceptions;
    using Zennetia.GeoBase.Routing;

    /// <summary>
    /// Requests a truck route between stops from a remote routing service.
    /// </summary>
    class DirectionsRequest : RouteRequestBase
    {
        RouteStop[] Addresses;
        string ClientID;
        string ClientKey;
        /// <summary>
        /// 0 means no explicit timeout, and the Timeout property then derives one from the stop
        /// count.
        /// </summary>
        int timeout;
        Action<Directions> resultCallback;
        /// <summary>
        /// Filled by ParseValues in response order and read by CreateDirections; ReadResponse calls
        /// them in that order.
        /// </summary>
        List<RouteStep> movements;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectionsRequest"/>.
        /// </summary>
        public DirectionsRequest(RouteStop[] addresses, string clientID, string clientKey, Action<Directions> resultCallback)
        {
            ClientID = clientID;
            ClientKey = clientKey;
            Addresses = addresses;
            timeout = 0;
            this.resultCallback = resultCallback;
            movements = new List<RouteStep>();
        }

        /// <summary>
        /// These fixed options are appended after the stop coordinates in WriteQueryString and are
        /// the same for every request.
        /// </summary>
        Dictionary<string, string> GetRequestParameters()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            parameters.Add("Service", "Route::GetTruckRoute");
            parameters.Add("OutputTurnAngles", "Enable");
            parameters.Add("OutputPointList", "Enable");
            parameters.Add("PointListFormat", "Big");
            parameters.Add("RouteType", "custom");
            parameters.Add("Units", "Metric");

            return parameters;
        }

        Directions CreateDirections()
        {
            // Points are concatenated in movement order; since ParseValues makes each movement
            // start at the previous one's last point, that shared point appears twice, once in
            // each movement's index range.
            List<LatLon> points = new List<LatLon>();
            foreach (RouteStep movement in movements)
            {
                points.AddRange(movement.Points);
            }
            DirectionsFactory factory = new DirectionsFactory(points.ToArray());

            // start is where the current movement's points begin in the combined array: for
            // movements of 3 and 2 points, the depart entry covers index 0, a turn covers 1 to 2,
            // and the next movement covers 3 to 4.
            int start = 0;
            foreach (RouteStep movement in movements)
            {
                // A departure is split: its first point alone is the Depart movement, and any
                // further points of the same step are reported as one Turn carrying the same info.
                if (movement.Type == MovementType.Depart)
                {
                    factory.AddMovement(start, start, movement.Type, movement.Info);

                    if (movement.Points.Count > 1)
                    {
                        factory.AddMovement(start + 1, start + movement.Points.Count - 1, MovementType.Turn, movement.Info);
                    }
                }
                else
                {
                    factory.AddMovement(start, start + movement.Points.Count - 1, movement.Type, movement.Info);
                }

                start += movement.Points.Count;
            }

            return factory.GenerateDirections();
        }

        /// <summary>
        /// Returns the 16-byte MD5 of the ASCII bytes of input as 32 lowercase hex characters, two
        /// per byte from the x2 format.
        /// </summary>
        private static string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the request to be sent.
        /// </summary>
        public void WriteQueryString(Stream outStream)
        {
            // Config and ClientId both carry ClientID.
            StringBuilder sb = new StringBuilder(string.Format("Config={0}", ClientID));

            // A signature is added only when ClientID is non-empty.
            if (ClientID.Length > 0)
            {
                // The timestamp is the whole seconds since the Unix epoch in UTC, written as
                // lowercase hex, and the signature is that hex text followed by the MD5 of key,
                // timestamp and client id joined in that order; for 1,700,000,000 seconds the
                // prefix is 6553f100.
                TimeSpan span = DateTime.UtcNow - new DateTime(1970, 1, 1);
                string epochSeconds = ((int)span.TotalSeconds).ToString("x");
                string inputToMd5 = ClientKey + epochSeconds + ClientID;
                string md5 = CreateMD5(inputToMd5);
                sb.Append(String.Format("&Signature={0}{1}", epochSeconds, md5));
            }

            sb.Append(string.Format("&ClientId={0}", ClientID));

            // Stops are numbered from 0 in array order as Addr0_Lon, Addr0_Lat, Addr1_Lon and so
            // on.
            for (int i = 0; i < Addresses.Length; i++)
            {
                // Written with the invariant culture, so the decimal separator is a point on
                // every machine.
                sb.Append(string.Format("&Addr{0}_Lon={1}", i, Addresses[i].Location.Lon.ToString(CultureInfo.InvariantCulture)));
                sb.Append(string.Format("&Addr{0}_Lat={1}", i, Addresses[i].Location.Lat.ToString(CultureInfo.InvariantCulture)));
            }

            Dictionary<string, string> parameters = GetRequestParameters();
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                sb.Append(string.Format("&{0}={1}", pair.Key, pair.Value));
            }

            // ASCII encoding turns any non-ASCII character, such as one in ClientID, into a
            // question mark.
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(sb.ToString());

            outStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Processes the response into results.
        /// </summary>
        public void ReadResponse(Stream inStream)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            using (StreamReader reader = new StreamReader(inStream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only lines with an = after at least one character are kept; the split is at
                    // the first =, so a value may itself contain =, and a later line with the same
                    // key replaces an earlier one.
                    int separatorIndex = line.IndexOf("=");
                    if (separatorIndex > 0)
                    {
                        string key = line.Substring(0, separatorIndex);
                        string value = line.Substring(separatorIndex + 1);

                        values[key] = value;
                    }
                }
            }

            // ParseValues throws NavigoServiceFailedException on an error reply or an unusable
            // route, so the callback runs only after a route was parsed.
            ParseValues(values);

            resultCallback(CreateDirections());
        }

        void ParseValues(Dictionary<string, string> values)
        {
            // An ErrorMessage key wins over any direction data in the same reply.
            if (values.ContainsKey("ErrorMessage"))
            {
                throw new NavigoServiceFailedException(values["ErrorMessage"]);
            }

            // Directions are read from Dir0 upward and the loop ends at the first index with no
            // _Type key, so entries after a gap are ignored.
            for (int i = 0; values.ContainsKey(string.Format("Dir{0}_Type", i)); i++)
            {
                RouteStep movement = new RouteStep();

                // The type is lowercased before comparing, so Origin and ORIGIN both map to
                // Depart.
                string type = values[string.Format("Dir{0}_Type", i)].ToLower();
                if (type.Equals("origin"))
                {
                    movement.Type = MovementType.Depart;
                }
                else if (type.Equals("navigation"))
                {
                    movement.Type = MovementType.Turn;
                }
                else if (type.Equals("destination"))
                {
                    movement.Type = MovementType.Arrive;
                }
                else
                {
                    throw new NavigoServiceFailedException(string.Format(
                        "Response contained an unknown direction type \"{0}\"", type));
                }

                if (values.ContainsKey(string.Format("Dir{0}_PointList", i)))
                {
                    string pointlist = values[string.Format("Dir{0}_PointList", i)];
                    // Each space-separated item is a lon,lat pair; the two parts are swapped into
                    // lat,lon order before building the LatLon, so 4.9,52.3 becomes 52.3,4.9.
                    string[] points = pointlist.Split(new char[] { ' ' });
                    foreach (string pointstring in points)
                    {
                        string[] parts = pointstring.Split(new char[] { ',' });
                        movement.Points.Add(new LatLon(parts[1] + "," + parts[0]));
                    }
                }
                else if (values.ContainsKey(string.Format("Dir{0}_Lat", i)) && values.ContainsKey(string.Format("Dir{0}_Lon", i)))
                {
                    // Without a point list, a single point is built from separate _Lat and _Lon
                    // values.
                    LatLon point = new LatLon(string.Format("{0},{1}", values[string.Format("Dir{0}_Lat", i)], values[string.Format("Dir{0}_Lon", i)]));
                    movement.Points.Add(point);
                }

                if (values.ContainsKey(string.Format("Dir{0}_Speed", i)))
                {
                    // int.Parse uses the current culture and throws FormatException for a
                    // non-integer value, which ends parsing of the whole reply; the same holds for
                    // length and bearings below.
                    movement.Info.SetSpeedLimit(int.Parse(values[string.Format("Dir{0}_Speed", i)]), SpeedUnit.KilometersPerHour);
                }
                else
                {
                    // Default to a speed of 1 kmh.
                    movement.Info.SetSpeedLimit(1, SpeedUnit.KilometersPerHour);
                }

                if (values.ContainsKey(string.Format("Dir{0}_Length", i)))
                {
                    // Without a _Length key the step keeps whatever length RouteStep starts with.
                    movement.Length = int.Parse(values[string.Format("Dir{0}_Length", i)]);
                }

                if (values.ContainsKey(string.Format("Dir{0}_ArrivalBearing", i)))
                {
                    movement.Info.EntryHeading = int.Parse(values[string.Format("Dir{0}_ArrivalBearing", i)]);
                }

                if (values.ContainsKey(string.Format("Dir{0}_DepartureBearing", i)))
                {
                    movement.Info.ExitHeading = int.Parse(values[string.Format("Dir{0}_DepartureBearing", i)]);
                }
                movements.Add(movement);
            }

            // Error messages
            if (movements.Count == 0)
            {
                // No parsed direction means no route: a Warning from the service becomes the
                // message when present.
                if (values.ContainsKey("Warning"))
                {
                    throw new NavigoServiceFailedException("Warning: " + values["Warning"]);
                }
                else
                {
                    throw new NavigoServiceFailedException("Could not parse a route from the server's response");
                }
            }

            // movements has at least one entry here, so the last element exists.
            RouteStep lastMove = movements[movements.Count - 1];
            if (lastMove.Type != MovementType.Arrive)
            {
                throw new NavigoServiceFailedException("Last direction was not a destination");
            }

            // Join each movement to the last point of the movement before it
            LatLon prevMovePoint = LatLon.Empty;
            foreach (RouteStep move in movements)
            {
                // LatLon.Empty marks that no earlier movement exists, so the first movement keeps
                // its own start point.
                if (prevMovePoint != LatLon.Empty)
                {
                    if (move.Points[0] != prevMovePoint)
                    {
                        // Replacing the first point makes each movement begin exactly where the
                        // previous one ended, so the combined list in CreateDirections has no gap
                        // between steps.
                        move.Points[0] = prevMovePoint;
                    }
                }

                prevMovePoint = move.Points[move.Points.Count - 1];
            }
        }

        /// <summary>
        /// The request timeout; unless set, 20000 for each stop.
        /// </summary>
        public int Timeout
        {
            get
            {
                // Because 0 means unset, setting Timeout to 0 brings back the per-stop default;
                // with 3 stops that default is 60000.
                if (timeout != 0)
                {
                    return timeout;
                }
                else
                {
                    return Addresses.Length * 20000;
                }
            }
            set
            {
                timeout = value;
            }
        }
    }
}
