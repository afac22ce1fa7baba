/*
 * Paged, subscription-filtered site search with an optional geometry string and an optional
 * location, each left out of JSON when null.
 */
using Zennetia.GeoBase;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Query
{
	public class SitesSearchByProximity : BaseSitesSearch, ISitesSearchByProximity
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "geometryWkt", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string GeometryWkt
		{
			get; 
			set;
		}

		/// <summary>
		/// Converted to and from JSON by LatLonConverter.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName = "location", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[Newtonsoft.Json.JsonConverter(typeof(LatLonConverter))]
		public LatLon Location
		{
			get;
			set;
		}
	}
}
