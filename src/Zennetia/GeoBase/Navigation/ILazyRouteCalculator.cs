namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// A route calculator that describes its route a part at a time.
    /// </summary>
    public interface ILazyRouteCalculator : IRouteCalculator
    {
        /// <summary>
        /// Describes the next part of the route; false when nothing new was described.
        /// </summary>
        bool DescribeNext();

        bool Completed { get; }
    }
}
