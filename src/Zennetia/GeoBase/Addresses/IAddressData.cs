using System.Collections.Generic;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Address data with named fields.
    /// </summary>
    public interface IAddressData : IJSONSerializable
    {
        /// <summary>
        /// Gets the country.
        /// </summary>
        Country Country { get; }

        /// <summary>
        /// Gets the location.
        /// </summary>
        LatLon Location { get; }

        /// <summary>
        /// Gets the specified field converted to the specified type.
        /// </summary>
        T Get<T>(string fieldName);

        /// <summary>
        /// Gets the name of all available fields in display order.
        /// </summary>
        IEnumerable<string> Fields { get; }
    }
}
