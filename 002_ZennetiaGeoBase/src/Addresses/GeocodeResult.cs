namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Represents a structured address returned from the <see cref="IAddressSearch"/> class.
    /// </summary>
    public class GeocodeResult : IGeocodeResult
    {
        /// <summary>
        /// This carries the address that was passed to the address search in case
        /// users wish to return this data from their methods that consume address geocoding.
        /// </summary>
        public IAddressData RawAddress { get; set; }

        /// <summary>
        /// This is a structured address, from the address search, that was made based on the best possible match
        /// from the inputted address.
        /// </summary>
        public IStructuredAddressData FoundAddress { get; set; }

        /// <summary>
        /// Pairs the query as it was given with the structured address chosen as its best match.
        /// </summary>
        public GeocodeResult(IAddressData rawAddress, IStructuredAddressData foundAddress)
        {
            RawAddress = rawAddress;
            FoundAddress = foundAddress;
        }
    }
}
