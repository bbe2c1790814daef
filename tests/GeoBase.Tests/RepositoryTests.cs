using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Geocoding;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Repositories;

namespace GeoBase.Tests
{
    [Collection("DataSetRegistry")]
    public class RepositoryTests : IDisposable
    {
        private const string Manifest = "<manifest><dataset>Test</dataset><copyright>(c) Test data</copyright><version>1</version>"
            + "<boundingbox minx=\"-10\" miny=\"40\" maxx=\"2\" maxy=\"60\"/><supports><mapping/><routing/></supports>"
            + "<country name=\"UK\" addressconvention=\"StreetNumFirst\" units=\"Imperial\"/><country name=\"Ireland\" units=\"Metric\"/>"
            + "<regions><region>England</region><region>Leinster</region></regions></manifest>";

        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string file;

        public RepositoryTests()
        {
            Directory.CreateDirectory(dir);
            string db = Path.Combine(dir, "inner.gbd");
            using (var connection = new DBConnection(db, DBOpenFlags.OPEN_READWRITE | DBOpenFlags.OPEN_CREATE))
            {
                connection.Execute("CREATE TABLE places (id INTEGER, name TEXT)");
                connection.Execute("INSERT INTO places VALUES (1, 'Alpha'), (2, 'Beta'), (3, 'Gamma')");
            }
            file = Path.Combine(dir, "test.gbfs");
            File.WriteAllBytes(file, Container(new KeyValuePair<string, byte[]>("manifest.xml", Encoding.UTF8.GetBytes(Manifest)),
                new KeyValuePair<string, byte[]>("inner.gbd", File.ReadAllBytes(db))));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>A .gbfs container: header with the entry count at 20, 80-byte entries, the data, an MD5 trailer.</summary>
        internal static byte[] Container(params KeyValuePair<string, byte[]>[] files)
        {
            var stream = new MemoryStream();
            var header = new byte[24];
            BitConverter.GetBytes(files.Length).CopyTo(header, 20);
            stream.Write(header, 0, 24);
            long offset = 24 + 80 * files.Length;
            foreach (var entry in files)
            {
                var record = new byte[80];
                BitConverter.GetBytes(offset).CopyTo(record, 0);
                BitConverter.GetBytes((long)entry.Value.Length).CopyTo(record, 8);
                Encoding.ASCII.GetBytes(entry.Key).CopyTo(record, 16);
                stream.Write(record, 0, 80);
                offset += entry.Value.Length;
            }
            foreach (var entry in files)
                stream.Write(entry.Value, 0, entry.Value.Length);
            byte[] hash = MD5.Create().ComputeHash(stream.ToArray());
            stream.Write(hash, 0, 16);
            return stream.ToArray();
        }

        [Fact]
        public void OpensAMapDataFileAndAnswersFromItsManifest()
        {
            using (var repository = new SimpleRepository(file))
            {
                Assert.Equal(new[] { Country.UK, Country.Ireland }, repository.Countries);
                Assert.Equal(new[] { "England", "Leinster" }, repository.Regions);
                Assert.Equal(40, repository.BoundingBoxes[0].P1.Lat, 6);
                Assert.Equal(2, repository.BoundingBoxes[0].P2.Lon, 6);
                Assert.Equal("(c) Test data", repository.CopyrightString);
                Assert.True(repository.Supports(FeatureSupport.SupportRouting));
                Assert.False(repository.Supports(FeatureSupport.SupportForwardGeocoding));
                Assert.Equal(UnitSystem.Imperial, repository.GetUnitSystem(Country.UK));
                Assert.Equal(UnitSystem.Metric, repository.GetUnitSystem(Country.Ireland));
            }
        }

        [Fact]
        public void ReadsAnInnerDatabaseWithABoundParameter()
        {
            using (var connection = new DBConnection(file + "!inner.gbd", DBOpenFlags.OPEN_READONLY))
            using (var statement = connection.Prepare("SELECT name FROM places WHERE id >= @id ORDER BY id"))
            {
                statement.Bind("id", 2);
                var names = new List<string>();
                while (statement.Read())
                    names.Add(statement.ReadText(0));
                Assert.Equal(new[] { "Beta", "Gamma" }, names);
            }
        }

        [Fact]
        public void ValidateChecksTheMd5Trailer()
        {
            using (var repository = new SimpleRepository(file))
                Assert.True(repository.Validate(null));
            byte[] bytes = File.ReadAllBytes(file);
            bytes[bytes.Length - 40] ^= 1;
            string changed = Path.Combine(dir, "changed.gbfs");
            File.WriteAllBytes(changed, bytes);
            using (var repository = new SimpleRepository(changed))
                Assert.False(repository.Validate(null));
        }

        [Fact]
        public void MissingInnerFileOrContainerIsRefused()
        {
            using (var repository = new SimpleRepository(file))
                Assert.Throws<FileNotFoundException>(() => repository.GetFileStream("nope.xml"));
            Assert.Throws<GeoBaseInternalException>(() => new SimpleRepository(Path.Combine(dir, "none.gbfs")));
        }

        [Fact]
        public void CurrentThreadRepositoryIsSetForAScope()
        {
            using (var repository = new SimpleRepository(file))
            {
                using (new WithRepository(repository))
                    Assert.Same(repository, Repository.CurrentThreadRepository);
                Assert.Throws<RepositoryNotSetException>(() => Repository.CurrentThreadRepository.Countries);
            }
        }

        [Fact]
        public void RegistryLoadsDataSetsFromRepositoryConfig()
        {
            string config = Path.Combine(dir, "repository.config");
            // Two folders may name the same third one; only a folder met again along one path is a cycle.
            File.WriteAllText(config, "<DataSets Default=\"Main\"><DataSet Name=\"Main\" FileName=\"test.gbfs\"/>"
                + "<DataFolder Name=\"All\"><DataSetReference Name=\"Roads\"/><DataSetReference Name=\"Base\"/></DataFolder>"
                + "<DataFolder Name=\"Roads\"><DataSetReference Name=\"Base\"/></DataFolder>"
                + "<DataFolder Name=\"Base\"><DataSetReference Name=\"Main\"/></DataFolder></DataSets>");
            DataSetRegistry.LoadConfig(config);
            var repository = (SimpleRepository)DataSetRegistry.DefaultDataSet.Repository;
            Assert.Equal("(c) Test data", repository.CopyrightString);
            Assert.IsType<DataFolder>(DataSetRegistry.GetDataSet("All"));
        }

        [Fact]
        public void DataQueryOnALocalRepositoryRunsOffline()
        {
            using (var repository = new SimpleRepository(file))
            using (new WithRepository(repository))
                Assert.Empty(DataQuery.QueryStreets(new BoundingBox(new LatLon(50, -1), new LatLon(51, 0)), StreetType.ALL));
        }
    }
}
