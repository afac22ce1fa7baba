/*
 * Paged, subscription-filtered site search limited by a geometry string sent as geometryWkt.
 */
namespace Zennetia.Sites.Core.Query
{
	public class SitesSearchByGeometry : BaseSitesSearch, ISitesSearchByGeometry
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "geometryWkt", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string GeometryWkt
		{
			get;
			set;
		}
	}
}
