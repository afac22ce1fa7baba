/*
 * An id and a position sent to the intersection service.
 */
using Zennetia.GeoBase;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Query.SitesIntersectionService
{
	public class UnitPoint : IUnitPoint
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "id")]
		public ulong Id
		{
			get;
			set;
		}

		/// <summary>
		/// Left out of JSON when it equals its type's default value; otherwise written by
		/// LatLonConverter.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName = "point", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
		[Newtonsoft.Json.JsonConverter(typeof(LatLonConverter))]
		public LatLon Point
		{
			get;
			set;
		}
	}
}
