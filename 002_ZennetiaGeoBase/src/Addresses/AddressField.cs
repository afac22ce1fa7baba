/*
 * Numbers the address fields Country 0 through Location 14, followed by FieldCount and NotSet.
 * These last two mark the end of the field range and an unset field.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Addresses {
    /// <summary>
    /// Generated from /regress/tpoolslib/gen_embedded_tokenly.pl - don't modify manually.
    /// </summary>
    [Unobfuscated]
    internal enum AddressField {
        Country = 0,
        PostCode = 1,
        Region = 2,
        State = 3,
        County = 4,
        City = 5,
        Suburb = 6,
        Building = 7,
        Name = 8,
        StreetAddress = 9,
        FullAddress = 10,
        Number = 11,
        Units = 12,
        Unit = 13,
        Location = 14,
        /// <summary>
        /// Equals 15, the count of fields above it, so a new field needs FieldCount and NotSet
        /// moved up.
        /// </summary>
        FieldCount = 15,
        NotSet = 16,
    }
}
