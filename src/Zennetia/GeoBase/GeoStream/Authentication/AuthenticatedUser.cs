using System;
using App.Geocoding;

namespace Zennetia.GeoBase.GeoStream.Authentication
{
    /// <summary>
    /// The account behind an authentication token: its data sets, expiry and what it may do.
    /// Data queries, geocodes and reverse geocodes are counted per account.
    /// </summary>
    public class AuthenticatedUser
    {
        private int dataQueries;
        private int geocodes;
        private int reverseGeocodes;

        public AuthenticatedUser(Guid token, string userName, DateTime expires, bool canDataQuery)
        {
            Token = token;
            UserName = userName;
            Expires = expires;
            DataQueryAllowed = canDataQuery;
        }

        public Guid Token { get; private set; }
        public string UserName { get; private set; }
        public DateTime Expires { get; private set; }
        public bool DataQueryAllowed { get; private set; }

        public int DataQueries { get { return dataQueries; } }
        public int GeoCodes { get { return geocodes; } }
        public int ReverseGeoCodes { get { return reverseGeocodes; } }

        public bool AccountExpired()
        {
            return DateTime.UtcNow >= Expires;
        }

        /// <summary>
        /// Makes the named data sets (all of them for null) this thread's repository.
        /// </summary>
        public void SetCurrentRepository(string[] datasets)
        {
            DataSetRegistry.SetCurrentRepository(datasets);
        }

        public bool CanDataQuery()
        {
            return DataQueryAllowed && !AccountExpired();
        }

        public void DataQueryDone()
        {
            System.Threading.Interlocked.Increment(ref dataQueries);
        }

        public void GeoCodeDone(Country country)
        {
            System.Threading.Interlocked.Increment(ref geocodes);
        }

        public void ReverseGeoCodeDone(Country country)
        {
            System.Threading.Interlocked.Increment(ref reverseGeocodes);
        }
    }
}
