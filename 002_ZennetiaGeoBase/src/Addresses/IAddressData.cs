using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Addresses {
    /// <summary>
    /// A general type for address data that doesn't offer any information about
    /// what specific fields are present.
    /// </summary>
    public interface IAddressData : IJSONSerializable {
        /// <summary>
        /// The country in which this address lies
        /// </summary>
        Country Country {
            // Every address has a country. It is exposed even when no other field is known.
            get;
        }

        /// <summary>
        /// The location of the address
        /// </summary>
        LatLon Location {
            get;
        }

        /// <summary>
        /// Returns a field of a given type.
        /// </summary>
        /// <param name="fieldName">The JSON name of the field.</param>
        /// <returns>The value of that field, or null if it doesn't exist.</returns>
        T Get<T>(string fieldName);

        /// <summary>
        /// Enumerates the fieldnames for this address data.
        /// </summary>
        IEnumerable<string> Fields {
            // Lists only the fields present on this instance, which is the set that Get can
            // return.
            get;
        }
    }
}
