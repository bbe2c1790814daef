/*
 * Asks the server for the profile ID that matches a set of countries, a routing strategy and a
 * vehicle spec, then passes the returned Guid to the setProfileID callback. The XML form sends the
 * strategy, the spec and one country. The JSON form sends the full country set through
 * BuildRequestJson. Binary replies are refused.
 */
using System;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Exceptions;

namespace App.Geocoding
{
    internal class ProfileLookupRequest : ApiRequest
    {
        private const string c_queryTag = "ProfileRequest";
        private const string c_versionAttribute = "1.0";
        private const string c_responseTag = "ProfileResponse";
        private const string c_profileIdAttribute = "profileId";

        private const string c_JSONQueryTag = "ProfileIDRequest";
        private const string c_JSONVersionAttribute = "1.0";
        private const string c_JSONResponseTag = "ProfileIDResponse";
        private const string c_JSONProfileIdAttribute = "ProfileID";

        private readonly Action<Guid> _setProfileID;
        private readonly Set<Country> _countries;
        private readonly RoutingStrategy _routingStrategy;
        private readonly VehicleSpec _vehicleSpec;

        public ProfileLookupRequest(Set<Country> countries, RoutingStrategy routingStrategy, VehicleSpec vehicleSpec,
            Action<Guid> setProfileID) : base(null)
        {
            _countries = countries;
            _routingStrategy = routingStrategy;
            _vehicleSpec = vehicleSpec;
            _setProfileID = setProfileID;
        }

        public override int RequestWeight {
            // A fixed weight, equal to one stop in a CostMatrixRowRequest.
            get { return 4000; }
        }

        public override string ApiPath {
            get { return "/profile"; }
        }

        internal override XmlElement ToXml(XmlDocument XmlDoc) {
            var root = XmlDoc.CreateElement(c_queryTag);
            root.SetAttribute(XmlVersionAttribute, c_versionAttribute);
            VehicleSpecXml.WriteVehicleSpec(_vehicleSpec, root);
            RoutingStrategyXml.WriteRoutingStrategy(_routingStrategy, root);
            // Only the first country of the set is written, so the set must not be empty; which
            // country comes first depends on the set's ordering.
            StopsXml.WriteCountry(root, _countries.ToArray()[0]);
            return root;
        }

        internal override JSONObject ToJson() {
            return BuildRequestJson(c_JSONQueryTag, c_JSONVersionAttribute, _countries, _vehicleSpec, _routingStrategy);
        }

        internal override void ParseXml(XmlElement dataPacket) {
            if (dataPacket.Name != c_responseTag)
                throw ServerErrorFactory.CreateException(dataPacket);

            // A missing or malformed ID makes the Guid constructor throw, so the callback runs
            // only with a parsed ID.
            var profileID = dataPacket.GetAttribute(c_profileIdAttribute);
            _setProfileID(new Guid(profileID));
        }

        internal override void ParseJson(JSONObject json) {
            // The error field is checked first, then the type, then whether ProfileID is present;
            // the first failing check decides the message.
            if (json.has(ErrorKey))
                throw new ServerException((string)json[ErrorKey]);
            if (!json.has("Type"))
                throw new ServerException("ProfileIDResponse does not contain Type");
            if ((string)json["Type"] != c_JSONResponseTag)
                throw new ServerException("ProfileIDResponse has wrong type: " + (string)json["Type"]);
            if (!json.has(c_JSONProfileIdAttribute))
                throw new ServerException("ProfileIDResponse does not contain ProfileID");
    
            // The ID string must be in a format the Guid constructor accepts, such as 32 hex
            // digits with optional hyphens; otherwise it throws before the callback runs.
            var profileID = json.get<string>(c_JSONProfileIdAttribute);
            _setProfileID(new Guid(profileID));
        }

        internal override void ReadBinary(BodyStream stream) {
            throw new NotSupportedException();
        }
    }
}
