using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Geocoding;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Repositories;

namespace GeoBase.Tests
{
    public class GeocodingTests : IDisposable
    {
        private const string Manifest = "<manifest><dataset>Test</dataset><version>1</version>"
            + "<country name=\"UK\" addressconvention=\"StreetNumFirst\" units=\"Imperial\"/></manifest>";

        // Two region levels: counties (level 1) over cities (level 0).
        private const string Regions = "CREATE TABLE metadata (name TEXT, value TEXT);"
            + "INSERT INTO metadata VALUES ('Region Levels', '2'), ('Revision', '3'), ('Postcode Style', 'One Part');"
            + "CREATE TABLE regioninfo (regionid INTEGER, parentid INTEGER, name TEXT, level INTEGER, searchname TEXT);"
            + "INSERT INTO regioninfo VALUES (1, -1, 'West Yorkshire', 1, 'WEST YORKSHIRE'), (2, -1, 'Greater London', 1, 'GREATER LONDON'),"
            + " (3, 1, 'Leeds', 0, 'LEEDS'), (4, 1, 'Bradford', 0, 'BRADFORD'), (5, 2, 'London', 0, 'LONDON');"
            + "CREATE TABLE regionlevelinfo (id INTEGER, region0 INTEGER, region1 INTEGER);"
            + "INSERT INTO regionlevelinfo VALUES (1, 3, 1), (2, 4, 1), (3, 5, 2);"
            + "CREATE TABLE regionlocation (regionid INTEGER, minpoint INTEGER, maxpoint INTEGER);"
            + "CREATE TABLE rlidtofakezip (fakezip INTEGER, rlid INTEGER); CREATE TABLE rlidnearbyfakezip (fakezip INTEGER, rlid INTEGER);"
            + "CREATE TABLE pctofakezip (prefix TEXT, fakezip INTEGER);";

        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly SimpleRepository repository;
        private readonly WithRepository scope;

        public GeocodingTests()
        {
            Directory.CreateDirectory(dir);
            string db = Path.Combine(dir, "ddgc.gbd");
            using (var connection = new DBConnection(db, DBOpenFlags.OPEN_READWRITE | DBOpenFlags.OPEN_CREATE))
            {
                connection.Execute(Regions);
                var leeds = new LatLon(53.7, -1.7);
                connection.Execute("INSERT INTO regionlocation VALUES (3, " + leeds.AsInt64 + ", " + new LatLon(53.9, -1.4).AsInt64 + ")");
            }
            string file = Path.Combine(dir, "uk.gbfs");
            File.WriteAllBytes(file, RepositoryTests.Container(
                new KeyValuePair<string, byte[]>("manifest.xml", Encoding.UTF8.GetBytes(Manifest)),
                new KeyValuePair<string, byte[]>("ddgc_UK.gbd", File.ReadAllBytes(db))));
            repository = new SimpleRepository(file);
            scope = new WithRepository(repository);
        }

        public void Dispose()
        {
            scope.Dispose();
            repository.Dispose();
            Directory.Delete(dir, true);
        }

        private static string[] Names(RegionSearchResult found)
        {
            return found.Results.Select(region => region.Name).ToArray();
        }

        [Fact]
        public void DrillDownListsRegionsChildrenAndParents()
        {
            using (var drillDown = new DrillDownGeoCoder(Country.UK))
            {
                Assert.Equal(2, drillDown.NumRegionLevels);
                Assert.Equal(new[] { "Greater London", "West Yorkshire" }, Names(drillDown.GetRegions(0)));
                Assert.Equal(new[] { "Bradford" }, Names(drillDown.GetRegions(1, "Bra")));
                drillDown.SetRegion(drillDown.GetRegions(0, "West").Results[0]);
                RegionData[] cities = drillDown.GetRegions(1).Results;
                Assert.Equal(new[] { "Bradford", "Leeds" }, cities.Select(city => city.Name));
                Assert.Equal("West Yorkshire", cities[1].GetParentRegions()[0].Name);
                Assert.Equal(53.8, cities[1].Location.Lat, 6);
            }
        }

        [Fact]
        public void LocationSearchAnswersACoordinateFromTheBuiltInSources()
        {
            LocationSearchResult found = new LocationSearch(new LocationSearchArgs("53.8, -1.55", new LatLon(53.8, -1.55))).Search();
            Assert.Empty(found.Errors);
            LocationSearchSuggestion coordinate = Assert.Single(found.Suggestions);
            Assert.Equal(LocationSearch.ResultType.ReverseGeocode, coordinate.ResultType);
            Assert.Equal(-1.55, coordinate.Location.Lon, 6);
        }

        /// <summary>A plug-in source of cities, as GeoStreamSettings loads them.</summary>
        private class CitySource : LocationSearchSource
        {
            internal static readonly List<string> Queries = new List<string>();

            public override LocationSearchOperation CreateSearchOperation(LocationSearchArgs args)
            {
                lock (Queries)
                    Queries.Add(args.Query);
                return new CityOperation();
            }

            public override bool IsApplicableToSearch(LocationSearchArgs args) { return args.Query == "Leeds"; }
            public override LocationSearch.ResultType HandledResultTypes { get { return LocationSearch.ResultType.City; } }
            public override int PriorityForSearch(LocationSearchArgs args) { return DefaultGeocodingPriority; }
            public override string Name { get { return "Cities"; } }

            private class CityOperation : LocationSearchOperation
            {
                public override LocationSearchResult FindResults()
                {
                    var leeds = new LocationSearchSuggestion { Name = "Leeds", Location = new LatLon(53.8, -1.55), Confidence = 1, ResultType = LocationSearch.ResultType.City };
                    return new LocationSearchResult { Suggestions = new[] { leeds }, Errors = new string[0], Status = SearchResult.SearchCompleted };
                }

                public override bool TryCancel() { return true; }
            }
        }

        [Fact]
        public void NearQueryRunsItsInnerSearchThroughTheRegisteredSources()
        {
            LocationSearch.AddSearchSource(new CitySource());
            LocationSearchResult found = new LocationSearch(new LocationSearchArgs("cafes near Leeds", new LatLon(53.8, -1.55))).Search();
            Assert.Empty(found.Errors);
            Assert.Contains("Leeds", CitySource.Queries);
            Assert.DoesNotContain("cafes near Leeds", CitySource.Queries);
        }

        [Fact]
        public void ReverseGeocodeThroughTheEngineFindsNoAddress()
        {
            Assert.Null(GeoCoder.ReverseGeoCode(new LatLon(53.8, -1.55)));
        }
    }
}
