using System;
using System.Net;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream
{
    /// <summary>
    /// JSON-RPC calls to one handler of a GeoStream server (the target, e.g. "settings.ashx").
    /// The request body is an array of calls {"method": name, "params": [arguments], "mode": the
    /// GeoStreamMode unless NotSpecified}; the answer is an array with, per call, {"result": value,
    /// "resultType": type name} or {"error": {"message": text}} (or "error": text). Values are written by
    /// InternalJSONFormatter for the server's version; a result that is not an array is read as
    /// its resultType when that type is known here.
    /// </summary>
    internal class JSONCall
    {
        private readonly object sync = new object();
        private HttpWebRequest request;
        private bool aborted;

        public JSONCall(string target)
        {
            Target = target;
        }

        internal string Target { get; private set; }

        public object Invoke(GeoStreamRepository repository, string method, GeoStreamMode mode, params object[] args)
        {
            return MultiCall(repository, mode, new[] { CreateMethodInvocation(method, args) })[0].result;
        }

        /// <summary>
        /// Sends the invocations made by CreateMethodInvocation in one request; throws
        /// GeoStreamRPCException if the server reports an error for any of them.
        /// </summary>
        public JSONResponse[] MultiCall(GeoStreamRepository repository, GeoStreamMode mode, object[] invocations)
        {
            Version version = string.IsNullOrEmpty(repository.ServerVersion) ? InternalJSONFormatter.MinVersion : new Version(repository.ServerVersion);
            var calls = new EncodedStops();
            foreach (Invocation invocation in invocations)
            {
                var call = new JSONObject();
                call.put("method", invocation.Method);
                call.put("params", JSONObject.Parse(InternalJSONFormatter.Serialize(invocation.Args ?? new object[0], version)));
                if (mode != GeoStreamMode.NotSpecified)
                    call.put("mode", mode.ToString());
                calls.Add(call);
            }
            var answers = JSONObject.Parse(repository.Connection.Post(this, JSONObject.Write(calls, 0))) as EncodedStops;
            if (answers == null || answers.length() != invocations.Length)
                throw new GeoStreamRPCException("The GeoStream server gave no answer to " + Target + ".");
            var responses = new JSONResponse[invocations.Length];
            for (int i = 0; i < responses.Length; i++)
                responses[i] = new JSONResponse(ReadResult((JSONObject)answers[i], version));
            return responses;
        }

        private static object ReadResult(JSONObject answer, Version version)
        {
            object error = answer.has("error") ? answer["error"] : null;
            if (error != null)
            {
                var details = error as JSONObject;
                throw new GeoStreamRPCException(Convert.ToString(details != null && details.has("message") ? details["message"] : error));
            }
            object value = answer.has("result") ? answer["result"] : null;
            Type type = null;
            if (!(value is EncodedStops) && answer.has("resultType"))
                type = Type.GetType(Convert.ToString(answer["resultType"]), false);
            return InternalJSONFormatter.Deserialize(JSONObject.Write(value, 0), type ?? typeof(object), version);
        }

        public static object CreateMethodInvocation(string method, object[] args)
        {
            return new Invocation { Method = method, Args = args };
        }

        /// <summary>
        /// Stops the request in progress; it and any later one of this call throw
        /// GeoStreamRequestAbortedException.
        /// </summary>
        public void Abort()
        {
            lock (sync)
            {
                aborted = true;
                if (request != null)
                    request.Abort();
            }
        }

        internal bool IsAborted
        {
            get { lock (sync) return aborted; }
        }

        /// <summary>
        /// Records the request about to be sent; false when the call was aborted.
        /// </summary>
        internal bool Begin(HttpWebRequest webRequest)
        {
            lock (sync)
            {
                request = webRequest;
                return !aborted;
            }
        }

        private class Invocation
        {
            public string Method;
            public object[] Args;
        }
    }
}
