using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A geocoding result: the address found, with its fields by name, where it is and how well it
	/// matches the query.
	/// </summary>
	[JSONSerializable]
	public abstract class GeocodeAddress
	{
		/// <summary>The field values, in the order of GetFields.</summary>
		[Serialize]
		internal string[] m_values;

		protected GeocodeAddress()
		{
			m_values = new string[0];
		}

		protected GeocodeAddress(int numberOfFields)
		{
			m_values = new string[numberOfFields];
		}

		/// <summary>The names of the fields in the given language ("en", "fr"...).</summary>
		public abstract string[] GetFields(string lang);

		/// <summary>A field by its English name.</summary>
		public string this[string field]
		{
			get
			{
				int index = Array.IndexOf(GetFields("en"), field);
				return index < 0 || index >= m_values.Length ? null : m_values[index];
			}
			internal set
			{
				int index = Array.IndexOf(GetFields("en"), field);
				if (index < 0 || index >= m_values.Length)
					throw new ArgumentException("No such field: " + field);
				m_values[index] = value;
			}
		}

		public virtual string Street { get { return this["street"]; } }

		public virtual string City { get { return this["city"]; } }

		public virtual string[] Subregions { get { return new string[0]; } }

		public virtual string Region { get { return this["region"]; } }

		public virtual string PostalCode
		{
			get { return this["postcode"]; }
			internal set { this["postcode"] = value; }
		}

		[Serialize]
		public Country Country { get; internal set; }

		[Serialize]
		public LatLon Location { get; internal set; }

		/// <summary>The street features the address lies on, when known.</summary>
		internal List<FeatureInfo> StreetOffsets { get; set; }

		/// <summary>How well the result matches the query, from 0 to 1.</summary>
		[Serialize]
		public float Confidence { get; internal set; }

		float? _confidenceIgnoringAbsentParts;

		/// <summary>The confidence, not counting the parts the query left out; the confidence when not set apart.</summary>
		public float ConfidenceIgnoringAbsentParts
		{
			get { return _confidenceIgnoringAbsentParts ?? Confidence; }
			internal set { _confidenceIgnoringAbsentParts = value; }
		}

		/// <summary>What part of the query the result matches (street, city, postcode...).</summary>
		[Serialize]
		public GeoCodeMatch MatchType { get; internal set; }

		/// <summary>The street number; -1 for none.</summary>
		[Serialize]
		public int Number { get; internal set; }

		/// <summary>The numbers the street has, when the result is a whole street.</summary>
		[Serialize]
		public int MinNumber { get; internal set; }

		[Serialize]
		public int MaxNumber { get; internal set; }

		/// <summary>The intersection of the street nearest the result.</summary>
		[Serialize]
		public LatLon Intersection { get; internal set; }

		/// <summary>The area the result covers; null for a point.</summary>
		[Serialize]
		public BoundingBox BoundingBox { get; internal set; }

		/// <summary>The query the result answers.</summary>
		internal IAddressData RawAddress { get; set; }

		/// <summary>The result's place in the geocoder's answer, for a stable sort.</summary>
		internal int ResultIndex { get; set; }

		/// <summary>Equal for results that name the same address at the same place.</summary>
		internal string CollationKey
		{
			get { return string.Join("|", m_values) + "|" + Number + "|" + Country + "|" + Location.AsInt64; }
		}

		/// <summary>The address as one line of text, by its country's address format.</summary>
		public string FormattedAddress
		{
			get { return AddressFormatter.Default.GetLongLineForm(GetStructuredAddress(), string.Empty); }
		}

		/// <summary>A UTF-8 native string as text; null for a null pointer.</summary>
		protected static string MarshalString(IntPtr str)
		{
			return str == IntPtr.Zero ? null : StringUtil.UTF8PtrToString(str);
		}

		/// <summary>The result in the form the address formatter takes.</summary>
		public virtual IGeocodeResult ToGeocodeResult()
		{
			return new GeocodeResult(RawAddress, GetStructuredAddress());
		}

		/// <summary>The result as a structured address: its street, number range, city, region and postcode.</summary>
		internal StructuredAddressData GetStructuredAddress()
		{
			return new StructuredAddressData
			{
				Building = string.Empty,
				Units = new AddressUnit[0],
				StreetNumber = Number > 0 ? Number.ToString() : string.Empty,
				MinStreetNumber = MinNumber > 0 ? MinNumber.ToString() : string.Empty,
				MaxStreetNumber = MaxNumber > 0 ? MaxNumber.ToString() : string.Empty,
				StreetNames = string.IsNullOrEmpty(Street) ? new string[0] : new[] { Street },
				Subregions = Subregions ?? new string[0],
				City = City ?? string.Empty,
				Regions = string.IsNullOrEmpty(Region) ? new string[0] : new[] { Region },
				PostCode = PostalCode ?? string.Empty,
				Country = Country,
				Location = Location,
			};
		}
	}
}
