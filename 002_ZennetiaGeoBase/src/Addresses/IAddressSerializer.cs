using Zennetia.GeoBase;

namespace Zennetia.GeoBase.Addresses {
    /// <summary>
    /// ToDataBaseString and FromDatabaseString must round-trip, so a stored string recreates an
    /// equal address. Note the different capitalization of the two method names.
    /// </summary>
    public interface IAddressSerializer {
        /// <summary>
        /// Serializes an address to a string that can be passed back to GeoBase
        /// in order to recreate an IAddressData equal to this instance. If the
        /// output from this function is stored in for example a database, the
        /// address will retain all of its fields across versions.
        /// </summary>
        string ToDataBaseString(IStructuredAddressData address);

        /// <summary>
        /// Converts a string as produced by ToDatabaseString to an IAddressData object.
        /// </summary>
        IStructuredAddressData FromDatabaseString(string address);
    }
}
