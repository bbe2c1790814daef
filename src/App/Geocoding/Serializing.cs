/*
 * Builds cost-matrix requests for a set of stops and decodes the server's replies into rows of
 * Cost objects. CostMatrixRequest writes the stops, vehicle spec and routing strategy as XML or
 * JSON. On a reply, ReadResponse picks an XML, JSON or binary reader by the body's format. Each
 * reader hands every decoded row to the result callback with its row index, and CostReader decodes
 * base64 and binary cost blocks through Cost.ReadCost. ServerErrorFactory turns an XML Error
 * document into a typed exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.IO;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// Static helpers that turn raw cost bytes, either direct or base64 inside XML, into Cost
    /// arrays.
    /// </summary>
    internal static class CostReader
    {
        #region Binary Parsing

        /// <summary>
        /// Reads exactly resultLength costs one after another from the same reader. Each Cost reads
        /// one field per entry in types, in that order, so types must match the layout the data was
        /// written with.
        /// </summary>
        internal static Cost[] ParseBinaryCosts(byte[] data, int resultLength, CostType[] types,
                                                IPenaltyTranscoder penaltyTranscoder)
        {
            Cost[] costs = new Cost[resultLength];

            // The stream wraps the caller's buffer as read-only.
            using (MemoryStream stream = new MemoryStream(data, false))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    for (int i = 0; i < resultLength; i++)
                    {
                        costs[i] = Cost.ReadCost(reader, types, penaltyTranscoder);
                    }
                }

            return costs;
        }

        #endregion

        #region Xml Parsing

        internal static Cost[] ParseXmlCosts(XmlElement element, IPenaltyTranscoder penaltyTranscoder)
        {
            CostType[] requestedTypes;

            // Without a CostType attribute the block is assumed to use the default cost types.
            if (element.HasAttribute("CostType"))
            {
                string costTypes = element.GetAttribute("CostType");
                // Each character of the attribute is one flag that maps to a cost type.
                requestedTypes = CostType.FromFlags(costTypes.ToCharArray());
            }
            else
            {
                requestedTypes = CostType.Default;
            }

            byte[] data = Convert.FromBase64String(element.InnerText);

            int itemWidth = CostType.GetBinarySize(requestedTypes);
            // The item count comes from the byte length. With an item width of 16 and 80 decoded
            // bytes, count is 5. Integer division drops any trailing bytes that do not fill a
            // whole item.
            int count = data.Length / itemWidth;

            return ParseBinaryCosts(data, count, requestedTypes, penaltyTranscoder);
        }

        /// <summary>
        /// Decodes one matrix row from the reader's current element, always assuming the default
        /// cost types.
        /// </summary>
        internal static Cost[] ReadXmlCosts(XmlReader reader, int resultLength,
                                            IPenaltyTranscoder penaltyTranscoder)
        {
            CostType[] requestedTypes = CostType.Default;

            // The buffer holds exactly resultLength items of the default width, and a single
            // base64 read fills it.
            byte[] data = new byte[CostType.GetBinarySize(requestedTypes)*resultLength];

            int size;

            if ((size = reader.ReadElementContentAsBase64(data, 0, data.Length)) > 0)
            {
                return ParseBinaryCosts(data, resultLength, requestedTypes, penaltyTranscoder);
            }
            // When the element holds no data, the row is an array of resultLength null entries.
            return new Cost[resultLength];
        }
        #endregion
    }

    /// <summary>
    /// Cost-matrix request for all pairs of the given stops; every decoded row is passed to the
    /// result callback.
    /// </summary>
    internal class CostMatrixRequest : MatrixRequestBase
    {
        private const string _strCostMatrixTopLevelElementName = "CostMatrixRq";
        private const string _strCostMatrixTopLevelElementVersion = "1.0";
        private const string _strCostMatrixRspTopLevelElementName = "CostMatrixRsp";
        private const string _strCostsElementName = "Costs";
        private const string _strJSONCostMatrixRequestName = "CostMatrixRequest";
        private const string _strJSONCostMatrixRequestVersion = "1.0";
        private const string _strCHCostTypesElementName = "CostTypes";
        private const string _strJSONStopsElementName = "Stops";
        /// <summary>
        /// Fixed flag string sent as CostTypes in every JSON request.
        /// </summary>
        private const string _strCHCostTypes = "ATD";
        private const string _strJSONCostMatrixResponseName = "CostMatrixResponse";
        private const string _strJSONCostTypesElementName = "CostTypes";
        private const string _strMatrixElementName = "Matrix";
        private readonly LatLon[] clatlons;
        private readonly RoutingStrategy croutingStrategy;
        private readonly VehicleSpec cvehicleSpec;
        /// <summary>
        /// Called once per decoded row with the row index and that row's costs.
        /// </summary>
        private readonly Action<int, Cost[]> callback;

        internal CostMatrixRequest(LatLon[] latlons, RoutingStrategy strategy, VehicleSpec spec,
                                   Action<int, Cost[]> resultCallback,
                                   Action<RoutingStrategy, VehicleSpec> networkChanged,
                                   params CostType[] types)
            : base(types, networkChanged)
        {
            clatlons = latlons;
            croutingStrategy = strategy;
            cvehicleSpec = spec;
            callback = resultCallback;
        }

        public override int RequestWeight
        {
            // Weight grows linearly with the stop count, so 10 stops give 480000.
            get { return clatlons.Length*48000; }
        }

        public override string ApiPath
        {
            get { return @"/matrix"; }
        }

        public override ResponseFormat GetFormat(Version serverVersion)
        {
            // Binary is requested whatever the server version.
            return ResponseFormat.Binary;
        }

        #region XML serialization
        public LatLon[] Stops
        {
            // Returns a shallow copy, so callers cannot replace entries in the request's own
            // array.
            get { return (LatLon[]) clatlons.Clone(); }
        }

        internal override XmlElement ToXml(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement(_strCostMatrixTopLevelElementName);
            root.SetAttribute(XmlVersionAttribute, _strCostMatrixTopLevelElementVersion);

            VehicleSpecXml.WriteVehicleSpec(cvehicleSpec, root);
            RoutingStrategyXml.WriteRoutingStrategy(croutingStrategy, root);
            StopsXml.WriteStops(root, clatlons);

            return root;
        }

        internal override JSONObject ToJson()
        {
            Set<Country> countries;
            // Encoding the stops also yields the set of countries they lie in, which goes into the
            // request header.
            EncodedStops locations = LatLonJsonParser.EncodeStops(clatlons, out countries);

            JSONObject request = BuildRequestJson(_strJSONCostMatrixRequestName,
                                                   _strJSONCostMatrixRequestVersion, countries,
                                                   cvehicleSpec, croutingStrategy);
            request.put(_strCHCostTypesElementName, _strCHCostTypes);
            request.put(_strJSONStopsElementName, locations);

            return request;
        }

        /// <summary>
        /// Validates the Type, CostTypes and Matrix keys in turn and throws ServerException at the
        /// first one that is missing or wrong. Matrix rows are keyed by decimal strings "0", "1"
        /// and so on, up to the matrix's entry count. A missing key stops parsing after the earlier
        /// rows have already reached the callback.
        /// </summary>
        internal override void ParseJson(JSONObject jsonObject)
        {
            if (jsonObject.has(ErrorKey))
            {
                throw new ServerException((string)jsonObject[ErrorKey]);
            }

            if (!jsonObject.has("Type"))
                throw new ServerException("CostMatrixResponse does not contain Type");
            if ((string)jsonObject["Type"] != _strJSONCostMatrixResponseName)
                throw new ServerException("CostMatrixResponse has wrong type: " + (string)jsonObject["Type"]);
            if (!jsonObject.has(_strJSONCostTypesElementName))
                throw new ServerException("CostMatrixResponse does not contain CostTypes");
            string costTypes = jsonObject.get<string>(_strJSONCostTypesElementName);
            // Cost types are taken from the response, not from those sent in the request.
            CostType[] requestedTypes = CostType.FromFlags(costTypes.ToCharArray());

            if (!jsonObject.has(_strMatrixElementName))
                throw new ServerException("CostMatrixResponse does not contain Matrix");
            JSONObject matrix = jsonObject.get<JSONObject>(_strMatrixElementName);

            for (int rowInd = 0; rowInd < matrix.Length(); rowInd++)
            {
                if (!matrix.has(rowInd.ToString()))
                    throw new ServerException("CostMatrixResponse does not contain results for row: " + rowInd);
                Cost[] costs = CostJsonReader.ParseCosts(matrix.get<JSONObject>(rowInd.ToString()),
                                                         requestedTypes, PenaltyTranscoder);
                callback(rowInd, costs);
            }
        }

        internal override void ParseXml(XmlElement element)
        {
            // XML replies are streamed through ReadXmlResponse instead of being parsed as an
            // element.
            throw new NotSupportedException();
        }

        internal void ReadXmlResponse(BodyStream xmlDocumentStream)
        {
            using (XmlReader xml = XmlReader.Create(xmlDocumentStream))
            {
                // When the response element or its Costs child is missing, the body is checked for
                // a server error document.
                if (!xml.ReadToFollowing(_strCostMatrixRspTopLevelElementName) ||
                    !xml.ReadToDescendant(_strCostsElementName))
                {
                    // Re-reading the body from the start needs a seekable stream. The resolver is
                    // cleared so that loading fetches no external resources.
                    if (xmlDocumentStream.CanSeek)
                    {
                        xmlDocumentStream.Position = 0;
                        XmlDocument fullXml = new XmlDocument();
                        fullXml.XmlResolver = null;
                        fullXml.Load(xmlDocumentStream);
                        if (fullXml.DocumentElement.Name.Equals("Error"))
                        {
                            throw ServerErrorFactory.CreateException(fullXml.DocumentElement);
                        }
                    }
                    else
                    {
                        throw new SerializationException("Error while decoding a response from the CH server.");
                    }
                }

                // Reads one row per stop, and each row holds one cost per stop, giving a square
                // matrix. Rows are numbered in the order they appear.
                for (int i = 0; i < clatlons.Length; i++)
                {
                    Cost[] result = CostReader.ReadXmlCosts(xml, clatlons.Length, PenaltyTranscoder);
                    callback(i, result);
                }
            }
        }

        internal override void ReadResponse(BodyStream response)
        {
            // Other formats have no case, so nothing is read from them.
            switch (response.Format)
            {
                case ResponseFormat.Xml2:
                    ReadXmlResponse(response);
                    break;
                case ResponseFormat.Json:
                    // The whole body is read into one string before the JSON is parsed.
                    StreamReader sr = new StreamReader(response);
                    string json = sr.ReadToEnd();
                    JSONObject responseText = new JSONObject(json);
                    ParseJson(responseText);
                    break;
                case ResponseFormat.Binary:
                    ReadBinary(response);
                    break;
            }

            //if we got an update push it into the cache
            if (response.NetworkId != null && RouteCallback != null)
            {
                // Runs only when the response carries a network id and a route callback is set.
                // The body is closed before the route is submitted.
                response.Close();
                SubmitRoute(response.NetworkId.Value, response.Client);
            }
        }
        /// <summary>
        /// The row index is read from the stream for each row, so the callback receives rows in
        /// whatever order the server wrote them. Exactly one row is read per stop.
        /// </summary>
        internal override void ReadBinary(BodyStream response)
        {
            int row;
            for (int i = 0; i < clatlons.Length; i++)
            {
                Cost[] result = ContractionHierarchyReader.ReadCostRow(response, out row, PenaltyTranscoder);
                callback(row, result);
            }
        }
        #endregion
    }

    /// <summary>
    /// Internal class which represents a parsed response from the Cost API
    /// </summary>
    internal static class ServerErrorFactory
    {
        /// <summary>
        /// Maps the Error document's Code text to an exception type and uses its Message text as
        /// the message. A code it does not recognise gives a SerializationException that names the
        /// code.
        /// </summary>
        internal static Exception CreateException(XmlElement document)
        {
            XmlElement errorName = (XmlElement)document.SelectSingleNode("Code");
            string errorType = errorName.InnerText;
            XmlElement windowsMessage = (XmlElement)document.SelectSingleNode("Message");
            string errorMessage = windowsMessage.InnerText;

            if (errorType == "MissingDataError")
            {
                List<CHParameters> available = new List<CHParameters>();

                // For a missing-data error, the Details element lists the networks the server has,
                // one CHParameters element each.
                XmlElement details = (XmlElement)document.SelectSingleNode("Details");
                XmlNodeList chNodes = details.SelectNodes("CHParameters");
                foreach (XmlElement chNode in chNodes)
                {
                    // Each entry pairs the strategy and vehicle spec read from that node, so the
                    // caller can see which networks are available.
                    available.Add(new CHParameters
                                      {
                                          Strategy =
                                              RoutingStrategyXml.ReadRoutingStrategy(chNode.SelectSingleNode(
                                                  "Strategy")),
                                          VehicleSpec = VehicleSpecXml.ReadVehicleSpec(chNode.SelectSingleNode(VehicleSpecXml.ElementName))
                                      });
                }
                return new MissingDataException(errorMessage) { AvailableCHs = available };
            }
            if (errorType == "EncodingError")
            {
                return new SerializationException(errorMessage);
            }
            if (errorType == "ServerError")
            {
                return new ServerException(errorMessage);
            }
            return new SerializationException(string.Format("Error while decoding an error from the CH server. Don't know what an '{0}' error is.", errorType));
        }
    }
}
