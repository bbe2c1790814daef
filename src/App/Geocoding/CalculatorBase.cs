namespace App.Geocoding
{
    /// <summary>
    /// Base of the calculators that send cost requests to a routing service.
    /// </summary>
    internal abstract class CalculatorBase
    {
    }
}
