/*
 * Holds a postal address for JSON exchange. Address carries the general fields and a copy
 * constructor. TdeAddress reuses Address but gives the postcode, number and street different JSON
 * keys. Fields left null are omitted when written.
 */
using Newtonsoft.Json;
using Zennetia.GeoBase;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	public class TdeAddress : Address, IAddress
	{
		#region Constructors
		/// <summary>
		/// Passes null to the base constructor, so every inherited field starts null and nothing is
		/// copied.
		/// </summary>
		public TdeAddress()
			: base(null)
		{
		}

		#endregion
		#region Public Properties

		/// <summary>
		/// Hides the base PostCode, Number and Street with same-named properties under other keys.
		/// Code holding an Address reference still reads and writes the base ones, so a value set
		/// through one view is not seen through the other.
		/// </summary>
		[JsonProperty(PropertyName = "postalCode", NullValueHandling = NullValueHandling.Ignore)]
		public string PostCode {
			get;
			set;
		}


		[JsonProperty(PropertyName = "streetnumber", NullValueHandling = NullValueHandling.Ignore)]
		public string Number {
			get;
			set;
		}

		[JsonProperty(PropertyName = "streetname", NullValueHandling = NullValueHandling.Ignore)]
		public string Street {
			get;
			set;
		}

		#endregion
	}

	public class Address : IAddress
	{
		#region Constructors
		[JsonConstructor]
		public Address(IAddress source = null)
		{
			if (source != null) {
				Label = source.Label;
				Raw = source.Raw;
				Number = source.Number;
				Unit = source.Unit;
				Street = source.Street;
				City = source.City;
				Region = source.Region;
				PostCode = source.PostCode;
				Country = source.Country;
				County = source.County;
			}
		}

		#endregion
		#region Public Properties

		[JsonProperty(PropertyName = "label", NullValueHandling = NullValueHandling.Ignore)]
		public string Label {
			get;
			set;
		}
		[JsonProperty(PropertyName = "raw", NullValueHandling = NullValueHandling.Ignore)]
		public string Raw {
			get;
			set;
		}
		[JsonProperty(PropertyName = "number", NullValueHandling = NullValueHandling.Ignore)]
		public string Number {
			get;
			set;
		}
		[JsonProperty(PropertyName = "unit", NullValueHandling = NullValueHandling.Ignore)]
		public string Unit {
			get;
			set;
		}
		[JsonProperty(PropertyName = "street", NullValueHandling = NullValueHandling.Ignore)]
		public string Street {
			get;
			set;
		}
		[JsonProperty(PropertyName = "city", NullValueHandling = NullValueHandling.Ignore)]
		public string City {
			get;
			set;
		}
		[JsonProperty(PropertyName = "region", NullValueHandling = NullValueHandling.Ignore)]
		public string Region {
			get;
			set;
		}
		[JsonProperty(PropertyName = "postcode", NullValueHandling = NullValueHandling.Ignore)]
		public string PostCode {
			get;
			set;
		}
		[JsonProperty(PropertyName = "country", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(CountryEnumConverter))]
		public Country? Country {
			get;
			set;
		}
		[JsonProperty(PropertyName = "county", NullValueHandling = NullValueHandling.Ignore)]
		public string County {
			get;
			set;
		}

		#endregion
	}
}
