using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using App.Geocoding;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.InternalAPI.Routing.Navigo;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;

namespace GeoBase.Tests
{
    public class RoutingTests
    {
        private static readonly LatLon A = new LatLon(51.5, -0.12), C = new LatLon(51.51, -0.13), B = new LatLon(51.52, -0.10);
        private const double StandInMetersPerSecond = 50 / 3.6;

        [Fact]
        public void RouteFromAToBCostsTheGreatCircleAtTheStandInSpeedAndIsNavigated()
        {
            using (var route = new Route { Start = new RouteStop(A), End = new RouteStop(B) })
            {
                Directions directions = route.GetDirections();
                Assert.Equal(new[] { A, B }, directions.Points);
                double meters = A.DistanceTo(B, DistanceUnit.METERS);
                Assert.Equal(meters, directions.FinalAppearance.Cost.Meters, 0);
                Assert.Equal(meters / StandInMetersPerSecond, directions.FinalAppearance.Cost.Time / 100.0, 1);
            }

            // Navigation takes the route: the departure at A is current, the next movement is the arrival at B.
            var navigator = new Navigator(new StaticGps(A.Lat, A.Lon), null) { Destination = new RouteStop(B) };
            navigator.AddPoint();
            Assert.Equal(MovementType.Depart, navigator.CurrentNavigationEvent.Dir.MovementType);
            Assert.Equal(MovementType.Arrive, navigator.NextNavigationEvent.Dir.MovementType);
            Assert.Equal(B, navigator.NextNavigationEvent.Dir.Location);
            Assert.Equal(A.DistanceTo(B, DistanceUnit.METERS), navigator.GetTotalDistanceRemaining(DistanceUnit.METERS), 0);
        }

        [Fact]
        public void RouteThroughAStopRunsThroughIt()
        {
            using (var route = new Route { Start = new RouteStop(A), End = new RouteStop(B) })
            {
                route.AddStop(new Waypoint(C));
                Directions directions = route.GetDirections();
                Assert.Equal(new[] { A, C, B }, directions.Points);
                double distance;
                TimeSpan time;
                route.InternalRoute.GetTimeAndDistance(DistanceUnit.METERS, out distance, out time, LinkCost.Infinite, null);
                double throughC = A.DistanceTo(C, DistanceUnit.METERS) + C.DistanceTo(B, DistanceUnit.METERS);
                Assert.Equal(throughC, distance, 0);
                Assert.Equal(throughC / StandInMetersPerSecond, time.TotalSeconds, 1);
                Assert.True(distance > A.DistanceTo(B, DistanceUnit.METERS));
            }
        }

        [Fact]
        public void MatrixRowHoldsTheCostToEveryStop()
        {
            using (var route = new LocalRoute(new RouteStop(A), new RouteStop(B)))
            {
                route.Stops.Add(new RouteStop(C));
                route.CreateFullStops(false, true);
                CalculatedStop from = route.FullStops[0];
                route.CalculateMatrixHelper(from, 0, 3, LinkCost.Infinite, true, null, null);
                Assert.Equal(0, from.FinalDistanceMatrix[0]);
                Assert.Equal(A.DistanceTo(C, DistanceUnit.METERS), from.FinalDistanceMatrix[1], 0);
                Assert.Equal(A.DistanceTo(B, DistanceUnit.METERS), from.FinalDistanceMatrix[2], 0);
                Assert.Equal(from.FinalDistanceMatrix[2] / StandInMetersPerSecond, from.FinalTimeMatrix[2], 1);
            }
        }

        [Fact]
        public void WaypointCalculatorNeedsAStopBetweenStartAndEnd()
        {
            using (var route = new Route { Start = new RouteStop(A), End = new RouteStop(B) })
            {
                Assert.Throws<NotEnoughStopsException>(() => new WaypointRouteCalculator(route));
                route.AddStop(new Waypoint(C));
                Assert.NotNull(new WaypointRouteCalculator(route));
            }
            using (var route = new Route { Start = new RouteStop(A) })
                Assert.Throws<NotEnoughStopsException>(() => new WaypointRouteCalculator(route));
        }

        [Fact]
        public void TruckDirectionsComeFromTheServiceStandIn()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs/navigo/navigo.py")))
                dir = Path.GetDirectoryName(dir);
            var start = new ProcessStartInfo("python3", "stubs/navigo/navigo.py 0") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            using (Process server = Process.Start(start))
            {
                try
                {
                    // The stand-in prints "Navigo stand-in on http://127.0.0.1:port/" once it listens.
                    string line = server.StandardOutput.ReadLine();
                    var uri = new Uri(line.Substring(line.IndexOf("http")));
                    Directions directions = NavigoServiceBridge.GetDirections(uri, "config", "key", new RouteStop(A), new RouteStop(C), new RouteStop(B));
                    // Origin, a leg A-C, a leg C-B and the destination, each leg joined to the point before it.
                    Assert.Equal(new[] { A, A, C, C, B, B }, directions.Points);
                    // A machine whose locale writes decimal commas still sends the stops with points.
                    CultureInfo culture = CultureInfo.CurrentCulture;
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                    try
                    {
                        Assert.Equal(directions.Points, NavigoServiceBridge.GetDirections(uri, "config", "key", new RouteStop(A), new RouteStop(C), new RouteStop(B)).Points);
                    }
                    finally
                    {
                        CultureInfo.CurrentCulture = culture;
                    }

                    var e = Assert.Throws<NavigoServiceFailedException>(() => NavigoServiceBridge.GetDirections(uri, "config", "key", new RouteStop(A)));
                    Assert.Contains("at least two addresses", e.Message);
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        [Fact]
        public void HierarchyClientReadsPathsCostsAndMatrixRowFromTheServer()
        {
            using (var server = new HierarchyServer())
            {
                var client = new ContractionHierarchiesClient(server.Uri);
                LatLon[] stops = { A, C, B };
                RoutePath[] paths = null;
                Cost[] legs = null, row = null;
                client.CalculateRoute(new LocalRouteRequest(stops, new RoutingStrategy(), new VehicleSpec(), p => paths = p, null));
                client.CalculateRoute(new PointToPointCostRequest(stops, new RoutingStrategy(), new VehicleSpec(), c => legs = c, null));
                client.CalculateRoute(new CostMatrixRowRequest(stops, 0, new RoutingStrategy(), new VehicleSpec(), c => row = c, null));

                Assert.Equal(new[] { "GET /api/version", "PUT /api/path", "PUT /api/path-cost", "PUT /api/matrix-row" }, server.Requests);
                Assert.Equal(new[] { C, B }, paths[1].Points);
                Assert.Equal(C.DistanceTo(B, DistanceUnit.METERS), paths[1].Cost.DistanceMeters, 3);
                Assert.Equal(A.DistanceTo(C, DistanceUnit.METERS), legs[0].DistanceMeters, 3);
                Assert.Equal(A.DistanceTo(B, DistanceUnit.METERS), row[2].DistanceMeters, 3);
            }
        }

        [Fact]
        public void RowCalculatorMarksCostsBeyondTheWorstRouteUnreachable()
        {
            Assert.Throws<LicenseException>(() => new RowCalculator("http://127.0.0.1:1/", 1, new RoutingStrategy(), new VehicleSpec(), LinkCost.Infinite, null));
            using (var server = new HierarchyServer())
            {
                // The calculator as its constructor leaves it, past the licence check.
                var calculator = (RowCalculator)FormatterServices.GetUninitializedObject(typeof(RowCalculator));
                var fields = new Dictionary<string, object> { { "eOrS", server.Uri.ToString() }, { "jobIndex", 1 }, { "routingStrategy", new RoutingStrategy() },
                    { "vehicleSpec", new VehicleSpec() }, { "additionalCosts", new CostType[0] }, { "worstRouteValue", new LinkCost { Time = uint.MaxValue - 1, Meters = 2000 } } };
                foreach (var field in fields)
                    typeof(RowCalculator).GetField(field.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(calculator, field.Value);
                var rows = new Dictionary<int, Cost[]>();
                calculator.RowCalculated += (sender, e) => rows[e.SlotNo] = e.Costs;

                calculator.Calculate(new[] { new RouteStop(A), new RouteStop(C), new RouteStop(B) }, 0, 0, 0);

                Assert.Equal(3, rows.Count);
                Assert.Equal(A.DistanceTo(C, DistanceUnit.METERS), rows[0][1].DistanceMeters, 3);
                Assert.Equal(double.PositiveInfinity, rows[0][2].DistanceMeters);
                Assert.Equal(double.PositiveInfinity, rows[0][2].TimeSeconds);
            }
        }

        /// <summary>
        /// A contraction-hierarchy server on a free 127.0.0.1 port that answers from each request's
        /// stops (straight paths, great-circle costs at the stand-in speed) in the forms the client reads.
        /// </summary>
        private class HierarchyServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public readonly Uri Uri;

            public HierarchyServer()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Uri = new Uri("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
                probe.Stop();
                listener.Prefixes.Add(Uri.ToString());
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                try
                {
                    while (true)
                        Answer(listener.GetContext());
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }

            private void Answer(HttpListenerContext context)
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string path = context.Request.Url.AbsolutePath;
                Requests.Add(context.Request.HttpMethod + " " + path);
                LatLon[] stops = Regex.Matches(body, "\"Lat\":\\s*([-0-9.Ee]+),\\s*\"Lon\":\\s*([-0-9.Ee]+)").Cast<Match>()
                    .Select(m => new LatLon(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture))).ToArray();
                LatLon[][] legs = Enumerable.Range(1, Math.Max(0, stops.Length - 1)).Select(i => new[] { stops[i - 1], stops[i] }).ToArray();
                string costs = string.Format("\"Distances\":[{0}],\"Times\":[{1}]", List(legs, 1), List(legs, StandInMetersPerSecond));
                byte[] data;
                string type = "application/json";
                if (path == "/api/version")
                    data = Encoding.UTF8.GetBytes("{\"X-API-Version\":\"4.0.0\"}");
                else if (path == "/api/path")
                    data = Encoding.UTF8.GetBytes("{\"Type\":\"PointToPointPathsResponse\",\"Paths\":[" + string.Join(",", legs.Select(l => "[" + string.Join(",",
                        l.Select(p => string.Format(CultureInfo.InvariantCulture, "{{\"Lat\":{0},\"Lon\":{1}}}", p.Lat, p.Lon))) + "]")) + "]," + costs + "}");
                else if (path == "/api/path-cost")
                    data = Encoding.UTF8.GetBytes("{\"Type\":\"PointToPointCostsResponse\",\"CostTypes\":\"TD\"," + costs + "}");
                else
                {
                    // Binary cost rows: "ATDP", destination count, source index, then per destination
                    // abstract cost, seconds, metres and penalty; one row for matrix-row, all for matrix.
                    type = "application/octet-stream";
                    var bytes = new MemoryStream();
                    var writer = new BinaryWriter(bytes);
                    bool oneRow = path == "/api/matrix-row";
                    int first = oneRow ? int.Parse(Regex.Match(body, "\"StartIndex\":\\s*(\\d+)").Groups[1].Value) : 0;
                    for (int from = first; from < (oneRow ? first + 1 : stops.Length); from++)
                    {
                        writer.Write(Encoding.ASCII.GetBytes("ATDP"));
                        writer.Write(stops.Length);
                        writer.Write(from);
                        foreach (LatLon to in stops)
                        {
                            double meters = stops[from].DistanceTo(to, DistanceUnit.METERS);
                            writer.Write((ulong)meters);
                            writer.Write(meters / StandInMetersPerSecond);
                            writer.Write(meters);
                            writer.Write(0u);
                        }
                    }
                    data = bytes.ToArray();
                }
                context.Response.ContentType = type;
                context.Response.Headers.Add("X-API-Version", "4.0.0");
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }

            /// <summary>Each leg's great-circle metres divided by divisor, as a JSON list.</summary>
            private static string List(LatLon[][] legs, double divisor)
            {
                return string.Join(",", legs.Select(l => (l[0].DistanceTo(l[1], DistanceUnit.METERS) / divisor).ToString("R", CultureInfo.InvariantCulture)));
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
