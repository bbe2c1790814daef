using App.Geocoding;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Serialization;

namespace GeoBase.Tests
{
    public class AddressTests
    {
        private static readonly StructuredAddressData Springfield = new StructuredAddressData("", new[] { new AddressUnit(UnitType.Unit, "4b") },
            "12", "", "", new[] { "Main St" }, new string[0], "Springfield", new[] { "IL" }, "62701", Country.USA, new LatLon(39.8, -89.6));

        private static readonly StructuredAddressData Berlin = new StructuredAddressData("", new AddressUnit[0],
            "5", "", "", new[] { "Hauptstraße" }, new[] { "Mitte" }, "Berlin", new[] { "Berlin" }, "10115", Country.Germany, LatLon.Empty);

        [Fact]
        public void FormatsNumberFirstAndNumberLastConventions()
        {
            var formatter = AddressFormatter.Default;
            Assert.Equal("12 Main St, Unit 4b, Springfield, IL 62701", formatter.GetLongLineForm(Springfield, ""));
            Assert.Equal("12 Main St, Unit 4b", formatter.GetShortLineForm(Springfield, ""));
            Assert.Equal("Hauptstraße 5, Mitte, 10115 Berlin", formatter.GetLongLineForm(Berlin, ""));
            Assert.Equal("Hauptstraße 5", formatter.GetShortLineForm(Berlin, ""));
            Assert.Equal(formatter.GetLongLineFormWithCountry(Springfield, ""), Springfield.ToString());
        }

        [Fact]
        public void StructuredAddressRoundTripsThroughJson()
        {
            string text = JSONFormatter.Serialize(Springfield);
            var back = JSONFormatter.Deserialize<StructuredAddressData>(text);
            Assert.Equal(Springfield, back);
            Assert.Equal("4b", back.Units[0].Unit);
        }

        [Fact]
        public void EditDistanceCountsATypo()
        {
            Assert.Equal(1, EditDistance2.NormalizedEditDistance("Main Street", "main stret", MathUtil.EditDistanceOptions.AllowTranspositions, 2));
            Assert.Equal(1, EditDistance2.NormalizedEditDistance("main", "mian", MathUtil.EditDistanceOptions.AllowTranspositions, 2));
            Assert.Equal(2, EditDistance2.NormalizedEditDistance("main", "mian", 0, 2));
        }
    }
}
