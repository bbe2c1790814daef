using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Geocoding;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace GeoBase.Tests
{
    public class NormalizationTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly SimpleRepository repository;

        /// <summary>A map data file for the USA holding a normalization profile made from the shipped schema.</summary>
        public NormalizationTests()
        {
            Directory.CreateDirectory(dir);
            string db = Path.Combine(dir, NormalizationProfile.FileName);
            using (var connection = new DBConnection(db, DBOpenFlags.OPEN_READWRITE | DBOpenFlags.OPEN_CREATE))
            {
                foreach (string sql in NormalizationProfileSchema.Create)
                    connection.Execute(sql);
                connection.Execute("INSERT INTO substitutes (id, type, substitute) VALUES (1, 'Postcommand', 'street'), (2, 'Precommand', 'saint')");
                connection.Execute("INSERT INTO substitute_values (substitute_id, value) VALUES (1, 'st'), (1, 'str'), (2, 'st')");
            }
            string file = Path.Combine(dir, "map.gbfs");
            File.WriteAllBytes(file, RepositoryTests.Container(
                new KeyValuePair<string, byte[]>("manifest.xml", Encoding.UTF8.GetBytes("<manifest><country name=\"USA\"/></manifest>")),
                new KeyValuePair<string, byte[]>(NormalizationProfile.FileName, File.ReadAllBytes(db))));
            repository = new SimpleRepository(file);
        }

        public void Dispose()
        {
            repository.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void NormalizesStreetNamesThroughTheRepositoryProfile()
        {
            var profile = new StreetNormalizationProfile(repository, Country.USA);
            string[] intersections;
            Set<string> substitutes;
            Assert.True(profile.TryNormalize("St John", out intersections, out substitutes));
            Assert.Contains("saint john", substitutes);
            Assert.False(profile.TryNormalize("Main", out intersections, out substitutes));

            Assert.Contains("saint street", profile.Split("st st main", false, true).Select(c => c.Text));
            Assert.Contains("saint", profile.Split("st", false, false).Select(c => c.Text));
        }

        [Fact]
        public void ShortensKnownStateNamesAndKeepsOthers()
        {
            using (new WithRepository(repository))
            {
                Assert.Equal("CA", GeoCoderInt.ShortenState("California", Country.USA));
                Assert.Equal("Atlantis", GeoCoderInt.ShortenState("Atlantis", Country.USA));
                Assert.Equal("California", GeoCoderInt.LengthenState("CA", Country.USA));
            }
        }
    }
}
