using System.Collections.Generic;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Serialization;

namespace GeoBase.Tests
{
    public class JsonTests
    {
        [Fact]
        public void SerializableObjectRoundTripsThroughJsonText()
        {
            var block = new StatBlock(new List<string> { "tiles", "errors" });
            block.IncrementBy("tiles", 3);
            block.EntryCount = 2;

            string text = JSONFormatter.Serialize((IJSONSerializable)block);
            Assert.Contains("\"__n\":\"__StatBlock\"", text.Replace(" ", ""));

            var back = JSONFormatter.Deserialize<StatBlock>(text);
            Assert.Equal(3.0, back.GetStatValue("tiles"));
            Assert.Equal(0.0, back.GetStatValue("errors"));
            Assert.Equal(2, back.EntryCount);
        }

        [Fact]
        public void AttributeSerializedObjectRoundTripsThroughJsonText()
        {
            var args = new StructuredGeoCodeArgs { Country = Country.UK, MaxResults = 3, City = "Leeds", PostalCode = "LS1" };

            string text = JSONFormatter.Serialize((object)args);
            var back = Assert.IsType<StructuredGeoCodeArgs>(JSONFormatter.Deserialize(text, typeof(GeoCodeArgs)));

            Assert.Equal(Country.UK, back.Country);
            Assert.Equal(3, back.MaxResults);
            Assert.Equal("Leeds", back.City);
            Assert.Equal("LS1", back.PostalCode);
            Assert.True(back.UseInternalGeocoder);
        }

        [Fact]
        public void MalformedTextOrUnknownNameIsRefused()
        {
            Assert.Throws<JSONFormatException>(() => JSONFormatter.Deserialize<StatBlock>("{\"tiles\": 3,"));
            Assert.Throws<UnknownJSONTypeException>(() => JSONFormatter.Deserialize<StatBlock>("{\"__n\":\"__NoSuchType\"}"));
        }
    }
}
