using System.ComponentModel;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// The licence checks. No licence can be had for this build, so every check refuses by throwing a LicenseException;
    /// the code behind a check is reached only by calling it directly (as the tests do).
    /// </summary>
    internal static class GeoBaseLicense
    {
        private static void Refuse(string what)
        {
            throw new LicenseException(typeof(GeoBaseLicense), null, "No GeoBase licence is installed: " + what + " is not licensed.");
        }

        public static void CheckLicenseFile() { Refuse("the GeoStream server"); }
        public static void Verify() { Refuse("the GeoStream server"); }
        public static void Validate() { Refuse("routing"); }
        public static void EnsureLicensed() { Refuse("map rendering"); }
        public static void VerifyGeoBaseAPILicense() { Refuse("the GeoBase API"); }
        public static void AssertTrafficLicense() { Refuse("traffic"); }
        public static void AssertSatelliteLicense() { Refuse("satellite imagery"); }
        public static void AssertSatelliteQueryLicense() { Refuse("satellite imagery queries"); }
        public static void CheckCanUseAlchemy() { Refuse("custom data tables"); }
        public static void CheckCanUseStringBTreeGeocoding() { Refuse("autocomplete geocoding"); }
    }
}
