using System.Linq;
using Newtonsoft.Json;
using Zennetia.GeoBase;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	/// <summary>
	/// Data of one site as the Sites API sends it. The copy constructor wraps each item of the
	/// source in this library's own model classes, so a copy always writes the plain site form.
	/// Members are virtual so that the TDE and mobile API forms can read them under their own
	/// names and converters.
	/// </summary>
	public class SiteData : ISiteData
	{
		/// <summary>
		/// Json.NET finds no JSON member for source, so it passes null and sets the properties
		/// afterwards.
		/// </summary>
		[JsonConstructor]
		public SiteData(ISiteData source = null)
		{
			if (source != null) {
				Id = source.Id;
				Position = source.Position;
				Name = source.Name;
				Description = source.Description;
				Notes = source.Notes;
				// These arrays are rebuilt with new model objects, so the copy shares no items
				// with the source; a null array stays null.
				Tags = source.Tags?.Select(item => (ITag)new Tag(item)).ToArray();
				PhoneNumbers = source.PhoneNumbers?.Select(item => (IPhoneNumber)new PhoneNumber(item)).ToArray();
				Addresses = source.Addresses?.Select(item => (IAddress)new Address(item)).ToArray();
				HasIntersection = source.HasIntersection;
				Intersection = source.Intersection;
				AccessPaths = source.AccessPaths?.Select(item => (IAccessPath)new AccessPath(item)).ToArray();
				// Gates and Yard are not rebuilt: the copy shares the source's arrays.
				Gates = source.Gates;
				ShapeType = source.ShapeType;
				Yard = source.Yard;
				RadiusMeters = source.RadiusMeters;
				IsZone = source.IsZone;
				SpeedLimit = source.SpeedLimit;
				AttributeValues = source.AttributeValues?.Select(item => (IAttributeValue)new AttributeValue(item)).ToArray();
				TimeZoneInfo = source.TimeZoneInfo;
				GenesisType = source.GenesisType;
				IsCurated = source.IsCurated;
				// A new InternalSiteData, though its Path array is still the source's.
				InternalData = source.InternalData == null ? null : new InternalSiteData(source.InternalData);
			}
		}

		/// <summary>
		/// Id and Position are always written; the others are left out when null.
		/// </summary>
		[JsonProperty("id")]
		public ulong Id { get; set; }

		[JsonProperty("position")]
		[JsonConverter(typeof(LatLonConverter))]
		public LatLon Position { get; set; }

		[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }

		[JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
		public string Description { get; set; }

		[JsonProperty("notes", NullValueHandling = NullValueHandling.Ignore)]
		public string Notes { get; set; }

		/// <summary>
		/// Tags, phone numbers, addresses and attributes are read item by item; access paths and
		/// gates by one converter for the whole array.
		/// </summary>
		[JsonProperty("tags", ItemConverterType = typeof(TagConverter), NullValueHandling = NullValueHandling.Ignore)]
		public ITag[] Tags { get; set; }

		[JsonProperty("phoneNumbers", ItemConverterType = typeof(PhoneNumberConverter), NullValueHandling = NullValueHandling.Ignore)]
		public virtual IPhoneNumber[] PhoneNumbers { get; set; }

		[JsonProperty("addresses", ItemConverterType = typeof(AddressConverter), NullValueHandling = NullValueHandling.Ignore)]
		public virtual IAddress[] Addresses { get; set; }

		[JsonProperty("hasIntersection", NullValueHandling = NullValueHandling.Ignore)]
		public bool? HasIntersection { get; set; }

		[JsonProperty("intersection", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(LatLonConverter))]
		public virtual LatLon? Intersection { get; set; }

		[JsonProperty("accessPaths", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(AccessPathConverter))]
		public virtual IAccessPath[] AccessPaths { get; set; }

		[JsonProperty("gates", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(GateConverter))]
		public IGate[] Gates { get; set; }

		[JsonProperty("shapeType", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(ShapeConverter))]
		public YardShape? ShapeType { get; set; }

		/// <summary>
		/// The yard arrives as WKT polygon text and is read into points.
		/// </summary>
		[JsonProperty("yard", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(WktPolygonConverter))]
		public LatLon[] Yard { get; set; }

		[JsonProperty("radiusMeters", NullValueHandling = NullValueHandling.Ignore)]
		public double? RadiusMeters { get; set; }

		[JsonProperty("isZone", NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsZone { get; set; }

		[JsonProperty("speedLimit", NullValueHandling = NullValueHandling.Ignore)]
		public double? SpeedLimit { get; set; }

		/// <summary>
		/// The JSON name is "attributes", not the property's name.
		/// </summary>
		[JsonProperty("attributes", ItemConverterType = typeof(AttributeValueConverter), NullValueHandling = NullValueHandling.Ignore)]
		public virtual IAttributeValue[] AttributeValues { get; set; }

		[JsonProperty("timeZoneInfo", NullValueHandling = NullValueHandling.Ignore)]
		public string TimeZoneInfo { get; set; }

		[JsonProperty("genesisType", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(GenesisConverter))]
		public Genesis? GenesisType { get; set; }

		[JsonProperty("isCurated", NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsCurated { get; set; }

		[JsonProperty("internalData", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(InternalSiteDataConverter))]
		public IInternalSiteData InternalData { get; set; }
	}
}
