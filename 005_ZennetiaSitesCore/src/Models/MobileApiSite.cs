/*
 * A Site subtype shaped for Newtonsoft.Json. It overrides the collection properties only to attach
 * converters and to skip null values on output. It adds category and territory objects that are
 * not stored as objects: each getter rebuilds one from fields on InternalData, and each setter
 * replaces InternalData with a new InternalSiteData carrying the new fields. The numeric Id is
 * exposed to JSON as a string.
 */
namespace Zennetia.Sites.Core.Models
{
    using System;
    using Newtonsoft.Json;
    using Zennetia.Sites.Core.Routing;
    using Zennetia.Sites.Core.Serialization;

    public class MobileApiSite : Site
    {
        /// <summary>
        /// Newtonsoft uses this constructor when deserializing; source defaults to null.
        /// </summary>
        [JsonConstructor]
        public MobileApiSite(ISiteData source = null)
            : base(source)
        {
        }

        /// <summary>
        /// Used during Route/Stop related site transformations caused by bulk site creation.
        /// </summary>
        /// <param name="routeStopResolver">Resolver used to resolve some route/stop related information for cloned sites.</param>
        /// <param name="source">Data to populate the new site's properties with.</param>
        internal MobileApiSite(IRouteStopResolver routeStopResolver, ISiteData source = null)
            : base(routeStopResolver, source)
        {
        }

        [JsonProperty("addresses", ItemConverterType = typeof (MobileApiAddressConverter), NullValueHandling = NullValueHandling.Ignore)]
        public override IAddress[] Addresses { get; set; }

        [JsonProperty("phoneNumbers", ItemConverterType = typeof(PhoneNumberConverter), NullValueHandling = NullValueHandling.Ignore)]
        public override IPhoneNumber[] PhoneNumbers { get; set; }

        /// <summary>
        /// Unlike the other arrays, this converter receives the whole array rather than each item.
        /// </summary>
        [JsonProperty("accessPaths", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(AccessPathConverter))]
        public override IAccessPath[] AccessPaths { get; set; }

        [JsonProperty("attributes", ItemConverterType = typeof(AttributeValueConverter), NullValueHandling = NullValueHandling.Ignore)]
        public override IAttributeValue[] AttributeValues { get; set; }

        [JsonProperty("primaryCategory", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(CategoryConverter))]
        public ICategory PrimaryCategory
        {
            get
            {
                // Returns null when InternalData is null or has no category id; otherwise it
                // returns a fresh Category on each read, so changes to the returned object are not
                // stored.
                return InternalData?.PrimaryCategoryId == null ? null
                : new Category
                {
                    Id = InternalData.PrimaryCategoryId.Value,
                    Name = InternalData.PrimaryCategoryName,
                    Type = InternalData.PrimaryCategoryType,
                };
            }
            set
            {
                // A null value throws at value.Id before InternalData is replaced.
                InternalData = new InternalSiteData(InternalData)
                {
                    PrimaryCategoryId = value.Id,
                    PrimaryCategoryName = value.Name,
                    PrimaryCategoryType = value.Type,
                };
            }
        }

        [JsonProperty("territory", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(TerritoryConverter))]
        public ITerritory Territory
        {
            get
            {
                // Same pattern as PrimaryCategory: null without a TerritoryId, otherwise a new
                // Territory on each read.
                return InternalData?.TerritoryId == null ? null
                : new Territory
                {
                    Id = InternalData.TerritoryId.Value,
                    Name = InternalData.TerritoryName,
                };
            }
            set
            {
                InternalData = new InternalSiteData(InternalData)
                {
                    TerritoryId = value.Id,
                    TerritoryName = value.Name,
                };
            }
        }

        /// <summary>
        /// Required.Always makes deserialization fail when "id" is absent or null. Id 42 is written
        /// as "42"; on read, text that is not a valid ulong, such as "-1", throws from ulong.Parse.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public string IdString
        {
            get { return Id.ToString(); }
            set { Id = ulong.Parse(value); }
        }
    }
}
