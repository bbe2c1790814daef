using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Web;
using App.Geocoding;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream.Authentication;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Mapping.VectorStyles;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Serves JSON-RPC calls to the [JsonRpcMethod] methods of a handler. The body is an array of calls
    /// {"method": name, "params": [arguments]}; the answer is an array with, per call, {"result": value,
    /// "resultType": type name} or {"error": {"message": text}}. Arguments and results are written by
    /// InternalJSONFormatter; of several overloads with one name, the first whose parameters read wins.
    /// </summary>
    public abstract class JSONHandler : IHttpHandler
    {
        private const BindingFlags MethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The user whose token ("a" or the auth cookie) came with the request; null when none came.
        /// </summary>
        protected AuthenticatedUser user;

        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            try
            {
                string token = request["a"] ?? request[GeoStreamSettings.AuthCookieName];
                if (token != null)
                {
                    user = ServerAuthenticator.GetAuthenticatedUser(token, request.UserHostAddress);
                    if (user.AccountExpired())
                    {
                        response.StatusCode = (int)HttpStatusCode.Unauthorized;
                        response.Write(new UserExpiredException().Message);
                        return;
                    }
                }

                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                EncodedStops calls;
                try
                {
                    calls = JSONObject.Parse(body) as EncodedStops;
                }
                catch (JSONFormatException)
                {
                    calls = null;
                }
                if (calls == null)
                {
                    response.StatusCode = (int)HttpStatusCode.BadRequest;
                    response.Write("The request body must be a JSON array of calls.");
                    return;
                }

                SetupRepository(request["data"]);
                var answers = new EncodedStops();
                foreach (object call in calls.Values)
                    answers.Add(Invoke(call as JSONObject));
                response.ContentType = "application/json";
                response.Write(JSONObject.Write(answers, 0));
            }
            catch (GeoStreamException ex)
            {
                response.StatusCode = (int)ex.StatusCode;
                response.Write(ex.Message);
            }
        }

        /// <summary>
        /// Makes the request's data sets ("data", comma separated; else the default one) current on
        /// this thread, as TileBase does.
        /// </summary>
        private void SetupRepository(string data)
        {
            string[] datasets;
            try
            {
                datasets = data != null ? data.Split(',') : new[] { DataSetRegistry.DefaultDataSet.Name };
                if (user == null)
                    DataSetRegistry.SetCurrentRepository(datasets);
                else
                    user.SetCurrentRepository(datasets);
            }
            catch (RepositoryLoadException ex)
            {
                GeoStreamSettings.GeoStreamLog.LogException(ex);
                throw new GeoStreamException("Repository could not be found", HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// The style of the given name at the given version ("a.b.c"); null when there is none.
        /// </summary>
        internal virtual ResolvedStyle GetVectorStyle(string name, string version)
        {
            VectorStyleVersion parsedVersion;
            ResolvedStyle style;
            string error;
            if (!VectorStyleVersion.TryParse(version, out parsedVersion)
                || !VectorStyleRegistry.TryGetStyleVersion(name, parsedVersion, out style, out error))
                return null;
            return style;
        }

        private JSONObject Invoke(JSONObject call)
        {
            var answer = new JSONObject();
            try
            {
                if (call == null || !(call["method"] is string))
                    throw new ArgumentException("A call must be an object with a method name.");
                var parameters = call["params"] as EncodedStops ?? new EncodedStops();
                object[] arguments;
                MethodInfo method = FindMethod((string)call["method"], parameters, out arguments);
                var attribute = (JsonRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(JsonRpcMethodAttribute));
                var cancelSource = new CancelSource();
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (method.GetParameters()[i].ParameterType == typeof(CancelSource))
                        arguments[i] = cancelSource;
                }
                int timeLimit = attribute.Cancellable && attribute.AutoCancelTimeKey != null
                    ? GeoStreamSettings.GetIntSetting(attribute.AutoCancelTimeKey) : 0;
                object result;
                using (timeLimit > 0 ? new Timer(state => cancelSource.Cancel(), null, timeLimit, Timeout.Infinite) : null)
                {
                    try
                    {
                        result = method.Invoke(this, arguments);
                    }
                    catch (TargetInvocationException ex)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                        throw;
                    }
                }
                answer["result"] = JSONObject.Parse(InternalJSONFormatter.Serialize(result));
                if (result != null)
                    answer["resultType"] = result.GetType().FullName + ", " + result.GetType().Assembly.GetName().Name;
            }
            catch (Exception ex)
            {
                GeoStreamSettings.GeoStreamLog.LogException(ex);
                var error = new JSONObject();
                error["message"] = ex.Message;
                answer["error"] = error;
            }
            return answer;
        }

        /// <summary>
        /// The first method of the name whose parameters, a CancelSource aside, read from the given values.
        /// </summary>
        private MethodInfo FindMethod(string name, EncodedStops parameters, out object[] arguments)
        {
            bool named = false;
            foreach (MethodInfo method in GetType().GetMethods(MethodFlags))
            {
                var attribute = (JsonRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(JsonRpcMethodAttribute));
                if (attribute == null || attribute.Name != name)
                    continue;
                named = true;
                ParameterInfo[] declared = method.GetParameters();
                var values = new List<ParameterInfo>(declared).FindAll(p => p.ParameterType != typeof(CancelSource));
                if (values.Count != parameters.length())
                    continue;
                arguments = new object[declared.Length];
                try
                {
                    for (int i = 0, next = 0; i < declared.Length; i++)
                    {
                        if (declared[i].ParameterType != typeof(CancelSource))
                            arguments[i] = InternalJSONFormatter.Deserialize(JSONObject.Write(parameters[next++], 0), declared[i].ParameterType);
                    }
                    return method;
                }
                catch (Exception)
                {
                    // The values do not read as this overload's parameters; try the next one.
                }
            }
            throw new ArgumentException(named
                ? string.Format("No overload of {0} takes the given parameters.", name)
                : string.Format("{0} is not a method of this handler.", name));
        }
    }
}
