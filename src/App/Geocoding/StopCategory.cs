namespace App.Geocoding
{
    /// <summary>
    /// The kind of stop a waypoint's road class suggests.
    /// </summary>
    internal enum StopCategory
    {
        Unspecified,
        Transit,
        FuelStop,
        Work,
        Check,
        RestStop
    }
}
