/*
 * Holds a structured address as JSON-serialized fields: house number, street parts, city, region
 * and postal code. It resolves that address by passing itself and the cancel token to
 * GeoCoder.GeoCode. For logging, the non-empty street parts are joined with single spaces into one
 * component, and then empty components are dropped.
 */
using System;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
	[Internal.JSONSerializable]
	public class ExtendedStructuredGeoCodeArgs : GeoCodeArgs
	{
		[Internal.Serialize]
		public int Number;

		[Internal.Serialize]
		public string Prefix = string.Empty;

		[Internal.Serialize]
		public string StreetTypeBefore = string.Empty;

		[Internal.Serialize]
		public string Name = string.Empty;

		[Internal.Serialize]
		public string StreetTypeAfter = string.Empty;

		[Internal.Serialize]
		public string Suffix = string.Empty;

		[Internal.Serialize]
		public string City = string.Empty;

		[Internal.Serialize]
		public string Region = string.Empty;

		[Internal.Serialize]
		public string PostalCode = string.Empty;

		internal override GeocodeAddress[] GeoCode(RequestContext.Token cancelToken)
		{
			return GeoCoder.GeoCode(this, cancelToken);
		}

		internal override string[] ComponentsForLogging
		{
			get
			{
				// Number is always turned into text, so a zero number still shows up as "0" in the
				// logged street component.
				var streetComponents = new[]
				                       	{
				                       		Number.ToString(), Prefix, StreetTypeBefore,
				                       		Name, StreetTypeAfter, Suffix
				                       	}.FindAll(comp => !String.IsNullOrEmpty(comp));
				var allComps = new[] { String.Join(" ", streetComponents), City, Region, PostalCode }.FindAll(comp => !String.IsNullOrEmpty(comp));
				return allComps;
			}
		}
		internal override string GeoCoderName { get { return "Extended structured geocode"; } }
	}
}
