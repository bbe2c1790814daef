using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace GeoBase.Tests
{
    /// <summary>
    /// Runs an IHttpHandler or page on an HttpContext over a StringWriter, as the site would for one request.
    /// </summary>
    internal static class HandlerRequest
    {
        private sealed class WorkerRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string verb;
            public int Status = 200;

            public WorkerRequest(string page, string query, string body, TextWriter output)
                : base("/", Path.GetTempPath(), page, query, output)
            {
                this.body = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body);
                verb = body == null ? "GET" : "POST";
            }

            public override string GetHttpVerbName() { return verb; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override int GetPreloadedEntityBodyLength() { return body.Length; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderContentLength ? body.Length.ToString() : base.GetKnownRequestHeader(index);
            }
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        }

        /// <summary>
        /// Sends the body (a POST; null for a GET) with the query string to the handler and returns the status and the answer.
        /// </summary>
        public static string Call(IHttpHandler handler, string body, out int status, string query = "", string page = "handler.ashx")
        {
            var output = new StringWriter();
            var worker = new WorkerRequest(page, query, body, output);
            var context = new HttpContext(worker);
            handler.ProcessRequest(context);
            context.Response.Flush();
            status = context.Response.StatusCode;
            return output.ToString();
        }
    }
}
