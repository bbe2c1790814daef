using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.UI;
using App.Geocoding;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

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

            // A point with no address answers null with its distance form too.
            answer = HandlerRequest.Call(new JSONGeocoder(), "[{\"method\":\"ReverseGeoCodeWithDistance\",\"params\":[{\"x\":-1548567,\"y\":53800755},\"KILOMETERS\"]}]", out status, "data=sample");
            Assert.Equal("[{\"result\":null}]", answer);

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
        public void RasterTileBehindTheLicenceCheckIsAPngOfTheRequestedSize()
        {
            MemoryStream answer;
            HttpContext context = HandlerRequest.Context("tile.aspx", "t=1,1,2,300&data=sample&ignorecache=1", null, out answer);
            var page = new Tile();
            Serve(MainRequest(page, PastTheLicenceCheck(page, context)));
            Assert.Equal(200, context.Response.StatusCode);
            Assert.Equal("image/png", context.Response.ContentType);
            using (var png = new Bitmap(new MemoryStream(answer.ToArray())))
                Assert.Equal(new Size(300, 300), png.Size);
        }

        [Fact]
        public void TrafficOverlayBehindItsSecondCheckIsTransparent()
        {
            MemoryStream answer;
            HttpContext context = HandlerRequest.Context("trafficoverlay.aspx", "t=1,1,2,300&data=sample", null, out answer);
            var page = new Tile();
            TileParams tileParams = PastTheLicenceCheck(page, context);
            Assert.IsType<LicenseException>(Assert.Throws<TargetInvocationException>(() => MainRequest(page, tileParams)).InnerException);
            // The request GetMainRequest makes past AssertTrafficLicense.
            Serve(new TrafficTileRequest(page, tileParams, GeoStreamSettings.GeoStreamLog) { StatsRecorder = page.StatsRecorder });
            Assert.Equal("image/png", context.Response.ContentType);
            using (var png = new Bitmap(new MemoryStream(answer.ToArray())))
                Assert.Equal(0, png.GetPixel(150, 150).A);
        }

        [Fact]
        public void DirectionOverlayDrawsTheCachedRoutesLine()
        {
            using (var route = new Route { Start = new RouteStop(new LatLon(53.7997, -1.5492)), End = new RouteStop(new LatLon(53.7960, -1.7594)) })
            {
                string key = Guid.NewGuid().ToString();
                HttpRuntime.Cache.Insert(key, route);
                MemoryStream answer;
                HttpContext context = HandlerRequest.Context("directionoverlay.aspx", "t=396,257,200&data=sample&stop=0&route=" + key, null, out answer);
                var page = new DirectionOverlay();
                TileParams tileParams = PastTheLicenceCheck(page, context);
                typeof(TileBase).GetMethod("DoRequest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, tileParams, false });
                context.Response.Flush();
                Assert.Equal("image/gif", context.Response.ContentType);
                // In this tile Leeds is near (167, 186) and Bradford near (27, 190): the line crosses x = 97 near y = 188.
                using (var gif = new Bitmap(new MemoryStream(answer.ToArray())))
                    Assert.Contains(Enumerable.Range(170, 36), y => { Color c = gif.GetPixel(97, y); return c.B > 150 && c.R < 100; });
            }
        }

        /// <summary>
        /// What TileBase.Page_Load does after its licence check, for a request that names its data set.
        /// </summary>
        private static TileParams PastTheLicenceCheck(TileBase page, HttpContext context)
        {
            page.InitializeRequest(context.Request, context.Response, () => context.Request.Url.ToString());
            TileParams tileParams;
            Assert.True(page.TryGetTileParams(out tileParams));
            page.StatsRecorder = StatsRecorderFactory.CreateRequestInstance(tileParams.TileType);
            page.ValidateRequest(null, tileParams);
            return tileParams;
        }

        private static TileRequest MainRequest(Tile page, TileParams tileParams)
        {
            return (TileRequest)typeof(Tile).GetMethod("GetMainRequest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { tileParams });
        }

        /// <summary>
        /// Runs the request as Tile.HandleAsyncRequest and Mono's page do (the begin handler gets the PageAsyncTask) and writes the answer.
        /// </summary>
        private static void Serve(TileRequest request)
        {
            request.ThreadRepository = Repository.CurrentThreadRepository as LocalRepository;
            var done = new ManualResetEvent(false);
            var task = new PageAsyncTask(Tile.BeginPreRenderAsync, Tile.EndPreRenderAsync, null, request);
            IAsyncResult result = Tile.BeginPreRenderAsync(request.RequestedTile, EventArgs.Empty, r => done.Set(), task);
            Assert.Same(request, result.AsyncState);
            Assert.True(done.WaitOne(30000));
            Tile.EndPreRenderAsync(result);
            request.RequestedTile.Response.Flush();
        }
    }
}
