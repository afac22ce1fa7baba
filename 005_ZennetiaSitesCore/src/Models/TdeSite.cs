namespace Zennetia.Sites.Core.Models
{
    using Newtonsoft.Json;
    using Zennetia.GeoBase;
    using Zennetia.Sites.Core.Routing;
    using Zennetia.Sites.Core.Serialization;

    public class TdeSite : Site
    {
        [JsonConstructor]
        public TdeSite(ISiteData source = null)
            : base(source)
        {
        }

        /// <summary>
        /// Used during Route/Stop related site transformations caused by bulk site creation.
        /// </summary>
        /// <param name="routeStopResolver">Resolver used to resolve some route/stop related information for cloned sites.</param>
        /// <param name="source">Data to populate the new site's properties with.</param>
        internal TdeSite(IRouteStopResolver routeStopResolver, ISiteData source = null)
            : base(routeStopResolver, source)
        {
        }

        [JsonProperty("addresses", ItemConverterType = typeof(TdeAddressConverter), NullValueHandling = NullValueHandling.Ignore)]
        public override IAddress[] Addresses { get; set; }

        /// <summary>
        /// Write-only, so Json.NET reads "attributes" into the inherited AttributeValues but never
        /// writes this property back out.
        /// </summary>
        [JsonProperty("attributes", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(TdeAttributeValueConverter))]
        public IAttributeValue[] LegacyAttributeValues
        {
            set { AttributeValues = value; }
        }

        /// <summary>
        /// Stays null when the payload has no intersection, and is omitted from output while null.
        /// </summary>
        [JsonProperty("intersection", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(TdeIntersectionConverter))]
        public override LatLon? Intersection { get; set; }
    }
}
