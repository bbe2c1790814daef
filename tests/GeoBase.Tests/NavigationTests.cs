using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Navigation;

namespace GeoBase.Tests
{
    public class NavigationTests
    {
        private static readonly string Lang = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang");

        [Fact]
        public void SimulatedGpsDrivesFromSetDestinationToArrived()
        {
            var start = new LatLon(53.7997, -1.5492);
            var destination = MathUtil.MoveAhead(start, 60, 400, DistanceUnit.METERS);
            var announced = new StringWriter();
            var listener = new TextWriterTraceListener(announced);
            Trace.Listeners.Add(listener);
            try
            {
                using (var map = new MapCtrl())
                using (var manager = new NavigationManager(map, Lang, "en-GB", true))
                using (var gps = new SimulatedGps(SimulationMode.FollowNavigation, start))
                {
                    Assert.NotEqual(IntPtr.Zero, map.Handle);
                    bool arrived = false;
                    manager.Navigator.Arrived += delegate { arrived = true; };
                    manager.SetGps(gps);
                    manager.SetDestination(destination);
                    for (int i = 0; i < 50 && !arrived; i++)
                    {
                        gps.Step(TimeSpan.FromSeconds(5));
                        manager.PumpedEvent.WaitOne(2000);
                    }
                    Assert.True(arrived);
                    Assert.True(gps.Position.location.DistanceTo(destination, DistanceUnit.METERS) < 1);
                }
                listener.Flush();
                Assert.Contains("m, Depart", announced.ToString());
                Assert.Contains("XmlWaveAnnouncer: Arrive at your destination", announced.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void SimulatedGpsStartsANewPathAtItsFirstPoint()
        {
            var leeds = new LatLon(53.7997, -1.5492);
            var bradford = new LatLon(53.796, -1.7594);
            using (var gps = new SimulatedGps(SimulationMode.Manual, leeds, MathUtil.MoveAhead(leeds, 90, 2, DistanceUnit.KILOMETERS)))
            {
                gps.Step(TimeSpan.FromSeconds(30));
                gps.SetPath(new[] { bradford, MathUtil.MoveAhead(bradford, 90, 2, DistanceUnit.KILOMETERS) });
                Assert.True(gps.Position.location.DistanceTo(bradford, DistanceUnit.METERS) < 1);
            }
        }

        [Fact]
        public void LanguageFileOfTheLanguageServesItsCultures()
        {
            var bundle = new DirectoryMessagesBundle(Lang, "lang.xml", "en-US", false);
            Assert.Equal("Ramp to A64", bundle.GetString("Strings", "gb_ramp_to", new { Value = "A64" }));
            Assert.Equal("5 satellites", bundle.GetString("Strings", "gb_num_satellites", new GpsQuality { NumSats = 5 }));
            Assert.Throws<Zennetia.GeoBase.Exceptions.MessagesBundleException>(() => new DirectoryMessagesBundle(Lang, "lang.xml", "fr-FR", false));
        }
    }
}
