using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// Asks the routing server how the traffic penalties of a country's network are encoded and
    /// hands the matching transcoder to the callback. The reply names the TranscoderType; an
    /// ApproximatedHistoricalTraffic reply also gives Segments, BitsPerCoordinate,
    /// MaxCoordinateMagnitude, the Means and one list of values per EigenVector.
    /// </summary>
    class PenaltyTranscoderRequest : ApiRequest
    {
        private const string XmlTag = "PenaltyTranscoderRq";
        private const string XmlResponseTag = "PenaltyTranscoderRsp";
        private const string JsonType = "PenaltyTranscoderRequest";
        private const string JsonResponseType = "PenaltyTranscoderResponse";

        private readonly Country country;
        private readonly RoutingStrategy strategy;
        private readonly VehicleSpec vehicle;
        private readonly Action<IPenaltyTranscoder> onTranscoder;

        public PenaltyTranscoderRequest(Country country, RoutingStrategy strategy, VehicleSpec vehicle, Action<IPenaltyTranscoder> onTranscoder)
            : base(null)
        {
            this.country = country;
            this.strategy = strategy;
            this.vehicle = vehicle;
            this.onTranscoder = onTranscoder;
        }

        public override int RequestWeight
        {
            get { return 4000; }
        }

        public override string ApiPath
        {
            get { return "/penalty-transcoder"; }
        }

        internal override XmlElement ToXml(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement(XmlTag);
            root.SetAttribute(XmlVersionAttribute, "1.0");
            VehicleSpecXml.WriteVehicleSpec(vehicle, root);
            RoutingStrategyXml.WriteRoutingStrategy(strategy, root);
            StopsXml.WriteCountry(root, country);
            return root;
        }

        internal override JSONObject ToJson()
        {
            return BuildRequestJson(JsonType, "1.0", new Set<Country> { country }, vehicle, strategy);
        }

        internal override void ParseXml(XmlElement element)
        {
            if (element.Name != XmlResponseTag)
                throw ServerErrorFactory.CreateException(element);
            var eigenVectors = new List<float[]>();
            foreach (XmlNode node in element.SelectNodes("EigenVector"))
                eigenVectors.Add(ParseFloats(node.InnerText));
            XmlNode means = element.SelectSingleNode("Means");
            onTranscoder(CreateTranscoder(element.GetAttribute("TranscoderType"), element.GetAttribute("Segments"),
                element.GetAttribute("BitsPerCoordinate"), element.GetAttribute("MaxCoordinateMagnitude"),
                means == null ? new float[0] : ParseFloats(means.InnerText), eigenVectors.ToArray()));
        }

        internal override void ParseJson(JSONObject node)
        {
            if (node.has(ErrorKey))
                throw new ServerException((string)node[ErrorKey]);
            if (!node.has(JsonTypeKey) || (string)node[JsonTypeKey] != JsonResponseType)
                throw new ServerException("Expected a " + JsonResponseType);
            string type = Convert.ToString(node["TranscoderType"], CultureInfo.InvariantCulture);
            if (type == PenaltyTranscoderType.None.ToString())
            {
                onTranscoder(new DefaultPenaltyTranscoder());
                return;
            }
            EncodedStops vectors = node.get<EncodedStops>("EigenVectors");
            var eigenVectors = new float[vectors.length()][];
            for (int i = 0; i < eigenVectors.Length; i++)
                eigenVectors[i] = ToFloats((EncodedStops)vectors[i]);
            onTranscoder(CreateTranscoder(type, Convert.ToString(node["Segments"], CultureInfo.InvariantCulture),
                Convert.ToString(node["BitsPerCoordinate"], CultureInfo.InvariantCulture),
                Convert.ToString(node["MaxCoordinateMagnitude"], CultureInfo.InvariantCulture),
                ToFloats(node.get<EncodedStops>("Means")), eigenVectors));
        }

        internal override void ReadBinary(BodyStream stream)
        {
            throw new NotSupportedException();
        }

        private static IPenaltyTranscoder CreateTranscoder(string type, string segments, string bitsPerCoordinate, string maxMagnitude, float[] means, float[][] eigenVectors)
        {
            if (type == PenaltyTranscoderType.None.ToString())
                return new DefaultPenaltyTranscoder();
            if (type != PenaltyTranscoderType.ApproximatedHistoricalTraffic.ToString())
                throw new SerializationException("Unknown penalty transcoder type: " + type);
            uint numSegments = uint.Parse(segments, CultureInfo.InvariantCulture);
            var matrix = new float[eigenVectors.Length, numSegments];
            for (int i = 0; i < eigenVectors.Length; i++)
                for (int j = 0; j < numSegments; j++)
                    matrix[i, j] = eigenVectors[i][j];
            return new ApproximatedHistoricalTraffic(numSegments, (uint)eigenVectors.Length,
                uint.Parse(bitsPerCoordinate, CultureInfo.InvariantCulture),
                float.Parse(maxMagnitude, CultureInfo.InvariantCulture), means, matrix);
        }

        private static float[] ParseFloats(string text)
        {
            return Array.ConvertAll(text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                value => float.Parse(value, CultureInfo.InvariantCulture));
        }

        private static float[] ToFloats(EncodedStops values)
        {
            var result = new float[values.length()];
            for (int i = 0; i < result.Length; i++)
                result[i] = Convert.ToSingle(values[i], CultureInfo.InvariantCulture);
            return result;
        }
    }
}
