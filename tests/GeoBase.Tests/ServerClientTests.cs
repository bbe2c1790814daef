using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Web;
using App.Geocoding;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace GeoBase.Tests
{
    /// <summary>
    /// The library's own GeoStream client against the server's handlers, served on an HttpListener in the test.
    /// </summary>
    [Collection("DataSetRegistry")]
    public class ServerClientTests : IDisposable
    {
        private const string Manifest = "<manifest><dataset>Test</dataset><copyright>(c) Test data</copyright><version>1</version>"
            + "<boundingbox minx=\"-10\" miny=\"40\" maxx=\"2\" maxy=\"60\"/><country name=\"UK\"/><country name=\"Ireland\"/></manifest>";

        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly HttpListener listener = new HttpListener();
        private readonly GeoStreamRepository client;

        public ServerClientTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "test.gbfs"), RepositoryTests.Container(
                new KeyValuePair<string, byte[]>("manifest.xml", Encoding.UTF8.GetBytes(Manifest)),
                new KeyValuePair<string, byte[]>(AutocompleteIndex.TrieFileNameFor(Country.UK), new byte[0]),
                new KeyValuePair<string, byte[]>(AutocompleteIndex.RegionTrieFileNameFor(Country.UK), new byte[0]),
                new KeyValuePair<string, byte[]>(AutocompleteIndex.RegionFileNameFor(Country.UK), new byte[0])));
            File.WriteAllText(Path.Combine(dir, "repository.config"), "<DataSets Default=\"Main\"><DataSet Name=\"Main\" FileName=\"test.gbfs\"/></DataSets>");
            DataSetRegistry.LoadConfig(Path.Combine(dir, "repository.config"));

            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            // The constructors refuse by licence first; the object they refuse gets the connection and the start they would give.
            client = (GeoStreamRepository)FormatterServices.GetUninitializedObject(typeof(GeoStreamRepository));
            ConstructorInfo constructor = typeof(GeoStreamRepository).GetConstructor(new[] { typeof(string[]) });
            Assert.Throws<TargetInvocationException>(() => constructor.Invoke(client, new object[] { new[] { url } }));
            client.Connection = new GeoStreamConnection(client, new[] { url }, "", "", 0, GeoStreamRepository.AuthenticationMode.Cookie, true);
            typeof(GeoStreamRepository).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(client, null);
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>Answers each request with the handler its page names, as web/ registers them.</summary>
        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                string page = context.Request.Url.AbsolutePath.TrimStart('/').ToLowerInvariant();
                IHttpHandler handler = page == "settings.ashx" ? new JSONSettings()
                    : page == "geocoder.ashx" ? new JSONGeocoder()
                    : page == "dataquery.ashx" ? new JSONDataQuery()
                    : (IHttpHandler)new JSONAutocompleteGeocoder();
                string body = context.Request.HttpMethod == "GET" ? null : new StreamReader(context.Request.InputStream).ReadToEnd();
                int status;
                byte[] answer = Encoding.UTF8.GetBytes(HandlerRequest.Call(handler, body, out status, context.Request.Url.Query.TrimStart('?'), page));
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        [Fact]
        public void SettingsAnswerWhatTheRepositoryReads()
        {
            string version = typeof(GeoStreamRepository).Assembly.GetName().Version.ToString();
            Assert.Equal(version, client.ServerVersion);
            int status;
            Assert.Equal(version, HandlerRequest.Call(new JSONSettings(), null, out status, "", "Settings.ashx"));
            Assert.Equal(200, status);
            Assert.Equal(new[] { Country.UK, Country.Ireland }, client.Countries);
            Assert.True(client.HasCountry(Country.Ireland));
            Assert.False(client.HasCountry(Country.France));
            Assert.Equal("(c) Test data", client.CopyrightString);
            Assert.Equal("main", Assert.Single(client.AvailableDataSets).Name);
            Assert.Equal("main", client.DefaultDataSet.Name);
            Assert.Equal(40, client.BoundingBoxData[0].BoundingBoxes[0].P1.Lat, 6);
            Assert.Equal(DataSetRegistry.DefaultDataSet.Repository.DatasetHashCodeString, client.Invoke("geocoder.ashx", "getDatasetHashCode"));
            client.UseDataSets("nope");
            Assert.Contains("Repository could not be found", Assert.Throws<Zennetia.GeoBase.Exceptions.GeoStreamException>(() => client.Countries).Message);
        }

        [Fact]
        public void AutocompleteRunsOnTheServersDataSetInBothForms()
        {
            // The client sends servers from 4.5 on the args object, older ones [query, country, hint, timeout].
            // The data set's UK autocomplete data is behind a licence check, which refuses.
            using (new WithRepository(client))
            {
                var refused = Assert.Throws<GeoStreamRPCException>(() => AutocompleteGeocoder.Geocode("Main", Country.UK, LatLon.Empty, TimeSpan.FromSeconds(5)));
                Assert.Contains("autocomplete geocoding is not licensed", refused.Message);
            }
            var oldForm = Assert.Throws<GeoStreamRPCException>(() => client.Invoke("autocompletegeocoder.ashx", "Geocode", "Main", Country.UK, LatLon.Empty, TimeSpan.FromSeconds(5)));
            Assert.Contains("autocomplete geocoding is not licensed", oldForm.Message);
            var result = (AutocompleteGeocoderResult)client.Invoke("autocompletegeocoder.ashx", "Geocode", "Main", Country.Ireland, LatLon.Empty, TimeSpan.FromSeconds(5));
            Assert.Equal(SearchResult.SearchCompleted, result.Status);
        }

        [Fact]
        public void DataQueriesSendBoxesAndPoints()
        {
            using (new WithRepository(client))
            {
                Assert.NotNull(DataQuery.QueryStreets(new BoundingBox(new LatLon(50, -1), new LatLon(51, 0)), StreetType.ALL));
                Assert.NotNull(DataQuery.QueryStreets(new[] { new LatLon(50, -1) }, StreetType.ALL));
            }
        }

        [Fact]
        public void BoundingBoxRoundTripsAsAnArgument()
        {
            var box = new BoundingBox { P1 = new LatLon(50, 170), P2 = new LatLon(51, -170), AllowCrossAntimeridian = true };
            var back = (BoundingBox)InternalJSONFormatter.Deserialize(InternalJSONFormatter.Serialize(box), typeof(object));
            Assert.Equal(box.P1, back.P1);
            Assert.Equal(box.P2, back.P2);
            Assert.True(back.AllowCrossAntimeridian);
        }
    }
}
