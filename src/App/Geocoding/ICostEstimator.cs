/*
 * Estimates a cost between two integer endpoints at a given time. Reset clears any estimator
 * state.
 */
namespace App.Geocoding
{
    using System;

    internal interface ICostEstimator
    {
        /// <summary>
        /// The mode picks absolute or relative computation, and the reference tells whether the
        /// time is a departure or an arrival.
        /// </summary>
        double ComputeCost(
            DateTime time,
            int from,
            int to,
            ComputeMode mode,
            TimeReference reference);
        void Reset();
    }
}
