using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// The result of geocoding a coordinate pair ("40.01, -105.27"): the address at the point,
	/// or empty fields when there is none.
	/// </summary>
	[JSONSerializable]
	public class UnknownGeocodeAddress : GeocodeAddress
	{
		static readonly string[] __fields = { "street", "subregion", "city", "region", "postcode" };

		private UnknownGeocodeAddress()
			: base(__fields.Length)
		{
		}

		public UnknownGeocodeAddress(string street, string subregion, string city, string region, string postcode)
			: base(__fields.Length)
		{
			m_values[0] = street;
			m_values[1] = subregion;
			m_values[2] = city;
			m_values[3] = region;
			m_values[4] = postcode;
			Confidence = 1.0f;
		}

		public override string[] GetFields(string lang)
		{
			return __fields;
		}

		public override string[] Subregions
		{
			get { return string.IsNullOrEmpty(this["subregion"]) ? new string[0] : new[] { this["subregion"] }; }
		}
	}
}
