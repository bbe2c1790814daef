/*
 * Turns an array of route stops into a cost matrix request sent through a contraction hierarchies
 * client, then raises RowCalculated for each origin row handed back. Calculate extracts the stop
 * locations and builds the request, whose row callback feeds CalculateRow and whose second
 * callback, SetRouteAndCost, overwrites the stored routing strategy and vehicle spec. CalculateRow
 * copies the costs, marks any entry beyond the worst-route limit as unreachable with infinite time
 * and distance, and passes the row and its origin to subscribers. The same location array serves
 * as both origins and destinations.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.InternalAPI.Routing;
using ContractionHierarchy = Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;

namespace App.Geocoding
{
    /// <summary>
    /// Sends cost matrix requests to the contraction hierarchies service.
    /// The row calculated event will be fired as the rows come back.
    /// </summary>
    internal class RowCalculator : CalculatorBase, IRowCalculator, ICancellableJob
    {
        private string eOrS;
        private int jobIndex;
        private RoutingStrategy routingStrategy;
        private VehicleSpec vehicleSpec;
        private CostType[] additionalCosts;
        private readonly LinkCost worstRouteValue = LinkCost.Infinite;

        internal RowCalculator(string eOrS, int jobIndex, RoutingStrategy routingStrategy, VehicleSpec vehicleSpec, LinkCost worstRouteValue, EventHandler<RowCalculatedEventArgs> rowCalculatedHandler, params CostType[] additionalCosts)
        {
            GeoBaseLicense.Validate();
            this.eOrS = eOrS;
            this.jobIndex = jobIndex;
            this.worstRouteValue = worstRouteValue;
            RowCalculated += rowCalculatedHandler;
            this.routingStrategy = routingStrategy;
            this.vehicleSpec = vehicleSpec;
            this.additionalCosts = additionalCosts;
        }

        // The RowCalculated Event from IRowCalculator
        public event EventHandler<RowCalculatedEventArgs> RowCalculated;

        public void Cancel() { }

        public void RequestReturn()
        {
            throw new NotImplementedException(string.Format("Early return is not implemented for {0}", GetType().Name));
        }

        protected void RaiseRowCalculated(object sender, int originIndex, LatLon origin, ContractionHierarchy.Cost[] costs)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler<RowCalculatedEventArgs> rowCalculatedHandler = RowCalculated;
            if (rowCalculatedHandler != null)
            {
                var e = new RowCalculatedEventArgs(originIndex, origin, costs);
                rowCalculatedHandler(sender, e);
            }
        }

        private void CalculateMatrix(LatLon[] destinations)
        {
            // The row callback closes over destinations, so the originIndex it receives indexes
            // this same array to find the origin location.
            CostMatrixRequest request = new CostMatrixRequest(destinations, routingStrategy, vehicleSpec,
                (originIndex, costs) => CalculateRow(destinations, originIndex, costs),
                SetRouteAndCost, additionalCosts)
            {
                AccessKeys = ArrayUtils.ToArray<string>(routingStrategy.CustomRoutingAccessKeys)
            };
            new ContractionHierarchiesClient(eOrS, jobIndex, TimeSpan.MaxValue).CalculateRoute(request);
        }

        protected void CalculateRow(LatLon[] destinations, int originIndex, ContractionHierarchy.Cost[] costs)
        {
            // Assumes costs holds at least destinations.Length entries; limits are applied to new
            // Cost values built from each entry rather than to the incoming array.
            ContractionHierarchy.Cost[] unreachableCosts = new ContractionHierarchy.Cost[destinations.Length];
            for (int i = 0; i < destinations.Length; i++)
            {
                unreachableCosts[i] = new ContractionHierarchy.Cost(costs[i]);
                // An entry is unreachable if its distance exceeds the limit's meters or its
                // seconds exceed the limit's Time divided by 100; with Time 36000 the cutoff is
                // 360 seconds, so a 400 second entry becomes infinite.
                if ((unreachableCosts[i].DistanceMeters > worstRouteValue.Meters) || (unreachableCosts[i].TimeSeconds > (float)worstRouteValue.Time / 100f))
                {
                    unreachableCosts[i].TimeSeconds = Double.PositiveInfinity;
                    unreachableCosts[i].DistanceMeters = Double.PositiveInfinity;
                }
            }
            RaiseRowCalculated(this, originIndex, destinations[originIndex], unreachableCosts);
        }

        public void Calculate(RouteStop[] destinations, uint timezoneOverrideShortNameId, uint timezoneOverrideLongNameId, uint timezoneOverrideOffset)
        {
            CalculateMatrix(destinations);
        }

        private void CalculateMatrix(RouteStop[] destinations)
        {
            // Only each stop's Location goes into the matrix.
            CalculateMatrix(ArrayUtils.ConvertAll(destinations, x => x.Location));
        }

        private void SetRouteAndCost(RoutingStrategy routingStrategy, VehicleSpec vehicleSpec)
        {
            // Replaces the strategy and vehicle spec that any later CalculateMatrix call will pass
            // to its request.
            this.routingStrategy = routingStrategy;
            this.vehicleSpec = vehicleSpec;
        }
    }
}
