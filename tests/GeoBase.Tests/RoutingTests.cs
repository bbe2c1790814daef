using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.InternalAPI.Routing.Navigo;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;

namespace GeoBase.Tests
{
    public class RoutingTests
    {
        private static readonly LatLon A = new LatLon(51.5, -0.12), C = new LatLon(51.51, -0.11), B = new LatLon(51.52, -0.10);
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

            // Navigation takes the route: departed at A, the next movement is the arrival at B.
            var navigator = new Navigator(new StaticGps(A.Lat, A.Lon), null) { Destination = new RouteStop(B) };
            navigator.AddPoint();
            Assert.Equal(MovementType.Arrive, navigator.CurrentNavigationEvent.Dir.MovementType);
            Assert.Equal(B, navigator.CurrentNavigationEvent.Dir.Location);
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
                Assert.Equal(new[] { 0, A.DistanceTo(C, DistanceUnit.METERS), A.DistanceTo(B, DistanceUnit.METERS) }, from.FinalDistanceMatrix, new MetreComparer());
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

                    var e = Assert.Throws<NavigoServiceFailedException>(() => NavigoServiceBridge.GetDirections(uri, "config", "key", new RouteStop(A)));
                    Assert.Contains("at least two addresses", e.Message);
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        private class MetreComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) { return Math.Abs(x - y) < 1; }
            public int GetHashCode(double x) { return 0; }
        }
    }
}
