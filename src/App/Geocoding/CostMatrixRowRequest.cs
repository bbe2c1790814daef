/*
 * Asks the server for one row of a cost matrix over the given stops, identified by the start
 * index, under a routing strategy and vehicle spec. The reply can arrive as XML, JSON or binary.
 * Each parser turns it into a Cost array through the base class's PenaltyTranscoder and hands that
 * array to the setResult callback. The cost types and returnResources callback go only to
 * MatrixRequestBase.
 */
using System;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding
{
    internal class CostMatrixRowRequest : MatrixRequestBase
    {
        private const string c_queryTag = "CostMatrixRowRq";
        private const string c_versionAttribute = "1.0";
        private const string c_startIndexAttr = "StartColumnIndex";
        private const string c_responseTag = "CostMatrixRowRsp";
        private const string c_costsAttr = "Costs";

        private const string c_JSONQueryTag = "CostMatrixRowRequest";
        private const string c_JSONVersionAttribute = "1.0";
        private const string c_JSONCostType = "CostTypes";
        private const string c_JSONAtd = "ATD";
        private const string c_JSONResponseTag = "CostMatrixRowResponse";
        private const string c_JSONResponseCostTypes = "CostTypes";
        private const string c_JSONMatrix = "Matrix";
        private const string c_stopsAttr = "Stops";
        private const string c_JSONStartIndexAttr = "StartIndex";

        /// <summary>
        /// Invoked with the decoded costs once a parser succeeds; when a parser throws first, it is
        /// not called.
        /// </summary>
        private readonly Action<Cost[]> _setResult;
        private readonly int _startIndex;

        private readonly LatLon[] _stops;
        private readonly RoutingStrategy _routingStrategy;
        private readonly VehicleSpec _vehicleSpec;

        public CostMatrixRowRequest(LatLon[] stops, int startIndex, RoutingStrategy rs,
            VehicleSpec vs, Action<Cost[]> setResult, Action<RoutingStrategy, VehicleSpec> returnResources,
            params CostType[] costTypes) : base(costTypes, returnResources) {

            _stops = stops;
            _routingStrategy = rs;
            _vehicleSpec = vs;
            _setResult = setResult;
            _startIndex = startIndex;
        }

        public override int RequestWeight {
            // Grows linearly with the stops at 4000 per stop, so 25 stops weigh 100000.
            get { return _stops.Length * 4000; }
        }

        public override string ApiPath {
            get { return "/matrix-row"; }
        }

        public LatLon[] Stops {
            get { return _stops; }
        }

        public int StartColumnIndex {
            get { return _startIndex; }
        }

        /// <summary>
        /// Returns Binary for every server version; the version argument is ignored.
        /// </summary>
        public override ResponseFormat GetFormat(Version cmsVersion) {
            return ResponseFormat.Binary;
        }

        internal override XmlElement ToXml(XmlDocument XmlDoc) {
            var root = XmlDoc.CreateElement(c_queryTag);
            root.SetAttribute(XmlVersionAttribute, c_versionAttribute);
            VehicleSpecXml.WriteVehicleSpec(_vehicleSpec, root);
            RoutingStrategyXml.WriteRoutingStrategy(_routingStrategy, root);

            // The start index is written as a child element, not an attribute, after the vehicle
            // spec and routing strategy.
            var startIndexEl = XmlDoc.CreateElement(c_startIndexAttr);
            root.AppendChild(startIndexEl);
            startIndexEl.InnerText = _startIndex.ToString();

            StopsXml.WriteStops(root, _stops);
            return root;
        }

        internal override JSONObject ToJson() {
            Set<Country> countries;
            // EncodeStops also collects the countries of the stops through its out parameter, and
            // BuildRequestJson then puts them into the request.
            var stops = LatLonJsonParser.EncodeStops(_stops, out countries);
            var json = BuildRequestJson(c_JSONQueryTag, c_JSONVersionAttribute, countries, _vehicleSpec, _routingStrategy);
            // The cost-type field of the JSON request is the fixed string ATD here, whatever cost
            // types were passed to the constructor.
            json.put(c_JSONCostType, c_JSONAtd);
            json.put(c_stopsAttr, stops);
            json.put(c_JSONStartIndexAttr, _startIndex);
            return json;
        }

        internal override void ParseXml(XmlElement dataPacket) {
            if (dataPacket.Name != c_responseTag)
                throw ServerErrorFactory.CreateException(dataPacket);

            var costs = CostReader.ParseXmlCosts(dataPacket, PenaltyTranscoder);

            _setResult(costs);
        }

        internal override void ReadBinary(BodyStream rsp) {
            int row;
            // The row number read from the stream is not used; only the costs are passed on.
            var costs = ContractionHierarchyReader.ReadCostRow(rsp, out row, PenaltyTranscoder);
            _setResult(costs);
        }

        /// <summary>
        /// The checks run in a fixed order: error field, then type, then cost types, then matrix.
        /// The first problem found is the one reported.
        /// </summary>
        internal override void ParseJson(JSONObject json) {
            if (json.has(ErrorKey))
                throw new ServerException((string)json[ErrorKey]);
            if (!json.has("Type"))
                throw new ServerException("CostMatrixRowResponse does not contain Type");
            if ((string)json["Type"] != c_JSONResponseTag)
                throw new ServerException("CostMatrixRowResponse has wrong type: " + (string)json["Type"]);
            if (!json.has(c_JSONResponseCostTypes))
                throw new ServerException("CostMatrixRowResponse does not contain CostTypes");
            // The reply's CostTypes string is treated as one flag per character, and the resulting
            // cost types drive how each cost entry in the row is decoded.
            var costTypesExpected = json.get<string>(c_JSONResponseCostTypes);
            var costTypes = CostType.FromFlags(costTypesExpected.ToCharArray());
            if (!json.has(c_JSONMatrix))
                throw new ServerException("CostMatrixRowResponse does not contain Matrix");

            var matrix = json.get<JSONObject>(c_JSONMatrix);
            // Matrix is keyed by row number as a decimal string. For a start index of 3 the costs
            // are read from the key "3", and a reply without that key is rejected.
            if (!matrix.has(_startIndex.ToString()))
                throw new ServerException("CostMatrixRowResponse does not contain results for row: " + _startIndex.ToString());

            var costs = CostJsonReader.ParseCosts(matrix.get<JSONObject>(_startIndex.ToString()), costTypes, PenaltyTranscoder);
            _setResult(costs);
        }
    }
}
