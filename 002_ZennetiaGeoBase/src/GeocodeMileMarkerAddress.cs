using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A mile-marker result ("mile 23 I-25"): the road, the distance along it and where that is.
	/// </summary>
	[JSONSerializable]
	public class GeocodeMileMarkerAddress : GeocodeAddress
	{
		static readonly string[] __fields = { "street", "city", "region", "postcode" };

		[Serialize]
		public double MileMarkerDistance { get; private set; }

		/// <summary>No marker: empty fields.</summary>
		public GeocodeMileMarkerAddress()
			: base(__fields.Length)
		{
		}

		internal GeocodeMileMarkerAddress(GeocodeUtility.MileMarkerInfo marker, double mileMarkerDistance)
			: base(__fields.Length)
		{
			m_values[0] = marker.NameStringKey;
			m_values[2] = marker.Region;
			Country = marker.Country;
			Location = marker.Location;
			MileMarkerDistance = mileMarkerDistance;
			Confidence = 1.0f;
		}

		public override string[] GetFields(string lang)
		{
			return __fields;
		}
	}
}
