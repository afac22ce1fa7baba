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

		/// <summary>The address at each point as a geocoding result, in the order of the points.</summary>
		public GeocodeAddress[] BatchReverseGeocode(LatLon[] lls, Country country)
		{
			var geoStream = CurrentGeoStream;
			Address[] found;
			if (geoStream != null)
				found = RemoteGeoCoder.BulkReverseGeoCode(geoStream, lls);
			else
			{
				GeoBaseLicense.CheckCanGeoCode();
				found = Array.ConvertAll(lls, GBMarshalHelper.ReverseGeocode);
			}
			return ToGeocodeAddresses(lls, found, country);
		}

		/// <summary>
		/// The addresses found at the points as geocoding results at the points. A point with no
		/// address, or with one outside the country asked for (Unknown: any), gives empty fields,
		/// number -1 and country Unknown, as a coordinate pair outside the data geocodes.
		/// </summary>
		internal static GeocodeAddress[] ToGeocodeAddresses(LatLon[] lls, Address[] found, Country country)
		{
			var results = new GeocodeAddress[lls.Length];
			for (int i = 0; i < lls.Length; i++)
			{
				Address addr = found[i];
				if (addr != null && (country == Country.Unknown || addr.Country == country))
					results[i] = new UnknownGeocodeAddress(addr.Names.Length == 0 ? string.Empty : addr.Names[0],
						ArrayUtils.FirstOrNull(addr.SubRegions) ?? string.Empty, addr.City, addr.Region, addr.PostalCode)
					{ Number = addr.Number, Country = addr.Country };
				else
					results[i] = new UnknownGeocodeAddress(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty)
					{ Number = -1, Country = Country.Unknown };
				results[i].Location = lls[i];
			}
			return results;
		}
	}
}
