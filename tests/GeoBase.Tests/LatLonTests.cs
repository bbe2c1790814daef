using System;
using Xunit;
using Zennetia.GeoBase;

namespace GeoBase.Tests
{
    public class LatLonTests
    {
        [Fact]
        public void ParsesLatitudeCommaLongitude()
        {
            var point = new LatLon(" 47.6097 , -122.3331 ");
            Assert.Equal(47.6097, point.Lat, 6);
            Assert.Equal(-122.3331, point.Lon, 6);
            Assert.True(point.IsValid);
            Assert.Equal(point, new LatLon(point.ToString()));
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("45.5")]
        [InlineData("1,2,3")]
        public void RefusesBadText(string text)
        {
            Assert.Throws<FormatException>(() => new LatLon(text));
        }

        [Fact]
        public void OutOfRangeTextParsesButIsNotValid()
        {
            Assert.False(new LatLon("95,200").IsValid);
        }

        [Fact]
        public void DistanceIsGreatCircle()
        {
            var seattle = new LatLon(47.6097, -122.3331);
            var london = new LatLon(51.5074, -0.1278);
            Assert.InRange(seattle.DistanceTo(london, DistanceUnit.KILOMETERS), 7690, 7710);
            Assert.InRange(seattle.DistanceTo(london, DistanceUnit.MILES), 4775, 4795);
        }
    }
}
