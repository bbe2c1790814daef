using System;
using System.Xml;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// Asks the routing server which routing strategy and vehicle spec a routing network (named by
    /// the X-Network-Id of an earlier reply) was built for, and hands them to the callback.
    /// </summary>
    class RouteLookup : ApiRequest
    {
        private const string XmlTag = "NetworkLookupRq";
        private const string XmlResponseTag = "NetworkLookupRsp";
        private const string JsonType = "NetworkLookupRequest";
        private const string JsonResponseType = "NetworkLookupResponse";
        private const string NetworkIdKey = "NetworkId";

        private readonly Guid networkId;
        private readonly Action<RoutingStrategy, VehicleSpec> onRoute;

        public RouteLookup(Guid networkId, Action<RoutingStrategy, VehicleSpec> onRoute)
            : base(null)
        {
            this.networkId = networkId;
            this.onRoute = onRoute;
        }

        public override int RequestWeight
        {
            get { return 4000; }
        }

        public override string ApiPath
        {
            get { return "/network"; }
        }

        internal override XmlElement ToXml(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement(XmlTag);
            root.SetAttribute(XmlVersionAttribute, "1.0");
            XmlElement id = doc.CreateElement(NetworkIdKey);
            id.InnerText = networkId.ToString();
            root.AppendChild(id);
            return root;
        }

        internal override JSONObject ToJson()
        {
            var node = new JSONObject();
            node.put(JsonTypeKey, JsonType);
            node.put(JsonVersionKey, "1.0");
            node.put(NetworkIdKey, networkId.ToString());
            if (AccessKeys != null && AccessKeys.Length != 0)
                node.put(AccessKeysKey, ToAccessKeyList());
            return node;
        }

        internal override void ParseXml(XmlElement element)
        {
            if (element.Name != XmlResponseTag)
                throw ServerErrorFactory.CreateException(element);
            onRoute(RoutingStrategyXml.ReadRoutingStrategy(element.SelectSingleNode(RoutingStrategyXml.ElementName)),
                VehicleSpecXml.ReadVehicleSpec(element.SelectSingleNode(VehicleSpecXml.ElementName)));
        }

        internal override void ParseJson(JSONObject node)
        {
            if (node.has(ErrorKey))
                throw new ServerException((string)node[ErrorKey]);
            if (!node.has(JsonTypeKey) || (string)node[JsonTypeKey] != JsonResponseType)
                throw new ServerException("Expected a " + JsonResponseType);
            onRoute(RoutingStrategyJsonWriter.ReadRoutingStrategy(node.get<JSONObject>(StrategyKey)),
                VehicleSpecJsonWriter.ReadVehicleSpec(node.get<JSONObject>(VehicleSpecKey)));
        }

        internal override void ReadBinary(BodyStream stream)
        {
            throw new NotSupportedException();
        }
    }
}
