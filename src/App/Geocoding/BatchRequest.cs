/*
 * Groups several API requests into one call. Serialising writes each inner request, in order,
 * inside one batch element or JSON array. Parsing hands the i-th response back to the i-th inner
 * request, so each request's own parser and callback run. The batch's weight is the sum of its
 * parts, and binary replies are refused.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding
{
    internal class BatchRequest : ApiRequest
    {
        /// <summary>
        /// The order of this list fixes both the serialised order and which response each request
        /// receives.
        /// </summary>
        private List<ApiRequest> _batchedCalls;

        private const string c_queryTag = "BatchRq";
        private const string c_responseTag = "BatchRsp";
        private const string c_profileIdAttribute = "profileID";

        private const string c_JSONQueryTag = "BatchRequest";
        private const string c_JSONVersionAttribute = "1.0";
        private const string c_requestName = "Requests";
        private const string c_JSONResponseTag = "BatchResponse";
        private const string c_responsesName = "Responses";

        /// <summary>
        /// The params array is copied into a new list, so later changes to the caller's array do
        /// not alter the batch; calling with no arguments makes an empty batch.
        /// </summary>
        public BatchRequest(params ApiRequest[] calls) : base(null) {
            _batchedCalls = new List<ApiRequest>(calls);
        }

        public override int RequestWeight {
            get {
                // Adds up the inner weights. For example, a ProfileLookupRequest (4000) plus a
                // CostMatrixRowRequest with 3 stops (12000) gives 16000, and an empty batch weighs
                // 0.
                var size = 0;
                foreach (var call in _batchedCalls)
                    size += call.RequestWeight;
                return size;
            }
        }

        public override string ApiPath {
            get { return "/batch"; }
        }

        internal override XmlElement ToXml(XmlDocument XmlDoc) {
            var batchEl = XmlDoc.CreateElement(c_queryTag);

            foreach (var call in _batchedCalls)
                batchEl.AppendChild(call.ToXml(XmlDoc));

            return batchEl;
        }

        internal override JSONObject ToJson() {
            var json = new JSONObject();
            json.put("Type", c_JSONQueryTag);
            json.put(JsonVersionKey, c_JSONVersionAttribute);

            var requestsArray = new EncodedStops();
            foreach (var requestInBatch in _batchedCalls)
                requestsArray.Add(requestInBatch.ToJson());
            json.put(c_requestName, requestsArray);

            return json;
        }

        internal override void ParseXml(XmlElement dataPacket) {
            if (dataPacket.Name != c_responseTag)
                throw ServerErrorFactory.CreateException(dataPacket);

            // Only element children are taken, so whitespace or comment nodes between responses do
            // not shift the positions.
            var children = dataPacket.SelectNodes("*");
            // The count is checked before any child is parsed, so on a mismatch no inner request
            // receives a result.
            if (children.Count != _batchedCalls.Count) {
                throw new SerializationException(
                    string.Format("Incorrect number of responses for batch request. Expected {0} got {1}",
                    _batchedCalls.Count, children.Count));
            }

            for (var i = 0; i < _batchedCalls.Count; i++) {
                _batchedCalls[i].ParseXml((XmlElement)children[i]);
            }
        }

        /// <summary>
        /// The JSON reply lists one response per request, in request order, under "Responses".
        /// </summary>
        internal override void ParseJson(JSONObject json) {
            // A server error field is checked first and is reported even when the type is missing
            // or wrong.
            if (json.has(ErrorKey))
                throw new ServerException((string)json[ErrorKey]);
            if (!json.has(JsonTypeKey) || (string)json[JsonTypeKey] != c_JSONResponseTag)
                throw new ServerException("Expected a " + c_JSONResponseTag);
            var responses = json.get<EncodedStops>(c_responsesName);
            if (responses.length() != _batchedCalls.Count) {
                throw new SerializationException(
                    string.Format("Incorrect number of responses for batch request. Expected {0} got {1}",
                    _batchedCalls.Count, responses.length()));
            }

            for (var i = 0; i < _batchedCalls.Count; i++) {
                _batchedCalls[i].ParseJson((JSONObject)responses[i]);
            }
        }

        internal override void ReadBinary(BodyStream stream) {
            throw new NotSupportedException();
        }
    }
}
