/*
 * Sends requests to a routing server and reads back the answers. Subclasses supply the path, the
 * weight and the XML, JSON or binary encoding, while this class builds the URI, picks the response
 * format by protocol version and passes the response body to the matching parser. Below
 * ProtocolVersion4, access keys travel in the query string and responses are read as Xml2; from
 * version 4 on, JSON is used and the keys go into the request body through BuildRequestJson. After
 * parsing, if the response carried a network id and a route callback is set, SubmitRoute fetches
 * the strategy and vehicle spec through a route cache shared by all requests. NegotiateVersion
 * uses a second shared cache keyed by client endpoint.
 */
using System;
using System.IO;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    internal abstract class ApiRequest
    {
        internal const string JsonTypeKey = "Type";
        internal const string JsonVersionKey = "Version";
        internal const string CountriesKey = "Countries";
        internal const string VehicleSpecKey = "VehicleSpec";
        internal const string StrategyKey = "Strategy";
        internal const string AccessKeysKey = "CRAK";
        internal const string ErrorKey = "error";
        internal const string XmlTypeName = "Type";
        internal const string XmlVersionAttribute = "version";

        /// <summary>
        /// Stored as numbers and converted to and from strings on each AccessKeys access; null
        /// means no keys were assigned.
        /// </summary>
        private uint[] accessKeys;

        /// <summary>
        /// Receives the strategy and vehicle of the network named in a response; when null,
        /// ReadResponse skips the route lookup.
        /// </summary>
        protected Action<RoutingStrategy, VehicleSpec> RouteCallback;

        /// <summary>
        /// Static, so cached entries are shared by every request instance.
        /// </summary>
        internal static RouteCache SharedRouteCache = new RouteCache();
        internal static VersionCache SharedVersionCache = new VersionCache();

        public ApiRequest(Action<RoutingStrategy, VehicleSpec> routeCallback)
        {
            RouteCallback = routeCallback;
        }

        public abstract int RequestWeight { get; }

        public abstract string ApiPath { get; }

        public virtual string HttpMethod
        {
            get { return "PUT"; }
        }

        internal string[] AccessKeys
        {
            get
            {
                // Builds a new string array on each call rather than returning stored strings.
                if (accessKeys != null)
                    return Array.ConvertAll<uint, string>(accessKeys, Convert.ToString);
                return null;
            }
            set { accessKeys = Route.ConvertCustomRoutingAccessKeysFromStrings(value); }
        }

        internal abstract XmlElement ToXml(XmlDocument doc);

        internal abstract JSONObject ToJson();

        internal abstract void ParseJson(JSONObject node);

        internal abstract void ParseXml(XmlElement element);

        internal abstract void ReadBinary(BodyStream stream);

        public virtual string BuildAccessKeysQuery(Version version)
        {
            // Only older protocols put keys in the query; from version 4 they go in the JSON body
            // under AccessKeysKey. Example: keys {5, 12} give "custom_routing_access_keys=5,12".
            if (version < ApiVersionChecker.ProtocolVersion4 && accessKeys != null && accessKeys.Length != 0)
            {
                var keys = Array.ConvertAll<uint, string>(accessKeys, Convert.ToString);
                var joined = string.Join(",", keys);
                return string.Format("custom_routing_access_keys={0}", joined);
            }
            return string.Empty;
        }

        public virtual ResponseFormat GetFormat(Version version)
        {
            // Binary is never chosen here, although ReadResponse can handle it if the stream
            // reports that format.
            if (version < ApiVersionChecker.ProtocolVersion4)
                return ResponseFormat.Xml2;
            return ResponseFormat.Json;
        }

        internal Uri BuildUri(Uri baseUri, Version version)
        {
            // Only scheme, host and port of baseUri are kept, so any path or query it had is
            // dropped.
            var builder = new UriBuilder(baseUri.Scheme, baseUri.Host, baseUri.Port);
            // For example, ApiPath "/path-cost" gives the path "/api/path-cost".
            builder.Path = "/api" + ApiPath;
            if (version < ApiVersionChecker.ProtocolVersion4)
                builder.Query = BuildAccessKeysQuery(version);
            return builder.Uri;
        }

        /// <summary>
        /// The default ignores the version; overrides can parse differently per server version.
        /// </summary>
        internal virtual void ParseJsonWithVersion(JSONObject node, Version version)
        {
            ParseJson(node);
        }

        protected EncodedStops ToCountryList(Set<Country> countries)
        {
            var list = new EncodedStops();
            foreach (Country country in countries)
                list.Add(CountryToIso3166.ToString(country));
            return list;
        }

        protected EncodedStops ToAccessKeyList()
        {
            var list = new EncodedStops();
            // Expects accessKeys to be non-null; BuildRequestJson checks this before calling.
            foreach (uint key in accessKeys)
                list.Add(key);
            return list;
        }

        protected JSONObject BuildRequestJson(string type, string version, Set<Country> countries,
            VehicleSpec vehicle, RoutingStrategy strategy)
        {
            var node = new JSONObject();
            node.put(JsonTypeKey, type);
            node.put(JsonVersionKey, version);
            node.put(CountriesKey, ToCountryList(countries));
            node.put(VehicleSpecKey, VehicleSpecJsonWriter.WriteVehicleSpec(vehicle));
            node.put(StrategyKey, RoutingStrategyJsonWriter.WriteRoutingStrategy(strategy));
            // The key list is left out entirely when no keys are set or the array is empty.
            if (accessKeys != null && accessKeys.Length != 0)
                node.put(AccessKeysKey, ToAccessKeyList());
            return node;
        }

        public virtual void WriteXml(Stream stream)
        {
            var doc = new XmlDocument();
            var element = ToXml(doc);
            doc.AppendChild(element);
            doc.Save(stream);
        }

        public virtual void WriteJson(Stream stream)
        {
            var json = ToJson();
            // Disposing the StreamWriter also closes the caller's stream once the JSON is written.
            using (TextWriter writer = new StreamWriter(stream))
            {
                json.WriteAsString(writer, 1);
                writer.Flush();
            }
        }

        internal virtual void ReadResponse(BodyStream stream)
        {
            switch (stream.Format)
            {
                case ResponseFormat.Xml2:
                    // With a null resolver, external resources referenced by the XML are not
                    // fetched while loading.
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.Load((Stream)stream);
                    ParseXml(doc.DocumentElement);
                    break;
                case ResponseFormat.Json:
                    var reader = new StreamReader((Stream)stream);
                    var text = reader.ReadToEnd();
                    var json = new JSONObject(text);
                    ParseJsonWithVersion(json, stream.ServerVersion);
                    break;
                case ResponseFormat.Binary:
                    ReadBinary(stream);
                    break;
            }

            // The body stream is closed before the follow-up route lookup is started on the same
            // client.
            if (stream.NetworkId.HasValue && RouteCallback != null)
            {
                stream.Close();
                SubmitRoute(stream.NetworkId.Value, stream.Client);
            }
        }

        protected void SubmitRoute(Guid networkId, ContractionHierarchiesClient client)
        {
            // The factory lambda sends a RouteLookup; its result is stored in the shared cache
            // before reaching RouteCallback, so later requests for the same network id can be
            // answered from SharedRouteCache.
            SharedRouteCache.TryGet(networkId, RouteCallback, () =>
            {
                var lookup = new RouteLookup(networkId, (strategy, vehicle) =>
                {
                    SharedRouteCache.Store(networkId, strategy, vehicle);
                    RouteCallback(strategy, vehicle);
                }) { AccessKeys = AccessKeys };
                client.CalculateRoute(lookup);
            });
        }

        internal Version NegotiateVersion(ContractionHierarchiesClient client)
        {
            // The returned value is replaced only if onVersion runs before the return; a callback
            // that fires later leaves the default ProtocolVersion4.
            Version version = ApiVersionChecker.ProtocolVersion4;
            Action<Version> onVersion = v => version = v;
            SharedVersionCache.TryGet(client.Endpoint, onVersion, () =>
            {
                var request = new VersionRequest(v =>
                {
                    SharedVersionCache.Store(client.Endpoint, v);
                    onVersion(v);
                });
                client.CalculateRoute(request);
            });
            return version;
        }
    }
}
