/*
 * Requests the API version with a GET to /version and accepts the reply either as a JSON object
 * with an X-API-Version field or as a bare version string. The version must parse and pass
 * ApiVersionChecker before it reaches the callback. Otherwise a ServerException is raised. Only
 * the JSON reply path is implemented; the other body and XML hooks throw NotSupportedException.
 */
using System;
using System.IO;
using System.Xml;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding
{
    class VersionRequest : ApiRequest
    {
        const string JsonQueryRoot = "APIVersionResponse";
        const string XAPIVersionHeaderField = "X-API-Version";

        Action<Version> setVersionCallback;

        public VersionRequest(Action<Version> setVersionCallback) : base(null)
        {
            this.setVersionCallback = setVersionCallback;
        }

        public override int RequestWeight { get { return 4000; } }
        public override string ApiPath { get { return "/version"; } }
        public override string HttpMethod { get { return "GET"; } }
        public void WriteRequestBody(Stream outStream) { throw new NotSupportedException(); }
        public void ReadResponseBody(Stream inStream) { throw new NotSupportedException(); }
        internal override XmlElement ToXml(XmlDocument xml) { throw new NotSupportedException(); }
        internal override JSONObject ToJson() { throw new NotSupportedException(); }
        internal override void ParseXml(XmlElement node) { throw new NotSupportedException(); }
        internal override void ReadBinary(BodyStream stream) { throw new NotSupportedException(); }

        internal override void ParseJson(JSONObject jsonValue)
        {
            // An error entry in the reply is reported before the version field is looked for.
            if (jsonValue.has(ErrorKey))
            {
                throw new ServerException((string)jsonValue[ErrorKey], null, string.Empty, string.Empty, string.Empty);
            }

            if (!jsonValue.has(XAPIVersionHeaderField))
            {
                throw new ServerException("APIVersionResponse does not contain " + XAPIVersionHeaderField, null, string.Empty, string.Empty, string.Empty);
            }

            var jsonString = jsonValue.get<string>(XAPIVersionHeaderField);

            ValidateVersion(jsonString);
        }

        internal void ValidateVersion(string jsonPartialValue)
        {
            // Surrounding quotes are stripped, so "\"2.1\"" parses as 2.1.
            var value = jsonPartialValue.Trim('"');

            try
            {
                var ver = new Version(value);
                // An unsupported version is turned into a FormatException, so it ends in the same
                // ServerException as a version string that cannot be parsed. A FormatException
                // thrown by the callback is converted the same way.
                if (!ApiVersionChecker.IsSupportedVersion(ver)) { throw new FormatException(); }
                setVersionCallback(ver);
            }
            catch (FormatException)
            {
                throw new ServerException("API version is not supported: " + value, null, string.Empty, string.Empty, string.Empty);
            }
        }

        internal override void ReadResponse(BodyStream inStream)
        {
            var reader = new StreamReader(inStream);
            var result = reader.ReadToEnd();

            // Any failure to parse the body as JSON falls back to treating the whole body as a
            // version string.
            var obj = new JSONObject();
            
            try
            {
                obj = new JSONObject(result);
            }
            catch
            {
                ValidateVersion(result);
                return;
            }

            ParseJson(obj);
        }
    }
}
