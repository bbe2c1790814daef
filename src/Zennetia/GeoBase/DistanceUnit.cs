namespace Zennetia.GeoBase
{
    /// <summary>
    /// Each unit has its own bit from 1 to 1024; there is no zero member, so default(DistanceUnit)
    /// matches no unit.
    /// </summary>
    public enum DistanceUnit
    {
        /**
         * <summary> feet </summary>
         */
        FEET = 1,
        /**
         * <summary> yards </summary>
         */
        YARDS = 2,
        /**
         * <summary> miles </summary>
         */
        MILES = 4,
        /**
         * <summary> meters </summary>
         */
        METERS = 8,
        /**
         * <summary> kilometers </summary>
         */
        KILOMETERS = 16,
        /**
         * <summary> nautical miles </summary>
         */
        NAUTICAL_MILES = 32,
        /**
         * <summary> radians </summary>
         */
        RADIANS = 64,
        /**
         * <summary> decimal degrees </summary>
         */
        DEGREES = 128,
        /**
         * <summary> centimeters </summary>
         */
        CENTIMETERS = 256,
        /**
         * <summary> inches </summary>
         */
        INCHES = 512,
        /**
         * <summary> decameters </summary>
         */
        DECAMETERS = 1024,
    }
}
