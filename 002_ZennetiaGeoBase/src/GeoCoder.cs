using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Geocoding against the current thread's repository: the local geocoder for map data on
	/// this machine, the GeoStream server's for a GeoStream repository.
	/// </summary>
	public static class GeoCoder
	{
		/// <summary>
		/// How far from a reverse-geocoded point a cross street is looked for
		/// (ReverseGeoCodeArgs.CrossStreetDist starts with this); by default without limit.
		/// </summary>
		public static double CrossStreetDist = double.MaxValue;

		static GeoStreamRepository CurrentGeoStream
		{
			get { return Repository.CurrentThreadRepository as GeoStreamRepository; }
		}

		/// <summary>Geocodes by the kind of arguments (one-line, structured...).</summary>
		internal static GeocodeAddress[] GeoCode(GeoCodeArgs args, RequestContext.Token cancelToken)
		{
			return args.GeoCode(cancelToken);
		}

		internal static GeocodeAddress[] GeoCode(OneLineGeoCodeArgs args, RequestContext.Token cancelToken)
		{
			var geoStream = CurrentGeoStream;
			return geoStream != null ? RemoteGeoCoder.GeoCode(geoStream, args) : LocalGeoCoder.GeoCode(args, cancelToken);
		}

		internal static GeocodeAddress[] GeoCode(StructuredGeoCodeArgs args, RequestContext.Token cancelToken)
		{
			var geoStream = CurrentGeoStream;
			return geoStream != null ? RemoteGeoCoder.GeoCode(geoStream, args) : LocalGeoCoder.GeoCode(args, cancelToken);
		}

		internal static GeocodeAddress[] GeoCode(ExtendedStructuredGeoCodeArgs args, RequestContext.Token cancelToken)
		{
			var geoStream = CurrentGeoStream;
			return geoStream != null ? RemoteGeoCoder.GeoCode(geoStream, args) : LocalGeoCoder.GeoCode(args, cancelToken);
		}

		/// <summary>The address at a point; null when there is none.</summary>
		public static Address ReverseGeoCode(LatLon location)
		{
			var geoStream = CurrentGeoStream;
			return geoStream != null ? RemoteGeoCoder.ReverseGeoCode(geoStream, location) : LocalGeoCoder.ReverseGeoCode(new ReverseGeoCodeArgs(location));
		}

		/// <summary>The address at a point with its street link, time zone and cross street; null when there is none.</summary>
		public static GeoCodeFull ReverseGeoCodeFull(LatLon location)
		{
			return ReverseGeoCodeFull(new ReverseGeoCodeArgs(location));
		}

		public static GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args)
		{
			var geoStream = CurrentGeoStream;
			return geoStream != null ? RemoteGeoCoder.ReverseGeoCodeFull(geoStream, args) : LocalGeoCoder.ReverseGeoCodeFull(args);
		}
	}
}
