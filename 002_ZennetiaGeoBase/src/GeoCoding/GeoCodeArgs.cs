using System;
using Zennetia.GeoBase.Internal;
using System.Linq;

namespace Zennetia.GeoBase.Geocoding {
	/// <summary>
	/// Class arguments for a geocode
	/// </summary>    
    [JSONSerializable]
	public class GeoCodeArgs
	{
		/// <summary>
		/// If the country field isn't set data will be pulled from all countries,
		/// and the performance of the Geocode will be impacted.
		/// </summary>
		[Serialize]
		public Country Country;

		/// <summary>
		/// The maximum results the geocode will return.
		/// </summary>
		[Serialize]
		public int MaxResults = -1;

		/// <summary>
		/// Wether the Geocode will use the internal geocoder or not.
		/// </summary>
		[Serialize]
		public bool UseInternalGeocoder = true;

		/// <summary>
		/// Wether the Geocode will use external geocoders or not.
		/// </summary>
		[Serialize]
		public bool UseExternalGeocoder = true;

		/// <summary>
		/// Runs the geocode without a cancel token.
		/// </summary>
		internal GeocodeAddress[] GeoCode()
		{
			return GeoCode(null);
		}

		virtual internal GeocodeAddress[] GeoCode(RequestContext.Token cancelToken)
		{
			// The base args can't geocode. Only the one-line and structured subclasses override
			// this.
			throw new NotSupportedException("Cannot geocode with a GeoCodeArgs object of this type.");
		}

		/// <summary>
		/// Empty by default. The subclasses return the raw input strings for logging.
		/// </summary>
		virtual internal string[] ComponentsForLogging { get { return new string[]{}; } }
		virtual internal string GeoCoderName { get { return string.Empty; } }
	}

    [JSONSerializable]
	public class OneLineGeoCodeArgs : GeoCodeArgs
	{
		/// <summary>
		/// One line address to geocode. <example>E.G. "12 Example St Sampletown 1000 New Zealand"</example>
		/// </summary>
		[Serialize]
		public string OneLineAddress = string.Empty;

		internal override GeocodeAddress[] GeoCode(RequestContext.Token cancelToken)
		{
			return GeoCoder.GeoCode(this, cancelToken);
		}

		/// <summary>
		/// One entry: the one-line address as given.
		/// </summary>
		internal override string[] ComponentsForLogging 
		{ 
			get 
			{ 
				return new[] { OneLineAddress };
			} 
		}

		internal override string GeoCoderName { get { return "One line forward geocode"; } }
	}

	/// <summary>
	/// Class arguments for a geocode
	/// </summary>  
    [JSONSerializable]
	public class StructuredGeoCodeArgs : GeoCodeArgs
	{
		/// <summary>
		/// The address field to geocode. Used in combination with the other fields such as City, Region, PostalCode.
		/// </summary>
		[Serialize]
		public string Address = string.Empty;

		/// <summary>
		/// The city to geocode.
		/// </summary>
		[Serialize]
		public string City = string.Empty;

		/// <summary>
		/// The region to geocode.
		/// </summary>
		[Serialize]
		public string Region = string.Empty;

		/// <summary>
		/// The postal code to geocode.
		/// </summary>
		[Serialize]
		public string PostalCode = string.Empty;

		internal override GeocodeAddress[] GeoCode(RequestContext.Token cancelToken)
		{
            return GeoCoder.GeoCode(this, cancelToken);
		}

		internal override string[] ComponentsForLogging 
		{ 
			get 
			{ 
				// Always four entries, in this order, even when a field is empty.
				return new[] { Address, City, Region, PostalCode };
			} 
		}
		internal override string GeoCoderName { get { return "Structured geocode"; } }
	}
}
