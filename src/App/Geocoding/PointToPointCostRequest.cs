/*
 * Asks the server for travel costs between a list of points and hands the parsed costs to
 * responseCallback. The request is written either as XML with vehicle spec, strategy and stops, or
 * as JSON built by the base class with cost types and encoded stops added. The reply is checked
 * for errors and type before its costs are decoded with the inherited PenaltyTranscoder. Binary
 * replies are rejected.
 */
using System;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;
using Cost = Zennetia.GeoBase.Internal.Routing.ContractionHierarchy.Cost;

namespace App.Geocoding
{
    internal class PointToPointCostRequest : MatrixRequestBase
    {
        /// <summary>
        /// AllCostTypes is sent as the cost-type string in JSON requests; decoding follows the
        /// CostTypes string in the response instead.
        /// </summary>
        private const string PointToPointCostsRqTag = "PointToPointCostsRq",
                             Version = "1.0",
                             PointToPointCostsRspTag = "PointToPointCostsRsp",
                             PointToPointCostsRequestType = "PointToPointCostsRequest",
                             CostTypesKey = "CostTypes",
                             StopsKey = "Stops",
                             AllCostTypes = "ATDP",
                             PointToPointCostsResponseType = "PointToPointCostsResponse";

        private readonly LatLon[] points;

        private readonly RoutingStrategy strategy;
        private readonly VehicleSpec vehicle;

        private readonly Action<Cost[]> responseCallback;

        /// <summary>
        /// responseCallback gets the decoded costs; relatedResponseCallback and the extra cost
        /// types go to MatrixRequestBase.
        /// </summary>
        public PointToPointCostRequest(LatLon[] points, RoutingStrategy strategy, VehicleSpec vehicle,
            Action<Cost[]> responseCallback, Action<RoutingStrategy, VehicleSpec> relatedResponseCallback,
            params CostType[] additionalCosts)
            : base(additionalCosts, relatedResponseCallback)
        {
            this.points = points;
            this.strategy = strategy;
            this.vehicle = vehicle;
            this.responseCallback = responseCallback;
        }

        public override int RequestWeight
        {
            // The weight grows linearly with the number of points: 10 points give 40000.
            get { return this.points.Length*4000; }
        }

        public override string ApiPath
        {
            get { return "/path-cost"; }
        }

        internal override XmlElement ToXml(XmlDocument doc)
        {
            var mainNode = doc.CreateElement(PointToPointCostsRqTag);
            mainNode.SetAttribute(XmlVersionAttribute, Version);

            // Vehicle Spec
            VehicleSpecXml.WriteVehicleSpec(this.vehicle, mainNode);

            // Strategy
            RoutingStrategyXml.WriteRoutingStrategy(this.strategy, mainNode);

            // Points
            StopsXml.WriteStops(mainNode, this.points);

            return mainNode;
        }

        internal override JSONObject ToJson()
        {
            Set<Country> countrySet;

            // EncodeStops also yields the set of countries of the points, which fills the
            // request's Countries entry.
            var pointsJson = LatLonJsonParser.EncodeStops(this.points, out countrySet);

            var node = BuildRequestJson(PointToPointCostsRequestType, Version, countrySet, this.vehicle, this.strategy);
            node.put(CostTypesKey, AllCostTypes);
            node.put(StopsKey, pointsJson);

            return node;
        }

        internal override void ParseXml(XmlElement element)
        {
            // Any root other than the response tag is treated as a server error element and thrown
            // as an exception.
            if (element.Name != PointToPointCostsRspTag)
                throw ServerErrorFactory.CreateException(element);

            var costs = CostReader.ParseXmlCosts(element, PenaltyTranscoder);
            this.responseCallback(costs);
        }

        internal override void ReadBinary(BodyStream stream)
        {
            throw new NotSupportedException();
        }

        internal override void ParseJson(JSONObject node)
        {
            // Checks run in order: an error entry wins, then Type must exist and match the
            // response type, then CostTypes must exist. Each failure throws ServerException before
            // responseCallback is called.
            if (node.has(ErrorKey))
                throw new ServerException((string) node[ErrorKey], null, string.Empty, string.Empty, string.Empty);

            if (!node.has("Type"))
                throw new ServerException("PointToPointCostsResponse does not contain Type", null, string.Empty, string.Empty, string.Empty);

            if ((string) node["Type"] != PointToPointCostsResponseType)
                throw new ServerException("PointToPointCostsResponse has wrong type: " + (string) node["Type"], null, string.Empty, string.Empty, string.Empty);

            if (!node.has("CostTypes"))
                throw new ServerException("PointToPointCostsResponse does not contain CostTypes", null, string.Empty, string.Empty, string.Empty);

            var costTypesString = node.get<string>("CostTypes");

            // The string is split into single characters, and each one is passed to FromFlags as a
            // flag.
            var costTypes = CostType.FromFlags(costTypesString.ToCharArray());

            var costs = CostJsonReader.ParseCosts(node, costTypes, PenaltyTranscoder);

            this.responseCallback(costs);
        }
    }
}
