using System;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// The reverse geocoder a RouteStop names its location with: the current repository's, local
	/// or GeoStream.
	/// </summary>
	internal class ReverseGeoCoder : IReverseGeoCoder
	{
		static GeoStreamRepository CurrentGeoStream
		{
			get { return Repository.CurrentThreadRepository as GeoStreamRepository; }
		}

		public Address ReverseGeoCode(LatLon location)
		{
			return GeoCoder.ReverseGeoCode(location);
		}

		public GeoCodeFull ReverseGeoCodeFull(LatLon location)
		{
			return GeoCoder.ReverseGeoCodeFull(location);
		}

		public GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args)
		{
			return GeoCoder.ReverseGeoCodeFull(args);
		}

		public GeoCodeFull[] BulkReverseGeoCodeFull(ReverseGeoCodeArgs[] bulkReverseGeocodeArgs)
		{
			var geoStream = CurrentGeoStream;
			if (geoStream != null)
				return RemoteGeoCoder.BulkReverseGeoCodeFull(geoStream, bulkReverseGeocodeArgs);
			return Array.ConvertAll(bulkReverseGeocodeArgs, LocalGeoCoder.ReverseGeoCodeFull);
		}

		public LogicalStreetLink ReverseGeoCodeToLink(ReverseGeoCodeArgs args)
		{
			var geoStream = CurrentGeoStream;
			return geoStream != null ? RemoteGeoCoder.ReverseGeoCodeToLink(geoStream, args) : LocalGeoCoder.ReverseGeoCodeToLink(args);
		}

		public GeocodeAddress[] BatchReverseGeocode(LatLon[] lls, Country country)
		{
			throw new NotImplementedException("issue 9");
		}
	}
}
