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
using Zennetia.GeoBase.Normalization;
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

        private static void Text(BinaryWriter writer, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            writer.Write((byte)bytes.Length);
            writer.Write(bytes);
        }

        /// <summary>A node of a location trie: its text, the ids its locations lead to, its children.</summary>
        private class Node
        {
            public string Text;
            public uint[] Ids = new uint[0];
            public Node[] Children = new Node[0];
        }

        /// <summary>A location trie as LocationTrieReader reads it; each location's leaf leads to a location tree node with its id.</summary>
        private static byte[] Trie(Node root)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            var ids = new List<uint>();
            writer.Write(0u); writer.Write(16u); writer.Write(0u); writer.Write(0u);
            Write(writer, root, ids);
            var trees = new List<uint>();
            foreach (uint id in ids)
            {
                trees.Add((uint)stream.Position);
                writer.Write((ushort)1); writer.Write(id); writer.Write((byte)1); writer.Write(0u);
            }
            uint leaves = (uint)stream.Position;
            foreach (uint tree in trees)
            {
                writer.Write(0u); writer.Write(tree);
            }
            stream.Position = 8; writer.Write(leaves); writer.Write((uint)ids.Count);
            return stream.ToArray();
        }

        private static void Write(BinaryWriter writer, Node node, List<uint> ids)
        {
            Text(writer, node.Text);
            writer.Write((ushort)node.Children.Length); writer.Write((ushort)node.Ids.Length);
            var edges = new List<long>();
            foreach (Node child in node.Children)
            {
                edges.Add(writer.BaseStream.Position);
                writer.Write(0u); writer.Write((byte)LocationTrieReader.TokenKind.Word); writer.Write(uint.MaxValue); Text(writer, child.Text);
                writer.Write(new byte[17]);
            }
            foreach (uint id in node.Ids)
            {
                writer.Write((uint)ids.Count); writer.Write((byte)LocationTrieReader.TokenKind.Region); writer.Write((byte)0);
                ids.Add(id);
            }
            for (int i = 0; i < node.Children.Length; i++)
            {
                long at = writer.BaseStream.Position;
                writer.BaseStream.Position = edges[i];
                writer.Write((uint)at);
                writer.BaseStream.Position = at;
                Write(writer, node.Children[i], ids);
            }
        }

        /// <summary>A region code table (CodeTable): Leeds (id 0, level 0) in West Yorkshire (id 1, level 1).</summary>
        private static byte[] RegionTable()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(2); writer.Write(2);
            string[] names = { "Leeds", "West Yorkshire" };
            LatLon low = new LatLon(53.7, -1.7), high = new LatLon(53.9, -1.4);
            for (int i = 0; i < 2; i++)
            {
                stream.Position = CodeTable.RecordSize * (i + 1);
                writer.Write(i == 0 ? 1u : CodeTable.NoParent); writer.Write(i); writer.Write(0u); writer.Write(0); writer.Write(0);
                writer.Write(low.x); writer.Write(low.y); writer.Write(high.x); writer.Write(high.y);
                writer.Write(CodeTable.RecordSize * 3 + 5 * i); writer.Write(names[i].Length); writer.Write(0); writer.Write(0);
            }
            stream.Position = CodeTable.RecordSize * 3;
            writer.Write(Encoding.UTF8.GetBytes("LeedsWest Yorkshire"));
            return stream.ToArray();
        }

        private SimpleRepository AutocompleteRepository()
        {
            string db = Path.Combine(dir, "profile.gbd");
            using (var connection = new DBConnection(db, DBOpenFlags.OPEN_READWRITE | DBOpenFlags.OPEN_CREATE))
            {
                foreach (string sql in NormalizationProfileSchema.Create)
                    connection.Execute(sql);
                connection.Execute("INSERT INTO settings VALUES (NULL, 'address_format', 'HouseNumberBeforeStreet, StreetNumFirstFlagged')");
            }
            string file = Path.Combine(dir, "autocomplete.gbfs");
            File.WriteAllBytes(file, RepositoryTests.Container(
                new KeyValuePair<string, byte[]>("manifest.xml", Encoding.UTF8.GetBytes(Manifest)),
                new KeyValuePair<string, byte[]>(NormalizationProfile.FileName, File.ReadAllBytes(db)),
                new KeyValuePair<string, byte[]>(AutocompleteIndex.TrieFileNameFor(Country.UK), Trie(new Node { Text = "", Children = new[] { new Node { Text = "high street", Ids = new uint[] { 7 } } } })),
                new KeyValuePair<string, byte[]>(AutocompleteIndex.RegionTrieFileNameFor(Country.UK), Trie(new Node { Text = "", Children = new[] { new Node { Text = "lee", Ids = new uint[] { 0 } }, new Node { Text = "leeds", Ids = new uint[] { 0 } } } })),
                new KeyValuePair<string, byte[]>(AutocompleteIndex.RegionFileNameFor(Country.UK), RegionTable())));
            return new SimpleRepository(file);
        }

        private static string[] Names(AutocompleteGeocoderResult found)
        {
            return found.Suggestions.Select(suggestion => suggestion.ResultType + " " + suggestion.Name).ToArray();
        }

        private static AutocompleteGeocoderArgs Query(string text)
        {
            return new AutocompleteGeocoderArgs(text, Country.UK, LatLon.Empty, TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void AutocompleteBehindItsLicenceCheckFindsTheIndexedRegions()
        {
            using (var index = AutocompleteRepository())
            using (new WithRepository(index))
            {
                Assert.Throws<System.ComponentModel.LicenseException>(() => AutocompleteGeocoder.Geocode(Query("Lee")));
                index.SetStringBTreeGeocoder(new AutocompleteIndex(index, Country.UK), Country.UK);
                AutocompleteGeocoderResult found = AutocompleteGeocoder.Geocode(Query("Lee"));
                Assert.Equal(SearchResult.SearchCompleted, found.Status);
                Assert.Equal(new[] { "Region Leeds" }, Names(found));
                Assert.Equal(53.8, found.Suggestions[0].Location.Lat, 6);
                AutocompleteGeocoderResult[] bulk = AutocompleteGeocoder.BulkGeocode(new[] { Query("Leeds"), Query("Bradford") });
                Assert.Equal(new[] { "Region Leeds" }, Names(bulk[0]));
                Assert.Empty(bulk[1].Suggestions);
                // A cancel stops the searches running then, not later ones.
                AutocompleteGeocoder.Cancel();
                Assert.Equal(SearchResult.SearchCompleted, AutocompleteGeocoder.Geocode(Query("Lee")).Status);
            }
        }

        [Fact]
        public void AutocompleteQueryGraphStaysLinkedAndMatchableAsItGrows()
        {
            // A substitute at the start of the query puts a boundary node in front, and the other nodes keep their indices.
            var graph = new AddressMatcher2(new List<string> { "high st" });
            graph.Update(0, 0, "main", AddressMatcher2.SubstituteKind.Quaternary);
            Assert.Equal("st", graph.Nodes[1].Query);
            Assert.Equal("high st", graph.FullPath);

            // Below a downstream node whose group is there already, the new node still gets that group as its parent.
            graph = new AddressMatcher2(new List<string> { "high st" });
            graph.Nodes[0].SubstituteType = AddressMatcher2.SubstituteKind.Septenary;
            graph.Update(0, 0, "main", AddressMatcher2.SubstituteKind.Quaternary);
            AddressMatcher2.QueryNode main = graph.Nodes.Find(node => node.Query == "main");
            Assert.Contains(main, main.ParentNodeInfo.Nodes);

            // Names added again where the same names stand: no match is a word segment, so a new node takes them.
            graph = new AddressMatcher2(new List<string> { "leeds" });
            graph.Nodes[0].SubstituteType = AddressMatcher2.SubstituteKind.Septenary;
            var tariffs = new List<Tariff>();
            string[] words = { "leeds" };
            graph.AddNames(graph.Cursor, graph.MoveToNext(graph.Cursor), "Leeds", tariffs, words);
            int names = graph.Nodes.FindIndex(node => node.ExtraData is AddressMatcher2.TokenSequence);
            graph.AddNames(new AddressMatcher2.MatchState2 { NodeIndex3 = names }, new AddressMatcher2.MatchState2 { NodeIndex3 = names, Offset = 5, Position = 5 }, "Leeds", tariffs, words);
            Assert.Equal(2, graph.Nodes.Count(node => node.ExtraData is AddressMatcher2.TokenSequence));

            // An expanded-address node without postcode data is matched as a substitute.
            graph = new AddressMatcher2(new List<string> { "ls1 4ap" });
            graph.Update(0, 3, "ls1x", AddressMatcher2.SubstituteKind.ExpandedAddress);
            var state = new AddressMatcher2.MatchState2 { NodeIndex3 = graph.Nodes.FindIndex(node => node.SubstituteType == AddressMatcher2.SubstituteKind.ExpandedAddress) };
            EditDistance2.EditDistanceResult score = EditDistance2.Calculate(string.Empty, string.Empty, MathUtil.EditDistanceOptions.AllowTranspositions, 2);
            Assert.Empty(graph.CollectMatches(state, score, AddressMatcher2.LevelCounts.Empty, AddressMatcher2.SubstituteKind.All, null, null, false));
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
        public void RegionInfoDatabaseWithTheStringBTreeGivesTopLevelNamesAndParents()
        {
            string db = Path.Combine(dir, "ddgc2.gbd");
            using (var connection = new DBConnection(db, DBOpenFlags.OPEN_READWRITE | DBOpenFlags.OPEN_CREATE))
            {
                // The region-info database is searched by the normalized (lower-case) name.
                connection.Execute(Regions.Replace("'WEST YORKSHIRE'", "'west yorkshire'").Replace("'LEEDS'", "'leeds'")
                    + "CREATE TABLE clusters (clusterid INTEGER, regionid INTEGER);");
            }
            // The engine's string B-tree beside it turns the region-info database on (and autocomplete, behind its check).
            string file = Path.Combine(dir, "uk2.gbfs");
            File.WriteAllBytes(file, RepositoryTests.Container(
                new KeyValuePair<string, byte[]>("manifest.xml", Encoding.UTF8.GetBytes(Manifest)),
                new KeyValuePair<string, byte[]>("ddgc_UK.gbd", File.ReadAllBytes(Path.Combine(dir, "ddgc.gbd"))),
                new KeyValuePair<string, byte[]>("ddgc2_UK.gbd", File.ReadAllBytes(db)),
                new KeyValuePair<string, byte[]>("ddgc_stringbtree_UK", new byte[0])));
            using (var withRegionInfo = new SimpleRepository(file))
            {
                Assert.Equal(new[] { "West Yorkshire", "Greater London" }, withRegionInfo.GetCountryRegions(Country.UK));
                Assert.Throws<System.ComponentModel.LicenseException>(() => withRegionInfo.GetCountryRecords(Country.UK));
                CountryIndex index = withRegionInfo.GetCountryIndexes(Country.UK)[0];
                SearchResult status;
                RegionData leeds = Assert.Single(index.FindRegions(0, null, "Lee", ElementKind.Compound, 10, false, null, out status, new CancelSource().GetFlag()));
                Assert.Equal("West Yorkshire", leeds.GetParentRegions()[0].Name);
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
