using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Addresses {
    /// <summary>
    /// Generated from /regress/tpoolslib/gen_embedded_tokenly.pl - don't modify manually.
    /// </summary>
    [Unobfuscated]
    internal enum AddressFormatType {
        /// <summary>
        /// The numeric order must match the native address-format table. The WithX variants follow
        /// their base form.
        /// </summary>
        ShortLine = 0,
        ShortLineWithCity = 1,
        LongLine = 2,
        LongLineWithCountry = 3,
        Lines = 4,
        LinesWithCountry = 5,
    }
}
