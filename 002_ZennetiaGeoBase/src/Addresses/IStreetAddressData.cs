using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Addresses {
    /// <summary>
    /// A street address with street and city, but without an incomplete
    /// but valid street number or building name. Whether or not a partial
    /// street number falls into this category is fairly arbitrary, and where
    /// one might be given the choice, the preferred type is IStructuredAddressData.
    /// </summary>
    public interface IStreetAddressData : IAddressData, IJSONSerializable
    {
        /// <summary>
        /// The full street address, including street name (as per the database).
        /// </summary>
        string StreetAddress {
            // This contains the street name as stored in the database.
            get;
        }

        /// <summary>
        /// The city in which the street lies.
        /// </summary>
        string City {
            get;
        }

        /// <summary>
        /// The regionalized state name in which the street lies (e.g. "Victoria").
        /// </summary>
        string State {
            // The regional name for the state, for example "Victoria".
            get;
        }

        /// <summary>
        /// The postcode of the street.
        /// </summary>
        string PostCode {
            get;
        }
    }
}
