using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.InternalAPI.Routing.Navigo;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace GeoBase.Example
{
    /// <summary>
    /// The library's example. Without arguments it opens the sample data set and calls each public
    /// job once, printing what comes back; with --window it shows a map with pins and drives a
    /// simulated GPS along a route to its destination.
    /// Arguments: [--window] [--data file.gbfs] [--navigo url-of-the-truck-directions-service]
    /// </summary>
    internal static class Program
    {
        private static readonly LatLon Leeds = new LatLon(53.7997, -1.5492);
        private static readonly LatLon Bradford = new LatLon(53.7960, -1.7594);

        [STAThread]
        private static int Main(string[] args)
        {
            string data = Option(args, "--data") ?? SampleData();
            using (var repository = new SimpleRepository(data))
            {
                Repository.CurrentThreadRepository = repository;
                if (args.Contains("--window"))
                    return Window();
                Jobs(repository, Option(args, "--navigo"));
            }
            return 0;
        }

        private static string Option(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        /// <summary>data/sample.gbfs of the checkout, built by data/build-sample when absent.</summary>
        private static string SampleData()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "data/build-sample")))
                dir = dir.Parent;
            if (dir == null)
                throw new FileNotFoundException("No data/build-sample above " + AppDomain.CurrentDomain.BaseDirectory);
            string file = Path.Combine(dir.FullName, "data/sample.gbfs");
            if (!File.Exists(file))
                Process.Start(new ProcessStartInfo("python3", Path.Combine(dir.FullName, "data/build-sample")) { UseShellExecute = false }).WaitForExit();
            return file;
        }

        private static void Print(string job, Func<object> call)
        {
            object result;
            try
            {
                result = call();
            }
            catch (Exception ex)
            {
                result = ex.GetType().Name + ": " + ex.Message;
            }
            Console.WriteLine("{0}: {1}", job, result == null || result as string == "" ? "(none)" : result);
        }

        private static void Jobs(SimpleRepository repository, string navigo)
        {
            Print("Data set", () => repository.ToString());
            Print("Countries", () => string.Join(", ", repository.Countries));
            Print("Regions", () => string.Join(", ", repository.Regions));
            Print("Copyright", () => repository.CopyrightString);
            Print("Address", () => new StructuredAddressData("", new AddressUnit[0], "1", "", "", new[] { "Park Row" }, new string[0],
                "Leeds", new[] { "West Yorkshire" }, "LS1 5HD", Country.UK, Leeds));
            Print("Normalized", () => StringUtil.Normalize("Allée du Château"));
            Print("Drill-down regions of the UK", () => string.Join(", ", repository.GetCountryRegions(Country.UK)));
            Print("Autocomplete \"Lee\"", () => string.Join("; ", AutocompleteGeocoder.Geocode("Lee", Country.UK, Leeds, TimeSpan.FromSeconds(5))
                .Suggestions.Select(suggestion => suggestion.ToString())));
            Print("Reverse geocode of Leeds", () => GeoCoder.ReverseGeoCode(Leeds));
            foreach (string query in new[] { "53.8, -1.55", "cafes near Leeds" })
                Print("Location search \"" + query + "\"", () => string.Join("; ", new LocationSearch(new LocationSearchArgs(query, Leeds)).Search()
                    .Suggestions.Select(suggestion => suggestion.ResultType + " " + suggestion.DisplayText + " " + suggestion.Location)));
            Print("Data query: region polygons at Leeds", () => DataQuery.QueryPolygonsAtPoint(Leeds, "regions").Length + " polygons");
            using (var route = new Route { Start = new RouteStop(Leeds), End = new RouteStop(Bradford) })
                PrintDirections("Route Leeds - Bradford", route.GetDirections());
            if (navigo != null)
                PrintDirections("Truck directions", NavigoServiceBridge.GetDirections(new Uri(navigo), "example", "key", new RouteStop(Leeds), new RouteStop(Bradford)));
        }

        private static void PrintDirections(string job, Directions directions)
        {
            DirectionLink[] links = directions.GetDirectionLinks();
            double km = links.Sum(link => link.FirstPoint.DistanceTo(link.LastPoint, DistanceUnit.KILOMETERS));
            Print(job, () => string.Format("{0} points, {1:0.0} km", directions.Points.Length, km)
                + (directions.FinalAppearance != null ? ", " + TimeSpan.FromSeconds(directions.FinalAppearance.Cost.Time / 100) : ""));
            foreach (DirectionLink link in links)
                Console.WriteLine("  {0} -> {1}", link.FirstPoint, link.LastPoint);
        }

        /// <summary>
        /// A north-up map, 12 miles across, with a pin at the start and a balloon pin at the destination;
        /// the navigation drives a simulated GPS (a minute of driving every 0.2 s) from Leeds to
        /// Bradford, recentring the map on it, and the window closes on arrival. The announcements
        /// are traced to the console.
        /// </summary>
        private static int Window()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            var form = new Form { Text = "GeoBase example: Leeds to Bradford", ClientSize = new Size(800, 600) };
            var map = new MapCtrl { Dock = DockStyle.Fill, Center = Leeds };
            form.Controls.Add(map);
            var gps = new SimulatedGps(SimulationMode.Automatic, Leeds) { TickRate = 5, TimeMultiplier = 60 };
            NavigationManager navigation = null;
            bool arrived = false;
            form.Load += delegate
            {
                navigation = new NavigationManager(map, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang"), "en-GB", true)
                {
                    Orientation = MapOrientation.North, SlowZoom = 12, FastZoom = 12
                };
                map.Renderer = new RendererList(new PushPin(Leeds), new BalloonPushPin("Bradford", Bradford), navigation);
                navigation.Navigator.RouteChanged += delegate
                {
                    if (navigation.Navigator.Destination != null && navigation.Navigator.Directions != null)
                        Console.WriteLine("Route: " + string.Join(" -> ", navigation.Navigator.Directions.Points));
                };
                navigation.Arrive += delegate
                {
                    arrived = true;
                    Console.WriteLine("Arrived at {0}", gps.Position.location);
                    form.Close();
                };
                navigation.SetGps(gps);
                navigation.SetDestination(Bradford);
            };
            Application.Run(form);
            gps.Dispose();
            navigation.Dispose();
            return arrived ? 0 : 1;
        }
    }
}
