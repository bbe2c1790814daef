using System.ComponentModel;
using Xunit;
using Zennetia.GeoBase.Internal;

namespace GeoBase.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void EveryLicenceCheckRefuses()
        {
            Assert.Throws<LicenseException>(() => GeoBaseLicense.VerifyGeoBaseAPILicense());
        }
    }
}
