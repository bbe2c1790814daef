using System.Globalization;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>Formats a distance in radians for display: metres/kilometres or feet/miles.</summary>
    public static class DistanceFormatter
    {
        public static string Format(double radians, UnitSystem units)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (units == UnitSystem.Imperial)
            {
                double miles = MathUtil.DistToUnits(radians, DistanceUnit.MILES);
                if (miles < 0.1)
                    return string.Format(culture, "{0:0} ft", MathUtil.DistToUnits(radians, DistanceUnit.FEET));
                return string.Format(culture, miles < 10 ? "{0:0.0} mi" : "{0:0} mi", miles);
            }
            double meters = MathUtil.DistToUnits(radians, DistanceUnit.METERS);
            if (meters < 1000)
                return string.Format(culture, "{0:0} m", meters);
            return string.Format(culture, meters < 10000 ? "{0:0.0} km" : "{0:0} km", meters / 1000);
        }
    }
}
