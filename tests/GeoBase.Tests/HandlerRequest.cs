using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace GeoBase.Tests
{
    /// <summary>
    /// Runs an IHttpHandler or page on an HttpContext and keeps the bytes of its answer, as the site would for one request.
    /// </summary>
    internal static class HandlerRequest
    {
        private sealed class WorkerRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string verb;
            public int Status = 200;
            public readonly MemoryStream Bytes = new MemoryStream();

            public WorkerRequest(string page, string query, string body)
                : base("/", Path.GetTempPath(), page, query, TextWriter.Null)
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
            public override void SendResponseFromMemory(byte[] data, int length) { Bytes.Write(data, 0, length); }
        }

        /// <summary>
        /// Sends the body (a POST; null for a GET) with the query string to the handler and returns the status and the answer.
        /// </summary>
        public static string Call(IHttpHandler handler, string body, out int status, string query = "", string page = "handler.ashx")
        {
            MemoryStream answer;
            var context = Context(page, query, body, out answer);
            handler.ProcessRequest(context);
            context.Response.Flush();
            status = context.Response.StatusCode;
            return Encoding.UTF8.GetString(answer.ToArray());
        }

        /// <summary>
        /// The context of one request; answer receives the bytes written to it once flushed.
        /// </summary>
        public static HttpContext Context(string page, string query, string body, out MemoryStream answer)
        {
            var worker = new WorkerRequest(page, query, body);
            answer = worker.Bytes;
            return new HttpContext(worker);
        }
    }
}
