using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using App.Geocoding;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Repositories;

namespace GeoBase.Tests
{
    /// <summary>
    /// The GeoStream site's handlers and pages on the sample data set (data/sample.gbfs, built by data/build-sample).
    /// </summary>
    [Collection("DataSetRegistry")]
    public class ServerTests : IDisposable
    {
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        public ServerTests()
        {
            DataSetRegistry.LoadConfig(Path.Combine(Root, "data", "Config", "repository.config"));
        }

        public void Dispose()
        {
            Repository.CurrentThreadRepository = null;
        }

        [Fact]
        public void GeocoderRunsOnTheRequestsDataSetOrTheDefault()
        {
            int status;
            string answer = HandlerRequest.Call(new JSONGeocoder(), "[{\"method\":\"GeoCode\",\"params\":[\"Leeds\",\"UK\"]}]", out status);
            Assert.Equal(200, status);
            // The sample data set has the string B-tree, so autocomplete refuses by licence.
            Assert.Contains("\"error\":{\"message\":\"No GeoBase licence is installed", answer);
            Assert.StartsWith("Sample data", Repository.CurrentThreadRepository.CopyrightString);

            answer = HandlerRequest.Call(new JSONGeocoder(), "[]", out status, "data=nope");
            Assert.Equal(500, status);
            Assert.Equal("Repository could not be found", answer);
        }

        [Fact]
        public void UnreadableBodyAndRefusedTokenGetTheirOwnStatus()
        {
            int status;
            foreach (string body in new[] { "", "{\"method\":", "{}" })
            {
                HandlerRequest.Call(new JSONGeocoder(), body, out status);
                Assert.Equal(400, status);
            }
            Assert.Equal("Unknown authentication token", HandlerRequest.Call(new JSONGeocoder(), "[]", out status, "a=" + Guid.NewGuid()));
            Assert.Equal(401, status);
        }

        [Fact]
        public void DataQueryReadsTheArgumentsOfItsOverload()
        {
            int status;
            string answer = HandlerRequest.Call(new JSONDataQuery(),
                "[{\"method\":\"QueryPolygonsAtPoint\",\"params\":[{\"x\":-1548567,\"y\":53800755},\"regions\"]}]", out status);
            Assert.Equal(200, status);
            Assert.Contains("\"resultType\":\"Zennetia.GeoBase.Polygon[]", answer);
            Assert.DoesNotContain("error", answer);
        }

        [Fact]
        public void MapResourcesServeTheSampleStyle()
        {
            VectorStyleRegistry.InitializeStyles(Path.Combine(Root, "data", "sample", "styles"), "basic");
            int status;
            string answer = HandlerRequest.Call(new JSONMapResources(), "[{\"method\":\"GetVectorStyle\",\"params\":[\"basic\",\"1.0.0\"]}]", out status);
            Assert.Equal(200, status);
            Assert.Contains("\"background-color\":\"#f2efe9\"", answer);
        }

        [Fact]
        public void VectorStyleHandlerRefusesWithoutALicence()
        {
            int status;
            Assert.Throws<LicenseException>(() => HandlerRequest.Call(new VectorStylePage(), null, out status, "style=basic"));
        }
        [Fact]
        public void TileWorkBehindTheLicenceCheckTakesMonosPageAsyncTask()
        {
            var output = new StringWriter();
            var context = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "tile.aspx", "t=1,1,2,300", output));
            var page = new Tile();
            page.InitializeRequest(context.Request, context.Response, () => "http://localhost/tile.aspx?t=1,1,2,300");
            DataSetRegistry.SetCurrentRepository(new[] { "sample" });
            var request = new BaseMapRequest(page, new TileParams("1,1,2,300", null, null), GeoStreamSettings.GeoStreamLog, new MapStyle("tileserve", "tileserve", new Dictionary<string, object>()))
            {
                StatsRecorder = StatsRecorderFactory.CreateRequestInstance(TileType.Raster)
            };
            var done = new ManualResetEvent(false);
            var task = new PageAsyncTask(Tile.BeginPreRenderAsync, Tile.EndPreRenderAsync, null, request);
            IAsyncResult result = Tile.BeginPreRenderAsync(page, EventArgs.Empty, r => done.Set(), task);
            Assert.Same(request, result.AsyncState);
            Assert.True(done.WaitOne(30000));
            // The end handler writes whatever outcome the request recorded.
            Tile.EndPreRenderAsync(result);
            Assert.Equal(request.Response.ErrorMessage == null ? 200 : (int)request.Response.HttpStatusCode, context.Response.StatusCode);
        }
    }
}
