namespace Zennetia.GeoBase.Addresses {
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Serialization;

    /// <summary>
    /// An interface used by geobase to indicate that the given address
    /// is representable in a single line, for self-describing addresses
    /// in free-flowing text.
    /// </summary>
    public interface IOneLineAddressData : IAddressData, IJSONSerializable {
        /// <summary>
        /// A one-line representation of the address.
        /// </summary>
        string FullAddress {
            // This is the single-line form and is meant to describe the address by itself.
            get;
        }
    }
}
